using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Scriptable Object GameEvent Listener")]
    public class ScriptableObjectGameEventListener : GameEventListener<ScriptableObject, ScriptableObjectGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<ScriptableObject> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, ScriptableObject payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload);
            }
        }
    }
}
