// Stand-in for the engine's Playables (UnityEngine.Playables), not available here: PlayableDirector plays
// a timeline whose length the host sets: its time advances with the game's scaled time while playing,
// the markers the host placed (TimelineStandIn.AddMarker, on their own or on tracks given with
// TimelineStandIn.AddTrack) notify the INotificationReceiver components of their bound object when the
// time passes them, and at the end it stops (raising stopped), holds or loops as extrapolationMode says.
// Nothing else of the timeline (clips, animation) is played.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    /// <summary>What the director does at the end of the timeline.</summary>
    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    /// <summary>A node of the playable graph; here only the origin passed to notification receivers.</summary>
    public struct Playable
    {
    }

    /// <summary>The graph a director plays; its resolver is the director's table of exposed references.</summary>
    public struct PlayableGraph
    {
        internal PlayableDirector director;

        public IExposedPropertyTable GetResolver() => director;
    }

    /// <summary>A message sent from a timeline to receivers.</summary>
    public interface INotification
    {
        PropertyName id { get; }
    }

    /// <summary>A component that receives the timeline's notifications (markers).</summary>
    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        [SerializeField] DirectorWrapMode m_ExtrapolationMode = DirectorWrapMode.None;

        double m_Time;
        PlayState m_State = PlayState.Paused;
        internal double durationValue = 10.0;
        internal readonly List<(Marker marker, Object boundTo)> markers = new List<(Marker, Object)>();
        internal readonly List<(TrackAsset track, Object binding)> tracks = new List<(TrackAsset, Object)>();
        readonly HashSet<Marker> notified = new HashSet<Marker>();
        readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();

        /// <summary>Raised by Stop, and when the timeline reaches its end with extrapolationMode None.</summary>
        public event Action<PlayableDirector> stopped;

        public PlayState state => m_State;

        public double time
        {
            get => m_Time;
            set
            {
                // A jump passes over the markers before the new time without sending them.
                m_Time = value;
                notified.Clear();
                foreach (var (marker, _) in AllMarkers())
                    if (marker != null && marker.time < value) notified.Add(marker);
            }
        }

        public DirectorWrapMode extrapolationMode
        {
            get => m_ExtrapolationMode;
            set => m_ExtrapolationMode = value;
        }

        public PlayableGraph playableGraph => new PlayableGraph { director = this };

        /// <summary>Plays from the current time (from the start after Stop).</summary>
        public void Play()
        {
            if (m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
            Notify();
        }

        /// <summary>Holds the current time.</summary>
        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
        }

        /// <summary>Stops and goes back to the start.</summary>
        public void Stop()
        {
            m_State = PlayState.Paused;
            m_Time = 0.0;
            notified.Clear();
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (m_State != PlayState.Playing) return;
            m_Time += Time.deltaTime;
            if (m_Time < durationValue)
            {
                Notify();
                return;
            }
            switch (m_ExtrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    double over = m_Time - durationValue;
                    m_Time = durationValue;
                    Notify();
                    if (m_State != PlayState.Playing) break;
                    m_Time = durationValue > 0.0 ? over % durationValue : 0.0;
                    notified.Clear();
                    Notify();
                    break;
                case DirectorWrapMode.Hold:
                    m_Time = durationValue;
                    Notify();
                    break;
                default:
                    m_Time = durationValue;
                    Notify();
                    if (m_State == PlayState.Playing) Stop();
                    break;
            }
        }

        /// <summary>Sends each marker the time has reached (once per pass) to the receivers of its bound object.</summary>
        void Notify()
        {
            foreach (var (marker, target) in AllMarkers())
            {
                if (marker == null || marker.time > m_Time + 1e-9 || notified.Contains(marker)) continue;
                notified.Add(marker);
                if (!(marker is INotification notification)) continue;
                if (target == null) continue;
                foreach (var receiver in target.GetComponents<INotificationReceiver>())
                {
                    try
                    {
                        receiver.OnNotify(default(Playable), notification, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, receiver as Object);
                    }
                }
                if (m_State != PlayState.Playing) break;
            }
        }

        /// <summary>
        /// Each marker with the object it notifies: a marker placed alone, its bound object (none: the
        /// director's); a marker on a track, the track's binding (a track without one notifies nothing).
        /// </summary>
        List<(Marker marker, GameObject target)> AllMarkers()
        {
            var all = new List<(Marker, GameObject)>();
            foreach (var (marker, boundTo) in markers)
                all.Add((marker, boundTo is GameObject go ? go : boundTo is Component c ? c.gameObject : gameObject));
            foreach (var (track, binding) in tracks)
                foreach (var marker in track.markers)
                    all.Add((marker, binding is GameObject go ? go : binding is Component c ? c.gameObject : null));
            return all;
        }

        public void SetReferenceValue(PropertyName id, Object value) => references[id] = value;

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = references.TryGetValue(id, out var value);
            return value;
        }
    }
}
