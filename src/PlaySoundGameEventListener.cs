using UnityEngine;
using DV.Events;

[AddComponentMenu("Audio/Play Sound Listener")]
public class PlaySoundGameEventListener : GameEventListener<PlaySound, PlaySoundGameEvent>
{
    /// <summary>
    /// Unity Event to call when the Game Event is received.
    /// </summary>
    public PlaySoundUnityEvent EventResponse;

    /// <summary>
    /// Forwards the PlaySound payload to the inspector event when one is assigned.
    /// </summary>
    protected override void InvokeUnityEventResponse(Context context, PlaySound payload) {
        if (EventResponse != null) {
            EventResponse.Invoke(payload);
        }
    }
}
