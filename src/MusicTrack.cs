/*
 * Plays sectioned music through a mixer group, driven by TrackOrder game events. Two sources take
 * turns as main, so a new clip can fade in on one while the other fades out; a third source plays
 * the tail of a section past its loop point. Update loops manually: once the main source passes
 * the section's endSample or stops, it jumps back to startLoopSample. Track volume and muting are
 * handled separately, as decibels on an exposed mixer parameter, with those fades kept in
 * mixerCoroutines and per-source fades in sourcesCoroutines.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using NaughtyAttributes;

/// <summary>
/// Tells PlayNewMusic which ClipSection to play, where and how loud to start it, and how to hand
/// over from the clip already playing.
/// </summary>
[System.Serializable]
public class ClipOrder {
    public ClipSection section;

    [Tooltip("Starts the clip on a custom time instead of the defined on the clip Section")]
    [Space]
    public bool specificStartTime;
    [AllowNesting]
    [ShowIf("specificStartTime")]
    public int startSample;

    [Tooltip("Starts the clip with and specific volume instead of the one already set")]
    [Space]
    public bool specificVolume;
    
    [Tooltip("Keep playing if it is already playing")]
    [Space]
    public bool tryKeepPlaying = true;
    
    [Tooltip("Fades In the new Clip")]
    [Space]
    public bool fadeIn = true;
    [AllowNesting]
    [ShowIf("fadeIn")] public float fadeTime = 1f;

    [Tooltip("Fades Out the Previous Clip")]
    [Space]
    public bool fadeOutCurrent = true;
    [AllowNesting]
    [ShowIf("fadeOutCurrent")] public float fadeOutTime = 1f;
    
    [AllowNesting]
    [ShowIf("specificVolume")] public float startVolume = 1f;
}

public class MusicTrack : MonoBehaviour {

    public AudioMixerGroup mixerGroup;
    public TrackOrderGameEvent actionEvent;

    public string volumeParamName = "volume";

    protected AudioSource audioSource1;
    protected AudioSource audioSource2;
    protected AudioSource audioSourceExit;
    protected AudioSource mainAudioSource;
    /// <summary>
    /// Whichever of the two looping sources is not main; the exit source is never main.
    /// </summary>
    protected AudioSource secondaryAudioSource => (mainAudioSource == audioSource1) ? audioSource2 : audioSource1;

    /// <summary>
    /// Null means nothing to loop, and Update does nothing.
    /// </summary>
    protected ClipSection currentClipSection;

    List<Coroutine> sourcesCoroutines = new List<Coroutine>();
    List<Coroutine> mixerCoroutines = new List<Coroutine>();

    private void Awake() {
        // All three sources start silent and route to mixerGroup; playback and fades raise their
        // volume later.
        audioSource1 = gameObject.AddComponent<AudioSource>();
        audioSource1.playOnAwake = false;
        audioSource1.outputAudioMixerGroup = mixerGroup;
        audioSource1.volume = 0f;

        audioSource2 = gameObject.AddComponent<AudioSource>();
        audioSource2.playOnAwake = false;
        audioSource2.outputAudioMixerGroup = mixerGroup;
        audioSource2.volume = 0f;

        audioSourceExit = gameObject.AddComponent<AudioSource>();
        audioSourceExit.loop = false;
        audioSourceExit.playOnAwake = false;
        audioSourceExit.outputAudioMixerGroup = mixerGroup;
        audioSourceExit.volume = 0f;

        mainAudioSource = audioSource1;

        // The event is subscribed in Awake, so actionEvent must already be assigned by then.
        actionEvent.AddListener(gameObject, trackAction);
    }

    bool trackAction(Context ctx, TrackOrder order) {
        // Action values not listed here are ignored.
        switch (order.action) {
            case TrackOrder.Action.Fade:
                FadeOrder(order.volume, order.fadeTime); 
                break;
            case TrackOrder.Action.Mute:
                Mute(); 
                break;
            case TrackOrder.Action.UnMute:
                Unmute(); 
                break;
            case TrackOrder.Action.Silence:
                Silence();
                break;
            case TrackOrder.Action.NewClip:
                PlayNewMusic(order.newClip);
                break;
            case TrackOrder.Action.SetVolume:
                SetVolume(order.volume);
                break;
        }

        return false;
    }

    void FadeOrder(float destinationVolume, float fadeTime) {
        // Only the mixer parameter moves; currentVolume keeps its previous value.
        muted = false;
        stopCoroutines(mixerCoroutines);
        var tempCoroutine = StartCoroutine(MixerFade(() => destinationVolume, fadeTime));
        mixerCoroutines.Add(tempCoroutine);
    }

    void Update() {
        // Returns while the main source plays inside the section; otherwise, whether it passed
        // endSample or stopped, the section restarts from its loop point.
        if (currentClipSection == null || (mainAudioSource.isPlaying && mainAudioSource.timeSamples < currentClipSection.endSample))
            return;

        // This is where playback went past endSample; the exit source continues the clip from
        // here, so the tail plays out over the restarted loop.
        int lastSample = mainAudioSource.timeSamples;
        mainAudioSource.timeSamples = currentClipSection.startLoopSample;
        mainAudioSource.Play();

        if (currentClipSection.fadeOnLoopStart) {
            mainAudioSource.volume = 0;
            sourcesCoroutines.Add(StartCoroutine(VolumeFade(mainAudioSource, 1f, currentClipSection.fadeOnLoopStartDuration)));
        }

        // The exit source is stopped and silenced on each loop, so a tail from the previous pass
        // never overlaps a new one.
        audioSourceExit.Stop();
        audioSourceExit.volume = 0;

        // A tail is played only for a section with customEnd and without stopLoopTail.
        if (!currentClipSection.customEnd || currentClipSection.stopLoopTail)
            return;

        audioSourceExit.clip = mainAudioSource.clip;
        audioSourceExit.timeSamples = lastSample;
        audioSourceExit.volume = 1f;
        audioSourceExit.Play();

        if (currentClipSection.fadeLoopTail) {
            sourcesCoroutines.Add(StartCoroutine(VolumeFade(audioSourceExit, 0f, currentClipSection.fadeLoopTailDuration)));
        }
    }

    /// <summary>
    /// Linear track volume from 0 to 1, kept while muted and restored by Unmute.
    /// </summary>
    float currentVolume = 1f;

    /// <summary> Triggers Volume Fadings on both sources </summary>
    public void SetVolume (float volume) {
        // Stops mixer fades, unmutes for any positive value, clamps to 0–1 and writes decibels
        // unless still muted. Example: SetVolume(0) while muted stays muted and stores 0.
        stopCoroutines(mixerCoroutines);

        if (volume > 0f && muted)
            Unmute();

        currentVolume = Mathf.Clamp(volume, 0f, 1f);
        if (!muted) {
            mixerGroup.audioMixer.SetFloat(volumeParamName, scaledVolume(currentVolume));
        }
    }

    float scaledVolume (float vol) {
        // Converts linear gain to decibels, with zero or less mapped to -80 dB. Example: 0.5 gives
        // 20·log10(0.5), about -6.0.
        return (vol <= 0) ? -80f : Mathf.Log10(vol) * 20;
    }

    void stopCoroutines (List<Coroutine> list) {
        for (int i = list.Count - 1; i >= 0; i--) {
            if (list[i] != null)
                StopCoroutine(list[i]);
        }
        list.Clear();
    }
    
    public void Silence () {
        // The section is cleared first, so Update does not restart a loop while the 2-second fades
        // run; each source stops when its fade ends.
        stopCoroutines(sourcesCoroutines);
        currentClipSection = null;

        sourcesCoroutines.Add(StartCoroutine(VolumeFade(audioSource1, 0, 2f, true)));
        sourcesCoroutines.Add(StartCoroutine(VolumeFade(audioSource2, 0, 2f, true)));
        sourcesCoroutines.Add(StartCoroutine(VolumeFade(audioSourceExit, 0, 2f, true)));
    }

    public void PlayNewMusic(ClipOrder order) {
            // A new section, an explicit start sample or tryKeepPlaying turned off switches to the
            // other source; otherwise only the volume and fade-in change.
            if (currentClipSection != order.section || order.specificStartTime || !order.tryKeepPlaying) {
                stopCoroutines(sourcesCoroutines);
            
                currentClipSection = order.section;

                // The new clip goes on the idle source; main is swapped to it only after the
                // fade-outs have captured the old main source.
                var newSource = secondaryAudioSource;
                // The incoming source is stopped before its clip and position are set, so it
                // starts clean at that sample.
                newSource.Stop();
                newSource.clip = currentClipSection.clip;
                newSource.timeSamples = order.specificStartTime ? order.startSample : currentClipSection.startSample;
                newSource.volume = 1f;

                if (order.specificVolume) {
                    // This changes the mixer track volume, so it affects both sources.
                    SetVolume(order.startVolume);
                }

                if (order.fadeIn) {
                    // A fade-in starts from 0 toward 1; without fadeIn the source stays at the
                    // full volume set just above.
                    newSource.volume = 0;
                    sourcesCoroutines.Add(StartCoroutine(VolumeFade(newSource, 1f, order.fadeTime)));
                }

                if (order.fadeOutCurrent) {
                    // Each fade keeps its own reference to the old source and stops it at the end,
                    // so swapping main afterwards does not redirect it.
                    sourcesCoroutines.Add(StartCoroutine(VolumeFade(mainAudioSource, 0f, order.fadeOutTime, true)));
                    sourcesCoroutines.Add(StartCoroutine(VolumeFade(audioSourceExit, 0f, order.fadeOutTime, true)));
                }
                else {
                    mainAudioSource.Stop();
                    audioSourceExit.Stop();
                }

                // Since main is still the old source, secondaryAudioSource returns newSource here.
                mainAudioSource = secondaryAudioSource;
            }
            else {
                if (order.specificVolume) {
                    SetVolume(order.startVolume);
                }

                if (order.fadeIn) {
                    // Fades the playing source from its current volume up to 1; if it is already
                    // at 1, the fade ends at once.
                    sourcesCoroutines.Add(StartCoroutine(VolumeFade(mainAudioSource, 1f, order.fadeTime)));
                }
            }

            // Starts from the timeSamples set above; a source that is already playing is left
            // alone.
            if (!mainAudioSource.isPlaying) {
                mainAudioSource.Play();
            }
    }

    public void Play() {
        Unmute();
        mainAudioSource.Play();
    }

    public void Stop() {
        // Clearing the section stops Update from restarting playback.
        currentClipSection = null;
        audioSourceExit.Stop();
        audioSource1.Stop();
        audioSource2.Stop();
    }

    bool muted = false;
    /// <summary>
    /// Drops the mixer to -80 dB at once; currentVolume is kept for Unmute.
    /// </summary>
    public void Mute() {
        if (muted)
            return;

        muted = true;
        stopMixerCoroutines();
        mixerGroup.audioMixer.SetFloat(volumeParamName, scaledVolume(0));
    }

    public void stopMixerCoroutines()
    {
        for(int i = mixerCoroutines.Count-1;i>=0;i--)
        {

            StopCoroutine(mixerCoroutines[i]);

        }
        mixerCoroutines.Clear();
    }

    public void Unmute() {
        if (!muted)
            return;

        muted = false;
        stopCoroutines(mixerCoroutines);
        // Restores the stored linear volume converted to decibels.
        mixerGroup.audioMixer.SetFloat(volumeParamName, scaledVolume(currentVolume));
    }

    public void Mute(float fadeTime) {
        if (muted)
            return;

        muted = true;

        stopCoroutines(mixerCoroutines);
        // Fades to 0, which scaledVolume maps to -80 dB.
        var tempCoroutine = StartCoroutine(MixerFade(() => 0, fadeTime));
        mixerCoroutines.Add(tempCoroutine);
    }

    public void Unmute(float fadeTime) {
        if (!muted)
            return;

        muted = false;
        stopCoroutines(mixerCoroutines);
        // The delegate is read each frame, so the fade aims at whatever currentVolume holds while
        // it runs.
        var tempCoroutine = StartCoroutine(MixerFade(() => currentVolume, fadeTime));
        mixerCoroutines.Add(tempCoroutine);
    }

    /// <summary> Fades the volume of a source to a final value </summary>
    protected IEnumerator VolumeFade(AudioSource source, float finalVolume, float fadeTime, bool stopAtEnd = false) {
        // The step scales with the starting distance, so the fade lasts fadeTime. Example: 0 to 1
        // over 2 s moves 0.5 × deltaTime per frame; a zero fadeTime jumps straight to the target.
        float volumeDifference = Mathf.Abs(source.volume - finalVolume);
        float inverseFadeTime = 1f / fadeTime;

        while (!Mathf.Approximately(source.volume, finalVolume)) {
            var framestep = (Time.deltaTime * volumeDifference) * inverseFadeTime;
            source.volume = Mathf.MoveTowards(source.volume, finalVolume, framestep);
            yield return null;
        }

        // Snaps to the exact target, then optionally stops the source so a silent fade-out also
        // ends playback.
        source.volume = finalVolume;
        if (stopAtEnd)
            source.Stop();
    }

    protected IEnumerator MixerFade(Func<float> destVolume, float fadeTime) {
        float current;
        // Starts from the mixer's current decibel value, so a fade picks up from wherever a
        // previous fade or SetVolume left it.
        mixerGroup.audioMixer.GetFloat(volumeParamName, out current);

        float volumeDifference = Mathf.Abs(current - scaledVolume(destVolume()));
        float inverseFadeTime = 1f / fadeTime;

        while (!Mathf.Approximately(current, scaledVolume(destVolume()))) {
            // Steps are even in decibels, not linear gain. Example: from 0 dB to silence over 2 s
            // moves 40 dB per second.
            float framestep = (Time.deltaTime * volumeDifference) * inverseFadeTime;

            current = Mathf.MoveTowards(current, scaledVolume(destVolume()), framestep);

            mixerGroup.audioMixer.SetFloat(volumeParamName, current);

            yield return null;
        }

        mixerGroup.audioMixer.SetFloat(volumeParamName, scaledVolume(destVolume()));
    }

}
