using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Marks a GameObject made by a GameObjectPool: the prefab it came from and whether it is out
	/// of the pool now.
	/// </summary>
	public class PooledComponent : MonoBehaviour
	{
		private string mPrefabName = string.Empty;
		private bool mIsSpawned = false;

		public string PrefabName
		{
			get { return mPrefabName; }
			set { mPrefabName = value; }
		}

		public bool IsSpawned
		{
			get { return mIsSpawned; }
			set { mIsSpawned = value; }
		}
	}
}
