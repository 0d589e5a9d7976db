// Stand-in for UnityEngine.ScriptableObject (the engine is not available here): assets made with
// CreateInstance get Awake and OnEnable, and OnDisable/OnDestroy when destroyed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each created instance is kept in a list until Destroyed, and the flag makes a repeated
    /// Destroyed send nothing.
    /// </summary>
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.InitFields(so);
            so.Created();
            return so;
        }

        internal void Created()
        {
            all.Add(this);
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal void Destroyed()
        {
            if (destroyed) return;
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            destroyed = true;
            all.Remove(this);
        }
    }
}
