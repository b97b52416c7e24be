/*
 * Removes its game object a set number of seconds after OnSpawn, by scheduling KillGameObject with
 * Unity's Invoke. If the object has a PooledComponent whose prefab name finds a pool, it goes back
 * to that pool; otherwise it is destroyed. SetLifetime restarts the timer only for pooled objects
 * that are spawned.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.Utility.DesignPatterns;

namespace RensaVel.CoreUnitySystems 
{ 
    /// <summary>
    /// Simple lifetime utility.
    /// </summary>
    public class LifetimeComponent : MonoBehaviour
    {
        public float lifetimeInSeconds = 10.0f;

        public LifetimeComponent() { }

        public void SetLifetime(float newLifetime)
        {
            lifetimeInSeconds = newLifetime;
            PooledComponent pooledComp = gameObject.GetComponent<PooledComponent>();
            if (pooledComp != null)
            {
                if (pooledComp.IsSpawned)
                {
                    // Cancelling first leaves one pending kill, so the new lifetime replaces the
                    // old one rather than adding a second call.
                    CancelInvoke("KillGameObject");
                    Invoke("KillGameObject", lifetimeInSeconds);
                }
            }
        }

        public void OnSpawn()
        {
            // Clears a kill still pending from an earlier spawn, so a reused object is not removed
            // early.
            Reset();
            Invoke("KillGameObject", lifetimeInSeconds);
        }

        public void Reset()
        {
            CancelInvoke("KillGameObject");
        }

        void KillGameObject()
        {
            // Find if we're pooled.
            GameObjectPool GoPool = null;
            PooledComponent pooledComp = gameObject.GetComponent<PooledComponent>();
            if (pooledComp != null)
            {
                GoPool = Singleton<GameObjectPoolManager>.Instance.GetPool(pooledComp.PrefabName);
            }
            // GoPool stays null both without a PooledComponent and when GetPool returns null, so
            // either case falls back to Destroy.
            if (GoPool != null)
            {
                GoPool.Unspawn(gameObject); // Return to the pool.
            }
            else
            {
                Destroy(gameObject); // Destroy like normal.
            }
       }
    }
} // RensaVel.CoreUnitySystems
