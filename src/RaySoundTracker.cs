/*
 * Plays a looping sound while at least one LighthouseRay is reported visible, and stops it when
 * none are.
 */
using System;
using System.Collections.Generic;
using DV.Utils;
using FMODUnity;
using UnityEngine;

public class RaySoundTracker : GlobalBehaviour<RaySoundTracker>
{
    public EventReference sound;
    private List<LighthouseRay> VisibleRays;

    private FMODEventPlayer soundPlayer;
    
    protected override void Awake() {
        base.Awake();

        soundPlayer = this.gameObject.AddComponent<FMODEventPlayer>();
        VisibleRays = new List<LighthouseRay>();
    }

    /// <summary>
    /// The Contains check keeps each ray in the list once. Playback starts only if the sound is not
    /// already playing.
    /// </summary>
    public void AddVisible(LighthouseRay r){
        if(!VisibleRays.Contains(r)){
            VisibleRays.Add(r);
        }
        updateVisibility();
    }

    /// <summary>
    /// Stops the sound only when this removal empties the list and it is still playing.
    /// </summary>
    public void RemoveVisible(LighthouseRay r){
        if(VisibleRays.Contains(r)){
            VisibleRays.Remove(r);
        }
        updateVisibility();
    }

    private void updateVisibility(){
        if(VisibleRays.Count > 0 && !soundPlayer.isPlaying(sound)){
            soundPlayer.Play(sound);
        }else if(VisibleRays.Count == 0 && soundPlayer.isPlaying(sound)){
            soundPlayer.Stop(sound);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }
}
