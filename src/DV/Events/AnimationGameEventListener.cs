using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Animation GameEvent Listener")]
    public class AnimationGameEventListener : GameEventListener<AnimationEvent, AnimationGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<AnimationEvent> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, AnimationEvent payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload);
            }
        }
    }
}
