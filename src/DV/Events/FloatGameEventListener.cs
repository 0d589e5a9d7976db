using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Float GameEvent Listener")]
    public class FloatGameEventListener : GameEventListener<float, FloatGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<float> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, float payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload);
            }
        }
    }
}
