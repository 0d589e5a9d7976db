using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// An asset naming a prefab to pool. Every component that references it (or another reference to
    /// the same prefab) shares one <see cref="PrefabPool"/>; a field left empty is null, which the
    /// users test to fall back to their own objects.
    /// </summary>
    [CreateAssetMenu(fileName = "New Prefab Pool", menuName = "Pools/Prefab Pool Reference")]
    public class PrefabPoolReference : ScriptableObject
    {
        /// <summary>
        /// The prefab instantiated by the pool.
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// How many instances the pool keeps made in advance.
        /// </summary>
        [Min(0)]
        public int initialSize;

        /// <summary>
        /// The shared pool of <see cref="prefab"/>, topped up to <see cref="initialSize"/> waiting or
        /// used instances. Null (with an error) when no prefab is set.
        /// </summary>
        public PrefabPool getPrefabPool()
        {
            PrefabPool pool = PrefabPool.ForPrefab(prefab);
            if (pool == null)
            {
                Debug.LogError("The prefab pool reference " + name + " has no prefab.");
                return null;
            }
            pool.Prewarm(initialSize);
            return pool;
        }
    }
}
