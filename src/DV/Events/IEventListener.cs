using System;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// A listener of one event asset on one GameObject; GameEventListener is the component that
    /// implements it.
    /// </summary>
    public interface IEventListener<TEvent, T>
    {
        /// <summary>
        /// The object the listener sits on; scopes find listeners by it.
        /// </summary>
        GameObject gameObject { get; }

        /// <summary>
        /// The event asset this listener receives.
        /// </summary>
        TEvent Event { get; }

        /// <summary>
        /// Binds the listener to an event asset and registers it there.
        /// </summary>
        void Listen(TEvent gameEvent);

        /// <summary>
        /// Adds a handler; it is dropped once its owner is destroyed.
        /// </summary>
        void AddHandler(UnityEngine.Object owner, Func<Context, T, bool> handler);

        /// <summary>
        /// Delivers a raise; true when a handler consumed it, so no further listener gets it.
        /// </summary>
        bool OnEventRaised(Context context, T payload);
    }
}
