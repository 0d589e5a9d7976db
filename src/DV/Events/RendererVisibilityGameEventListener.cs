using UnityEngine;
using UnityEngine.Events;

namespace DV.Events
{
    [AddComponentMenu("Game Events/Renderer Visibility GameEvent Listener")]
    public class RendererVisibilityGameEventListener : GameEventListener<RendererVisibility, RendererVisibilityGameEvent>
    {
        /// <summary>
        /// Unity Event to call when the Game Event is received.
        /// </summary>
        public UnityEvent<bool> EventResponse;

        /// <summary>
        /// Forwards the payload to the inspector event when one is assigned.
        /// </summary>
        protected override void InvokeUnityEventResponse(Context context, RendererVisibility payload)
        {
            if (EventResponse != null)
            {
                EventResponse.Invoke(payload.visible);
            }
        }

        /// <summary>
        /// The engine tells the components of a renderer's object when it comes into view; the
        /// listener raises its event for its own object.
        /// </summary>
        private void OnBecameVisible()
        {
            raiseForSelf(true);
        }

        private void OnBecameInvisible()
        {
            raiseForSelf(false);
        }

        private void raiseForSelf(bool visible)
        {
            if (gameEvent != null)
            {
                gameEvent.Raise(this, EventScope.Self, new RendererVisibility { visible = visible }, gameObject);
            }
        }
    }
}
