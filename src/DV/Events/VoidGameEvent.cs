using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying nothing; adds VoidGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Void Event", fileName = "New Void Event")]
    public class VoidGameEvent : GameEvent<Void>
    {
        protected override IEventListener<GameEvent<Void>, Void> addComponentTo(GameObject go)
        {
            return go.AddComponent<VoidGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<Void>, Void>>> getComponentCache()
        {
            return GameEventListener<Void, VoidGameEvent>.MonoBehaviourCache;
        }

        /// <summary>
        /// Raises the event to the listeners that the scope reaches from target (see EventScope);
        /// the target may be null.
        /// </summary>
        public void Raise(MonoBehaviour sender, EventScope scope, GameObject target)
        {
            base.Raise(sender, scope, default(Void), target);
        }

        /// <summary>
        /// Raises the event aimed at target after delay seconds of game time, even if the sender is
        /// destroyed meanwhile.
        /// </summary>
        public void RaiseDelayed(MonoBehaviour sender, EventScope scope, GameObject target, float delay)
        {
            base.RaiseDelayed(sender, scope, default(Void), delay, target);
        }
    }
}
