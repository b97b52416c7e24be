using System.Collections.Generic;
using RensaVel.CoreUnitySystems.PoolStrategies;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Reuses plain objects: Spawn takes a resting one or makes a new one (up to capacity; 0 means
	/// no limit); when full, the full strategy picks an active one to take over, or Spawn gives
	/// null. IPooledComponent objects get OnSpawn when spawned and Reset when returned.
	/// </summary>
	public class ObjectPool<T> where T : class, new()
	{
		private int mCapacity;
		private IObjectPoolFullStrategy mFullStrategy;
		private List<T> mActiveInstances = new List<T>();
		private Stack<T> mInactiveInstances = new Stack<T>();

		public ObjectPool(int capacity, IObjectPoolFullStrategy fullStrategy)
		{
			mCapacity = capacity;
			mFullStrategy = fullStrategy;
		}

		public T Spawn()
		{
			T instance = null;
			if (mInactiveInstances.Count > 0)
			{
				instance = mInactiveInstances.Pop();
			}
			else if (mCapacity <= 0 || mActiveInstances.Count < mCapacity)
			{
				instance = new T();
			}
			else
			{
				if (mFullStrategy != null)
				{
					instance = mFullStrategy.GetObjectToReplace<T>(this, mActiveInstances, mInactiveInstances);
				}
				if (instance == null)
				{
					return null;
				}
				mActiveInstances.Remove(instance);
				IPooledComponent replaced = instance as IPooledComponent;
				if (replaced != null)
				{
					replaced.Reset();
				}
			}

			mActiveInstances.Add(instance);
			IPooledComponent pooled = instance as IPooledComponent;
			if (pooled != null)
			{
				pooled.OnSpawn();
			}
			return instance;
		}

		public void Unspawn(T instance)
		{
			if (!mActiveInstances.Remove(instance))
			{
				return;
			}
			IPooledComponent pooled = instance as IPooledComponent;
			if (pooled != null)
			{
				pooled.Reset();
			}
			mInactiveInstances.Push(instance);
		}
	}
}
