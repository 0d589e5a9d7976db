/*
 * A 2D state that attaches the character to a Handle2D found among its triggers and follows that
 * handle's physics body. Entry requires the character to be airborne or holding up. It skips
 * deactivated handles and skips the handle just released for 0.75 seconds. Each update moves the
 * character to the handle plus grabOffset and records the change in the handle's velocity. The
 * character lets go on jump, on landing, on deactivation, without a handle, or when that change
 * exceeds grabBreakForce on a dropIfHighForce handle. On exit, velocity comes from the jump input
 * plus either the handle's velocity or its recorded change, and the handle and time are kept for
 * the cooldown. Start removes the state when no Animator is referenced.
 */
using UnityEngine;
using Lightbug.Utilities;

	[AddComponentMenu("Character/States/Handle Hang 2D")]
	public class HandleHang2D : Lightbug.CharacterControllerPro.Implementation.CharacterState
	{
		#region Declare
		[SerializeField] protected float baseJumpVelocity = 4f;
		[SerializeField] protected float grabBreakForce = 10f;
		[SerializeField] protected float grabStartForce = 5f;

		[Header("Offset")]
		[SerializeField] protected Vector2 grabOffset = Vector2.zero;

		[SerializeField] protected Transform graphicAnchor = null;

		/// <summary>
		/// HitInfoFilter field. Nothing in this class reads or writes it.
		/// </summary>
		protected HitInfoFilter handleHitInfoFilter;

		private Handle2D currentHandle = null;
		private Handle2D previousHandle = null;
		private float exitHandleTime = 0;

		[Header("Animation")]
		[SerializeField] public string PlanarSpeedParameter = "PlanarSpeed";
		protected Vector3 graphicStartPos = Vector3.zero;

		private Vector2 currentHandleVelocity = Vector2.zero;
		private Vector2 currentHandleAcceleration = Vector2.zero;
		#endregion

		public override string GetInfo()
		{
			return "Allows the player to grab on to Handles and follow their movement.";
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();

			if (CharacterStateController.Animator == null)
			{
				Debug.Log("The LadderClimbing state needs the character to have a reference to an Animator component. Destroying this state...");
				UnityEngine.Object.Destroy(this);
				return;
			}
		}

		public override void CheckExitTransition()
		{
			CharacterStateController.EnqueueTransition<Harmed2D>();
			CharacterStateController.EnqueueTransition<FlyingAway2D>();

			// Any one of these conditions releases the handle. Harmed2D and FlyingAway2D are
			// queued first.
			if (currentHandle == null || CharacterActions.jump.Started || CharacterActor.IsGrounded || (currentHandle.dropIfHighForce && currentHandleAcceleration.magnitude > grabBreakForce) || currentHandle.deactivated)
			{
				CharacterStateController.EnqueueTransition<NormalMovement2D>();
			}
		}

		public override bool CheckEnterTransition(Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
		{
			if (!CharacterActor.IsGrounded || CharacterActions.up.value)
			{
				for (int i = 0; i < CharacterActor.Triggers.Count; i++)
				{
					// The out argument writes currentHandle directly. A rejected handle is set
					// back to null.
					if (DV.Utils.IndexedMonoBehaviour<Handle2D>.TryGetMonoBehaviour(CharacterActor.Triggers[i].gameObject, out currentHandle, false, false))
					{
						if(canGrabHandle(currentHandle))
						{
							// previousHandle is cleared on a successful grab. The cooldown
							// therefore only compares against the handle released by the most
							// recent exit.
							previousHandle = null;
							return true;
						}
						else
						{
							currentHandle = null;
						}
					}
				}
			}
			return false;
		}

		private bool canGrabHandle(Handle2D handle)
		{
			// For example, with a handle released at time 10, the same handle is refused at 10.5
			// (0.5 is not over 0.75) and accepted at 10.8. Any other handle that is not
			// deactivated is accepted at once.
			return !handle.deactivated && (handle != previousHandle || Time.time - exitHandleTime > 0.75f);
		}

		public override void EnterBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
		{
			CharacterActor.IsKinematic = false;

			// Planar velocity is taken relative to world up before velocity is zeroed. It is
			// passed to the handle below as an impulse, so (3,0,0) with grabStartForce 5 gives
			// (15,0,0).
			Vector3 planarVelocity = Vector3.ProjectOnPlane(CharacterActor.Velocity, Vector3.up);

			CharacterActor.Velocity = Vector3.zero;

			currentHandle.characterGrabbed(CharacterActor);

			// The grab snaps to the handle's DesiredPosition, while UpdateBehaviour follows its
			// Position.
			Vector3 finalPosition = currentHandle.physicsComponent.DesiredPosition + (grabOffset.y * CharacterActor.Up) + (grabOffset.x * CharacterActor.Forward);
			
			CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
			CharacterActor.Position = finalPosition;

			currentHandle.physicsComponent.AddForceToRigidbody(planarVelocity * grabStartForce, ForceMode.Impulse);
				
		}

		public override void ExitBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState toState)
		{
			CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);

			currentHandle.characterDropped(CharacterActor);
			previousHandle = currentHandle;
			exitHandleTime = Time.time;
		

			if (CharacterActions.jump.Started)
			{
				// Jump with down held drops straight off with no velocity.
				if (CharacterActions.down.value)
				{
					CharacterActor.Velocity = Vector3.zero;
				}
				else if (CharacterActions.movement.Detected)
				{
					// Jumping with input sends the character along the input direction at
					// baseJumpVelocity and pushes the handle the opposite way with twice
					// grabStartForce. With the defaults that is 4 and 10.
					CharacterActor.Velocity = CharacterStateController.InputMovementReference.normalized * baseJumpVelocity;
					currentHandle.physicsComponent.AddForceToRigidbody(-CharacterStateController.InputMovementReference.normalized * grabStartForce * 2,ForceMode.Impulse);
				}		
					
				else
				{
					CharacterActor.Velocity = CharacterStateController.MovementReferenceForward.normalized * baseJumpVelocity;
				}
			}
			else
			{
				CharacterActor.Velocity = Vector3.zero;
			}

			// If the last recorded velocity change exceeds grabBreakForce, that change is added.
			// Otherwise the handle's current velocity is added.
			if (currentHandleAcceleration.magnitude > grabBreakForce)
			{
				CharacterActor.Velocity += (Vector3)currentHandleAcceleration;
			}
			else
			{
				CharacterActor.Velocity += currentHandle.physicsComponent.Velocity;
			}

			// The reference is cleared only after its last uses above. previousHandle still holds
			// the handle for the cooldown.
			currentHandle = null;

			graphicAnchor.localPosition = Vector3.zero;
			currentHandleVelocity = Vector2.zero;
			currentHandleAcceleration = Vector2.zero;
			
		}

		public override void UpdateBehaviour(float dt)
		{
			Vector3 finalPosition = currentHandle.physicsComponent.Position + (grabOffset.y * CharacterActor.Up) + (grabOffset.x * CharacterActor.Forward);

			CharacterActor.Move(finalPosition);

			currentHandle.GrabbedStay(CharacterActor);

			// The change is the previous stored velocity minus the current one, taken per update
			// without dividing by dt. It is computed before the stored velocity is replaced. For
			// example, (2,0) to (-10,0) gives (12,0), magnitude 12, which exceeds the default
			// grabBreakForce of 10.
			currentHandleAcceleration = currentHandleVelocity - (Vector2)currentHandle.physicsComponent.Velocity;
			currentHandleVelocity = currentHandle.physicsComponent.Velocity;

			// Facing follows the handle only when its horizontal speed exceeds 0.5, so slow
			// movement leaves the facing unchanged.
			if (Mathf.Abs(currentHandleVelocity.x) > 0.5f)
				CharacterActor.Forward = currentHandleVelocity;
		}

		public override void PostUpdateBehaviour(float dt)
		{
			// The animator receives the handle's speed with the vertical component removed.
			CharacterStateController.Animator.SetFloat(PlanarSpeedParameter, Vector3.ProjectOnPlane(currentHandle.physicsComponent.Velocity, Vector3.up).magnitude);
		}

	}
