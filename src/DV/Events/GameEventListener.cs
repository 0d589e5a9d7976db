using System;
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// The component that receives one event asset on its GameObject: AddListener puts it there and
    /// registers code handlers with it, or it is placed in a scene with its event set, and then
    /// answers with its inspector response (InvokeUnityEventResponse). While disabled, or while its
    /// object is inactive, it receives nothing.
    /// </summary>
    public abstract class GameEventListener<T, TEvent> : MonoBehaviour, IEventListener<GameEvent<T>, T>
        where TEvent : GameEvent<T>
    {
        /// <summary>
        /// The listeners of this type by the instance id of their GameObject, so the scopes that
        /// look at given objects find them without searching components.
        /// </summary>
        public static Dictionary<int, List<IEventListener<GameEvent<T>, T>>> MonoBehaviourCache = new Dictionary<int, List<IEventListener<GameEvent<T>, T>>>();

        /// <summary>
        /// The event this listener receives.
        /// </summary>
        public TEvent gameEvent;

        [NonSerialized]
        private readonly List<KeyValuePair<UnityEngine.Object, Func<Context, T, bool>>> handlers = new List<KeyValuePair<UnityEngine.Object, Func<Context, T, bool>>>();

        [NonSerialized]
        private TEvent registeredTo;

        [NonSerialized]
        private int registeredId;

        GameEvent<T> IEventListener<GameEvent<T>, T>.Event
        {
            get { return gameEvent; }
        }

        void IEventListener<GameEvent<T>, T>.Listen(GameEvent<T> toListen)
        {
            gameEvent = toListen as TEvent;
            if (gameEvent == null && toListen != null)
            {
                Debug.LogError(GetType().Name + " cannot listen to " + toListen.GetType().Name + ".", this);
            }
            register();
        }

        void IEventListener<GameEvent<T>, T>.AddHandler(UnityEngine.Object owner, Func<Context, T, bool> handler)
        {
            handlers.Add(new KeyValuePair<UnityEngine.Object, Func<Context, T, bool>>(owner, handler));
        }

        /// <summary>
        /// Calls the inspector response, then the handlers in the order they were added, until one
        /// returns true. A handler whose owner was destroyed is dropped; an exception in one is
        /// logged and the others still run.
        /// </summary>
        public bool OnEventRaised(Context context, T payload)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }

            try
            {
                InvokeUnityEventResponse(context, payload);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }

            var current = handlers.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                if (current[i].Key == null)
                {
                    handlers.Remove(current[i]);
                    continue;
                }
                try
                {
                    if (current[i].Value(context, payload))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e, current[i].Key);
                }
            }
            return false;
        }

        /// <summary>
        /// The inspector response of the concrete listener, called for each raise it receives.
        /// </summary>
        protected abstract void InvokeUnityEventResponse(Context context, T payload);

        /// <summary>
        /// A listener placed with its event set starts listening when first enabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            register();
        }

        /// <summary>
        /// Catches an event set after the component was enabled.
        /// </summary>
        protected virtual void Start()
        {
            register();
        }

        protected virtual void OnDestroy()
        {
            unregister();
            handlers.Clear();
        }

        private void register()
        {
            if (ReferenceEquals(registeredTo, gameEvent))
            {
                return;
            }
            unregister();
            if (gameEvent == null)
            {
                return;
            }
            registeredTo = gameEvent;
            registeredId = gameObject.GetInstanceID();
            registeredTo.Register(this, registeredId);
        }

        private void unregister()
        {
            if (!ReferenceEquals(registeredTo, null))
            {
                registeredTo.Unregister(this, registeredId);
                registeredTo = null;
            }
        }
    }
}
