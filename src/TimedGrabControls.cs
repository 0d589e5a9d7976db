/*
 * Tracks a set of grab controls that must all be held at their end together. A control is recorded
 * as down when it reaches its end. Dropping a down control starts a countdown with a coroutine,
 * the Timer, the visual tweens and a looping sound, and when it expires the control is sent back
 * and unrecorded. Grabbing the control again cancels the countdown. Once every control is down,
 * AllDone fires and later grabs and drops are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using FMODUnity;

public class TimedGrabControls : MonoBehaviour
{
    public List<GrabControl> Controllers;
    public List<TweenControl> visualTimers;
    public Timer Timer;
    public EventReference timerSound;
    private FMODEventPlayer soundPlayer;
    public float controllerWaitTime = 3f;

    public UnityEvent AllDone;
    public UnityEvent NoneWating;
    public UnityEvent SomeWating;
    /// <summary>
    /// True when the count of recorded down controls equals the count of controllers, e.g. 3 of 3.
    /// </summary>
    private bool allDone { get
        {
            return controllersDown.Count == Controllers.Count;
        }
    }

    public void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    List<GrabControl> controllersDown = new List<GrabControl>();
    /// <summary>
    /// This is a per-control generation counter that each drop and each regrab of a down control
    /// increments. A moveBack coroutine acts only if the counter still equals the value it captured
    /// when it started.
    /// </summary>
    Dictionary<GrabControl, int> controllersDownTimers = new Dictionary<GrabControl, int>();
    /// <summary>
    /// Subscribes to each controller's end event and its grabbable's grab and drop events.
    /// OnDisable removes the same handlers through the same casts.
    /// </summary>
    private void OnEnable()
    {
        for (int i = 0; i < Controllers.Count; i++)
        {
            Controllers[i].OnReachedEnd += controlFinished;
            ((IGrabbable)Controllers[i].grabbable).onDropped += onDropped;
            ((IGrabbable)Controllers[i].grabbable).onGrabbed += onGrabbed;
        }
        Timer?.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        for (int i = 0; i < Controllers.Count; i++)
        {
            Controllers[i].OnReachedEnd -= controlFinished;
            ((IGrabbable)Controllers[i].grabbable).onDropped -= onDropped;
            ((IGrabbable)Controllers[i].grabbable).onGrabbed -= onGrabbed;

        }
        Timer?.gameObject.SetActive(false);
    }

    private void onGrabbed(Lightbug.CharacterControllerPro.Core.CharacterActor actor, IGrabbable grabbable)
    {
        // After all controls are down, grabs no longer stop the sound or cancel countdowns.
        if (allDone) { return; };
        soundPlayer.Stop(timerSound);
        for (int i = 0; i < controllersDown.Count; i++)
        {
            if (((IGrabbable)controllersDown[i].grabbable) == grabbable)
            {
                // Bumping the counter makes the pending moveBack for this control see a changed
                // value, so it exits without sending the control back.
                controllersDownTimers[controllersDown[i]]++;

                Timer?.StopTimer();
                Timer?.gameObject.SetActive(false);
                for (int j = 0; j < visualTimers.Count; j++)
                {
                    visualTimers[j].BackwardSpeedMultiplier = 1f;
                    visualTimers[j].GoBackward();
                }

                break;
            }
        }

    }
    private void onDropped(Lightbug.CharacterControllerPro.Core.CharacterActor actor, IGrabbable grabbable)
    {
        if (allDone) { return; };
        // The sound starts on any drop while at least one control is down, before the loop checks
        // whether the dropped grabbable belongs to a down control.
        if (controllersDown.Count > 0)
        {
            soundPlayer.Play(timerSound, transform, false, new FMODEvent.ParamReferece { Name = "Timer Speed", ValueFloat = 1 });
        }
        for (int i = 0; i < controllersDown.Count; i++)
        {
            if (((IGrabbable)controllersDown[i].grabbable) == grabbable)
            {
                StartCoroutine(moveBack(controllerWaitTime, controllersDown[i]));

                Timer?.gameObject.SetActive(true);
                Timer?.StartTimer(controllerWaitTime);
                for (int j = 0; j < visualTimers.Count; j++)
                {
                    visualTimers[j].BackwardSpeedMultiplier = 1f;
                    visualTimers[j].ForwardSpeedMultiplier = 1f / controllerWaitTime;
                    // Snapping back and then going forward restarts each visual timer, with its
                    // forward speed scaled by 1/controllerWaitTime, e.g. 1/3 for the default 3
                    // seconds.
                    visualTimers[j].GoBackwardInstant();
                    visualTimers[j].GoForward();
                }
                break;
            }
        }
    }

    private void controlFinished(GrabControl control)
    {
        // SomeWating fires only on the change from zero to one down control.
        if(controllersDown.Count == 0)
        {
            SomeWating.Invoke();
        }
        controllersDown.Add(control);
        if (allDone)
        {
            AllDone.Invoke();
            Timer?.gameObject.SetActive(false);
            for (int j = 0; j < visualTimers.Count; j++)
            {
                visualTimers[j].BackwardSpeedMultiplier = 1f;
                visualTimers[j].GoBackward();
            }
        }
    }

    private IEnumerator moveBack(float time, GrabControl control)
    {
        // The first drop creates the counter at 0, so the first countdown captures index 1.
        if (!controllersDownTimers.ContainsKey(control))
        {
            controllersDownTimers[control] = 0;
        }
        controllersDownTimers[control]++;
        int index = controllersDownTimers[control];
        float spent = 0;
        getProgressDisplay(control);
        // The loop ends after time seconds or when a regrab or newer drop changes the counter.
        // With time 3, once more than 2.4 s have passed (a ratio above 0.8), the sound's Timer
        // Speed is set to 5 every frame.
        while(spent <= time && index == controllersDownTimers[control])
        {
            yield return null;
            spent += Time.deltaTime;
            if(spent / time > 0.8f)
            {
                 soundPlayer.SetParameters(timerSound, new FMODEvent.ParamReferece { Name = "Timer Speed", ValueFloat = 5 });

            }
        }
        // A superseded countdown exits here and leaves the state to the newer one.
        if(index != controllersDownTimers[control])
        {
            yield break;
        }
        // If all controls became down during the wait, this control stays in place and stays
        // recorded.
        if (!allDone)
        {
            control.goBackward();

            controllersDown.Remove(control);
            soundPlayer.Stop(timerSound);
        }
        // When the last down control is sent back, NoneWating fires and the timers and sound
        // reset.
        if (controllersDown.Count ==0 )
        {
            NoneWating.Invoke();
            Timer?.gameObject.SetActive(false);
            soundPlayer.Stop(timerSound);
            for (int j = 0; j < visualTimers.Count; j++)
            {
                visualTimers[j].BackwardSpeedMultiplier = 1f;
                visualTimers[j].GoBackward();
            }
        }
    }

    private Image getProgressDisplay(GrabControl control)
    {
        for (int i = 0; i < Controllers.Count; i++)
        {

        }
        return null;
    }
}
