/*
 * Chooses which instance to replace when a pool is full, given its active list and inactive stack.
 * There is one method for GameObject pools and one for generic pools.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems.PoolStrategies
{
	public interface IObjectPoolFullStrategy
	{
		GameObject GetObjectToReplace(GameObjectPool pool, List<GameObject> activeInstances, Stack<GameObject> inactiveInstances);
		T GetObjectToReplace<T>(ObjectPool<T> pool, List<T> activeInstances, Stack<T> inactiveInstances) where T : class, new();
	}
}
