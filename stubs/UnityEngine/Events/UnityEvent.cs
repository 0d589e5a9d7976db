// Stand-in for UnityEngine.Events (the engine is not available here): UnityEvent with runtime listeners,
// and persistent listeners (what the inspector would wire, set by the host through
// EngineStandIn.AddPersistentListener) that Instantiate carries over to the copy's own objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<(Object target, MethodInfo method, object[] args)> persistent = new List<(Object, MethodInfo, object[])>();
        [NonSerialized] protected readonly List<Delegate> listeners = new List<Delegate>();

        internal void CopyPersistentFrom(UnityEventBase other, Dictionary<Object, Object> map)
        {
            foreach (var (target, method, args) in other.persistent)
                persistent.Add((map != null && map.TryGetValue(target, out var t) ? t : target, method, args));
        }

        protected void Call(object[] args)
        {
            foreach (var (target, method, fixedArgs) in persistent.ToList())
            {
                if (!target) continue;
                var a = fixedArgs ?? (method.GetParameters().Length == 0 ? Array.Empty<object>() : args);
                try { method.Invoke(target, a); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
            }
            foreach (var d in listeners.ToList())
            {
                try { d.DynamicInvoke(args.Length == d.Method.GetParameters().Length ? args : Array.Empty<object>()); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke() => Call(Array.Empty<object>());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// UnityEvent&lt;T0&gt; here has Invoke but no AddListener or RemoveListener, unlike
        /// Unity's UnityEvent&lt;T0&gt;, which takes UnityAction&lt;T0&gt; listeners through both;
        /// so only persistent listeners can be given to it from outside.
        /// </summary>
        public void Invoke(T0 arg0) => Call(new object[] { arg0 });
    }
}
