/*
 * Drives exposed AudioMixer parameters in response to two float game events. When EnableEvent
 * fires, the listener stops every running fade and starts one per statesActive entry toward its
 * value; DisableEvent does the same with statesDisabled. A payload of zero or less sets the values
 * at once instead of fading. All running fades share one list, so each event cancels the previous
 * fades before starting its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using DV.Events;
using Events = DV.Events;

public class MixerParameterListener : MonoBehaviour
{
    public float transitionTime = 1f;

    public FloatGameEvent EnableEvent;
    public FloatGameEvent DisableEvent;

    public List<MixerState> statesActive;
    public List<MixerState> statesDisabled;

    [Serializable]
    public struct MixerState {
        public UnityEngine.Audio.AudioMixerGroup mixerGroup;
        public string parameter;
        public float value;
        /// <summary>
        /// Seconds for the whole fade; zero makes the per-frame step infinite, so the value jumps
        /// straight to the target on the first frame.
        /// </summary>
        public float transitionTime;
    }

    List<Coroutine> activeCoroutines;

    private void Awake() {
        activeCoroutines = new List<Coroutine>();

        EnableEvent.AddListener(gameObject, OnEnterEvent);
        DisableEvent.AddListener(gameObject, OnExitEvent);
    }

    private bool OnEnterEvent(Events.Context c, float f) {
        stopCoroutines(activeCoroutines);
        for (int i = 0; i < statesActive.Count; i++) {
            activeCoroutines.Add(StartCoroutine(parameterFade(statesActive[i], f <= 0)));
        }
        return false;
    }

    private bool OnExitEvent(Events.Context c, float f) {
        stopCoroutines(activeCoroutines);
        for (int i = 0; i < statesDisabled.Count; i++) {
            activeCoroutines.Add(StartCoroutine(parameterFade(statesDisabled[i], f <= 0)));
        }
        return false;
    }

    void stopCoroutines(List<Coroutine> list) {
        // Stops the coroutines from last to first, skipping null entries, then empties the list
        // for the next event.
        for (int i = list.Count - 1; i >= 0; i--) {
            if (list[i] != null) {
                StopCoroutine(list[i]);
            }
        }
        list.Clear();
    }

    protected IEnumerator parameterFade (MixerState destination, bool instant) {

        if (instant) {
            destination.mixerGroup.audioMixer.SetFloat(destination.parameter, destination.value);
            yield break;
        }

        float currentValue = 0;
        destination.mixerGroup.audioMixer.GetFloat(destination.parameter, out currentValue);

        float finalValue = destination.value;

        float paramterDifference = Mathf.Abs(currentValue - finalValue);
        float inverseFadeTime = 1f / destination.transitionTime;

        while (!Mathf.Approximately(currentValue, finalValue)) {
            // The step scales with the starting distance, so the fade lasts transitionTime
            // whatever the frame rate. Example: going from -20 to 0 over 2 s moves 10 units per
            // second of deltaTime.
            var framestep = (Time.deltaTime * paramterDifference) * inverseFadeTime;
            currentValue = Mathf.MoveTowards(currentValue, finalValue, framestep);

            destination.mixerGroup.audioMixer.SetFloat(destination.parameter, currentValue);

            yield return null;
        }

        // Writes the exact target, since Approximately can end the loop a hair short of it.
        destination.mixerGroup.audioMixer.SetFloat(destination.parameter, finalValue);
    }
}
