using UnityEngine;

namespace DV.Sets
{
    /// <summary>
    /// Keeps this object's <typeparamref name="T"/> component in <see cref="set"/> while the
    /// component is enabled.
    /// </summary>
    public class RuntimeSetMember<T, TSet> : MonoBehaviour where T : Component where TSet : RuntimeSet<T>
    {
        /// <summary>
        /// The set this object belongs to.
        /// </summary>
        public TSet set;

        private T member;

        protected virtual void OnEnable()
        {
            member = GetComponent<T>();
            if (set != null && member != null)
            {
                set.Add(member);
            }
        }

        protected virtual void OnDisable()
        {
            if (set != null && !ReferenceEquals(member, null))
            {
                set.Remove(member);
            }
            member = null;
        }
    }
}
