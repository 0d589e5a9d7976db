using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// A pool of instances of one prefab, shared by everything that uses that prefab (see
    /// <see cref="PrefabPoolReference.getPrefabPool"/>). Instances are made in the active scene and
    /// reused once claimed back; an instance destroyed with its scene (or otherwise) simply leaves
    /// the pool, which makes a new one the next time it runs short.
    /// </summary>
    public class PrefabPool
    {
        private static readonly Dictionary<int, PrefabPool> pools = new Dictionary<int, PrefabPool>();
        private static PrefabPoolRunner runner;

        private readonly GameObject prefab;
        private readonly List<PooledPrefab> instances = new List<PooledPrefab>();
        private readonly Stack<PooledPrefab> available = new Stack<PooledPrefab>();

        private PrefabPool(GameObject prefab)
        {
            this.prefab = prefab;
        }

        /// <summary>
        /// The pool of a prefab, made the first time it is asked for.
        /// </summary>
        public static PrefabPool ForPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            if (!pools.TryGetValue(prefab.GetInstanceID(), out var pool))
            {
                RemovePoolsOfDestroyedPrefabs();
                pool = new PrefabPool(prefab);
                pools[prefab.GetInstanceID()] = pool;
            }
            return pool;
        }

        private static void RemovePoolsOfDestroyedPrefabs()
        {
            var dead = new List<int>();
            foreach (var pair in pools)
            {
                if (pair.Value.prefab == null)
                {
                    dead.Add(pair.Key);
                }
            }
            for (int i = 0; i < dead.Count; i++)
            {
                pools.Remove(dead[i]);
            }
        }

        /// <summary>
        /// Makes waiting (inactive) instances until the pool holds at least <paramref name="count"/>.
        /// </summary>
        public void Prewarm(int count)
        {
            RemoveDestroyed();
            while (instances.Count < count)
            {
                available.Push(Create());
            }
        }

        /// <summary>
        /// An instance of the prefab taken from the pool, active or left inactive for the caller to
        /// set up and activate. A reused instance is put back at the root of the hierarchy.
        /// </summary>
        public GameObject GetPrefab(bool activate = true)
        {
            PooledPrefab pooled = null;
            while (available.Count > 0 && pooled == null)
            {
                pooled = available.Pop();
            }
            if (pooled == null)
            {
                RemoveDestroyed();
                pooled = Create();
            }
            else if (pooled.transform.parent != null)
            {
                pooled.transform.SetParent(null, true);
            }
            pooled.inPool = false;
            pooled.use++;
            if (activate)
            {
                pooled.gameObject.SetActive(true);
            }
            return pooled.gameObject;
        }

        /// <summary>
        /// The component <typeparamref name="T"/> of an instance taken from the pool (see
        /// <see cref="GetPrefab(bool)"/>).
        /// </summary>
        public T GetPrefab<T>(bool activate = true) where T : Component
        {
            GameObject go = GetPrefab(activate);
            T component = go.GetComponent<T>();
            if (component == null)
            {
                Debug.LogError("The pooled prefab " + prefab.name + " has no " + typeof(T).Name + ".");
                Claim(go);
            }
            return component;
        }

        /// <summary>
        /// Gives an instance back: it is deactivated and waits for the next GetPrefab. An object that
        /// belongs to another pool goes back to that one, and one from no pool is destroyed.
        /// </summary>
        public void Claim(GameObject go)
        {
            PooledPrefab pooled = PooledOf(go);
            if (pooled == null)
            {
                if (go != null)
                {
                    Object.Destroy(go);
                }
                return;
            }
            if (pooled.pool != this)
            {
                pooled.pool.Claim(pooled.gameObject);
                return;
            }
            if (pooled.inPool)
            {
                return;
            }
            pooled.inPool = true;
            pooled.gameObject.SetActive(false);
            available.Push(pooled);
        }

        /// <summary>
        /// Gives an instance back after <paramref name="delay"/> seconds of game time, unless it was
        /// given back and taken out again in the meantime.
        /// </summary>
        public void Claim(GameObject go, float delay)
        {
            if (delay <= 0f)
            {
                Claim(go);
                return;
            }
            PooledPrefab pooled = PooledOf(go);
            if (pooled == null)
            {
                if (go != null)
                {
                    Object.Destroy(go, delay);
                }
                return;
            }
            Runner.StartCoroutine(ClaimLater(pooled, pooled.use, delay));
        }

        private static IEnumerator ClaimLater(PooledPrefab pooled, int use, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (pooled != null && pooled.use == use && !pooled.inPool)
            {
                pooled.pool.Claim(pooled.gameObject);
            }
        }

        /// <summary>
        /// Gives any pooled instance back to its own pool; an object that came from no pool is
        /// destroyed.
        /// </summary>
        public static void CollectPrefab(GameObject go)
        {
            PooledPrefab pooled = PooledOf(go);
            if (pooled != null)
            {
                pooled.Claim();
            }
            else if (go != null)
            {
                Object.Destroy(go);
            }
        }

        /// <summary>
        /// <see cref="CollectPrefab(GameObject)"/> after <paramref name="delay"/> seconds of game time.
        /// </summary>
        public static void CollectPrefab(GameObject go, float delay)
        {
            PooledPrefab pooled = PooledOf(go);
            if (pooled != null)
            {
                pooled.pool.Claim(pooled.gameObject, delay);
            }
            else if (go != null)
            {
                Object.Destroy(go, delay);
            }
        }

        /// <summary>
        /// Called by an instance being destroyed.
        /// </summary>
        internal void Forget(PooledPrefab pooled)
        {
            instances.Remove(pooled);
        }

        /// <summary>
        /// The pool entry of an instance: the PooledPrefab on the object or on its nearest ancestor.
        /// </summary>
        private static PooledPrefab PooledOf(GameObject go)
        {
            if (go == null)
            {
                return null;
            }
            PooledPrefab pooled = go.GetComponentInParent<PooledPrefab>(true);
            return pooled != null && pooled.pool != null ? pooled : null;
        }

        private PooledPrefab Create()
        {
            // Made from the prefab while it is inactive, so the instance waits inactive and its
            // components wake only when it is first handed out active (after the PooledPrefab is on it).
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go = Object.Instantiate(prefab);
            prefab.SetActive(wasActive);
            go.name = prefab.name;
            PooledPrefab pooled = go.AddComponent<PooledPrefab>();
            pooled.pool = this;
            pooled.inPool = true;
            instances.Add(pooled);
            return pooled;
        }

        private void RemoveDestroyed()
        {
            instances.RemoveAll(p => p == null);
        }

        private static PrefabPoolRunner Runner
        {
            get
            {
                if (runner == null)
                {
                    var go = new GameObject("Prefab Pools");
                    Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<PrefabPoolRunner>();
                }
                return runner;
            }
        }
    }
}
