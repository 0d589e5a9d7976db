/*
 * Serializable audio command that names an action on a track plus the parameters that action uses,
 * and the game event asset that broadcasts it. The ShowIf attributes read the three properties, so
 * the Inspector shows the new clip only for NewClip, the fade time only for Fade and the volume
 * for Fade or SetVolume. AllowNesting lets those attributes work inside this nested struct.
 */
using DV.Events;
using DV.Utils;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct TrackOrder
{
    /// <summary>
    /// Mute is -1 and UnMute 1; a default-constructed order holds None (0).
    /// </summary>
    public enum Action
    {
        None = 0,
        Mute = -1,
        UnMute = 1,
        Fade = 2,
        NewClip = 3,
        SetVolume = 4,
        Silence = 5,
    }

    public Action action;

    [AllowNesting, ShowIf(nameof(IsNewClip))]
    public ClipOrder newClip;

    [AllowNesting, ShowIf(nameof(IsFade))]
    public float fadeTime;

    [AllowNesting, ShowIf(nameof(UsesVolumeParameter))]
    public float volume;

    public bool UsesVolumeParameter
    {
        get
        {
            return action == Action.Fade || action == Action.SetVolume;
        }
    }

    public bool IsNewClip
    {
        get
        {
            return action == Action.NewClip;
        }
    }

    public bool IsFade
    {
        get
        {
            return action == Action.Fade;
        }
    }
}

[CreateAssetMenu(fileName = "New Track Order Event", menuName = "Audio/Track Order Event")]
[System.Serializable]
public class TrackOrderGameEvent : GameEvent<TrackOrder>
{
    protected override IEventListener<GameEvent<TrackOrder>, TrackOrder> addComponentTo(GameObject go)
    {
        return go.AddComponent<TrackOrderGameEventListener>();
    }

    public override Dictionary<int, List<IEventListener<GameEvent<TrackOrder>, TrackOrder>>> getComponentCache()
    {
        return GameEventListener<TrackOrder, TrackOrderGameEvent>.MonoBehaviourCache;
    }
}
