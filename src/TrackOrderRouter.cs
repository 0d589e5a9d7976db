/*
 * Receives timeline notifications and, for each active TrackOrderMarker, raises the music order
 * event and then the ambient order event. Both are raised every time, each with a default
 * EventScope, and other notifications are ignored.
 */
using UnityEngine;
using DV.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine.Playables;

public class TrackOrderRouter : MonoBehaviour, INotificationReceiver
{
    public TrackOrderGameEvent musicTrackOrderEvent;
    public TrackOrderGameEvent ambientTrackOrderEvent;

    public void OnNotify(Playable origin, INotification notification, System.Object context)
    {
        if (notification is TrackOrderMarker)
        {
            TrackOrderMarker order = notification as TrackOrderMarker;
            if (order != null && order.active)
            {
                musicTrackOrderEvent.Raise(this, default(EventScope), order.musicTrackOrder);
                ambientTrackOrderEvent.Raise(this, default(EventScope), order.ambientTrackOrder);
                
            }
        }
    }
}
