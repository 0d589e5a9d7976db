using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// Put by a <see cref="PrefabPool"/> on each instance it makes: tells which pool the object goes
    /// back to.
    /// </summary>
    [DisallowMultipleComponent]
    public class PooledPrefab : MonoBehaviour
    {
        /// <summary>
        /// The pool that made this instance (none on a copy made by Instantiate).
        /// </summary>
        [System.NonSerialized] internal PrefabPool pool;

        /// <summary>
        /// True while the instance waits in its pool.
        /// </summary>
        [System.NonSerialized] internal bool inPool;

        /// <summary>
        /// Counts the times the instance was handed out, so a delayed claim meant for an earlier use
        /// does not take it back.
        /// </summary>
        [System.NonSerialized] internal int use;

        /// <summary>
        /// Gives this instance back to its pool (it is deactivated); an instance with no pool is
        /// destroyed.
        /// </summary>
        public void Claim()
        {
            if (pool != null)
            {
                pool.Claim(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            pool?.Forget(this);
        }
    }
}
