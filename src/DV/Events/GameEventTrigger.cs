using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// A component that raises its event with the payload, scope and target set on it when Trigger
    /// is called (from code or an inspector event).
    /// </summary>
    public class GameEventTrigger<T, TEvent> : MonoBehaviour
        where TEvent : GameEvent<T>
    {
        public TEvent gameEvent;

        public T payload;

        public EventScope scope;

        /// <summary>
        /// Optional object the raise is aimed at; see EventScope.
        /// </summary>
        public GameObject target;

        public void Trigger()
        {
            if (gameEvent == null)
            {
                Debug.LogWarning(name + " has no event to trigger.", this);
                return;
            }
            gameEvent.Raise(this, scope, payload, target);
        }
    }
}
