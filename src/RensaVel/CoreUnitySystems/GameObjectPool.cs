using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Reuses copies of one prefab: a copy returned by Unspawn gets "Reset" and rests inactive.
	/// </summary>
	public class GameObjectPool
	{
		private Stack<GameObject> mInactiveInstances = new Stack<GameObject>();

		/// <summary>
		/// Returns a spawned copy to the pool; anything else is left alone.
		/// </summary>
		public void Unspawn(GameObject instance)
		{
			PooledComponent pooled = instance.GetComponent<PooledComponent>();
			if (pooled == null || !pooled.IsSpawned)
			{
				return;
			}
			instance.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
			pooled.IsSpawned = false;
			instance.SetActive(false);
			mInactiveInstances.Push(instance);
		}
	}
}
