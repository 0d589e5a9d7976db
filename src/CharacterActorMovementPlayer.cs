/*
 * Turns a character's horizontal velocity into walking and idle sound changes, raising play and
 * stop events only when the state changes.
 */
using UnityEngine;
public class CharacterActorMovementPlayer : MonoBehaviour
{
    public enum State
    {
        None = 0,
        Walking,
        Idle
    }


    public PlaySoundGameEvent playSoundEvent;
    public PlaySoundGameEvent stopLoopSoundEvent;


    /// <summary>
    /// The idle and walking sounds loop, so each must be stopped explicitly when leaving its state.
    /// </summary>
    public PlaySound Idle = new PlaySound(){ loop = true };
    public PlaySound Walking = new PlaySound(){ loop = true };
    public PlaySound Start;
    public PlaySound Stop;

    State currentState;
    /// <summary>
    /// Stops both loops and returns to None, so the next UpdateStatus starts the idle or walking
    /// loop afresh.
    /// </summary>
    public void ExitMovmement()
    {
        stopLoopSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Idle);
        stopLoopSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Walking);

        currentState=State.None;
    }

    public void UpdateStatus(Vector2 velocity)
    {
        State newState = State.Idle;

        // Speeds up to 0.1 in either direction count as idle: x = -0.05 is idle, while x = -0.2 is
        // walking.
        if (System.Math.Abs(velocity.x) >0.1)
        {
            newState = State.Walking;
        }

        switch (newState)
        {
            case State.Idle:
                {
                    // Walking to idle stops the walking loop, plays the stop sound and starts the
                    // idle loop; idle to idle does nothing.
                    if (currentState == State.Walking)
                    {
                        stopLoopSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Walking);
                        playSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Stop);
                        playSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Idle);
                    }
                    else if(currentState== State.None)
                    {
                        playSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Idle);
                    }
                }
                break;

            case State.Walking:
                {
                    // Start plays after the walking loop only when movement begins, and walking to
                    // walking raises nothing.
                    if (currentState == State.Idle || currentState == State.None)
                    {
                        stopLoopSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Idle);
                        playSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Walking);
                        playSoundEvent.Raise(this, DV.Events.EventScope.GameWide, Start);
                    }
                }
                break;
        }

        currentState = newState;
    }
}
