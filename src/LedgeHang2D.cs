/*
 * Lets a 2D character grab a ledge and hang from it, then climb over it or drop.
 * CheckEnterTransition accepts only an airborne character that is not rising out of normal
 * movement, and runs IsValidLedge. IsValidLedge uses DetectLedge's downward probes above the head
 * on each side, picks a side from facing or input, checks tag and surface angle, confirms the
 * corner with a sideways probe and stores the hit in grabbedToHitInfo. EnterBehaviour pins the
 * kinematic actor to that point through a child transform reparented to the hit object, so the
 * hang follows the ledge object when it moves. UpdateBehaviour and LateUpdate drive Hanging and
 * TopingUp, and FixedUpdate pushes weight onto a rigidbody ledge. Any exitReason other than None,
 * set by input, the TopUpFinished event or a lost collider, returns the character to normal
 * movement.
 */
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using DV.Utils;
using FMODUnity;

/// <summary>
/// Basic ledge-hang state.
/// </summary>
[AddComponentMenu("Character/States/Ledge Hang 2D")]
public class LedgeHang2D : CharacterState
{
    /// <summary>
    /// Any value other than None makes CheckExitTransition enqueue NormalMovement2D; EnterBehaviour
    /// resets it to None.
    /// </summary>
    public enum ExitReason
    {
        None,
        Down,
        Up,
        Break
    }

    /// <summary>
    /// None is set on exit or when the grab breaks, so FixedUpdate and LateUpdate then do nothing.
    /// </summary>
    public enum LedgeHangingState
    {
        Hanging,
        TopingUp,
        None,
    }

    /// <summary>
    /// Read once in Awake into ledgeHitInfoFilter, so later changes to the mask do not affect
    /// detection.
    /// </summary>
    [Header("Filter")] [SerializeField]
    protected LayerMask layerMask = new();

    [SerializeField]
    protected string tagName = "Untagged";

    [SerializeField]
    protected bool filterByTag;

    /// <summary>
    /// Surfaces whose normal is more than this many degrees from the character's up direction are
    /// rejected as ledges.
    /// </summary>
    protected const float MaxLedgeVerticalAngle = 50f;

    /// <summary>
    /// In the code this is the horizontal distance of each downward probe from the detection point,
    /// and also the length of the sideways confirmation ray in IsValidLedge.
    /// </summary>
    [Header("Detection")]
    [Tooltip(
        "How far the hands are from the character along the forward direction. The \"extra\" is because this value is added to the current body radius (BodySize.x / 2). This allows runtime changes in the body size without affecting the ledge detection.")]
    [Min(0f)]
    [SerializeField]
    protected float forwardDetectionOffset = 0.5f;

    /// <summary>
    /// Measured from CharacterActor.Top along this transform's up, e.g. a top at y 2 puts the
    /// probes' start at y 3.8.
    /// </summary>
    [Tooltip(
        "How far the hands are the character along the up direction. The \"extra\" is because this value is added to the current body height (BodySize.y). This allows runtime changes in the body size without affecting the ledge detection.")]
    [Min(0.05f)]
    [SerializeField]
    protected float upwardsDetectionOffset = 1.8f;

    /// <summary>
    /// Length of the downward probes, e.g. from y 3.8 down to 3.75 with the defaults.
    /// </summary>
    [Tooltip("The distance used by the raycast methods.")]
    [Min(0.05f)]
    [SerializeField]
    protected float ledgeDetectionDistance = 0.05f;

    /// <summary>
    /// Added to half the body height for the upward obstacle ray from the centre, e.g. 1.3 for a
    /// body 2 units tall.
    /// </summary>
    [Tooltip("Top obstacle detection distance.")]
    [Min(0.05f)]
    [SerializeField]
    protected float topObstacleDetectionDistance = 0.3f;

    /// <summary>
    /// Added to the grab point along the character's up and forward to get the hang position.
    /// </summary>
    [Header("Offset Grabbed")]
    [SerializeField]
    protected float verticalOffset = 0f;

    [SerializeField]
    protected float forwardOffset = 0f;
    
    [Tooltip(
        "If the previous state (\"fromState\") is contained in this list the autoClimbUp flag will be triggered.")]
    [SerializeField]
    protected CharacterState[] forceAutoClimbUpStates;

    [Header("Sounds")] 
    public EventReference holdLedgeSound;
    
    /// <summary>
    /// Distance past the grab point, along forward, that is checked with canBeOn before climbing
    /// and used as the final top-up position.
    /// </summary>
    [Header("Step Up Process")]
    [Tooltip("The distance from the corner towards the platform the player ends steeping into")]
    [SerializeField]
    protected float forwardStep = 0.5f;

    /// <summary>
    /// Seconds of TopingUp before the actor moves to the step point; until then it stays at the
    /// hanging position.
    /// </summary>
    [SerializeField]
    protected float forwardStepTime = 1f;

    /// <summary>
    /// When true, Hanging starts the top-up as soon as the step point is free, without up input.
    /// </summary>
    [Header("Movement")]
    [SerializeField]
    protected bool autoClimbUp = true;
    
    protected LedgeHangingState state = LedgeHangingState.Hanging;
    protected ExitReason exitReason = ExitReason.None;

    protected bool forceAutoClimbUp;


    protected HitInfoFilter ledgeHitInfoFilter;

    public override string GetInfo()
    {
        return "Allows the player to grab on ledges.";
    }

    /// <summary>
    /// Moved to the hanging position during the top-up and reset to local zero on exit.
    /// </summary>
    public Transform graphicRoot;
    public Transform topUpAnimationRoot;

    [Header("Animation")] [SerializeField] public string topUpParameter = "TopUp";
    /// <summary>
    /// The listener marks the exit as Up and forces grounding, but only while this state is
    /// current.
    /// </summary>
    public DV.Events.AnimationGameEvent TopUpFinished;

    /// <summary>
    /// Its NotGroundedForcedGround holds the ledge object while hanging and is cleared on exit.
    /// </summary>
    public GroundStepManager GroundStepManager;

    protected override void Awake()
    {
        base.Awake();

        ledgeHitInfoFilter = new HitInfoFilter(layerMask, false, true, 0f, float.PositiveInfinity);

        // Child transform that marks the grab point; EnterBehaviour reparents it to the ledge
        // object so it moves with it.
        var reference = new GameObject("ClimbUpReference");
        reference.transform.parent = transform;
        grabbedPositionReference = reference.transform;
    }

    protected override void Start()
    {
        base.Start();

        // The top-up relies on Animator.SetTrigger, so the state removes itself when no Animator
        // is set.
        if (CharacterStateController.Animator == null)
        {
            Debug.Log(
                "The LadderClimbing state needs the character to have a reference to an Animator component. Destroying this state...");
            Destroy(this);
        }

        TopUpFinished.AddListener(this, (c, e) =>
        {
            if (CharacterStateController.CurrentState == this)
            {
                exitReason = ExitReason.Up;
                CharacterActor.ForceGrounded();

                return true;
            }

            return false;
        });
    }

    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        CharacterStateController.EnqueueTransition<FlyingAway2D>();
        if (exitReason != ExitReason.None)
        {
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
        }
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        if (CharacterActor.IsGrounded)
            return false;

        // A character still rising out of normal movement cannot grab.
        if (fromState is NormalMovement2D && CharacterActor.IsAscending)
        {
            return false;
        }

        // On success this also fills grabbedToHitInfo and flipCharacterOnEnter, which
        // EnterBehaviour uses.
        if (!IsValidLedge(CharacterActor.Position, fromState))
        {
            return false;
        }

        // grabbedPositionReference still holds the previous grab point, so the same spot is
        // refused for 0.5 seconds after the last top-up or drop, e.g. a point 0.2 away at 0.3
        // seconds is rejected.
        if (Time.time - grabExitTime < 0.5f && Vector3.Distance(grabbedToHitInfo.point, grabbedPositionReference.position) < 0.5f)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Offset from the grab point to the actor's position, fixed at entry, so the hands stay on the
    /// edge while the ledge object moves.
    /// </summary>
    private Vector3 grabPosToHangPos;

    /// <summary>
    /// Set when a top-up or drop starts; read by the re-grab check in CheckEnterTransition.
    /// </summary>
    private float grabExitTime = 0f;

    private Transform grabbedPositionReference;
    private HitInfo grabbedToHitInfo;

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        FMODExtensions.PlayOneShot(holdLedgeSound, CharacterActor);

        // A kinematic actor that is never grounded, so its position can be set directly each
        // frame.
        CharacterActor.alwaysNotGrounded = true;
        CharacterActor.IsKinematic = true;
        CharacterActor.Velocity = Vector3.zero;
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
        GroundStepManager.NotGroundedForcedGround = grabbedToHitInfo.collider2D.gameObject;

        exitReason = ExitReason.None;
        forceAutoClimbUp = fromState is LadderClimbing2D;
        

        // Set by IsValidLedge when the grabbed side is opposite to the way the actor faces.
        if (flipCharacterOnEnter)
            CharacterActor.Forward = -CharacterActor.Forward;
        
        var additionalOffsetOnEnter = verticalOffset * CharacterActor.Up + forwardOffset * CharacterActor.Forward;
        targetPosition = grabbedToHitInfo.point + additionalOffsetOnEnter;
        CharacterActor.Position = targetPosition;

        state = LedgeHangingState.Hanging;

        // The reference is set after reparenting, so it sits at the grab point and then follows
        // the hit object.
        grabbedPositionReference.parent = grabbedToHitInfo.transform;
        grabbedPositionReference.position = grabbedToHitInfo.point;
        
        grabPosToHangPos = targetPosition - grabbedToHitInfo.point;
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        CharacterActor.Velocity = Vector3.zero;
        CharacterActor.IsKinematic = false;
        CharacterActor.alwaysNotGrounded = false;
        graphicRoot.localPosition = Vector3.zero;
        forceAutoClimbUp = false;
        
        // Stops the positioning in LateUpdate and the weight force in FixedUpdate once the state
        // has been left.
        this.state = LedgeHangingState.None;
        // The reference can be destroyed along with the ledge object it was parented to, so a new
        // one is made here.
        if (grabbedPositionReference == null)
            grabbedPositionReference = new GameObject("ClimbUpReference").transform;
        grabbedPositionReference.parent = transform;
        GroundStepManager.NotGroundedForcedGround = null;
        CharacterActor.ClearIndirectGround();
    }

    private Vector3 targetPosition;

    public float toppingUpElapsed;

    public override void UpdateBehaviour(float dt)
    {
        // A destroyed, disabled or inactive ledge collider breaks the grab at once.
        if (grabbedToHitInfo.collider2D == null || !grabbedToHitInfo.collider2D.enabled || !grabbedToHitInfo.collider2D.gameObject.activeInHierarchy)
        {
            exitReason = ExitReason.Break;
            state = LedgeHangingState.None;
            return;
        }
        else
        {
            switch (state)
            {
                case LedgeHangingState.Hanging:
                {
                    // Up input or an auto flag starts the top-up only if the character can stand
                    // at forwardStep past the grab point; otherwise down input drops it.
                    if ((CharacterActions.up.value || autoClimbUp || forceAutoClimbUp) &&
                        this.CharacterActor.canBeOn(grabbedPositionReference.position +
                                                    CharacterActor.Forward * forwardStep))
                    {
                        state = LedgeHangingState.TopingUp;
                        toppingUpElapsed = 0f;
                        CharacterStateController.Animator.SetTrigger(topUpParameter);
                        
                        grabExitTime = Time.time;
                    }
                    else if (CharacterActions.down.value)
                    {
                        grabExitTime = Time.time;
                        exitReason = ExitReason.Down;
                    }

                    //keep grabbed to the position, only pivot rotation around (hands stay on the edge)
                    CharacterActor.Position = grabbedPositionReference.position + grabPosToHangPos;
                    break;
                }
                
                // For example, a grab at (4,3) facing +X with forwardStep 0.5 keeps the actor at
                // the hang position for forwardStepTime, then puts it at (4.5,3), while
                // graphicRoot stays at the hang position.
                case LedgeHangingState.TopingUp:
                {
                    var hangingPosition = grabbedPositionReference.position + grabPosToHangPos;
                    toppingUpElapsed += dt;

                    var intermPos = Vector3.zero;
                    if (toppingUpElapsed > forwardStepTime)
                    {
                        intermPos = grabbedPositionReference.position + CharacterActor.Forward * forwardStep - hangingPosition;
                    }
                    
                    //keep grabbed to the position, but translate character to next location
                    CharacterActor.Position = hangingPosition + intermPos;

                    graphicRoot.position = hangingPosition;
                    break;
                }
            }
        }
        
        // Velocity is zeroed every update because position is set directly while hanging.
        CharacterActor.Velocity = Vector3.zero;
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case LedgeHangingState.Hanging:
            case LedgeHangingState.TopingUp:

                var groundCollider = grabbedToHitInfo.collider2D;
                if (CharacterActor.applyWeightToGround)
                {
                    if (groundCollider != null && groundCollider.attachedRigidbody != null)
                    {
                        // Pushes down at the grab point with mass times weightGravity, e.g. mass 1
                        // and weightGravity 9.8 give 9.8 along the character's down.
                        groundCollider.attachedRigidbody.AddForceAtPosition(
                        -CharacterActor.transform.up * CharacterActor.CharacterBody.Mass * CharacterActor.weightGravity,
                        grabbedPositionReference.position);
                    }
                }
                
                break;
        }
    }

    /// <summary>
    /// Reapplies the TopingUp placement later in the frame, using the reference's current position.
    /// </summary>
    private void LateUpdate()
    {
        if (state == LedgeHangingState.TopingUp)
        {
            var hangingPosition = grabbedPositionReference.position + grabPosToHangPos;

            var intermPos = Vector3.zero;
            if (toppingUpElapsed > forwardStepTime)
            {
                intermPos = grabbedPositionReference.position + CharacterActor.Forward * forwardStep - hangingPosition;
            }
            
            //keep grabbed to the position, but translate character to next location
            CharacterActor.Position = hangingPosition + intermPos;
            
            graphicRoot.position = hangingPosition;
        }
    }

    protected bool flipCharacterOnEnter;
    
    /// <summary>
    /// Checks if a position is surrounding a climbable edge with ledge hang available.
    /// </summary>
    private bool IsValidLedge(Vector3 characterPosition, CharacterState fromState)
    {
        flipCharacterOnEnter = false;
        
        DetectLedge(characterPosition, out var rightHitInfo, out var leftHitInfo);

        var isFromLadder = fromState is LadderClimbing2D;
        var isInputZero = !CharacterActions.right.value && !CharacterActions.left.value;
        // Coming from a ladder, the side from input is tried first (facing decides when there is
        // no input), then the other side; the flip is set when the chosen side is opposite to
        // facing.
        if (isFromLadder)
        {
            if (isInputZero && CharacterActor.Forward.x > 0
                || CharacterActions.right.value)
            {
                if (rightHitInfo.hit)
                {
                    grabbedToHitInfo = rightHitInfo;
                    flipCharacterOnEnter = CharacterActor.Forward.x < 0;
                }
                else if (leftHitInfo.hit)
                {
                    grabbedToHitInfo = leftHitInfo;
                    flipCharacterOnEnter = CharacterActor.Forward.x > 0;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (leftHitInfo.hit)
                {
                    grabbedToHitInfo = leftHitInfo;
                    flipCharacterOnEnter = CharacterActor.Forward.x > 0;
                }
                else if (rightHitInfo.hit)
                {
                    grabbedToHitInfo = rightHitInfo;
                    flipCharacterOnEnter = CharacterActor.Forward.x < 0;
                }
                else
                {
                    return false;
                }
            }
        }
        else
        {
            // From any other state, only the side the actor faces is accepted.
            if (CharacterActor.Forward.x > 0)
                grabbedToHitInfo = rightHitInfo;
            else
                grabbedToHitInfo = leftHitInfo;

            if (!grabbedToHitInfo.hit)
                return false;
        }
            
        // Tells which side was chosen by matching the point with the right probe's hit.
        var isHittingToTheRight = grabbedToHitInfo.point == rightHitInfo.point;
        

        // Ledge filtering.
        if (filterByTag && !string.Equals(grabbedToHitInfo.transform.tag, tagName))
        {
            return false;
        }

        // The angle between the up direction (of the character) and the normal of the potential ledge must not exceed
        // a specified value.
        if (Vector3.Angle(CharacterActor.Up, grabbedToHitInfo.normal) >
            MaxLedgeVerticalAngle)
        {
            return false;
        }

        // We scan again from the potential ledge point towards the character forward direction.
        // This is to detect any unwanted underlying part of the potential ledge.
        HitInfo forwardLedgeHitInfo = new();

        // Vector2.Perpendicular turns (x,y) into (-y,x), so a ledge normal of (0,1) gives (-1,0),
        // negated to (1,0) for a right-side ledge. The ray below starts on the character's side,
        // just under the ledge top, and travels toward the ledge to hit its side face.
        Vector3 forwardDetectionDir = isHittingToTheRight ?
            -Vector2.Perpendicular(grabbedToHitInfo.normal).normalized :
            Vector2.Perpendicular(grabbedToHitInfo.normal).normalized;
        
        CharacterActor.PhysicsComponent.Raycast(ref forwardLedgeHitInfo,
            grabbedToHitInfo.point - grabbedToHitInfo.normal * 0.05f - forwardDetectionDir * (forwardDetectionOffset),
            forwardDetectionDir * (forwardDetectionOffset),
            ledgeHitInfoFilter);

        Debug.DrawRay(grabbedToHitInfo.point - grabbedToHitInfo.normal * 0.05f - forwardDetectionDir * (forwardDetectionOffset), forwardDetectionDir * forwardDetectionOffset, Color.white, Time.deltaTime);

        // The side face must belong to the same collider as the top surface.
        if (!forwardLedgeHitInfo.hit || forwardLedgeHitInfo.collider2D != grabbedToHitInfo.collider2D)
        {
            return false;
        }

        // Each line runs along one surface, through its hit point and along the perpendicular of
        // its normal, and where the lines meet is the corner. A top hit (4.2,3) with normal (0,1)
        // and a side hit (4,2.95) with normal (-1,0) give lines y=3 and x=4, so the grab point
        // becomes (4,3).
        var p1 = ((Vector2)grabbedToHitInfo.point);
        var p2 = (Vector2)grabbedToHitInfo.point + Vector2.Perpendicular(grabbedToHitInfo.normal);

        var p3 = (Vector2)forwardLedgeHitInfo.point;
        var p4 = (Vector2)forwardLedgeHitInfo.point + Vector2.Perpendicular(forwardLedgeHitInfo.normal);

        bool hasIntersectionPoint = false;
        var intersectionPoint = DV.Utils.Extensions.GetIntersectionPointCoordinates(p1, p2, p3, p4, ref hasIntersectionPoint);

        if (hasIntersectionPoint)
        {
            grabbedToHitInfo.point = intersectionPoint;
        }

        return true;
    }



    /// <summary>
    /// Both hits stay default, with no hit, when something lies above the head.
    /// </summary>
    private void DetectLedge(Vector3 position, out HitInfo rightHitInfo, out HitInfo leftHitInfo)
    {
        leftHitInfo = default;
        rightHitInfo = default;
        
        // We check if there is no obstacle on top of the character.
        HitInfo upHitInfo = new();
        CharacterActor.PhysicsComponent.Raycast(ref upHitInfo, CharacterActor.Center,
            CharacterActor.Up * (topObstacleDetectionDistance + CharacterActor.BodySize.y / 2),
            ledgeHitInfoFilter);

        if (upHitInfo.hit)
        {
            return;
        }

        // We check the ledge in both left and right directions.
        var right = this.transform.right;
        // Offsets use this transform's right and up, while the rays point along the actor's down
        // direction.
        var detectionPoint = CharacterActor.Top + this.transform.up * upwardsDetectionOffset;
        CharacterActor.PhysicsComponent.Raycast(ref rightHitInfo, detectionPoint + right * forwardDetectionOffset,
            -CharacterActor.Up * ledgeDetectionDistance, ledgeHitInfoFilter);
        
        CharacterActor.PhysicsComponent.Raycast(ref leftHitInfo, detectionPoint - right * forwardDetectionOffset,
            -CharacterActor.Up * ledgeDetectionDistance, ledgeHitInfoFilter);
        
        Debug.DrawRay(detectionPoint + right * forwardDetectionOffset, -CharacterActor.Up * ledgeDetectionDistance, Color.magenta, Time.deltaTime);
        Debug.DrawRay(detectionPoint - right * forwardDetectionOffset, -CharacterActor.Up * ledgeDetectionDistance, Color.magenta, Time.deltaTime);
    }
}
