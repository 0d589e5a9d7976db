using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Harm2D GameEvent Listener")]
public class Harm2DGameEventListener : GameEventListener<Harm2D, Harm2DGameEvent>
{
    /// <summary>
    /// Unity Event to call when the Game Event is received.
    /// </summary>
    public Harm2DUnityEvent EventResponse;

    /// <summary>
    /// Forwards the Harm2D payload to the inspector event when one is assigned.
    /// </summary>
    protected override void InvokeUnityEventResponse(Context context, Harm2D payload) {
        if (EventResponse != null) {
            EventResponse.Invoke(payload);
        }
    }
}
