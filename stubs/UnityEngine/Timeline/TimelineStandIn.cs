// Host side of the Timeline stand-in (the engine's Timeline package is not available here): what a
// timeline asset would give its director, its length, its tracks with the objects they are bound to,
// and its markers.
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

        /// <summary>Places a marker (at marker.time) on a track.</summary>
        public static void AddMarker(TrackAsset track, Marker marker) => track.markers.Add(marker);

        /// <summary>
        /// Puts a track in the director's timeline, bound to `binding` as the track's binding field holds
        /// it: an object of the track's TrackBindingType as given, else that component of the given
        /// GameObject (or of the given component's object), else nothing. When the playing time reaches
        /// one of its markers, the INotificationReceiver components of the bound object get it.
        /// </summary>
        public static void AddTrack(PlayableDirector director, TrackAsset track, Object binding)
        {
            var attribute = (TrackBindingTypeAttribute)System.Attribute.GetCustomAttribute(track.GetType(), typeof(TrackBindingTypeAttribute));
            if (attribute != null && binding != null && !attribute.type.IsInstanceOfType(binding))
            {
                GameObject go = binding is GameObject g ? g : binding is Component c ? c.gameObject : null;
                binding = go != null && typeof(Component).IsAssignableFrom(attribute.type) ? go.GetComponent(attribute.type) : null;
            }
            director.tracks.Add((track, binding));
        }
    }
}
