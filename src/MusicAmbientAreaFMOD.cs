/*
 * Sends the configured ambient and music events to two shared game events when the area is entered
 * or exited, ambient first. A null order event is skipped.
 */
using UnityEngine;

public class MusicAmbientAreaFMOD : MonoBehaviour
{
    #region INSPECTOR

    [Header("Inside")]
    public FMODEvent MusicEventEnter;
    public FMODEvent AmbientEventEnter;

    [Header("Outside")]
    public FMODEvent MusicEventExit;
    public FMODEvent AmbientEventExit;

    [Header("References")]
    public FMODGameEvent AmbientOrderEvent;
    public FMODGameEvent MusicOrderEvent;

    #endregion

    public void OnEnter()
    {
        AmbientOrderEvent?.Raise(this, AmbientEventEnter);
        MusicOrderEvent?.Raise(this, MusicEventEnter);
    }

    public void OnExit()
    {
        AmbientOrderEvent?.Raise(this, AmbientEventExit);
        MusicOrderEvent?.Raise(this, MusicEventExit);
    }
}
