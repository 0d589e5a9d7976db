/*
 * Listener component that forwards each TrackOrder it receives to its serialized UnityEvent, if
 * one is assigned.
 */
using UnityEngine;
using DV.Events;
using DV.Utils;

[AddComponentMenu("Audio/Track Order Listener")]
public class TrackOrderGameEventListener : GameEventListener<TrackOrder, TrackOrderGameEvent>
{
    public TrackOrderUnityEvent EventResponse;

    protected override void InvokeUnityEventResponse(Context context, TrackOrder payload)
    {
        EventResponse?.Invoke(payload);
    }
}
