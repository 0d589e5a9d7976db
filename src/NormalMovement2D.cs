/*
 * Drives 2D platformer movement for a character state: each update handles landing and hard falls,
 * resizes the body for crouching, applies gravity and jumps, moves planar velocity, and turns the
 * actor. Jump requests go through CanJump, which ProcessJump turns into velocity changes, jump
 * counters, events, sounds and particles. Planar motion takes its acceleration and deceleration
 * from stable, unstable or airborne parameters, scales them by the MaterialController's surface
 * and volume multipliers, and moves PlanarVelocity toward a target built from input. A shared
 * MovementBlock value gates jump, ground, air and crouch input; it is reset on enter and exit and
 * set for a limited time by a coroutine after a hard fall. After velocity is applied,
 * PostUpdateBehaviour switches the actor between its grounded and aerial layers and writes
 * animator parameters.
 */
using System;
using System.Collections;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This state serves as a multi purpose movement based state.
/// It is responsible for handling gravity and jump, walk and run, crouch, react to the different material properties, etc.
/// Basically it covers all the common movements involved in a typical game, from a 3D platformer to a first person walking
/// simulator.
/// </summary>
[AddComponentMenu("Character/States/Normal Movement 2D")]
public class NormalMovement2D : CharacterState
{
    /// <summary>
    /// Raised after every jump that passes the checks in ProcessJump, including a jump-down, and
    /// always after the more specific event for that jump.
    /// </summary>
    public event Action OnJumpPerformed;
    /// <summary>
    /// Raised with true for each jump started while grounded that is not a jump-down; ProcessJump
    /// only ever passes true.
    /// </summary>
    public event Action<bool> OnGroundedJumpPerformed;
    /// <summary>
    /// Raised with the air jumps still left whenever a jump starts while the actor is not grounded,
    /// which includes a late ground jump that did not use up an air jump.
    /// </summary>
    public event Action<int> OnNotGroundedJumpPerformed;
    public event Action OnJumpDownPerformed;

    /// <value>Modifies the ground speed calculation.</value>
    public float groundSpeedMultiplier = 1f;
    /// <value>Modifies the aereal speed calculation.</value>
    public float aerealSpeedMultiplier = 1f;


    /// <value>Print debug information when <c>true</c>.</value>
    public bool debug;
    /// <value>Move refrenced included in a <c>NormalMovementParameters</c> asset.</value>
    public NormalMovementParameters movementParameters;
    /// <value>Blocks all jump related movements when <c>true</c>.</value>
    public bool blockJump;
	/// <value>Performs a dash related state when the attack input is pressed.</value>
	public bool dashOnAttack;
	/// <value>Checks for any valid interactable object the actor is touching.</value>
	public bool canInteract;
    /// <value>This layer will be used for the aereal movement.</value>
    [SerializeField, Layer] public int AerealLayer;
    /// <value>The actor's original layer.</value>
    [System.NonSerialized] public int GroundedLayer;
    /// <value>The number of not grounded jumps left.</value>
    public int notGroundedJumpsLeft { get; private set; }
    /// <value>When set, the next jump check reports a jump for the actor's current state.</value>
    public bool enterJumping { get; set; }
	/// <value>Whether the actor is currently crouched.</value>
	public bool isCrouched { get; protected set; } = false; 
    /// <summary>
    /// These events are played as one-shots at the actor, except aerealLoop, which soundPlayer
    /// starts when the actor leaves the ground and stops on landing or exit.
    /// </summary>
    [Header("Sounds")]
    public EventReference jumpSoundEvent;
    public EventReference jumpDownSoundEvent;
    public EventReference fallGroundSoundEvent;
    public EventReference aerealLoop;
    /// <summary>
    /// The default of -1 has every bit set, so landing on any layer plays the fall sound until the
    /// mask is narrowed.
    /// </summary>
    public LayerMask fallSoundLayerMask = -1;
    public ParticleSystem jumpGroundParticles;
    /// <summary>
    /// Optional; it is fed the post-simulation velocity each PostUpdateBehaviour and stopped in
    /// ExitBehaviour.
    /// </summary>
    public FMODMovementPlayer movementPlayer;
    public ParticleSystem fallGroundParticles;

    /// <summary>
    /// Found in Awake and required: without it the state disables itself, and the planar, jump and
    /// transition code all read its current surface and volume.
    /// </summary>
    protected MaterialController materialController;

    /// <summary>
    /// Set when a jump starts with cancelJumpOnRelease on, and cleared once the jump is cut, its
    /// time window ends, the actor falls, teleports or the state exits; while it is set,
    /// ProcessJump looks for no new jump.
    /// </summary>
    protected bool isAllowedToCancelJump = false;
    /// <summary>
    /// Kept between frames so toggle mode can flip it on each press; wanting to crouch forces it
    /// off.
    /// </summary>
    protected bool wantToRun = false;
    /// <summary>
    /// Recomputed every grounded or unstable frame, but in the air it is set only on the frame the
    /// actor leaves the ground and then kept.
    /// </summary>
    protected float currentPlanarSpeedLimit = 0f;
    protected float targetHeight = 1f;
    /// <summary>
    /// Cleared by a jump that resolves to Grounded and set again on every grounded frame, so the
    /// late-jump window after leaving a ledge cannot give a second ground jump.
    /// </summary>
    protected bool groundedJumpAvailable = true;
    /// <summary>
    /// Stored at jump time so a later jump cancel projects velocity onto the same axis the jump
    /// used.
    /// </summary>
    protected Vector3 jumpDirection = Vector3.zero;
    protected Vector3 targetLookingDirection = Vector3.zero;
    protected bool wantToCrouch = false;
    /// <summary>
    /// True when down was already held on entering the state and kept only while down stays held,
    /// so a held down carried in from another state does not start a crouch.
    /// </summary>
    protected bool ignoreCrouched = false;
    /// <summary>
    /// Each true flag blocks that kind of movement; reset to allAllowed on enter and exit and set
    /// temporarily by BlockMovementFor.
    /// </summary>
    protected MovementBlock movementBlock;

    [System.NonSerialized]
    private float lastRecordedFallSpeed = 0;

    /// <value>When set, this <c>Transform</c> will force the actor to look to it.</value>
    [System.NonSerialized] public Transform forceLookTo = null;
    /// <value>When <c>true</c> the user's input will be ignored for determining the target rotation.</value>
    [System.NonSerialized] public bool ignoreLookToInput = false;

    /// <summary>
    /// Created in Start only when canInteract is set, and used only under the same flag.
    /// </summary>
    protected InteractableProcessor interactableProcessor;
    /// <summary>
    /// Created in Start, so gravity is not processed for any update that comes before Start.
    /// </summary>
    protected GravityProcessor gravityProcessor;

    protected FMODEventPlayer soundPlayer;

    /// <summary>
    /// Chosen again each frame by SetMotionValues and scaled by the material multipliers before
    /// ProcessPlanarMovement uses its acceleration and deceleration.
    /// </summary>
    protected PlanarMovementParameters.PlanarMovementProperties currentMotion;

    /// <summary>
    /// Outcome of CanJump: Invalid means no jump, Grounded uses up the ground jump, NotGrounded
    /// uses up one air jump, and JumpDown asks to drop through a one-way edge and uses up neither.
    /// </summary>
    public enum JumpResult
    {
        Invalid,
        Grounded,
        NotGrounded,
        JumpDown
    }

    /// <summary>
    /// A set of movement restrictions; a non-zero MoveTowards reshapes the input vector through
    /// killMagnitudeInOneDirection in every planar branch.
    /// </summary>
    public struct MovementBlock
    {
        public MovementBlock(bool jump, bool groundMovement, bool aerialMovement, bool crouch, Vector2 moveTowards)
        {
            Jump = jump;
            GroundMovement = groundMovement;
            AerialMovement = aerialMovement;
            Crouch = crouch;
            MoveTowards = moveTowards;
        }

        public bool Jump;
        public bool GroundMovement;
        public bool AerialMovement;
        public bool Crouch;
        public Vector2 MoveTowards;

        public static MovementBlock allBlocked = new MovementBlock(true, true, true, true, Vector2.zero);
        /// <summary>
        /// The unrestricted value that enter, exit and the newest finished block coroutine put
        /// back.
        /// </summary>
        public static MovementBlock allAllowed = new MovementBlock(false, false, false, false, Vector2.zero);
    }

    /// <summary>
    /// Gets the sound player and MaterialController and records the grounded layer; if the
    /// controller is missing, it logs, disables the component and returns before the layer fields
    /// are set.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        soundPlayer = gameObject.GetOrAddComponent<FMODEventPlayer>();

        notGroundedJumpsLeft = movementParameters.verticalMovementParameters.availableNotGroundedJumps;

        materialController = this.GetComponentInBranch<CharacterActor, MaterialController>(true);

        if (materialController == null)
        {
            Debug.Log("Missing MaterialController component");
            enabled = false;
            return;
        }

        GroundedLayer = CharacterActor.gameObject.layer;

        // An AerealLayer of 0 is treated as unset, and making it equal to GroundedLayer turns off
        // the layer swap in PostUpdateBehaviour.
        if (AerealLayer == 0) AerealLayer = GroundedLayer;
    }

    /// <summary>
    /// Builds the processors that depend on the actor and parameters, and sets the crouch ratio
    /// limit from the body's current shape.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        enterJumping = false;

        if (canInteract) interactableProcessor = new InteractableProcessor(CharacterActor);
        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, materialController);

        targetHeight = CharacterActor.DefaultBodySize.y;

        float aspectRatio = CharacterActor.BodySize.x / CharacterActor.BodySize.y;
        // Keeps crouched height from falling below body width: a 1 by 2 body has ratio 0.5, so a
        // configured 0.3 becomes 0.5 and the crouched height becomes 1.
        movementParameters.crouchParameters.heightRatio = Mathf.Max(aspectRatio, movementParameters.crouchParameters.heightRatio);
    }

    /// <summary>
    /// Subscribes only while enabled, so OnTeleport is not called on a disabled state.
    /// </summary>
    private void OnEnable()
    {
        CharacterActor.OnTeleport += OnTeleport;
    }

    private void OnDisable()
    {
        CharacterActor.OnTeleport -= OnTeleport;
    }

    public override string GetInfo()
    {
        return "This state serves as a multi purpose movement based state. It is responsible for handling gravity and jump, walk and run," +
			" crouch, react to the different material properties, etc. Basically it covers all the common movements involved in a " +
			"typical game, from a 3D platformer to a first person walking simulator.";
    }

    /// <summary>
    /// Aims at the current forward so the actor does not turn back toward its pre-teleport heading,
    /// and closes any open jump-cancel window.
    /// </summary>
    private void OnTeleport(Vector3 position, Quaternion rotation)
    {
        targetLookingDirection = CharacterActor.Forward;
        isAllowedToCancelJump = false;
    }

    public bool FollowExternalReference
    {
        get { return movementParameters.lookingDirectionParameters.followExternalReference; }
        set { movementParameters.lookingDirectionParameters.followExternalReference = value; }
    }

    public bool UseGravity
    {
        get { return movementParameters.verticalMovementParameters.useGravity; }
        set { movementParameters.verticalMovementParameters.useGravity = value; }
    }

    /// <summary>
    /// Harmed2D, FlyingAway2D, LadderClimbing2D and PlayAnimation2D are queued on every call; the
    /// other candidates depend on input, triggers, grounding or the current water volume.
    /// </summary>
    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        CharacterStateController.EnqueueTransition<FlyingAway2D>();

        // A dash press is checked before attack, and dashOnAttack turns an attack press into a
        // dash; pull/push is checked only when neither was pressed and the actor is grounded.
        if (CharacterActions.dash.Started) CharacterStateController.EnqueueTransition<Dash2D>();
        else if (CharacterActions.attack.Started)
        {
            if (dashOnAttack) CharacterStateController.EnqueueTransition<Dash2D>();
            else CharacterStateController.EnqueueTransition<Attack2D>();
        }
        else if (CharacterActor.IsGrounded)
        {
            if (CharacterActions.pullpush.Started) CharacterStateController.EnqueueTransition<PushPull2D>();
        }
        CharacterStateController.EnqueueTransition<LadderClimbing2D>();
		// The floating, rope and handle states are only considered while the actor is inside at
		// least one trigger.
		if (CharacterActor.Triggers.Count != 0) {
			// Because && binds tighter than ||, Float2D is queued for a fresh jump press in the
			// air, or for a jump held from earlier while the actor moves downward.
			if (CharacterActions.jump.Started && !CharacterActor.IsGrounded ||
			   (!CharacterActions.jump.Started && CharacterActions.jump.value && CharacterActor.Velocity.y < 0) ) {
			    CharacterStateController.EnqueueTransition<Float2D>();
			}
			CharacterStateController.EnqueueTransition<RopeClimbing2D>();
			CharacterStateController.EnqueueTransition<HandleHang2D>();
		}
        if (!CharacterActor.IsGrounded) CharacterStateController.EnqueueTransition<LedgeHang2D>();
        // Water is recognized by the tag name of the current volume, not by a layer.
        if (materialController.CurrentVolume.tagName == "Water") CharacterStateController.EnqueueTransition<WaterMovement2D>();
        CharacterStateController.EnqueueTransition<PlayAnimation2D>();
    }

    /// <summary>
    /// Picks the motion set for grounded-stable, grounded-unstable or airborne, then scales it: for
    /// example acceleration 50 on a 0.5 surface in a 0.8 volume becomes 20, while in the air only
    /// the volume's 0.8 applies, giving 40.
    /// </summary>
    private void SetMotionValues()
    {
        if ( CharacterActor.IsGrounded )
		{
			if ( CharacterActor.IsStable ) currentMotion = movementParameters.planarMovementParameters.stableMovement;
			else currentMotion = movementParameters.planarMovementParameters.unstableGroundedMovement;
		}
		else currentMotion = movementParameters.planarMovementParameters.notGroundedMovement;

		if ( CharacterActor.IsGrounded )
		{
			currentMotion.acceleration *= materialController.CurrentSurface.accelerationMultiplier * materialController.CurrentVolume.accelerationMultiplier;
            currentMotion.deceleration *= materialController.CurrentSurface.decelerationMultiplier * materialController.CurrentVolume.decelerationMultiplier;
		}
        else
        {
            currentMotion.acceleration *= materialController.CurrentVolume.accelerationMultiplier;
            currentMotion.deceleration *= materialController.CurrentVolume.decelerationMultiplier;
        }
    }

    /// <summary>
    /// Moves PlanarVelocity toward a target velocity for the actor's state, at the acceleration
    /// rate when speeding up in the same direction and the deceleration rate otherwise.
    /// </summary>
    protected virtual void ProcessPlanarMovement(float dt)
    {
        SetMotionValues();

		// Applied only to the target velocity; the surface and volume also scale the rates in
		// SetMotionValues.
		float speedMultiplier = materialController.CurrentSurface.speedMultiplier * materialController.CurrentVolume.speedMultiplier;
		bool acceleration = false;

        switch (CharacterActor.CurrentState) 
		{
            case CharacterActorState.NotGrounded:

				// On the first airborne frame the limit becomes the larger of current speed and
				// the base air limit, so a run at 8 with a base of 5 keeps 8; with air movement
				// blocked only the current speed counts.
				if ( CharacterActor.WasGrounded ) 
				{
					currentPlanarSpeedLimit = Mathf.Max( CharacterActor.PlanarVelocity.magnitude, (movementBlock.AerialMovement) ? 0f : movementParameters.planarMovementParameters.baseAerealSpeedLimit );
					soundPlayer.Play(aerealLoop);
				}

				Vector3 movementReference;

                // Blocked air control zeroes the input, so the target is zero and velocity slows
                // at the deceleration rate.
                if (movementBlock.AerialMovement) movementReference = Vector3.zero;
                else movementReference = CharacterStateController.InputMovementReference;

                if (movementBlock.MoveTowards != Vector2.zero)
                    movementReference = ((Vector2)movementReference).killMagnitudeInOneDirection(movementBlock.MoveTowards);

				// Compares input times limit to current speed, without the material and air
				// multipliers that the target below includes.
				acceleration = ( movementReference * currentPlanarSpeedLimit ).magnitude >= CharacterActor.PlanarVelocity.magnitude;

                // MoveTowards changes velocity by at most the chosen rate times dt, for example 20
                // times 0.02 gives 0.4 per frame.
                CharacterActor.PlanarVelocity = Vector3.MoveTowards( CharacterActor.PlanarVelocity, currentPlanarSpeedLimit * movementReference * speedMultiplier * aerealSpeedMultiplier,
                                                                    (( acceleration ) ? currentMotion.acceleration : currentMotion.deceleration) * dt );
                break;

            case CharacterActorState.Grounded:
                // There is an option to define what type of input the run action has.
                // RunInputMode.Toggle toggles the run input state with a click, RunInputMode.Hold requires the user to hold the run button.
                if (movementParameters.planarMovementParameters.runInputMode == RunInputMode.Toggle)
                {
                    if (CharacterActions.run.Started) wantToRun = !wantToRun;
                }
                else
                {
                    wantToRun = CharacterActions.run.value;
                }

                // Crouch intent cancels running here, and HandleSize in turn cancels crouching
                // when running is wanted.
                if (wantToCrouch)
                {
                    wantToRun = false;
                }

                if (isCrouched)
                {
                    // Crouch speed is the base limit times the crouch multiplier, for example 6
                    // times 0.5 gives 3, whatever the run input.
                    currentPlanarSpeedLimit = movementParameters.planarMovementParameters.baseSpeedLimit * movementParameters.crouchParameters.speedMultiplier;
                }
                else
                {
                    currentPlanarSpeedLimit = (wantToRun) ? movementParameters.planarMovementParameters.boostSpeedLimit : movementParameters.planarMovementParameters.baseSpeedLimit;
                }
            
                Vector3 moveTowardsDirection = (movementBlock.GroundMovement) ? Vector3.zero : CharacterStateController.InputMovementReference;

                if (movementBlock.MoveTowards != Vector2.zero)
                    moveTowardsDirection = ((Vector2)moveTowardsDirection).killMagnitudeInOneDirection(movementBlock.MoveTowards);

                // While crouched, horizontal input is snapped to full steps with a 0.1 dead zone:
                // 0.3 becomes 1, -0.6 becomes -1 and 0.05 becomes 0.
                if (isCrouched)
                {
                    if (Math.Abs(moveTowardsDirection.x) > 0.1f)
                        moveTowardsDirection.x = (moveTowardsDirection.x > 0f) ? 1 : -1;
                    else moveTowardsDirection.x = 0f;
                }

                Vector3 velocity = currentPlanarSpeedLimit * moveTowardsDirection * speedMultiplier * groundSpeedMultiplier;

                // A zero target always uses deceleration; otherwise a target less than 90 degrees
                // away from current velocity uses acceleration, so reversing direction slows down
                // at the deceleration rate.
                if (velocity == Vector3.zero) acceleration = false;
                else acceleration = Vector2.Angle(velocity, CharacterActor.PlanarVelocity) < 90f;

                CharacterActor.PlanarVelocity = Vector3.MoveTowards(CharacterActor.PlanarVelocity, velocity, 
                                                                    ((acceleration) ? currentMotion.acceleration : currentMotion.deceleration) * dt);
                break;

            case CharacterActorState.OnTheGround:
                // Unstable ground uses the base air limit and the air block flag and multiplier,
                // with the same speed-based accelerate test as the airborne case.
                currentPlanarSpeedLimit = movementParameters.planarMovementParameters.baseAerealSpeedLimit;

				Vector3 movementReference2 = (movementBlock.AerialMovement) ? Vector3.zero : CharacterStateController.InputMovementReference;

                if (movementBlock.MoveTowards != Vector2.zero)
                    movementReference2 = ((Vector2)movementReference2).killMagnitudeInOneDirection(movementBlock.MoveTowards);

				acceleration = ( movementReference2 * currentPlanarSpeedLimit ).magnitude >= CharacterActor.PlanarVelocity.magnitude;

                CharacterActor.PlanarVelocity = Vector3.MoveTowards(CharacterActor.PlanarVelocity, currentPlanarSpeedLimit * movementReference2 * speedMultiplier * aerealSpeedMultiplier,
														                ((acceleration) ? currentMotion.acceleration : currentMotion.deceleration) * dt);
                break;
        }
    }

    /// <summary>
    /// True only when no jump block is set, unstable-ground jumping is enabled and the actor is in
    /// the OnTheGround state.
    /// </summary>
    protected bool UnstableGroundedJumpAvailable
    {
        get { return !blockJump && !movementBlock.Jump &&
                    movementParameters.verticalMovementParameters.canJumpOnUnstableGround && CharacterActor.CurrentState == CharacterActorState.OnTheGround; }
    }

    /// <summary>
    /// Resolves whether a jump happens this frame and of which kind, first from a pending
    /// enterJumping request and then from jump input and timing.
    /// </summary>
    private JumpResult CanJump()
    {
        JumpResult result = JumpResult.Invalid;

        // A pending jump request is resolved against the actor's current state.
        if (enterJumping)
        {
            // The request is used up at once; it skips block flags, canJump and input, and if the
            // air case finds no jump it falls through to the normal input checks below.
            enterJumping = false;

            switch (CharacterActor.CurrentState)
            {
                case CharacterActorState.Grounded:
                    return JumpResult.Grounded;
                case CharacterActorState.NotGrounded:
                    // Late ground jump: with postGroundedJumpTime 0.1, leaving the ground 0.05
                    // seconds ago still counts as Grounded if the ground jump was not used.
                    if (CharacterActor.NotGroundedTime <= movementParameters.verticalMovementParameters.postGroundedJumpTime && groundedJumpAvailable)
                    {
                        return JumpResult.Grounded;
                    }
                    else if (notGroundedJumpsLeft != 0)
                    {
                        return JumpResult.NotGrounded;
                    }
                    break;
                case CharacterActorState.OnTheGround:
                    return JumpResult.Grounded;
            }
        }

        // Any block stops all jump kinds before the state is looked at.
        if (blockJump || movementBlock.Jump || !movementParameters.verticalMovementParameters.canJump) return result;

        switch (CharacterActor.CurrentState)
        {
            case CharacterActorState.Grounded:
                // preGroundedJumpTime buffers an early press: with a 0.1 buffer, a press 0.08
                // seconds before this grounded frame still jumps; holding down or crouching turns
                // it into JumpDown.
                if (CharacterActions.jump.StartedElapsedTime <= movementParameters.verticalMovementParameters.preGroundedJumpTime && groundedJumpAvailable)
                {
                    if (wantToCrouch || isCrouched || CharacterActions.down.value)
                    {
                        result = JumpResult.JumpDown;
                    }
                    else
                    {
                        result = JumpResult.Grounded;
                    }
                }
                break;

            case CharacterActorState.NotGrounded:
                // In the air only a press on this very frame counts, so holding jump does not
                // chain air jumps.
                if (CharacterActions.jump.Started)
                {
                    if (CharacterActor.NotGroundedTime <= movementParameters.verticalMovementParameters.postGroundedJumpTime && groundedJumpAvailable)
                    {
                        result = JumpResult.Grounded;
                    }
                    else if (notGroundedJumpsLeft != 0)
                    {
                        result = JumpResult.NotGrounded;
                    }
                }
                break;

            //Ground Jump Support for Unstable Ground
            case CharacterActorState.OnTheGround:
                if (!blockJump && !movementBlock.Jump && CharacterActions.jump.StartedElapsedTime <= movementParameters.verticalMovementParameters.preGroundedJumpTime &&
                    movementParameters.verticalMovementParameters.canJumpOnUnstableGround)
                {
                    if (wantToCrouch || isCrouched || CharacterActions.down.value)
                    {
                        result = JumpResult.JumpDown;
                    }
                    else
                    {
                        result = JumpResult.Grounded;
                    }
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Refills jump counters on the ground, then either handles cutting a rising jump or starts a
    /// new one from CanJump's result.
    /// </summary>
    protected virtual void ProcessJump(float dt)
    {
        if (CharacterActor.IsGrounded)
        {
            notGroundedJumpsLeft = movementParameters.verticalMovementParameters.availableNotGroundedJumps;

            groundedJumpAvailable = true;
        }

        if (isAllowedToCancelJump)
        {
            if (movementParameters.verticalMovementParameters.cancelJumpOnRelease)
            {
                // The cancel window closes for good after cancelJumpMaxTime or once the actor
                // falls, so releasing later has no effect.
                if (CharacterActions.jump.StartedElapsedTime >= movementParameters.verticalMovementParameters.cancelJumpMaxTime || CharacterActor.IsFalling)
                {
                    isAllowedToCancelJump = false;
                }
                else if (!CharacterActions.jump.value && CharacterActions.jump.StartedElapsedTime >= movementParameters.verticalMovementParameters.cancelJumpMinTime)
                {
                    // You can cancel your jump only once
                    // The current upward movement
                    Vector3 currentJumpDirectionMovement = Vector3.Project(CharacterActor.Velocity, jumpDirection);

                    // Make the jump direction velocity smaller
                    CharacterActor.Velocity -= currentJumpDirectionMovement * (1f - movementParameters.verticalMovementParameters.cancelJumpMultiplier);

                    // Example: moving up at 10 with cancelJumpMultiplier 0.4 removes 10 times 0.6,
                    // leaving 4.
                    isAllowedToCancelJump = false;
                }
            }
        }
        else
        {
            // New jumps are only looked for while no cancel window is open.
            JumpResult result = CanJump();

            switch (result)
            {
                case JumpResult.Invalid:
                    return;

                case JumpResult.Grounded:
                    groundedJumpAvailable = false;
                    break;

                case JumpResult.NotGrounded:
                    notGroundedJumpsLeft--;
                    break;
            }

            bool jumpDown = false;
            if (CharacterActor.IsGrounded)
            {
                OneWayEdge edge = null;
                // A jump-down needs a JumpDown result, a OneWayEdge on the ground collider's
                // object and that edge's canJumpDown set.
                jumpDown = (result == JumpResult.JumpDown) && IndexedMonoBehaviour<OneWayEdge>.TryGetMonoBehaviour(CharacterActor.GroundCollider2D.gameObject, out edge, false, false) && edge.canJumpDown;
                if (jumpDown)
                {
					edge.HideTemporarily();
                    CharacterActor.ForceNotGrounded(3);
                    
                    OnJumpDownPerformed?.Invoke();

                    jumpDownSoundEvent.PlayOneShot(CharacterActor);
				} 
				else if (result == JumpResult.JumpDown)
				{
					// A JumpDown over ground that is not a droppable edge ends here with no jump
					// and no OnJumpPerformed event.
					return; //Skip Jump
				}
				else
                {
                    OnGroundedJumpPerformed?.Invoke(true);

                    if (jumpGroundParticles != null) jumpGroundParticles.Play();

                    jumpSoundEvent.PlayOneShot(CharacterActor);
                    soundPlayer.Play(aerealLoop);
                }
            }
            else
            {
                // Any jump started off the ground reports here, including a late ground jump.
                OnNotGroundedJumpPerformed?.Invoke(notGroundedJumpsLeft);
            }

            OnJumpPerformed?.Invoke();

            // A jump-down adds no upward velocity; the edge is hidden and the actor has already
            // been forced off the ground.
            if (jumpDown) return;

            jumpDirection = SetJumpDirection();

            CharacterActor.ForceNotGrounded(3);

            // For the jump to work you must substract this component of the actor's velocity
            CharacterActor.Velocity -= Vector3.Project(CharacterActor.Velocity, jumpDirection);

            // Perform the jump increasing the velocity in the actor's up vector
            CharacterActor.Velocity += jumpDirection * movementParameters.verticalMovementParameters.JumpSpeed;

            if (movementParameters.verticalMovementParameters.cancelJumpOnRelease) isAllowedToCancelJump = true;
        }
    }

    /// <summary>
    /// Virtual hook for the jump axis; here it is the actor's up vector.
    /// </summary>
    protected virtual Vector3 SetJumpDirection()
    {
        return CharacterActor.Up;
    }

    /// <summary>
    /// Gravity is updated before the jump, so a jump on this frame replaces the vertical velocity
    /// gravity just changed.
    /// </summary>
    private void ProcessVerticalMovement(float dt)
    {
        gravityProcessor?.UpdateGravity(dt);
        ProcessJump(dt);
    }

    /// <summary>
    /// Resets blocks and looking direction, may grant an extra air jump, and sets the starting
    /// speed limit before calling PostEnterBehaviour.
    /// </summary>
    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        CharacterActor.alwaysNotGrounded = false;
        targetLookingDirection = CharacterActor.Forward;
        ignoreCrouched = CharacterActions.down.value;

        movementBlock = MovementBlock.allAllowed;

        // I you are holding down, you are not allowed to jump
        if (!CharacterActions.down.value && CharacterActions.jump.Started)
        {
            // Jumping off a wall, ladder, rope or handle grants one extra air jump
            if (fromState == CharacterStateController.GetState<WallSlide>() || fromState == CharacterStateController.GetState<LadderClimbing2D>() ||
                fromState == CharacterStateController.GetState<RopeClimbing2D>() || fromState == CharacterStateController.GetState<HandleHang2D>())
            {
                notGroundedJumpsLeft = movementParameters.verticalMovementParameters.availableNotGroundedJumps + 1;
            }
        }

        // The starting limit is the larger of current planar speed and the base ground limit, so
        // speed carried in from the previous state is kept.
        currentPlanarSpeedLimit = Mathf.Max( CharacterActor.PlanarVelocity.magnitude, movementParameters.planarMovementParameters.baseSpeedLimit );

        // The air loop starts for any state other than Grounded, which includes OnTheGround.
        if ( CharacterActor.CurrentState != CharacterActorState.Grounded ) soundPlayer.Play(aerealLoop);

        PostEnterBehaviour(dt, fromState);
    }

    /// <summary>
    /// Stops sounds and movement playback, restores the default body size and clears crouch, block
    /// and fall state, then calls PostExitBehaviour so a subclass sees the reset values.
    /// </summary>
    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        if (movementPlayer != null) movementPlayer.StopMovemement();

        soundPlayer.Stop(aerealLoop);

        isAllowedToCancelJump = false;
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);

        wantToCrouch = false;
        isCrouched = false;
        lastRecordedFallSpeed = 0;
        movementBlock = MovementBlock.allAllowed;

        if (canInteract) interactableProcessor.Exit();

        PostExitBehaviour(dt, toState);
    }

    protected virtual void PostEnterBehaviour(float dt, CharacterState fromState)
    {
    }

    protected virtual void PostExitBehaviour(float dt, CharacterState toState)
    {
    }

    protected virtual void HandleRotation(float dt)
    {
        HandleLookingDirection(dt);
    }

    /// <summary>
    /// Target direction order: the external reference (3D only), then forceLookTo, then
    /// ignoreLookToInput, then input or velocity for the actor's state.
    /// </summary>
    private void HandleLookingDirection(float dt)
    {
        if (!CharacterActor.CharacterBody.Is2D && movementParameters.lookingDirectionParameters.followExternalReference)
        {
            targetLookingDirection = CharacterStateController.MovementReferenceForward;
        }
        else if (forceLookTo != null)
        {
            // Only left or right is chosen: an actor at x 5 and a target at x 2 gives 3, which is
            // above zero, so it faces -right, toward the target.
            targetLookingDirection = (CharacterActor.Position - forceLookTo.position).x > 0 ? -Vector3.right : Vector3.right;
        }
        else if (ignoreLookToInput)
        {
            targetLookingDirection = CharacterActor.Forward;
        }
        else
        {
            switch (CharacterActor.CurrentState)
            {
                case CharacterActorState.NotGrounded:

                    if (!movementBlock.AerialMovement && CharacterStateController.InputMovementReference != Vector3.zero)
                    {
                        targetLookingDirection = CharacterStateController.InputMovementReference;
                    }
                    else if (CharacterActor.PlanarVelocity != Vector3.zero)
                    {
                        targetLookingDirection = CharacterActor.PlanarVelocity;
                    }
                    break;

                case CharacterActorState.Grounded:
                    if (!movementBlock.GroundMovement && CharacterStateController.InputMovementReference != Vector3.zero)
                    {
                        targetLookingDirection = CharacterStateController.InputMovementReference;
                    }
                    else
                    {
                        targetLookingDirection = CharacterActor.Forward;
                    }
                    break;

                case CharacterActorState.OnTheGround:
                    if (CharacterActor.PlanarVelocity != Vector3.zero)
                    {
                        targetLookingDirection = CharacterActor.PlanarVelocity;
                    }
                    break;
            }
        }

        Quaternion relativeRotation = Quaternion.FromToRotation(CharacterActor.Forward, targetLookingDirection);
        // Turns a fraction 10 times dt of the remaining rotation per frame, for example 20 percent
        // at dt 0.02; Slerp clamps the fraction at 1 for large dt.
        Quaternion targetRotation = Quaternion.Slerp(Quaternion.identity, relativeRotation, 10f * dt);

        if (CharacterActor.CharacterBody.Is2D)
        {
            // A 2D body faces the target at once, so the interpolated rotation is not used.
            CharacterActor.Forward = targetLookingDirection;
        }
        else
        {
            // When the target is within 0.5 degrees of directly behind, forward is first turned 1
            // degree about world y; the rotation applied after that was computed from the earlier
            // forward.
            if (CustomUtilities.isCloseTo(Vector3.Angle(CharacterActor.Forward, targetLookingDirection), 180f, 0.5f))
            {
                CharacterActor.Forward = Quaternion.Euler(0f, 1, 0f) * CharacterActor.Forward;
            }
            CharacterActor.Forward = targetRotation * CharacterActor.Forward;
        }
    }

    /// <summary>
    /// The order matters: fall handling uses this frame's grounding before anything moves, and
    /// HandleSize updates isCrouched before planar movement reads it for speed and input snapping.
    /// </summary>
    public override void UpdateBehaviour(float dt)
    {
        HandleHardFall();
        HandleSize(dt);
        HandleVelocity(dt);
        HandleRotation(dt);

        if (canInteract)
        {
            interactableProcessor.Update();
            interactableProcessor.CheckInteraction(CharacterActions);
		}
	}

	/// <summary>
	/// True from a hard landing until the next airborne frame, and passed to the animator.
	/// </summary>
	private bool wasHardFall = false;

	/// <summary>
	/// While airborne, stores the vertical velocity each frame; on the first grounded frame after
	/// that it stops the air loop, checks for a hard fall and plays landing feedback.
	/// </summary>
	private void HandleHardFall()
	{
		if (!CharacterActor.IsGrounded)
		{
			lastRecordedFallSpeed = CharacterActor.Velocity.y;
			wasHardFall = false;
		}
		else if (!CharacterActor.WasGrounded)
		{
			soundPlayer.Stop(aerealLoop);
            // Example: with hardFallSpeed 15, landing at -18 is a hard fall, so velocity is zeroed
            // and jump, ground movement and crouch are blocked for hardFallBlockTime, while air
            // movement stays allowed.
            if (lastRecordedFallSpeed < -movementParameters.hardFallSpeed)
            {
				wasHardFall = true;
				CharacterActor.Velocity = Vector2.zero;
				StartCoroutine(BlockMovementFor(movementParameters.hardFallBlockTime, new MovementBlock(true, true, false, true, Vector2.zero)));
			}

			// Landing feedback needs a landing faster than 1 unit per second downward on stable
			// ground; particles play whatever the ground layer, but the sound and OnFallGround
			// need the ground layer to be in fallSoundLayerMask.
			if (lastRecordedFallSpeed < -1 && CharacterActor.IsStable)
			{
                // The FallHeight parameter gets the landing speed's size, for example -7 gives 7.
                FallParameter.ValueFloat = (lastRecordedFallSpeed >= 0f) ? 0f : Math.Abs(lastRecordedFallSpeed);
                if (fallSoundLayerMask.ContainsLayer(CharacterActor.GroundCollider2D.gameObject.layer))
                {
                    fallGroundSoundEvent.PlayOneShot(CharacterActor, FallParameter);
                    OnFallGround.Invoke();
                }

				if (fallGroundParticles != null) fallGroundParticles.Play();
			}
		}
	}

	/// <summary>
	/// A single parameter object whose value is rewritten and reused for every landing sound.
	/// </summary>
	private FMODEvent.ParamReferece FallParameter = new FMODEvent.ParamReferece() { Name = "FallHeight", ValueFloat = 0f };
	public UnityEvent OnFallGround;
	/// <summary>
	/// Generation counter that lets only the newest BlockMovementFor call lift its block.
	/// </summary>
	private int blockCoroutineIndex = 0;

	/// <summary>
	/// Applies the block at once and lifts it after the given time, unless a newer call started
	/// meanwhile: blocks started at 0 and 0.5 seconds, each lasting 1 second, leave the second one
	/// in force until 1.5.
	/// </summary>
	private IEnumerator BlockMovementFor(float time, MovementBlock block)
	{
        movementBlock = block;
        blockCoroutineIndex++;
		int index = blockCoroutineIndex;

		yield return new WaitForSeconds(time);

        if (blockCoroutineIndex == index)
        {
			movementBlock = MovementBlock.allAllowed;
		}
    }

    /// <summary>
    /// PostUpdateBehaviour is executed after the velocity is applied.
    /// </summary>
    public override void PostUpdateBehaviour(float dt)
    {
        AdditionalPostUpdateBehaviour(dt);

        // Runs before the animator checks, so movement sound playback does not depend on an
        // animator being present.
        if (movementPlayer != null) movementPlayer.UpdateMovmement(CharacterActor.PostSimulationVelocity, CharacterActor);

        // Each early return here also skips the layer swap below, so layers only switch while an
        // active animator with a controller exists.
        if (CharacterStateController.Animator == null)
        {
            return;
        }

        if (CharacterStateController.Animator.runtimeAnimatorController == null)
        {
            return;
        }

        if (!CharacterStateController.Animator.gameObject.activeInHierarchy)
        {
            return;
        }

        // Only the NotGrounded state uses the aerial layer; Grounded and OnTheGround both use the
        // grounded layer.
        if (AerealLayer != GroundedLayer)
        {
            if (CharacterActor.CurrentState == CharacterActorState.NotGrounded)
            {
                CharacterActor.gameObject.layer = AerealLayer;
            }
            else
            {
                CharacterActor.gameObject.layer = GroundedLayer;
            }
        }

        UpdateAnimatorParamaters();
    }

    protected virtual void AdditionalPostUpdateBehaviour(float dt)
    {
    }

    /// <summary>
    /// Writes grounding, speeds, input axes, the hard-fall flag and a normalized body height to the
    /// animator using parameter names from the movement parameters.
    /// </summary>
    public virtual void UpdateAnimatorParamaters()
    {
        CharacterStateController.Animator.SetBool(movementParameters.groundedParameter, CharacterActor.IsGrounded);

        CharacterStateController.Animator.SetBool(movementParameters.stableParameter, CharacterActor.IsStable);

        CharacterStateController.Animator.SetFloat(movementParameters.verticalSpeedParameter, CharacterActor.LocalVelocity.y);

        CharacterStateController.Animator.SetFloat(movementParameters.planarSpeedParameter, CharacterActor.PlanarVelocity.magnitude);

        CharacterStateController.Animator.SetFloat(movementParameters.horizontalAxisParameter, CharacterActions.movement.value.x);
        CharacterStateController.Animator.SetFloat(movementParameters.verticalAxisParameter, CharacterActions.movement.value.y);
		CharacterStateController.Animator.SetBool(movementParameters.hardFallParameter, wasHardFall);
        float crouchScale = CharacterActor.DefaultBodySize.y * movementParameters.crouchParameters.heightRatio;
        float cropppedScaled = CharacterActor.DefaultBodySize.y * (1f - movementParameters.crouchParameters.heightRatio);
        // Height maps to 0 at crouched height and 1 at default height: with a default of 2 and
        // ratio 0.5 the range is 1 to 2, so a body height of 1.5 gives 0.5.
        CharacterStateController.Animator.SetFloat(movementParameters.heightParameter, (CharacterActor.BodySize.y - crouchScale) / cropppedScaled);
    }

    /// <summary>
    /// Works out crouch intent from input and blocks, then asks the actor to resize its body, and
    /// changes isCrouched only when the resize succeeds.
    /// </summary>
    protected virtual void HandleSize(float dt)
    {
        // With crouching disabled this returns before anything changes, so isCrouched keeps
        // whatever value it had.
        if (!movementParameters.crouchParameters.enableCrouch) return;

        // Once down is released, ignoreCrouched stays false for the rest of the state.
        ignoreCrouched = ignoreCrouched && CharacterActions.down.value;

        if (!movementBlock.Crouch && CharacterActor.IsGrounded && movementParameters.crouchParameters.enableCrouch && !ignoreCrouched)
        {
            if (movementParameters.crouchParameters.inputMode == RunInputMode.Toggle)
            {
                if (CharacterActions.down.Started) wantToCrouch = !wantToCrouch;
            }
            else
            {
                wantToCrouch = CharacterActions.down.value;
            }
        }
        else wantToCrouch = false;

        // Running wins over crouching, but being crushed (Harmed2D.isBeingCroushed) forces a
        // crouch after that check.
        if (wantToRun) wantToCrouch = false;
        if(Harmed2D.isBeingCroushed(CharacterActor)) wantToCrouch=true;

        targetHeight = (wantToCrouch) ? CharacterActor.DefaultBodySize.y * movementParameters.crouchParameters.heightRatio : CharacterActor.DefaultBodySize.y;

        // Only height changes; width always stays at the default.
        Vector3 newSize = new Vector2(CharacterActor.DefaultBodySize.x, targetHeight);

        bool success = CharacterActor.SetBodySize(newSize);

        // When SetBodySize fails, isCrouched keeps its old value, so an actor that cannot stand up
        // stays crouched and keeps crouch speed.
        if (success)
        {
            isCrouched = wantToCrouch;
        }
    }

    /// <summary>
    /// With no current volume, neither gravity, jumps nor planar movement run this frame; vertical
    /// movement goes before planar.
    /// </summary>
    protected virtual void HandleVelocity(float dt)
    {
        if (materialController.CurrentVolume == null) return;

        ProcessVerticalMovement(dt);
        ProcessPlanarMovement(dt);
    }
}
