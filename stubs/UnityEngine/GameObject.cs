// Stand-in for UnityEngine.GameObject (the engine is not available here): components, activation with the
// engine's Awake/OnEnable/OnDisable/OnDestroy order, tags, layers, scenes and the Find helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] bool activeSelfValue = true;
        [NonSerialized] Transform transformValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.activeHandle;
            all.Add(this);
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformValue = (Transform)AddComponentInternal(rect ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform => transformValue;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept here, unlike Unity, which accepts only layers 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.sceneHandle);

        public bool activeSelf => activeSelfValue;

        internal bool IsAsset => transform.root.gameObject.isAsset;

        public bool activeInHierarchy
            => !destroyed && activeSelfValue && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            // A destroyed object returns silently here, unlike Unity, where calling SetActive on a
            // destroyed GameObject throws MissingReferenceException.
            if (value == activeSelfValue || destroyed) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            bool after = activeInHierarchy;
            if (!before && after) ActivateHierarchy();
            else if (before && !after) DeactivateHierarchy();
        }

        // ---------------------------------------------------------------- lifecycle

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Subtree())
                    yield return g;
        }

        /// <summary>Awake and OnEnable for what became active in this subtree.</summary>
        internal void ActivateHierarchy()
        {
            if (!activeInHierarchy) return;
            foreach (var go in Subtree().ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    c.OnBecameActive();
            }
        }

        void DeactivateHierarchy()
        {
            foreach (var go in Subtree().ToList())
            {
                if (go != this && !go.activeSelfValue) continue;
                foreach (var c in go.components.ToList())
                    c.OnBecameInactive();
            }
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            // As the engine does: the whole hierarchy is switched off first (OnDisable still finds its
            // sibling components), then destroyed (OnDestroy).
            var subtree = Subtree().Reverse().ToList();
            foreach (var go in subtree)
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToList()) c.OnBecameInactive();
            foreach (var go in subtree)
                foreach (var c in go.components.ToList()) c.Destroyed();
            foreach (var go in Subtree().ToList())
            {
                go.destroyed = true;
                all.Remove(go);
            }
            transform.SetParentRaw(null);
        }

        internal void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (activeInHierarchy) c.OnBecameInactive();
            c.Destroyed();
            components.Remove(c);
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { layer = source.layer, tag = source.tag, isAsset = false };
            clone.activeSelfValue = source.activeSelfValue;
            map[source] = clone;
            foreach (var c in source.components)
            {
                if (c is Transform)
                {
                    if (c is RectTransform && !(clone.transform is RectTransform))
                        clone.ReplaceTransform(typeof(RectTransform));
                    clone.transform.CopyFrom(source.transform);
                    map[c] = clone.transform;
                    continue;
                }
                map[c] = clone.AddComponentInternal(c.GetType());
            }
            foreach (var child in source.transform.children)
            {
                var cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParentRaw(clone.transform);
                cc.transform.CopyFrom(child);
            }
            return clone;
        }

        void ReplaceTransform(Type type)
        {
            var old = transformValue;
            var t = (Transform)AddComponentInternal(type);
            components.Remove(t);
            components[components.IndexOf(old)] = t;
            t.CopyFrom(old);
            foreach (var child in old.children.ToList()) child.SetParentRaw(t);
            if (old.parent != null) { var p = old.parent; old.SetParentRaw(null); t.SetParentRaw(p); }
            old.destroyed = true;
            transformValue = t;
        }

        // ---------------------------------------------------------------- components

        internal Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            SerializedFields.InitFields(c);
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != transformValue.GetType()) ReplaceTransform(type);
                return transformValue;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = AddComponentInternal(type);
            if (activeInHierarchy) c.OnBecameActive();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && !o);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        IEnumerable<GameObject> Children(bool includeInactive)
            => Subtree().Where(g => includeInactive || g.activeInHierarchy);

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Children(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
            => Ancestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= value == null ? Messages.Send(mb, methodName) : Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // ---------------------------------------------------------------- Find

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (var go in all.ToList())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
