using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems.PoolStrategies;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Reuses copies of one prefab. Spawn takes a resting copy or makes a new one (up to capacity;
	/// 0 means no limit); when full, the full strategy picks an active copy to take over, or
	/// Spawn gives null. Copies get the "OnSpawn" message when spawned and "Reset" when returned.
	/// </summary>
	public class GameObjectPool
	{
		private GameObject mPrefab;
		private int mCapacity;
		private IObjectPoolFullStrategy mFullStrategy;
		private List<GameObject> mActiveInstances = new List<GameObject>();
		private Stack<GameObject> mInactiveInstances = new Stack<GameObject>();

		public GameObjectPool(GameObject prefab, int capacity, IObjectPoolFullStrategy fullStrategy)
		{
			mPrefab = prefab;
			mCapacity = capacity;
			mFullStrategy = fullStrategy;
		}

		public GameObject Spawn(Vector3 position, Quaternion rotation)
		{
			GameObject instance = null;
			if (mInactiveInstances.Count > 0)
			{
				instance = mInactiveInstances.Pop();
			}
			else if (mCapacity <= 0 || mActiveInstances.Count < mCapacity)
			{
				instance = (GameObject)Object.Instantiate(mPrefab);
				instance.AddComponent<PooledComponent>().PrefabName = mPrefab.name;
			}
			else
			{
				if (mFullStrategy != null)
				{
					instance = mFullStrategy.GetObjectToReplace(this, mActiveInstances, mInactiveInstances);
				}
				if (instance == null)
				{
					return null;
				}
				mActiveInstances.Remove(instance);
				instance.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
			}

			instance.transform.position = position;
			instance.transform.rotation = rotation;
			instance.SetActive(true);
			instance.GetComponent<PooledComponent>().IsSpawned = true;
			mActiveInstances.Add(instance);
			instance.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
			return instance;
		}

		/// <summary>
		/// Returns a spawned copy to the pool; anything else is left alone.
		/// </summary>
		public void Unspawn(GameObject instance)
		{
			if (!mActiveInstances.Remove(instance))
			{
				return;
			}
			instance.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
			instance.GetComponent<PooledComponent>().IsSpawned = false;
			instance.SetActive(false);
			mInactiveInstances.Push(instance);
		}
	}
}
