/*
 * Raises the music and ambient FMODGameEvents with their configured events, skipping either raise
 * when its game event is unset.
 */
using UnityEngine;

using DV.Events;

public class FMODTracksTrigger:MonoBehaviour
{
    public FMODGameEvent AmbientOrderEvent;
    public FMODGameEvent MusicOrderEvent;

    [Space]
    public FMODEvent Music;
    public FMODEvent Ambient;
    


    public void Trigger() {
        MusicOrderEvent?.Raise(this, default(EventScope), Music, null);
        AmbientOrderEvent?.Raise(this, default(EventScope), Ambient, null);
    }
}
