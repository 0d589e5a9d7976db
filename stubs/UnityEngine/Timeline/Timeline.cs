// Stand-in for the engine's Timeline package (UnityEngine.Timeline), not available here: markers (assets
// placed at a time on a track), track assets holding their markers, and their attributes (the binding
// type a track resolves its bound object to). Markers are played by PlayableDirector from the markers
// and tracks the host gives it (TimelineStandIn.AddMarker, AddTrack).
using System;

namespace UnityEngine.Timeline
{
    /// <summary>A point in time on a timeline track (an asset).</summary>
    public abstract class Marker : ScriptableObject
    {
        [SerializeField] double m_Time;

        /// <summary>Where it sits on the timeline, in seconds.</summary>
        public double time
        {
            get => m_Time;
            set => m_Time = value;
        }
    }

    /// <summary>A track of a timeline (an asset).</summary>
    public abstract class TrackAsset : ScriptableObject
    {
        /// <summary>The markers placed on the track.</summary>
        internal readonly System.Collections.Generic.List<Marker> markers = new System.Collections.Generic.List<Marker>();
    }

    /// <summary>The type of object a track binds to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        internal readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    /// <summary>The style a marker is drawn with in the editor.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomStyleAttribute : Attribute
    {
        public CustomStyleAttribute(string ussStyle)
        {
        }
    }
}
