/*
 * A 2D state that pushes the character horizontally away from a FlyAwayZone's origin. Entry needs
 * an active zone among the actor's triggers and no active FlyAwayProtection among them. On entry
 * the state fires the zone's onFlyAway event, forces the look direction toward the origin and
 * blocks all movement. Each exit check recomputes whether the character is still in the zone. Once
 * it is out and either its horizontal local velocity is near zero or it has been out for over 2
 * seconds, the state sets the Done animator trigger and queues NormalMovement2D 0.25 seconds
 * later. The inside flag is written by the exit check and read by the post-update push.
 */
using UnityEngine;

[AddComponentMenu("Character/States/Flying Away 2D")]
public class FlyingAway2D : NormalMovement2D
	{
		[Space] FlyAwayZone currentZone;
		bool inside;
		float timeOutside;
		bool exiting;
		float exitTime;

		protected override void Awake()
		{
			base.Awake();
		}

		public override void CheckExitTransition()
		{
			CharacterStateController.EnqueueTransition<Harmed2D>();

			// After the exit has begun, the zone tests are skipped entirely until exitTime passes.
			if (exiting)
			{
				if (Time.time >= exitTime)
				{
					CharacterStateController.EnqueueTransition<NormalMovement2D>();
				}
				return;
			}

			bool shouldStay = false;
			if (currentZone.isActive && currentZone.gameObject.activeInHierarchy)
			{
				for (int i = 0; i < CharacterActor.Triggers.Count; i++)
				{
					Lightbug.Utilities.Trigger trigger = CharacterActor.Triggers[i];
					// An active protection anywhere among the triggers ends the scan with
					// shouldStay false, even if the zone trigger came earlier in the list.
					if(DV.Utils.IndexedMonoBehaviour<FlyAwayProtection>.TryGetMonoBehaviour(trigger.gameObject,out FlyAwayProtection protection,false,false))
					{
						if(protection.isActive)
						{
							shouldStay = false;
							break;
						}
					}
					if (currentZone.gameObject == trigger.gameObject)
						shouldStay = true;
				}
			}

			inside = shouldStay;
			if (inside)
				timeOutside = 0;
			else
				timeOutside += Time.deltaTime;

			if (!shouldStay)
			{
				if(Mathf.Approximately(CharacterActor.LocalVelocity.x,0) || timeOutside > 2)
				{
					exiting = true;
					// The 0.25-second gap between the Done trigger and the transition is enforced
					// by the early return above.
					exitTime = Time.time + 0.25f;
					CharacterStateController.Animator.SetTrigger("Done");
				}
			}
		}

		public override bool CheckEnterTransition(Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
		{
			bool shouldEnter = false;
			bool notProtected = false;

			for(int i = 0;i < CharacterActor.Triggers.Count; i++)
			{
				Lightbug.Utilities.Trigger trigger = CharacterActor.Triggers[i];

				// notProtected becomes true when any trigger carries an active FlyAwayProtection.
				// The return then yields false, whatever zone was found.
				if(!notProtected)
				if (DV.Utils.IndexedMonoBehaviour<FlyAwayProtection>.TryGetMonoBehaviour(trigger.gameObject, out FlyAwayProtection protection, false, false))
				{
					if (protection.isActive)
						notProtected = true;
				}

				if(!shouldEnter)
				if(DV.Utils.IndexedMonoBehaviour<FlyAwayZone>.TryGetMonoBehaviour(trigger.gameObject,out FlyAwayZone zone,false,false) && zone.isActive)
				{
					currentZone = zone;
					shouldEnter = true;
				}
			}
			
			return !notProtected && shouldEnter;
		}

		protected override void PostEnterBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
		{
			// This clears any Done trigger still pending from an earlier exit. Clearing exiting
			// lets the exit check run its zone tests again.
			CharacterStateController.Animator.ResetTrigger("Done");
			exiting = false;
			CharacterActor.IsKinematic = false;
			forceLookTo = currentZone.origin;
			// inside stays false from the last exit until the first exit check, so no push is
			// applied before the first check.
			timeOutside = 0;
			currentZone.onFlyAway.Invoke();
			ignoreLookToInput = true;
			movementBlock = NormalMovement2D.MovementBlock.allBlocked;
		}

		public override void ExitBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState toState)
		{
			CharacterActor.IsKinematic = false;
			forceLookTo = null;
			ignoreLookToInput = false;
			inside = false;
			movementBlock = NormalMovement2D.MovementBlock.allAllowed;
		}

		public override void UpdateAnimatorParamaters()
		{
			CharacterStateController.Animator.SetBool(movementParameters.groundedParameter, CharacterActor.IsGrounded);
		}

		protected override void AdditionalPostUpdateBehaviour(float dt)
		{
			if(inside)
			{
				// The push points away from the origin: an origin to the right of the character
				// pushes left. With flyIntensity 10 and dt 0.02, each update adds 0.2 to the
				// horizontal velocity.
				CharacterActor.Velocity += ((currentZone.origin.position.x > CharacterActor.Position.x ? Vector3.left : Vector3.right)*currentZone.flyIntensity) * dt;
				// The horizontal speed is capped but keeps its sign. For example, x of -7 with
				// maxVelocityX 5 becomes -5.
				if(System.Math.Abs(CharacterActor.Velocity.x) > currentZone.maxVelocityX)
				CharacterActor.Velocity = new Vector3(CharacterActor.Velocity.x > 0 ? currentZone.maxVelocityX : -currentZone.maxVelocityX,CharacterActor.Velocity.y,CharacterActor.Velocity.z);
			}
		}
	}
