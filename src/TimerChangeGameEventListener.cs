/*
 * Listener component for TimerChangeGameEvent that forwards each payload it receives to a
 * serialized UnityEvent, and does nothing when none is assigned.
 */
using UnityEngine;
using DV.Events;
using DV.Utils;

[AddComponentMenu("Game Events/Scene Load/Scene Load GameEvent Listener")]
public class TimerChangeGameEventListener : GameEventListener<TimerChange, TimerChangeGameEvent>
{
    public TimerChangeUnityEvent EventResponse;

    protected override void InvokeUnityEventResponse(Context context, TimerChange payload)
    {
        EventResponse?.Invoke(payload);
    }
}
