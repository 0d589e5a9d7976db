/*
 * A character state that lets a grounded player grab a nearby Draggable box and move it sideways.
 * Entry scans the actor's triggers for a box whose grab point lies within the character's height,
 * then picks the animation direction from facing and box side. On entering, the character is
 * teleported beside the grab point and its horizontal offset to the box is stored. The box gets a
 * frictionless material, and the movement limits are scaled by the box speed. Each later update
 * drags the box to keep that offset. Exit restores the material and the stored limits.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using System.Collections.Generic;
using UnityEngine;
using DV.Utils;

[AddComponentMenu("Character/States/Push Pull 2D")]
public class PushPull2D : NormalMovement2D
{
    #region HidenProperties

    protected HitInfoFilter boxHitInfoFilter;

    #endregion

    #region InspectorParamerters

    [Space][SerializeField]
    protected string startPullingTrigger = "StartPulling";


    [SerializeField]
    protected string isGrabbingRightBoolean = "IsGrabbingRight";

    [Space]
    public float distanceToBox = 1f;

    #endregion

    #region PrivateParameters

    /// <summary>
    /// The box found by DetectBoxNearby; it stays set for the whole grab and is cleared in
    /// ExitBehaviour.
    /// </summary>
    private Draggable boxDraggable;

    private bool startPulling;
    private bool grabbingFromLeftSide;

    /// <summary>
    /// Character x minus box x, captured right after the entry teleport; each update moves the box
    /// so this difference is kept.
    /// </summary>
    private float xOffset;

    private PhysicsMaterial2D originalMaterial;
    private PhysicsMaterial2D draggableMaterial;

    /// <summary>
    /// Movement values captured once on entry by storeSpeed; setSpeed derives the scaled values
    /// from them and resetSpeed puts them back.
    /// </summary>
    private PlanarMovementParameters.PlanarMovementProperties backup;
    private float baseSpeed;
    private float boostSpeed;

    #endregion
    public override string GetInfo()
    {
        return "Allows the player to grab on to boxes and drag them.";
    }

    protected override void Awake()
    {
        base.Awake();
        // ~0 sets every bit of the layer mask.
        boxHitInfoFilter = new HitInfoFilter(~0, false, false);

        // Created once per instance and swapped onto each grabbed box's rigidbody while it is
        // dragged; the box's own material is kept in originalMaterial.
        draggableMaterial = new PhysicsMaterial2D("Frictionless 2D");
        draggableMaterial.friction = 0f;
        draggableMaterial.bounciness = 0f;
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void CheckExitTransition()
    {
        // Harmed2D is queued every frame, before any check.
        CharacterStateController.EnqueueTransition<Harmed2D>();

        // The grab ends when the button is released, the character leaves the ground, the grab
        // point moves outside the body's vertical span, or the box's speedMultiplier is zero.
        if (!CharacterActions.pullpush.value || !CharacterActor.IsGrounded || !GrabbedBoxIsCloseBy() || !GrabbedBoxIsMovable())
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
    }

    /// <summary>
    /// Entry needs all three: grounded, the pull/push action started this frame, and a close box
    /// found.
    /// </summary>
    public override bool CheckEnterTransition(CharacterState fromState)
    {
        if (!CharacterActor.IsGrounded)
            return false;

        if (!CharacterActions.pullpush.Started)
            return false;

        if (!DetectBoxNearby())
            return false;

        return true;
    }

    private bool DetectBoxNearby()
    {

        // Reset so that a stale box from an earlier grab cannot pass the checks below.
        boxDraggable = null;
        for (int i = 0; i < CharacterActor.Triggers.Count; i++)
        {
            // The out parameter overwrites boxDraggable on every iteration, so the loop stops at
            // the first close box.
            if (IndexedMonoBehaviour<Draggable>.TryGetMonoBehaviour(CharacterActor.Triggers[i].gameObject, out boxDraggable) && GrabbedBoxIsCloseBy())
                break;
        }

        // Needed because, when no iteration breaks, boxDraggable holds whatever the last lookup
        // left, which may be null or a distant box.
        if (!GrabbedBoxIsCloseBy())
            return false;

        //- Box is on the right side
        if (CharacterActor.Forward.x > 0)
        {
            // Facing right with a Right-side box starts without the pull trigger and sets
            // grabbingFromLeftSide; facing right with any other side starts pulling instead.
            if (boxDraggable.side == Draggable.Side.Right)
            {
                startPulling = false;
                grabbingFromLeftSide = true;

                return true;
            }
            else
            {
                startPulling = true;
                grabbingFromLeftSide = false;

                return true;
            }
        }
        else
        {
            // Facing left, the two flags mirror the right-facing case: a Left-side box means no
            // pull and right-side grab, any other side means pull from the left.
            if (boxDraggable.side == Draggable.Side.Left)
            {
                startPulling = false;
                grabbingFromLeftSide = false;

                return true;
            }
            else
            {
                startPulling = true;
                grabbingFromLeftSide = true;

                return true;
            }
        }
    }

    private bool GrabbedBoxIsCloseBy()
    {
        if (boxDraggable == null || !boxDraggable.gameObject.activeInHierarchy)
            return false;

        var grabPoint = boxDraggable.grabPosition.position;
        // Only height is compared; horizontal range comes from the trigger overlap. Example:
        // Bottom.y 0, Top.y 1.8, grab point y 0.9 gives true, and 2.0 gives false.
        return grabPoint.y >= CharacterActor.Bottom.y && grabPoint.y <= CharacterActor.Top.y;
    }

    private bool GrabbedBoxIsMovable()
    {
        if (boxDraggable == null || !boxDraggable.gameObject.activeInHierarchy)
            return false;

        // A zero speedMultiplier marks the box as not movable and ends the grab.
        return !(boxDraggable.speedMultiplier == 0);
    }

    protected override void PostEnterBehaviour(float dt, CharacterState fromState)
    {
        // Velocity is zeroed before the teleport so the character does not carry earlier momentum
        // into the grab.
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
        CharacterActor.Velocity = Vector3.zero;

        // The character is kept facing the grab point for the whole grab; ExitBehaviour clears it.
        forceLookTo = boxDraggable.grabPosition;
        if (startPulling)
            CharacterStateController.Animator.SetTrigger(startPullingTrigger);
        else
            CharacterStateController.Animator.ResetTrigger(startPullingTrigger);
        CharacterStateController.Animator.SetBool(isGrabbingRightBoolean, grabbingFromLeftSide);

        // Places the character on the grab side of the box. Example: grab x 5, body width 0.6,
        // distanceToBox 1, left side gives sign 1 and x = 5 - (0.3 + 1) = 3.7.
        float sign = grabbingFromLeftSide ? 1 : -1;
        CharacterActor.Teleport(new Vector3(boxDraggable.grabPosition.position.x
            - sign * (CharacterActor.BodySize.x / 2 + distanceToBox),
            CharacterActor.Position.y, CharacterActor.Position.z));

        // Must follow the teleport so the offset is measured from the final grab position.
        xOffset = CharacterActor.Position.x - boxDraggable.rigidbody2D.position.x;
        originalMaterial = boxDraggable.rigidbody2D.sharedMaterial;
        boxDraggable.rigidbody2D.sharedMaterial = draggableMaterial;

        boxDraggable.OnStartDrag.Invoke();

        if (boxDraggable.prompt != null)
            boxDraggable.prompt.HidePrompt();

        boxDraggable.beingDragged = true;

        // Runs last, once per grab, so backup holds the unscaled values before setSpeed first
        // changes them.
        storeSpeed();
    }

    private void storeSpeed()
    {
        backup = movementParameters.planarMovementParameters.stableMovement;
        baseSpeed = movementParameters.planarMovementParameters.baseSpeedLimit;
        boostSpeed = movementParameters.planarMovementParameters.boostSpeedLimit;
    }
    private void setSpeed()
    {
        // Built from backup each frame, so the scaling never compounds. Example: acceleration 20
        // and Speed 0.5 give 10.
        movementParameters.planarMovementParameters.stableMovement = new PlanarMovementParameters.PlanarMovementProperties(backup.acceleration * boxDraggable.Speed, backup.deceleration * boxDraggable.Speed);
        movementParameters.planarMovementParameters.baseSpeedLimit = baseSpeed * boxDraggable.Speed;
        movementParameters.planarMovementParameters.boostSpeedLimit = baseSpeed * boxDraggable.Speed;
    }
    private void resetSpeed()
    {
        movementParameters.planarMovementParameters.stableMovement = backup;
        movementParameters.planarMovementParameters.baseSpeedLimit = baseSpeed;
        // Boost limit is restored to the value saved before dragging began.
        movementParameters.planarMovementParameters.boostSpeedLimit = boostSpeed;
    }


    /// <summary>
    /// Shared by all instances and reused each frame; it is cleared before every fill.
    /// </summary>
    private static List<ContactPoint2D> grabbedContacts = new List<ContactPoint2D>(32);
    protected override void AdditionalPostUpdateBehaviour(float dt)
    {
        // Reapplied every update so a change in the box's Speed during the grab takes effect.
        setSpeed();

        grabbedContacts.Clear();
        boxDraggable.rigidbody2D.GetContacts(grabbedContacts);

        Vector2 currentVelocity = CharacterActor.Velocity;
        // Near-zero velocities are skipped because they have no usable direction for the angle
        // test.
        if (currentVelocity.magnitude > .001f)
        {
            //- Arrow for current movement direction
            Extensions.Draw(currentVelocity, CharacterActor.Center, Color.black, width: 0);


            var characterCollider = (CharacterActor.ColliderComponent as ColliderComponent2D).collider;
            for (int i = grabbedContacts.Count - 1; i >= 0; i--)
            {
                var c = grabbedContacts[i];
                // Contacts between the box and the character itself are ignored.
                if (c.collider != characterCollider)
                {
                    // Selects a contact whose normal is within 30 degrees of the reverse of the
                    // character's velocity, with the relative-velocity check as well.
                    if (ContactInDirection(c, 30f, -currentVelocity))
                    {
                        CharacterActor actor;
                        // Only colliders that do not belong to a CharacterActor cut the
                        // character's velocity; the first match ends the loop.
                        if (!CharacterActor.ActorColliderCache.TryGetValue(c.collider, out actor))
                        {
                            //- Walls
                            CharacterActor.Velocity = currentVelocity.killMagnitudeInOneDirection(-c.normal);
                            break;
                        }
                    }
                }
            }
        }
        // Moves the box back to the stored offset. Example: xOffset -1.3, character x 4.0, box x 5
        // gives diff 4.0 - 5 + 1.3 = 0.3, so the box moves to 5.3.
        float diff = CharacterActor.Position.x - boxDraggable.rigidbody2D.position.x - xOffset;

        Vector2 boxPos = boxDraggable.rigidbody2D.position;
        boxPos.x += diff;

        boxDraggable.rigidbody2D.position = boxPos;

        Vector2 boxVelocity = boxDraggable.rigidbody2D.velocity;
        // Only x is copied, so the box keeps its own vertical velocity, such as falling.
        boxVelocity.x = CharacterActor.Velocity.x;

        boxDraggable.rigidbody2D.velocity = boxVelocity;
    }

    protected static bool ContactInDirection(ContactPoint2D contactPoint, float minAngle, Vector2 direction, bool checkRelativeVelocity = true)
    {
        // Degenerate normals (squared length below .001) never match; otherwise the normal must be
        // within minAngle degrees of direction.
        if ((contactPoint.normal.sqrMagnitude >= .001f) && Vector2.Angle(contactPoint.normal, direction) <= minAngle)
        {
            // The relative-velocity test also passes when that velocity is near zero, or when it
            // points within 90 degrees of direction.
            if (checkRelativeVelocity)
                return contactPoint.relativeVelocity.sqrMagnitude <= .001f || (Vector2.Angle(contactPoint.relativeVelocity, direction) <= 90);
            else
                return true;
        }
        return false;
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        forceLookTo = null;

        // Uses boxDraggable before it is nulled below, so these steps must stay in this order.
        boxDraggable.rigidbody2D.sharedMaterial = originalMaterial;

        boxDraggable.OnStopDrag.Invoke();

        if (boxDraggable.prompt != null)
            boxDraggable.prompt.ShowPrompt();

        boxDraggable.beingDragged = false;
        boxDraggable = null;

        // Restores the planar movement values captured on entry.
        resetSpeed();
    }

    /// <summary>
    /// Replaces the base version, feeding the animator raw input axes, speeds and body height.
    /// </summary>
    public override void UpdateAnimatorParamaters()
    {
        CharacterStateController.Animator.SetFloat(movementParameters.verticalSpeedParameter, CharacterActor.LocalVelocity.y);
        CharacterStateController.Animator.SetFloat(movementParameters.planarSpeedParameter, CharacterActor.PlanarVelocity.magnitude);

        CharacterStateController.Animator.SetFloat(movementParameters.horizontalAxisParameter, CharacterActions.movement.value.x);
        CharacterStateController.Animator.SetFloat(movementParameters.verticalAxisParameter, CharacterActions.movement.value.y);

        CharacterStateController.Animator.SetFloat(movementParameters.heightParameter, CharacterActor.BodySize.y);
    }

}
