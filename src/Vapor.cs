/*
 * Turns a vapor effect on and off by firing the animator's On and Off triggers, switching the
 * optional harm area, and starting or stopping its sound.
 */
using System.Collections;
using UnityEngine;

public class Vapor : MonoBehaviour
{
    public Harm2D harm;
    public Animator anim;
    public FMODEvent vaporSound;

    int coroutineIndex;

    FMODEventPlayer soundPlayer;

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    public void Play()
    {
        anim.SetTrigger(Animator.StringToHash("On"));
        if (harm != null)
            harm.Harming = true;
        soundPlayer.Play(vaporSound.Event, transform, false, vaporSound.Params);
    }
    public void Stop()
    {
        anim.SetTrigger(Animator.StringToHash("Off"));
        if (harm != null)
            harm.Harming = false;
        soundPlayer.Stop(vaporSound.Event);
    }

    public IEnumerator PlayForCoroutine(float time)
    {
        Play();

        // Each timed play gets a new number, and after the wait only the latest one may call Stop.
        // For example, PlayFor(3) followed by PlayFor(5) one second later stops only once, six
        // seconds after the first call.
        coroutineIndex++;
        int index = coroutineIndex;

        yield return new WaitForSeconds(time);

        if (index == coroutineIndex)
            Stop();
    }

    public void PlayFor(float time)
    {
        StartCoroutine(PlayForCoroutine(time));
    }
}
