using UnityEngine;
using DV.Events;

[AddComponentMenu("FMOD/FMOD Event Listener")]
public class FMODGameEventListener : GameEventListener<FMODEvent, FMODGameEvent>
{
    /// <summary>
    /// Unity Event to call when the Game Event is received.
    /// </summary>
    public FMODUnityEvent EventResponse;

    /// <summary>
    /// Forwards the payload to the inspector event when it is set.
    /// </summary>
    protected override void InvokeUnityEventResponse(Context context, FMODEvent payload) {
        if (EventResponse != null) {
            EventResponse.Invoke(payload);
        }
    }
}
