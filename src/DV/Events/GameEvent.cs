using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DV.Events
{
    /// <summary>
    /// An event asset carrying a payload of type T. Code listens with AddListener, which puts the
    /// event's listener component (a GameEventListener) on the listening object; listener components
    /// placed in a scene listen to the event they are given. Raise hands the payload to the listeners
    /// that its EventScope reaches, one after the other, until a handler returns true (consumed).
    /// </summary>
    public abstract class GameEvent<T> : ScriptableObject
    {
        /// <summary>
        /// Name of the object kept across scene loads, as the engine names it.
        /// </summary>
        private const string DontDestroyOnLoadScene = "DontDestroyOnLoad";

        /// <summary>
        /// Every listener of this asset, in the order they started listening. The component cache
        /// holds the same listeners by object, for the scopes that look at given objects.
        /// </summary>
        [NonSerialized]
        private readonly List<IEventListener<GameEvent<T>, T>> listeners = new List<IEventListener<GameEvent<T>, T>>();

        /// <summary>
        /// Adds this event's listener component to the object; each event type has its own.
        /// </summary>
        protected abstract IEventListener<GameEvent<T>, T> addComponentTo(GameObject go);

        /// <summary>
        /// The listener components of this event type, by the instance id of the GameObject they sit
        /// on (GameEventListener.MonoBehaviourCache).
        /// </summary>
        public abstract Dictionary<int, List<IEventListener<GameEvent<T>, T>>> getComponentCache();

        /// <summary>
        /// Calls the handler for each raise that reaches the owner object, for as long as the object
        /// lives. The object keeps one listener component per event asset, which is returned.
        /// </summary>
        public IEventListener<GameEvent<T>, T> AddListener(GameObject owner, Func<Context, T, bool> handler)
        {
            return addHandler(owner, owner, handler);
        }

        /// <summary>
        /// Calls the handler for each raise that reaches the owner's object, until the owner is
        /// destroyed (a disabled owner still receives).
        /// </summary>
        public IEventListener<GameEvent<T>, T> AddListener(MonoBehaviour owner, Func<Context, T, bool> handler)
        {
            return addHandler(owner != null ? owner.gameObject : null, owner, handler);
        }

        private IEventListener<GameEvent<T>, T> addHandler(GameObject go, UnityEngine.Object owner, Func<Context, T, bool> handler)
        {
            if (go == null)
            {
                Debug.LogError("Cannot listen to " + name + " without an owner object.", this);
                return null;
            }

            IEventListener<GameEvent<T>, T> listener = listenerOn(go);
            if (listener == null)
            {
                listener = addComponentTo(go);
                listener.Listen(this);
            }
            if (handler != null)
            {
                listener.AddHandler(owner, handler);
            }
            return listener;
        }

        /// <summary>
        /// The object's listener of this asset: registered ones from the cache, else one that is
        /// set to this asset but not listening yet (a copy made by Instantiate whose object has not
        /// been enabled), which then starts listening.
        /// </summary>
        private IEventListener<GameEvent<T>, T> listenerOn(GameObject go)
        {
            if (getComponentCache().TryGetValue(go.GetInstanceID(), out var onObject))
            {
                for (int i = 0; i < onObject.Count; i++)
                {
                    if (ReferenceEquals(onObject[i].Event, this) && isAlive(onObject[i]))
                    {
                        return onObject[i];
                    }
                }
            }

            IEventListener<GameEvent<T>, T>[] components = go.GetComponents<IEventListener<GameEvent<T>, T>>();
            for (int i = 0; i < components.Length; i++)
            {
                if (ReferenceEquals(components[i].Event, this))
                {
                    components[i].Listen(this);
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Raises the event to the listeners that the scope reaches from the target (see
        /// EventScope); the target may be null.
        /// </summary>
        public void Raise(MonoBehaviour sender, EventScope scope = EventScope.Global, T payload = default, GameObject target = null)
        {
            Deliver(new Context(sender, scope, target), payload);
        }

        /// <summary>
        /// Raises the event to every listener.
        /// </summary>
        public void Raise(MonoBehaviour sender, T payload)
        {
            Deliver(new Context(sender, EventScope.Global, null), payload);
        }

        /// <summary>
        /// Raises the event to every listener after delay seconds of game time, even if the sender is
        /// destroyed meanwhile.
        /// </summary>
        public void RaiseDelayed(MonoBehaviour sender, T payload, float delay)
        {
            RaiseDelayed(new Context(sender, EventScope.Global, null), payload, delay);
        }

        /// <summary>
        /// Raises the event after delay seconds of game time, even if the sender is destroyed
        /// meanwhile.
        /// </summary>
        public void RaiseDelayed(MonoBehaviour sender, EventScope scope, T payload, float delay, GameObject target = null)
        {
            RaiseDelayed(new Context(sender, scope, target), payload, delay);
        }

        /// <summary>
        /// The asset cannot run coroutines, so the wait runs on the events' own runner object, which
        /// outlives senders and scene loads.
        /// </summary>
        protected void RaiseDelayed(Context context, T payload, float delay)
        {
            DelayedRaiseRunner.Schedule(delay, () =>
            {
                // An event asset destroyed during the wait raises nothing.
                if (this != null)
                {
                    Deliver(context, payload);
                }
            });
        }

        /// <summary>
        /// Hands the payload to the reached listeners in turn; a listener whose handler consumed it
        /// ends the delivery.
        /// </summary>
        protected void Deliver(Context context, T payload)
        {
            List<IEventListener<GameEvent<T>, T>> reached = reachedBy(context);
            for (int i = 0; i < reached.Count; i++)
            {
                if (reached[i].OnEventRaised(context, payload))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Called by a listener when it starts listening to this asset.
        /// </summary>
        internal void Register(IEventListener<GameEvent<T>, T> listener, int objectId)
        {
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }

            Dictionary<int, List<IEventListener<GameEvent<T>, T>>> cache = getComponentCache();
            if (!cache.TryGetValue(objectId, out var onObject))
            {
                onObject = new List<IEventListener<GameEvent<T>, T>>(1);
                cache[objectId] = onObject;
            }
            if (!onObject.Contains(listener))
            {
                onObject.Add(listener);
            }
        }

        /// <summary>
        /// Called by a listener when it stops listening to this asset (it was destroyed or given
        /// another event).
        /// </summary>
        internal void Unregister(IEventListener<GameEvent<T>, T> listener, int objectId)
        {
            listeners.Remove(listener);

            Dictionary<int, List<IEventListener<GameEvent<T>, T>>> cache = getComponentCache();
            if (cache.TryGetValue(objectId, out var onObject))
            {
                onObject.Remove(listener);
                if (onObject.Count == 0)
                {
                    cache.Remove(objectId);
                }
            }
        }

        private static bool isAlive(IEventListener<GameEvent<T>, T> listener)
        {
            // Listeners are components: a destroyed one compares equal to null.
            return listener is UnityEngine.Object o ? o != null : listener != null;
        }

        private static bool isObjectScope(EventScope scope)
        {
            switch (scope)
            {
                case EventScope.Self:
                case EventScope.SelfOnly:
                case EventScope.Object:
                case EventScope.ParentToChildren:
                case EventScope.Containee:
                case EventScope.CHAPTER:
                case EventScope.Local:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The listeners a raise reaches, in delivery order: by registration for the wide scopes,
        /// nearest object first for the object scopes.
        /// </summary>
        private List<IEventListener<GameEvent<T>, T>> reachedBy(Context context)
        {
            var reached = new List<IEventListener<GameEvent<T>, T>>();

            listeners.RemoveAll(l => !isAlive(l));

            if (isObjectScope(context.scope) && context.target != null)
            {
                Transform target = context.target.transform;
                switch (context.scope)
                {
                    case EventScope.ParentToChildren:
                        addSubtree(target, reached);
                        break;
                    case EventScope.Containee:
                    case EventScope.CHAPTER:
                        for (Transform t = target; t != null; t = t.parent)
                        {
                            addOn(t.gameObject, reached);
                        }
                        break;
                    case EventScope.Local:
                        addSubtree(target.root, reached);
                        break;
                    default:
                        addOn(context.target, reached);
                        break;
                }
                return reached;
            }

            GameObject origin = context.target != null ? context.target : (context.sender != null ? context.sender.gameObject : null);
            if (context.scope == EventScope.Scene && origin != null)
            {
                Scene scene = origin.scene;
                bool originKept = scene.name == DontDestroyOnLoadScene;
                Scene active = SceneManager.GetActiveScene();
                for (int i = 0; i < listeners.Count; i++)
                {
                    Scene at = listeners[i].gameObject.scene;
                    if (at == scene || at.name == DontDestroyOnLoadScene || (originKept && at == active))
                    {
                        reached.Add(listeners[i]);
                    }
                }
                return reached;
            }

            reached.AddRange(listeners);
            return reached;
        }

        /// <summary>
        /// This asset's listeners on the object, looked up in the component cache.
        /// </summary>
        private void addOn(GameObject go, List<IEventListener<GameEvent<T>, T>> reached)
        {
            if (!getComponentCache().TryGetValue(go.GetInstanceID(), out var onObject))
            {
                return;
            }
            for (int i = 0; i < onObject.Count; i++)
            {
                if (ReferenceEquals(onObject[i].Event, this) && isAlive(onObject[i]))
                {
                    reached.Add(onObject[i]);
                }
            }
        }

        private void addSubtree(Transform root, List<IEventListener<GameEvent<T>, T>> reached)
        {
            addOn(root.gameObject, reached);
            for (int i = 0; i < root.childCount; i++)
            {
                addSubtree(root.GetChild(i), reached);
            }
        }
    }
}
