/*
 * Runs a 2D ladder state: the character enters either by pressing down while grounded near the top
 * of a ladder registered for the ground collider, or by holding up while one of its ladder
 * triggers overlaps the body. EnterBehaviour snaps the character onto the ladder line. The state
 * field then steps through entering, climbing and exiting phases: animation-finished events
 * advance the entering and exiting phases, and UpdateBehaviour drives velocity only while
 * climbing. CheckExitTransition picks the exit. ExitBehaviour then sets the leaving velocity or
 * teleport from the exit phase and records the ladder so it cannot be re-entered at once.
 */
using System;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Basic ladder state that makes the character climb up or down.
/// </summary>
[AddComponentMenu("Character/States/Ladder Climbing 2D")]
public class LadderClimbing2D : CharacterState
{
    /// <summary>
    /// Only Climbing lets UpdateBehaviour move the character; the Entering and Exiting values wait
    /// on an animation or the exit transition, and the Exiting value chosen decides what
    /// ExitBehaviour applies.
    /// </summary>
    public enum State
    {
        EnteringTop,
        EnteringBottom,
        Climbing,
        ExitingTop,
        ExitingJumpSide,
        ExitingJumpDown,
        ExitingBottom
    }

    /// <summary>
    /// The listener added in Start moves EnteringTop or EnteringBottom to Climbing and turns
    /// ExitingTop or ExitingBottom into an exit request.
    /// </summary>
    public DV.Events.AnimationGameEvent AnimationFinished;
    
    [Header("Movement")]
    [SerializeField]
    protected float climbSpeed = 3f;

    [SerializeField]
    protected float climbAcceleration = 10f;

    /// <summary>
    /// Used instead of climbSpeed whenever vertical input is negative, so the down speed and
    /// acceleration can differ from climbing up.
    /// </summary>
    [SerializeField]
    protected float climbDownSpeed = 6f;

    [SerializeField]
    protected float climbDownAcceleration = 15f;

    [SerializeField]
    protected float jumpVelocity = 10f;

    [SerializeField]
    protected float bodyHeight = 1f;

    /// <summary>
    /// Scales the target climb velocity only while slidingDown is true.
    /// </summary>
    [SerializeField]
    protected float slideDownSpeedMultiplier = 3f;
    
    [Header("References")]
    [SerializeField]
    protected Transform graphicsRotator;
    
    /// <summary>
    /// May be left unassigned; it is called through a null-conditional.
    /// </summary>
    [SerializeField]
    protected CharacterSoundEffect soundEffect;

    [Header("Animation")]
    [SerializeField]
    protected string verticalVelocityParameter = "VerticalVelocity";

    /// <summary>
    /// Leaving this empty makes a grounded bottom entry start straight in Climbing, without an
    /// entering animation.
    /// </summary>
    [SerializeField]
    protected string enterBottomAnimState = "EnterBottom";
    /// <summary>
    /// Leaving this empty makes a bottom exit request leaving the ladder at once, without waiting
    /// for the animation to finish.
    /// </summary>
    [SerializeField]
    protected string exitBottomAnimState = "ExitBottom";
    [SerializeField]
    protected string enterTopAnimState = "EnterTop";
    [SerializeField]
    protected string exitTopAnimState = "ExitTop";

    protected State state = State.Climbing;
    
    /// <summary>
    /// Filled by CheckEnterTransition through an out parameter and cleared at the end of
    /// ExitBehaviour.
    /// </summary>
    protected Ladder2D currentLadder;

    protected RigidbodyComponent currentLadderRigidbodyComponent;
    protected Rigidbody2D currentLadderRigidbody2D;

    /// <summary>
    /// Kept across frames so MoveTowards can ease it toward the input target; zeroed on exit.
    /// </summary>
    protected Vector3 verticalVelocity;

    private Vector3 ReferencePosition => CharacterActor.Top;

    /// <summary>
    /// Together with canEnterLadder, blocks re-entering the ladder just left for 0.4 seconds;
    /// cleared on any successful entry.
    /// </summary>
    protected Ladder2D prevLadder;
    protected float prevLadderTime;

    protected override void Start()
    {
        base.Start();

        // Returns true only while this state is the controller's current state, so events
        // finishing during other states change nothing here.
        AnimationFinished.AddListener(this,
            (c, e) =>
            {
                if (CharacterStateController.CurrentState == this)
                {
                    switch (state)
                    {
                        case State.EnteringTop:
                        case State.EnteringBottom:
                            state = State.Climbing;
                            break;
                        case State.ExitingTop:
                        case State.ExitingBottom:
                            // Picked up by the next CheckExitTransition, which enqueues
                            // NormalMovement2D.
                            exitLadder = true;
                            break;
                    }

                    return true;
                }

                return false;
            });
    }

    protected bool slidingDown = false;

    protected bool exitLadder = false;

    /// <summary>
    /// Harmed2D and FlyingAway2D are enqueued on every call, in any phase, before the ladder's own
    /// exit checks.
    /// </summary>
    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        CharacterStateController.EnqueueTransition<FlyingAway2D>();
        if (exitLadder)
        {
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
        }
        else if (state == State.Climbing)
        {
            // While climbing, the character leaves if the ladder is gone, on jump with left or
            // right (side jump), on jump with down, or when the ladder's box collider is no longer
            // among its triggers; every case except the side jump uses ExitingJumpDown, which
            // gives zero velocity on exit.
            bool exit = false;
            if (currentLadder == null)
            {
                state = State.ExitingJumpDown;
                exit = true;
            }
            else if (CharacterActions.jump.Started && (CharacterActions.left.value || CharacterActions.right.value
            ))
            {
                state = State.ExitingJumpSide;
                exit = true;
            }
            else if ((CharacterActions.jump.Started && CharacterActions.down.value))
            {
                state = State.ExitingJumpDown;
                exit = true;
            }
            else
            {
                var hasLadder = false;
                for (var i = 0; i < CharacterActor.Triggers.Count; i++)
                {
                    if (CharacterActor.Triggers[i].collider2D == currentLadder.boxCollider)
                    {
                        hasLadder = true;
                        break;
                    }
                }

                if (!hasLadder)
                {
                    state = State.ExitingJumpDown;
                    exit = true;
                }
            }

            if (exit)
            {
                CharacterStateController.EnqueueTransition<NormalMovement2D>();
            }
        }
    }

    protected string enterAnimation;
    protected string exitAnimation;

    /// <summary>
    /// Returns true for the first ladder whose top reference lies within 0.5 units of the
    /// character's bottom, e.g. bottom (0,2) and top (0.3,2.2) are about 0.36 apart.
    /// </summary>
    private bool nearLadder(System.Collections.Generic.List<Ladder2D> ladders, out Ladder2D ladder)
    {
        ladder = null;
        for (int i = 0; i < ladders.Count; i++)
        {
            ladder = ladders[i];
            if (Vector3.Distance(ladder.TopReference, CharacterActor.Bottom) < 0.5f)
            {
                return true;
            }
        }
    
        return false;
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        if (CharacterActor.IsGrounded)
        {
            // Top entry: a down press while standing on a collider that LadderMap links to
            // ladders.
            if (CharacterActions.movement.Down &&
                Ladder2D.LadderMap.TryGetValue(CharacterActor.GroundCollider2D, out var ladders))
            {
                if (!nearLadder(ladders, out currentLadder) || !canEnterLadder(currentLadder))
                    return false;

                prevLadder = null;
                state = State.EnteringTop;
                enterAnimation = enterTopAnimState;
                
                // Temporarily hides the OneWayEdge on the ladder's top edge before the climb down
                // starts.
                currentLadder.TopEdge.GetComponent<OneWayEdge>().HideTemporarily();

                return true;
            }
        }

        if (CharacterActions.up.value)
        {
            for (int i = 0; i < CharacterActor.Triggers.Count; i++)
            {
                var trigger = CharacterActor.Triggers[i];
                if (DV.Utils.IndexedMonoBehaviour<Ladder2D>.TryGetMonoBehaviour(
                    trigger.gameObject, out currentLadder) && canEnterLadder(currentLadder))
                {
                    // Probes three points, the body centre and the centre shifted by half the body
                    // width each way, e.g. ±0.4 for a width of 0.8, so a ladder touching either
                    // side counts.
                    if (trigger.collider2D.OverlapPoint(CharacterActor.Center) ||
                        trigger.collider2D.OverlapPoint(CharacterActor.Center + Vector3.right * CharacterActor.BodySize.x / 2) ||
                        trigger.collider2D.OverlapPoint(CharacterActor.Center - Vector3.right * CharacterActor.BodySize.x / 2) )
                    {
                        prevLadder = null;
                        // A grounded grab plays the bottom-enter animation when one is named; an
                        // airborne grab goes straight to Climbing.
                        if (CharacterActor.IsGrounded)
                        {
                            if (string.IsNullOrEmpty(enterBottomAnimState))
                            {
                                state = State.Climbing;
                                enterAnimation = null;
                            }
                            else
                            {
                                state = State.EnteringBottom;
                                enterAnimation = enterBottomAnimState;
                            }
                        }
                        else
                        {
                            state = State.Climbing;
                            enterAnimation = null;
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        CharacterActor.IsKinematic = false;
        CharacterActor.alwaysNotGrounded = false;
        CharacterActor.Velocity = Vector3.zero;

        slidingDown = false;

        // With eps at 0 the grounded nudge along the ladder axis below adds nothing.
        var eps = 0f;

        CharacterActor.SetIndirectGround(currentLadder.AttachedTo != null ? currentLadder.AttachedTo.RigidbodyComponent : null);

        if (enterAnimation != null)
            CharacterStateController.Animator.Play(enterAnimation);

        // The vector from the character to the top reference with its component along the ladder
        // axis removed, so adding it moves the character onto the ladder line without changing its
        // height on it. For a vertical ladder with top (5,10) and character (4.2,3): (0.8,7)
        // becomes (0.8,0), giving (5,3).
        var closestVectorToLadder = ClosestVectorToLadder;

        var newPosition = (Vector2)(CharacterActor.Position + closestVectorToLadder);

        if (CharacterActor.IsGrounded)
        {
            newPosition += (Vector2)currentLadder.BottomToTop.normalized * eps;
        }

        // Clamps the snapped point: below the bottom reference it becomes the bottom; if a point 1
        // unit higher would pass the top, it is set 1 unit below the top along the axis. With
        // bottom (5,0), top (5,10) and point (5,9.5), 10.5 is past the top, so the result is
        // (5,9).
        if (Vector2.Angle(newPosition - (Vector2)currentLadder.BottomReference,
                currentLadder.BottomToTop)
            > 90)
        {
            newPosition = currentLadder.BottomReference;
        }
        else if (Vector2.Angle(newPosition + Vector2.up * 1f - (Vector2)currentLadder.TopReference,
                     currentLadder.BottomToTop)
                 < 90)
        {
            newPosition = currentLadder.TopReference - (Vector3)currentLadder.BottomToTop.normalized * 1f;
        }

        CharacterActor.Position = newPosition;

        // Paired with characterDropped in ExitBehaviour.
        currentLadder.characterGrabbed(CharacterActor);
    }

    private Vector3 ClosestVectorToLadder =>
        Vector3.ProjectOnPlane(currentLadder.TopReference - CharacterActor.Position,
            currentLadder.BottomToTop);

    /// <summary>
    /// For example, after leaving a ladder at time 12.0, re-entering it at 12.3 is refused and at
    /// 12.5 is allowed; other ladders are never blocked.
    /// </summary>
    private bool canEnterLadder(Ladder2D ladder) => ladder != prevLadder || Time.time - prevLadderTime > 0.4f;

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        CharacterActor.alwaysNotGrounded = false;
        CharacterActor.ClearIndirectGround();

        verticalVelocity = Vector3.zero;

        exitLadder = false;

        graphicsRotator.localRotation = Quaternion.identity;

        soundEffect?.PlayEffect("LadderDownStop");

        // Recorded before currentLadder is cleared below, for canEnterLadder.
        prevLadder = currentLadder;
        prevLadderTime = Time.time;
        
        if (state == State.ExitingJumpSide ||
            state == State.ExitingJumpDown)
        {
            if (state == State.ExitingJumpDown)
            {
                CharacterActor.Velocity = Vector3.zero;
            }
            else if (state == State.ExitingJumpSide)
            {
                // Side jump: the normalized input direction times jumpVelocity, e.g. 10 units per
                // second along the input.
                CharacterActor.Velocity =
                    CharacterStateController.InputMovementReference.normalized * jumpVelocity;
            }
            else
            {
                CharacterActor.Velocity =
                    CharacterStateController.MovementReferenceForward.normalized * jumpVelocity;
            }
        }
        else if (state == State.ExitingTop)
        {
            // A top exit teleports to the top reference, updates the top edge's OneWayEdge, zeroes
            // velocity and forces grounding so the character stands on the top.
            CharacterActor.Teleport(currentLadder.TopReference);
            
            currentLadder.TopEdge.GetComponent<OneWayEdge>().Update();

            CharacterActor.Velocity = Vector3.zero;

            CharacterActor.ForceGrounded();
        }
        else
        {
            CharacterActor.Velocity = Vector3.zero;
        }

        currentLadder.characterDropped(CharacterActor);
        
        currentLadder = null;
    }

    public override void UpdateBehaviour(float dt)
    {
        // Only Climbing runs the movement below; every other phase leaves velocity as it is.
        switch (state)
        {
            case State.EnteringTop:
            case State.EnteringBottom:
            case State.ExitingTop:
            case State.ExitingJumpSide:
            case State.ExitingJumpDown:
            case State.ExitingBottom:
                return;
        }

        slidingDown = false;

        var normalizedBottomToTop = currentLadder.BottomToTop.normalized;

        var currentClimbSpeed = climbSpeed;
        var currentClimbAcceleration = climbAcceleration;
        
        if (CharacterActions.freemovement.value.y < 0)
        {
            currentClimbSpeed = climbDownSpeed;
            currentClimbAcceleration = climbDownAcceleration;
        }
        
        // For example, input -1 with climbDownSpeed 6 targets 6 units per second down the axis;
        // climbDownAcceleration 15 at dt 0.02 lets the velocity change by 0.3 per frame.
        var targetVerticalVelocity = CharacterActions.freemovement.value.y * currentClimbSpeed * normalizedBottomToTop * (slidingDown ? slideDownSpeedMultiplier : 1);

        verticalVelocity = Vector3.MoveTowards(verticalVelocity, targetVerticalVelocity, currentClimbAcceleration * dt);

        bool snapToTopLadder = false;
        // Upward motion stops once the character's top is more than 0.25 above the ladder top:
        // with the ladder top at y 10 and character top at 10.3, 9.95 < 10.0 holds, so velocity is
        // zeroed and a top exit becomes possible.
        if (currentLadder.TopReference.y - 0.05f < CharacterActor.Top.y - 0.3 && verticalVelocity.y > 0)
        {
            verticalVelocity = Vector3.zero;
            snapToTopLadder = true;
        }

        // Downward motion stops when the character's bottom is within 0.05 above the bottom
        // reference, or below it.
        if (currentLadder.BottomReference.y + 0.05f > CharacterActor.Bottom.y && verticalVelocity.y < 0)
        {
            verticalVelocity = Vector3.zero;
        }

        if (verticalVelocity.y > 0.0f)
            CharacterActor.ForceNotGrounded(3);

        // Signed angle from world up to the ladder axis around Z, e.g. an axis leaning 10° toward
        // +X gives -10°.
        graphicsRotator.localRotation = Quaternion.Euler(0, 0,
            Vector3.SignedAngle(Vector3.up, normalizedBottomToTop, Vector3.forward));

        CharacterActor.Velocity = verticalVelocity;

        // With a named exit animation, the character stays in ExitingBottom until
        // AnimationFinished requests the exit.
        if (CharacterActor.IsGrounded && CharacterActions.down.value)
        {
            state = State.ExitingBottom;
            if (string.IsNullOrEmpty(exitBottomAnimState))
            {
                exitLadder = true;
            }
            else
            {
                CharacterStateController.Animator.Play(exitBottomAnimState);
            }
        }
        else if (CharacterActions.up.value && currentLadder.TopEdge != null && snapToTopLadder)
        {
            // Placed 1 unit below the top along the axis while the exit-top animation plays;
            // ExitBehaviour later teleports it onto the top reference.
            CharacterActor.Position =
                currentLadder.TopReference - currentLadder.BottomToTop.normalized * 1f; //step up height
            state = State.ExitingTop;
            CharacterStateController.Animator.Play(exitTopAnimState);

            CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
        }
    }

    public override void PostUpdateBehaviour(float dt)
    {
        // Runs in every phase, so the animator receives the local vertical velocity even while
        // entering or exiting.
        CharacterStateController.Animator.SetFloat(verticalVelocityParameter, CharacterActor.LocalVelocity.y);
    }
}
