using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Void GameEvent Listener")]
    public class VoidGameEventListener : GameEventListener<Void, VoidGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent EventResponse;

        /// <summary>
        /// Calls the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, Void payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke();
            }
        }
    }
}
