// Stand-in for UnityEngine.Object (the engine is not available here): identity, the destroyed-equals-null
// rule, Instantiate (a copy of the serialized fields, references inside the copied hierarchy remapped),
// Destroy at the end of the frame, DontDestroyOnLoad and FindObject(s)OfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;
        [NonSerialized] internal readonly int instanceId = --nextInstanceId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        internal static readonly Dictionary<int, WeakReference<Object>> ById = new Dictionary<int, WeakReference<Object>>();

        public Object()
        {
            ById[instanceId] = new WeakReference<Object>(this);
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        internal static Object FindById(int id)
            => ById.TryGetValue(id, out var r) && r.TryGetTarget(out var o) && o ? o : null;

        /// <summary>
        /// Gives the short type name, as in "Player (GameObject)"; Unity's ToString uses the full
        /// type name, as in "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        // ---------------------------------------------------------------- Instantiate

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Clone(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                SerializedFields.CopyFields(so, copy, null);
                copy.name = so.name + "(Clone)";
                copy.Created();
                return copy;
            }
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = GameObject.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    SerializedFields.CopyFields(from, pair.Value, map);
            Transform t = clone.transform, st = source.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldStays)
            {
                t.SetParent(parent, false);
                t.position = st.position;
                t.rotation = st.rotation;
            }
            else
                t.SetParent(parent, false);
            clone.ActivateHierarchy();
            return original is GameObject ? clone : map[original];
        }

        // ---------------------------------------------------------------- Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (t <= 0f) EngineStandIn.pendingDestroys.Add(obj);
            else EngineStandIn.delayedDestroys.Add((Time.time + t, obj));
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go: go.DestroyHierarchy(); break;
                case Transform tr: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c: c.gameObject.DestroyComponent(c); break;
                case ScriptableObject s: s.Destroyed(); break;
                default: obj.destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        // ---------------------------------------------------------------- Find

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return GameObject.all.Where(g => g && !g.IsAsset && (includeInactive || g.activeInHierarchy)).ToList();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return ScriptableObject.all.Where(s => s && type.IsInstanceOfType(s)).ToList();
            return GameObject.all.Where(g => g && !g.IsAsset && (includeInactive || g.activeInHierarchy))
                .SelectMany(g => g.components)
                .Where(c => c && type.IsInstanceOfType(c))
                .Cast<Object>().ToList();
        }
    }

    /// <summary>
    /// This stub defines only HideAndDontSave, with the engine's value; Unity's HideFlags also has
    /// None, HideInHierarchy, HideInInspector, DontSave and its other flags.
    /// </summary>
    [Flags]
    public enum HideFlags { HideAndDontSave = 61 }
}
