/*
 * Hooks a pooled component implements for spawning and for resetting.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public interface IPooledComponent
	{
		void OnSpawn();
		void Reset();
	}
}
