using System;
using System.Collections.Generic;
using UnityEngine;

namespace DV.Sets
{
    /// <summary>
    /// An asset listing the objects of a kind that are live right now (the players, the cameras
    /// ...), so that scripts and other assets reach them without searching the scene. Members add
    /// and remove themselves (see <see cref="RuntimeSetMember{T, TSet}"/>); nothing is saved.
    /// </summary>
    public abstract class RuntimeSet<T> : ScriptableObject where T : UnityEngine.Object
    {
        /// <summary>
        /// The members, by instance id.
        /// </summary>
        [NonSerialized]
        public Dictionary<int, T> items = new Dictionary<int, T>();

        /// <summary>
        /// Raised with a member once it left the set.
        /// </summary>
        public event Action<T> OnObjectRemoved;

        /// <summary>
        /// A member of the set (the first one listed that is still alive), or null when there is none.
        /// </summary>
        public T getOne()
        {
            foreach (var pair in items)
            {
                if (pair.Value != null)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an object; adding it again changes nothing.
        /// </summary>
        public void Add(T item)
        {
            if (item == null)
            {
                return;
            }
            items[item.GetInstanceID()] = item;
        }

        /// <summary>
        /// Removes an object and raises <see cref="OnObjectRemoved"/> if it was a member.
        /// </summary>
        public void Remove(T item)
        {
            if (ReferenceEquals(item, null))
            {
                return;
            }
            if (items.Remove(item.GetInstanceID()))
            {
                OnObjectRemoved?.Invoke(item);
            }
        }
    }
}
