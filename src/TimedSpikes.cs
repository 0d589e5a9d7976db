/*
 * Runs timed sequences over pairs of spike tweens and smoke particle systems. Hide(time) moves the
 * spikes forward, fires onHide and starts a ticking sound. Smoke then plays for the final
 * anticipation seconds while the sound speeds up, and at time the spikes move backward and onShow
 * fires. Show(time) plays the smoke for anticipation seconds first, then moves the spikes forward,
 * and after time fires onHide and moves them back. Each call starts its own coroutine and does not
 * stop earlier ones.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TimedSpikes : MonoBehaviour
{
    public float anticipation = 1.5f;
    public List<SpikedSmoke> spikes;

    public UnityEvent onHide;
    public UnityEvent onShow;
    public EventReference timerSound;
    private FMODEventPlayer soundPlayer;
    public void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }
    public void Hide(float time)
    {
        StartCoroutine(hideCoroutine(time));
    }

    private IEnumerator hideCoroutine(float time)
    {
        soundPlayer.Play(timerSound, transform, false, new FMODEvent.ParamReferece { Name = "Timer Speed", ValueFloat = 1 });
        for (int i = 0; i < spikes.Count; i++)
        {
            spikes[i].spikes.GoForward();
        }
        onHide.Invoke();
        // This waits until anticipation seconds before the end, e.g. time 5 and anticipation 1.5
        // wait 3.5 s.
        yield return new WaitForSeconds(time - anticipation);
        for (int i = 0; i < spikes.Count; i++)
        {
            // Writes to the main module copy still reach the particle system. Setting the duration
            // before Play makes the smoke span the anticipation window.
            var temp =spikes[i].smoke.main;
            temp.duration =anticipation;
            spikes[i].smoke.Play();
        }
        soundPlayer.SetParameters(timerSound, new FMODEvent.ParamReferece { Name = "Timer Speed", ValueFloat = 5 });
        yield return new WaitForSeconds(anticipation);
        onShow.Invoke();
        soundPlayer.Stop(timerSound);

        for (int i = 0; i < spikes.Count; i++)
        {
            spikes[i].spikes.GoBackward();
        }
    }
    public void Show(float time)
    {
        StartCoroutine(showCoroutine(time));
    }

    private IEnumerator showCoroutine(float time)
    {
        for (int i = 0; i < spikes.Count; i++)
        {
            var temp = spikes[i].smoke.main;
            temp.duration = anticipation;
            spikes[i].smoke.Play();
        }
        yield return new WaitForSeconds(anticipation);
        for (int i = 0; i < spikes.Count; i++)
        {
            spikes[i].spikes.GoForward();
        }
        onShow.Invoke();

        // A full Show cycle lasts anticipation plus time seconds.
        yield return new WaitForSeconds(time);
        onHide.Invoke();
        for (int i = 0; i < spikes.Count; i++)
        {
            spikes[i].spikes.GoBackward();
        }

    }

    [System.Serializable]
    public class SpikedSmoke
    {
        public ParticleSystem smoke;
        public TweenControl spikes;
    }

}
