// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (the engine is not available here): the
// lifecycle messages as the engine sends them, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectValue;
        [NonSerialized] internal bool awoken, enabledActive, started;

        public GameObject gameObject => gameObjectValue;

        public Transform transform => gameObjectValue.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public override string name
        {
            get => gameObjectValue != null ? gameObjectValue.name : base.name;
            set { if (gameObjectValue != null) gameObjectValue.name = value; else base.name = value; }
        }

        internal virtual bool EnabledFlag => true;

        /// <summary>Awake once, then OnEnable when enabled; the engine then calls Start before the first update.</summary>
        internal void OnBecameActive()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Messages.Send(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (EnabledFlag && !enabledActive)
            {
                enabledActive = true;
                EngineStandIn.Register(this);
                Messages.Send(this, "OnEnable");
            }
        }

        internal void OnBecameInactive()
        {
            if (enabledActive)
            {
                enabledActive = false;
                Messages.Send(this, "OnDisable");
            }
            if (this is MonoBehaviour mb) EngineStandIn.StopCoroutines(mb);
        }

        internal void Destroyed()
        {
            if (destroyed) return;
            if (awoken) Messages.Send(this, "OnDestroy");
            destroyed = true;
            if (this is MonoBehaviour mb) { EngineStandIn.StopCoroutines(mb); EngineStandIn.CancelInvokes(mb); }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();


        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        internal override bool EnabledFlag => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObjectValue == null || !awoken || !gameObject.activeInHierarchy || destroyed) return;
                if (value && !enabledActive)
                {
                    enabledActive = true;
                    EngineStandIn.Register(this);
                    Messages.Send(this, "OnEnable");
                }
                else if (!value && enabledActive)
                {
                    enabledActive = false;
                    Messages.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => !destroyed && m_Enabled && enabledActive && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineStandIn.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }

        public void StopAllCoroutines() => EngineStandIn.StopCoroutines(this);

        public void Invoke(string methodName, float time) => EngineStandIn.AddInvoke(this, methodName, time);
    }
}
