/*
 * Asset describing how a clip plays as a section: where playback starts, where the loop restarts
 * and ends, and whether a tail plays after the loop with optional fades. The properties turn unset
 * custom values into defaults.
 */
using NaughtyAttributes;
using UnityEngine;

public class ClipSection : ScriptableObject
{
    public AudioClip clip;

    //Clip Start

    [Space]
    public bool customStart = false;

    [ShowIf(nameof(customStart))]
    public int customStartSample = 0;
    /// <summary>
    /// Without a custom start, playback begins at sample 0.
    /// </summary>
    public int startSample
    {
        get
        {
            if (!customStart) return 0;
            return customStartSample;
        }
    }

    //Loop Start

    [Header("Loop Start")]
    public bool customLoopStart = false;

    [ShowIf(nameof(customLoopStart))]
    public int customLoopStartSample = 0;

    /// <summary>
    /// Without its own value, the loop restarts at the playback start, which may itself be 0.
    /// </summary>
    public int startLoopSample
    {
        get
        {
            if (!customLoopStart) return startSample;
            return customLoopStartSample;
        }
    }

    public bool fadeOnLoopStart = false;
    [ShowIf(nameof(fadeOnLoopStart))]
    public float fadeOnLoopStartDuration = 2;

    //Loop End

    [Header("Loop End")]
    public bool customEnd = false;

    [ShowIf(nameof(customEnd))]
    public int customEndSample = 0;
    /// <summary>
    /// Defaults to the clip's last sample index (samples − 1), or 0 when no clip is set.
    /// </summary>
    public int endSample
    {
        get
        {
            if (!customEnd)
            {
                if (clip == null) return 0;
                return clip.samples - 1;
            }
            return customEndSample;
        }
    }

    //Loop Tail
    [Header("Loop Tail")]

    [ShowIf(nameof(customEnd))]
    public bool stopLoopTail = true;
    /// <summary>
    /// A tail only exists with a custom end and stopLoopTail turned off.
    /// </summary>
    public bool HasTail { get { return customEnd && !stopLoopTail; } }

    [ShowIf(nameof(HasTail))]
    public bool fadeLoopTail = false;

    /// <summary>
    /// Only shown when a tail exists and fading is turned on.
    /// </summary>
    [ShowIf(EConditionOperator.And, nameof(fadeLoopTail), nameof(HasTail))]
    public float fadeLoopTailDuration = 2;
}
