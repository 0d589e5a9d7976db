using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


/// <summary>
/// Attach this script to the object you wish to bind to a Track in a playable timeline.
/// Requires that this object be attached to the same GameObject that holds the playable timeline (has PlayableDirector component)
/// </summary>
[RequireComponent(typeof(PlayableDirector))]
public class TimelineBindingSetter : MonoBehaviour
{
    /// <summary>
    /// The name of the track that you wish this object to be bound to (ex: "CinemachineTrack", "AnimationTrack", etc.)
    /// </summary>
    public const string DefaultTrackName = "Cinemachine Track";

    /// <summary>
    /// Playback speed setting; nothing in this class reads it.
    /// </summary>
    public float playSpeed = 1;

}
