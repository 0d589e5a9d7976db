using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Player Dead/Player Dead GameEvent Listener")]
public class PlayerDeadGameEventListener : GameEventListener<PlayerDead, PlayerDeadGameEvent>
{
    /// <summary>
    /// Unity Event to call when the Game Event is received.
    /// </summary>
    public PlayerDeadUnityEvent EventResponse;

    /// <summary>
    /// Forwards the PlayerDead payload to the inspector event when one is assigned.
    /// </summary>
    protected override void InvokeUnityEventResponse(Context context, PlayerDead payload) {
        if (EventResponse != null) {
            EventResponse.Invoke(payload);
        }
    }
}
