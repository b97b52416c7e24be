using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// The GameObject pools by prefab name (used through Singleton&lt;GameObjectPoolManager&gt;).
	/// </summary>
	public class GameObjectPoolManager
	{
		private Dictionary<string, GameObjectPool> mPools = new Dictionary<string, GameObjectPool>();

		/// <summary>
		/// The pool of that prefab, or null when there is none.
		/// </summary>
		public GameObjectPool GetPool(string prefabName)
		{
			GameObjectPool pool;
			mPools.TryGetValue(prefabName, out pool);
			return pool;
		}
	}
}
