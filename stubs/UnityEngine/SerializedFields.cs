// Part of the engine stand-in: the engine's serialization rules (public or [SerializeField] instance
// fields of serializable types), used to give new components their serialized defaults, to copy them
// in Instantiate, and by JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(Flags).Where(IsSerialized));
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            // Here a [SerializeReference] field also needs a serializable field type, so one typed
            // as an interface or abstract class is skipped, while Unity serializes such fields.
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static bool IsSerializableElement(Type t)
            => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t);

        /// <summary>What the engine does to a new object: serialized strings, lists, arrays and classes are never null.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                var value = f.GetValue(target);
                if (value != null)
                {
                    if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType.Namespace != "UnityEngine")
                    {
                        InitFields(value, depth + 1);
                        f.SetValue(target, value);
                    }
                    else if (IsPlainClass(f.FieldType) && !f.FieldType.IsArray && !(value is IList)) InitFields(value, depth + 1);
                    continue;
                }
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsPlainClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    if (!(v is IList)) InitFields(v, depth + 1);
                    f.SetValue(target, v);
                }
            }
        }

        /// <summary>Copies the serialized fields of `from` into `to`, remapping references found in `map`.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, 0));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), type.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                foreach (var item in list) copy.Add(Copy(item, element, map, depth + 1));
                return copy;
            }
            if (value is Events.UnityEventBase ev)
            {
                var copy = (Events.UnityEventBase)Activator.CreateInstance(value.GetType(), true);
                copy.CopyPersistentFrom(ev, map);
                return copy;
            }
            // Past this depth a nested object is not copied but shared by the original and the
            // copy, while Unity's serializer stops at a depth limit of ten.
            if (depth > 7) return value;
            // Each reference is copied on its own, so two fields sharing one [SerializeReference]
            // object get two separate objects; Unity keeps such references shared.
            var result = type.IsValueType ? value : Activator.CreateInstance(value.GetType(), true);
            foreach (var f in Fields(value.GetType()))
                f.SetValue(result, Copy(f.GetValue(value), f.FieldType, map, depth + 1));
            return result;
        }
    }
}
