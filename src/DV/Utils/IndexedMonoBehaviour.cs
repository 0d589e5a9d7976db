using System.Collections.Generic;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// A component that registers itself by GameObject when it wakes, so that code meeting a
    /// GameObject or a collider (a trigger, the ground, a hit) finds it with a dictionary lookup
    /// instead of GetComponent. It leaves the registry when destroyed; a destroyed component is
    /// never returned.
    /// </summary>
    public abstract class IndexedMonoBehaviour<T> : MonoBehaviour where T : IndexedMonoBehaviour<T>
    {
        /// <summary>
        /// The registered components, by the instance id of their GameObject.
        /// </summary>
        private static readonly Dictionary<int, List<T>> registry = new Dictionary<int, List<T>>();

        private int registeredOn;
        private T registered;

        /// <summary>
        /// The component as the registry stores it.
        /// </summary>
        public abstract T GetSelf();

        protected virtual void Awake()
        {
            Register();
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }

        private void Register()
        {
            if (registered != null)
            {
                return;
            }
            registered = GetSelf();
            if (registered == null)
            {
                return;
            }
            registeredOn = gameObject.GetInstanceID();
            if (!registry.TryGetValue(registeredOn, out var list))
            {
                list = new List<T>(1);
                registry[registeredOn] = list;
            }
            list.Add(registered);
        }

        private void Unregister()
        {
            if (ReferenceEquals(registered, null))
            {
                return;
            }
            if (registry.TryGetValue(registeredOn, out var list))
            {
                list.Remove(registered);
                if (list.Count == 0)
                {
                    registry.Remove(registeredOn);
                }
            }
            registered = null;
        }

        /// <summary>
        /// Finds the registered component on the collider's GameObject.
        /// </summary>
        public static bool TryGetMonoBehaviour(Collider2D collider, out T found)
        {
            if (collider == null)
            {
                found = null;
                return false;
            }
            return TryGetMonoBehaviour(collider.gameObject, out found);
        }

        /// <summary>
        /// Finds the registered component on the GameObject itself; with <paramref name="searchParents"/>
        /// its ancestors are looked at next (nearest first), and with <paramref name="searchChildren"/>
        /// its descendants after that.
        /// </summary>
        public static bool TryGetMonoBehaviour(GameObject go, out T found, bool searchParents = false, bool searchChildren = false)
        {
            found = null;
            if (go == null)
            {
                return false;
            }
            if (Find(go, out found))
            {
                return true;
            }
            if (searchParents)
            {
                for (Transform t = go.transform.parent; t != null; t = t.parent)
                {
                    if (Find(t.gameObject, out found))
                    {
                        return true;
                    }
                }
            }
            if (searchChildren)
            {
                return FindInChildren(go.transform, out found);
            }
            return false;
        }

        private static bool FindInChildren(Transform parent, out T found)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (Find(child.gameObject, out found) || FindInChildren(child, out found))
                {
                    return true;
                }
            }
            found = null;
            return false;
        }

        private static bool Find(GameObject go, out T found)
        {
            if (registry.TryGetValue(go.GetInstanceID(), out var list))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] != null)
                    {
                        found = list[i];
                        return true;
                    }
                }
            }
            found = null;
            return false;
        }
    }
}
