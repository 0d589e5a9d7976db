using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Object GameEvent Listener")]
    public class ObjectGameEventListener : GameEventListener<UnityEngine.Object, ObjectGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<UnityEngine.Object> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, UnityEngine.Object payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload);
            }
        }
    }
}
