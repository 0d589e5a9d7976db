/*
 * Plays a sound in three phases by raising sound events: StartPlaying raises the attack and the
 * sustain together, which by default loops. StopPlaying ends whichever of attack and sustain loop
 * and then plays the release. KillAnyLoop ends every looping phase, including the release, without
 * starting the release. Phases with no sound assigned are skipped.
 */
using DV.Events;
using UnityEngine;
public class AttackSustainReleasePlayer : MonoBehaviour
{
    public PlaySoundGameEvent playSoundEvent;
    public PlaySoundGameEvent stopLoopSoundEvent;

    public bool playOnEnable;
    public bool stopOnDisable;

    public PlaySound Attack;
    public PlaySound Sustain = new() { loop = true };
    public PlaySound Release;

    /// <summary>
    /// On first activation OnEnable runs before Start, so this flag is still false and the first
    /// play waits for Start. Later re-enables play from OnEnable, which keeps a single start per
    /// activation.
    /// </summary>
    private bool started;
    void Start()
    {
        if (!started && playOnEnable)
            StartPlaying();

        started = true;
    }
    private void OnDisable()
    {
        if (stopOnDisable)
            StopPlaying();
    }
    private void OnEnable()
    {
        if (started && playOnEnable)
            StartPlaying();
    }

    public void StartPlaying()
    {
        if (Attack.sound != null)
            playSoundEvent.Raise(this, EventScope.Everywhere, Attack);

        if (Sustain.sound != null)
            playSoundEvent.Raise(this, EventScope.Everywhere, Sustain);
    }
    public void StopPlaying()
    {
        if (Attack.sound != null && Attack.loop)
            stopLoopSoundEvent.Raise(this, EventScope.Everywhere, Attack);

        if (Sustain.sound != null && Sustain.loop)
            stopLoopSoundEvent.Raise(this, EventScope.Everywhere, Sustain);

        if (Release.sound != null)
            playSoundEvent.Raise(this, EventScope.Everywhere, Release);
    }    
    public void KillAnyLoop()
    {
        if (Attack.sound != null && Attack.loop)
            stopLoopSoundEvent.Raise(this, EventScope.Everywhere, Attack);

        if (Sustain.sound != null && Sustain.loop)
            stopLoopSoundEvent.Raise(this, EventScope.Everywhere, Sustain);

        if (Release.sound != null && Release.loop)
            stopLoopSoundEvent.Raise(this, EventScope.Everywhere, Release);
    }
}
