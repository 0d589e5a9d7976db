/*
 * A NormalMovement2D variant for water volumes. On entry it blocks all movement, clears planar
 * velocity, keeps the character ungrounded and plays splash effects. Once the gravity processor
 * stops slowing the fall, it unblocks movement once, starts the underwater bubbles and enables the
 * underwater timer at enterWaterStartTime. Leaving a volume tagged "Water" returns to normal
 * movement.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using PowerTools;
using UnityEngine;
using FMODUnity;

[AddComponentMenu("Character/States/Water Movement 2D")]
public class WaterMovement2D : NormalMovement2D
{
    /// <summary>
    /// True from entry until the first update after the fall slowdown ends, so the release below
    /// runs once per water entry.
    /// </summary>
    private bool blocking;
    public ParticleSystem underwaterBubbles;
    public PlayerTimer underwaterTimer;

    public SimpleSpriteAnimator enterBubbles;
    public float enterWaterStartTime = 10f;
    public EventReference waterFallSoundEvent;

    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        CharacterStateController.EnqueueTransition<PlayAnimation2D>();

        // The state holds only while the current volume's tag is "Water".
        if (materialController.CurrentVolume.tagName != "Water")
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
    }

    protected override void PostEnterBehaviour(float dt, CharacterState fromState)
    {
        blocking = true;
        movementBlock = MovementBlock.allBlocked;
        CharacterActor.PlanarVelocity = Vector3.zero;

        // Keeps the character ungrounded while in water; PostExitBehaviour clears it.
        CharacterActor.alwaysNotGrounded = true;
        if(enterBubbles != null)
            enterBubbles.PlayDefaultAnim();
        waterFallSoundEvent.PlayOneShot(CharacterActor);
    }

    protected override void PostExitBehaviour(float dt, CharacterState fromState)
    {
        underwaterBubbles.Stop();
        CharacterActor.alwaysNotGrounded = false;
        underwaterTimer.ChangeEnabledStatus(false);
    }

    protected override void AdditionalPostUpdateBehaviour(float dt)
    {
        // Movement stays blocked until the fall slowdown finishes.
        if (blocking && !gravityProcessor.slowingDownFall)
        {
            blocking = false;

            underwaterBubbles.Play();
            movementBlock = MovementBlock.allAllowed;
            underwaterTimer.ChangeEnabledStatus(true);
            // The timer is enabled and reset to enterWaterStartTime on each entry; exit disables
            // it.
            underwaterTimer.setTime(enterWaterStartTime);
        }
        CharacterStateController.Animator.SetBool("SlowingDown", gravityProcessor.slowingDownFall);
    }
}
