using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/GameObject GameEvent Listener")]
    public class GameObjectGameEventListener : GameEventListener<GameObject, GameObjectGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<GameObject> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, GameObject payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload);
            }
        }
    }
}
