// Stand-in for UnityEngine.PropertyName, IExposedPropertyTable and ExposedReference<T> (the engine
// is not available here): a reference stored by name in an asset and resolved against a table of
// scene objects (a PlayableDirector's resolver), falling back to its default value.
using System;

namespace UnityEngine
{
    /// <summary>A name kept as its hash; the default is the empty name.</summary>
    [Serializable]
    public struct PropertyName : IEquatable<PropertyName>
    {
        [SerializeField] int id;

        public PropertyName(string name)
        {
            id = Animator.StringToHash(name);
        }

        public static implicit operator PropertyName(string name) => new PropertyName(name);

        public bool Equals(PropertyName other) => id == other.id;

        public override bool Equals(object other) => other is PropertyName p && Equals(p);

        public override int GetHashCode() => id;

        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.id == rhs.id;

        public static bool operator !=(PropertyName lhs, PropertyName rhs) => lhs.id != rhs.id;

        public override string ToString() => $"{id}";
    }

    /// <summary>Scene objects by exposed name.</summary>
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);

        void SetReferenceValue(PropertyName id, Object value);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        /// <summary>The object the table holds under exposedName, or defaultValue.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }
}
