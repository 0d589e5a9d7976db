/*
 * A character state for climbing a Rope2D. It is entered when enough of one rope's triggers
 * overlap the character while airborne or holding up. While climbing, the character is kinematic
 * and shrunk to bodyHeight. Each frame it is snapped horizontally to the rope's nearest link, and
 * the graphics are rotated by the grabbed links' average angle. Vertical input moves the character
 * along the rope between its top and bottom. Exit sets the jump or drop velocity and records the
 * rope and time, so canEnterRope can delay a re-grab of that same rope.
 */
using System.Collections.Generic;
using System.Linq;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using Rewired;
using UnityEngine;
using DV.Utils;
using static Rope2D;

[AddComponentMenu("Character/States/Rope Climbing 2D")]
public class RopeClimbing2D : CharacterState
{
    #region InspectorParameters

    [Header("Movement")]
    [SerializeField]
    protected float climbSpeed = 2;

    [SerializeField]
    protected float climbAcceleration = 5;

    [SerializeField]
    protected float slideSpeed = 4;

    [SerializeField]
    protected float slideAcceleration = 20;

    [SerializeField]
    protected float jumpVelocity = 10;

    [SerializeField]
    protected float bodyHeight = 1.6f;

    [SerializeField]
    protected float grabStartForce = 10;

    [SerializeField]
    protected float swingForce = 10;

    [SerializeField]
    protected bool manualSwing = false;

    [SerializeField]
    protected float slideDownSpeedMultiplier = 3;

    public Animator ropeAnimator;

    [Header("Animation")]
    [SerializeField]
    protected string verticalVelocityParameter = "VerticalVelocity";

    [Header("References")]
    public Transform graphicsRotator;
    #endregion

    #region PrivateProperties
    /// <summary>
    /// Set by CheckEnterTransition, used throughout the climb and cleared at the end of
    /// ExitBehaviour.
    /// </summary>
    protected Rope2D currentRope;
    protected RigidbodyComponent currentRopeRigidbodyComponent;
    protected Rigidbody2D currentRopeRigidbody2D;
    /// <summary>
    /// Speed along the rope, kept between frames so MoveTowards can ease it; zeroed on exit.
    /// </summary>
    protected Vector3 verticalVelocity;
    protected float climbStartOffset = .6f;

    /// <summary>
    /// The rope last left, with the time and whether it was a downward exit; canEnterRope reads
    /// these to hold off a re-grab.
    /// </summary>
    protected Rope2D exitRope;
    protected bool exitedRopeDown;
    protected float exitRopeTime;

    protected bool slidingDown;

    /// <summary>
    /// Every distance and link lookup here is measured from the body's center.
    /// </summary>
    private Vector3 ReferencePosition => CharacterActor.Center;
    #endregion

    protected void OnEnable()
    {
        // The rope animator object is shown only during a climb: EnterBehaviour activates it and
        // ExitBehaviour hides it again.
        ropeAnimator.gameObject.SetActive(false);
    }
    protected void OnDisable()
    {

    }

    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        CharacterStateController.EnqueueTransition<FlyingAway2D>();

        bool transitionToDefault = false;
        // A jump held with left, down or right counts as a deliberate let-go.
        bool exitRopeDown = CharacterActions.jump.Started && (CharacterActions.left.value || CharacterActions.down.value || CharacterActions.right.value);
        if (currentRope == null || exitRopeDown || CharacterActor.IsGrounded || !currentRope.grabbable)
            transitionToDefault = true;
        else
        {
            // Otherwise the climb continues only while at least one trigger's parent is the
            // current rope's transform.
            transitionToDefault = true;
            for (int i = 0; i < CharacterActor.Triggers.Count; i++)
            {
                if (CharacterActor.Triggers[i].transform.parent == currentRope.transform)
                {
                    transitionToDefault = false;
                    break;
                }
            }
        }

        if (transitionToDefault)
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        // Grounded characters can start climbing only while holding up.
        if (!CharacterActor.IsGrounded || CharacterActions.up.value)
        {
            int triggersCount = 0;
            for (int i = 0; i < CharacterActor.Triggers.Count; i++)
            {
                Transform triggerTransform = CharacterActor.Triggers[i].transform.parent;
                Rope2D rope;
                if (triggerTransform != null && IndexedMonoBehaviour<Rope2D>.TryGetMonoBehaviour(triggerTransform.gameObject, out rope)
                        && canEnterRope(rope))
                {
                    // The tally is shared by all ropes, so the rope assigned is the one whose
                    // trigger brings it to three.
                    triggersCount++;
                    if (triggersCount >= 3)
                    {
                        currentRope = rope;
                        // Clearing exitRope removes any re-grab delay once a rope is grabbed.
                        exitRope = null;

                        return true;
                    }
                }
            }
        }

        // Landing clears the re-grab delay.
        if (CharacterActor.IsGrounded)
            exitRope = null;

        return false;
    }


    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        CharacterActor.IsKinematic = true;
        CharacterActor.alwaysNotGrounded = false;

        ropeAnimator.gameObject.SetActive(true);

        // Measured before the resize. Example: current height 2 and bodyHeight 1.6 give 0.6, used
        // to lift a grounded character.
        float startOffset = CharacterActor.BodySize.y - bodyHeight + 0.2f;

        //- Set body size
        CharacterActor.SetBodySize(new Vector2(CharacterActor.BodySize.x, bodyHeight));

        // The first returned link is the attachment body; the actor uses it as indirect ground so
        // the character moves with it.
        var links = currentRope.getClosestLinks(ReferencePosition);

        currentRopeRigidbody2D = links[0].capsule.attachedRigidbody;
        CharacterActor.SetIndirectGround(currentRopeRigidbody2D);

        Vector3 diff = currentRopeRigidbody2D.position - (Vector2)ReferencePosition;

        // Removes the vertical part of the incoming velocity; the remaining swing is passed to the
        // rope below.
        Vector3 velocity = Vector3.ProjectOnPlane(CharacterActor.Velocity, Vector3.up);

        // Rope body position plus the offset from center to Position, so the body's center ends up
        // on the link.
        Vector2 center = ReferencePosition + diff + (CharacterActor.Position - CharacterActor.Center);

        if (CharacterActor.IsGrounded)
            center += (Vector2)(currentRopeRigidbody2D.transform.up * startOffset);

        // Keeps the body from starting above the rope's top.
        float topDiff = CharacterActor.Top.y - currentRope.TopY;
        if (topDiff > 0)
            center += Vector2.down * topDiff;

        CharacterActor.Position = center;
        CharacterActor.Velocity = Vector3.zero;

        int grabbedLinks = getGrabbedCount(links);
        for (int i = 0; i < grabbedLinks; i++)
        {
            // The impulse is shared among the grabbed links. Example: velocity (4,0), 2 links,
            // grabStartForce 10, swingMultiplier 1 give (20,0) per link.
            links[i].capsule.attachedRigidbody.AddForce((velocity / grabbedLinks) * grabStartForce * currentRope.swingMultiplier, ForceMode2D.Impulse);
        }

        currentRope.setLinkAngleLimits(links, grabbedLinks);
        currentRope.characterGrabbed(CharacterActor);

    }

    private int getGrabbedCount(List<HingedCapsule> links)
    {
        // At most six links are examined, counting from the front of the list.
        const int maxGrabbedLinks = 6;

        int topLinks = 0;
        for (int i = 0; i < maxGrabbedLinks; i++)
        {
            var dist = Vector2.Distance(links[i].capsule.attachedRigidbody.position, ReferencePosition);
            // Counting stops at the first link whose body is half a body height or more from the
            // center.
            if (dist >= CharacterActor.BodySize.y / 2)
                break;
            else
                topLinks++;
        }

        // Never below 2. Example: height 1.6 gives limit 0.8; distances 0.2, 0.5, 0.9 count 2, and
        // a first distance of 1.0 counts 0 and still returns 2.
        return Mathf.Max(2, topLinks);
    }

    bool canEnterRope(Rope2D rope)
    {
        if (!rope.grabbable)
            return false;

        // Any rope other than the one just left can be grabbed at once.
        if (rope != exitRope)
            return true;
        // After a downward exit, re-grabbing the same rope needs up held as well as the 0.4 second
        // wait.
        if (exitedRopeDown)
            return CharacterActions.up.value && (Time.time - exitRopeTime) > .4f;
        return (Time.time - exitRopeTime) > .4f;
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
        CharacterActor.alwaysNotGrounded = false;
        CharacterActor.IsKinematic = false;
        CharacterActor.ClearIndirectGround();

        verticalVelocity = Vector3.zero;

        ropeAnimator.gameObject.SetActive(false);

        // Recorded before currentRope is nulled at the end; canEnterRope uses these values.
        exitRope = currentRope;
        exitRopeTime = Time.time;
        exitedRopeDown = false;

        if (CharacterActions.jump.Started)
        {
            if (CharacterActions.down.value)
            {
                //- jump down
                CharacterActor.Velocity = Vector3.zero;
                // A down-jump drops straight off, and the flag makes a re-grab require up.
                exitedRopeDown = true;
            }
            else if (CharacterActions.movement.Detected)
            {
                // A directional jump launches the character along the input, and half of
                // grabStartForce pushes the rope the opposite way.
                CharacterActor.Velocity = CharacterStateController.InputMovementReference.normalized * jumpVelocity;
                currentRopeRigidbody2D.AddForce(-CharacterStateController.InputMovementReference.normalized * grabStartForce / 2 * currentRope.swingMultiplier, ForceMode2D.Impulse);
            }
            else
            {
                CharacterActor.Velocity = CharacterStateController.MovementReferenceForward.normalized * jumpVelocity;
            }
        }
        else
        {
            CharacterActor.Velocity = Vector3.zero;
        }

        var links = currentRope.getClosestLinks(ReferencePosition);
        currentRope.setLinkAngleLimits(links, -1);

        // Undoes the rotation applied by UpdateBehaviour so the graphics stand upright again.
        graphicsRotator.localPosition = Vector3.zero;
        graphicsRotator.localRotation = Quaternion.identity;

        currentRope.characterDropped(CharacterActor);

        currentRopeRigidbody2D = null;
        currentRope = null;
    }

    public override void UpdateBehaviour(float dt)
    {
        // Links are fetched again each frame because the character moves along the rope.
        var links = currentRope.getClosestLinks(ReferencePosition);
        currentRopeRigidbody2D = links[0].capsule.attachedRigidbody;
        CharacterActor.SetIndirectGround(currentRopeRigidbody2D);

        int grabbedLinks = getGrabbedCount(links);

        currentRope.setLinkAngleLimits(links, grabbedLinks);

        #region Movement

        // Average rotation of the grabbed links. Example: 10 and 20 degrees give 15.
        float newAngle = 0f;
        for (int i = 0; i < grabbedLinks; i++)
        {
            var link = links[i];
            newAngle += link.capsule.attachedRigidbody.rotation;
        }

        float refVel = links[0].capsule.transform.position.x;
        newAngle /= grabbedLinks;

        graphicsRotator.localPosition = Vector3.zero;
        graphicsRotator.localRotation = Quaternion.identity;
        graphicsRotator.RotateAround(CharacterActor.Center, Vector3.forward, newAngle);
        // Snaps the character's x to the first link so it stays on the rope while it swings.
        CharacterActor.Position = new Vector3(refVel, CharacterActor.Position.y, CharacterActor.Position.z);

        bool climbingUp = CharacterActions.freemovement.value.y > 0;

        // Up input uses climbSpeed; down or no input uses slideSpeed. The target points along the
        // link's up.
        var targetVel = CharacterActions.freemovement.value.y * (climbingUp ? climbSpeed : slideSpeed) * currentRopeRigidbody2D.transform.up.normalized * (slidingDown ? slideDownSpeedMultiplier : 1);
        // With no input, the target is zero, and the climbingUp test chooses slideAcceleration for
        // stopping. Example: climbAcceleration 5 and dt 0.02 change the speed by 0.1 per frame.
        verticalVelocity = Vector3.MoveTowards(verticalVelocity, targetVel, (climbingUp ? climbAcceleration : slideAcceleration) * dt);

        // Moving up would otherwise let ground probing re-ground the character and end the climb.
        if (verticalVelocity.y > 0)
            CharacterActor.ForceNotGrounded();

        float topDiff = CharacterActor.Top.y - currentRope.TopY;
        // At or above the rope top, only downward speed is kept.
        if (topDiff >= 0)
            verticalVelocity.y = Mathf.Min(0, verticalVelocity.y);
        else
        {
            float bottomDiff = CharacterActor.Bottom.y - currentRope.BottomY;
            // At least 0.4 below the rope bottom, or over a floor, only upward speed is kept.
            if (bottomDiff <= -0.4f || HasFloorBelow())
            {
                verticalVelocity.y = Mathf.Max(0, verticalVelocity.y);

                var pos = CharacterActor.Position;
                var halfHeight = CharacterActor.BodySize.y / 2;
                // pos.y plus halfHeight is raised to at least the bottom hinge's height. Example:
                // half 0.8, pos.y 1.0, hinge y 2.0 give max(1.8, 2.0) - 0.8 = 1.2.
                CharacterActor.Position = new Vector3(pos.x, Mathf.Max(pos.y + halfHeight, currentRope.BottomHinge.capsule.attachedRigidbody.position.y) - halfHeight, pos.z);
            }
        }

        if (manualSwing)
        {
            // The swing force is split across the grabbed links. Example: swingForce 10, 2 links,
            // multiplier 1 give 5 per link.
            float swingF = swingForce / grabbedLinks;
            swingF *= currentRope.swingMultiplier;

            if (CharacterActions.left.value)
            {
                for (int i = 0; i < grabbedLinks; i++)
                {
                    links[i].capsule.attachedRigidbody.AddForce(-Vector3.right * swingF);
                }
            }
            else if (CharacterActions.right.value)
            {
                for (int i = 0; i < grabbedLinks; i++)
                {
                    links[i].capsule.attachedRigidbody.AddForce(Vector3.right * swingF);
                }
            }
        }

        // Touching a wall alters the grabbed links' velocity using the reversed contact normal and
        // zeroes their spin.
        if (CharacterActor.WallCollision)
        {
            var normal = -CharacterActor.WallContact.normal;
            Extensions.Draw(normal, CharacterActor.Center, color: Color.red);
            for (int i = 0; i < grabbedLinks; i++)
            {
                var rb = links[i].capsule.attachedRigidbody;
                rb.velocity = rb.velocity.killMagnitudeInOneDirection(normal);
                rb.angularVelocity = 0;
            }
        }

        // The actor is kinematic, so the position is moved by hand. Velocity is also set so
        // LocalVelocity feeds the animators.
        CharacterActor.Velocity = verticalVelocity;
        CharacterActor.Position += verticalVelocity * dt;

        currentRope.PlayerGrabbedUpdate(verticalVelocity, CharacterActor);
        #endregion
    }

    private bool HasFloorBelow()
    {
        // Probes down from Position, using the actor's collision layers.
        var hitInfoFilter = new HitInfoFilter(CharacterActor.PhysicsComponent.CollisionLayerMask, false, true);
        CollisionInfo candidate;
        return CharacterActor.characterCollisions.CheckForGround(out candidate, CharacterActor.Position, CharacterActor.BodySize.y * .8f, .1f, hitInfoFilter);
    }

    public override void PostUpdateBehaviour(float dt)
    {
        // Both animators get the same value so the rope animation stays in step with the
        // character.
        CharacterStateController.Animator.SetFloat(verticalVelocityParameter, CharacterActor.LocalVelocity.y);
        ropeAnimator.SetFloat(verticalVelocityParameter, CharacterActor.LocalVelocity.y);
    }

}
