// Host side of the Timeline stand-in (the engine's Timeline package is not available here): what a
// timeline asset would give its director, its length and its markers with the objects their tracks
// are bound to.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public static class TimelineStandIn
    {
        /// <summary>The length of the director's timeline, in seconds.</summary>
        public static void SetDuration(PlayableDirector director, double seconds) => director.durationValue = seconds;

        /// <summary>
        /// Places a marker (at marker.time) on a track bound to `boundTo` (a GameObject or a component of one;
        /// null: the director's own object). When the playing time reaches it, each INotificationReceiver
        /// component of that object gets OnNotify(origin, marker, null), if the marker is an INotification.
        /// </summary>
        public static void AddMarker(PlayableDirector director, Marker marker, Object boundTo) => director.markers.Add((marker, boundTo));
    }
}
