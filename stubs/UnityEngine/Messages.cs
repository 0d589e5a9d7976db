// Part of the engine stand-in: finds and calls the message methods (Awake, Update, OnTriggerEnter2D ...)
// by name as the engine does, the most derived declaration first, public or not. An exception in a
// message is logged and the frame goes on, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The method `name` taking `argc` parameters (or none, for messages whose argument is optional).</summary>
        internal static MethodInfo Find(Type type, string name, int argc)
        {
            if (cache.TryGetValue((type, name, argc), out var found)) return found;
            for (var t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
            cache[(type, name, argc)] = found;
            return found;
        }

        /// <summary>Calls the message; true when the target has it.</summary>
        internal static bool Send(Object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null && args.Length > 0)
            {
                m = Find(target.GetType(), name, 0);
                args = Array.Empty<object>();
            }
            if (m == null) return false;
            Call(target, m, args);
            return true;
        }

        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    EngineStandIn.StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }
}
