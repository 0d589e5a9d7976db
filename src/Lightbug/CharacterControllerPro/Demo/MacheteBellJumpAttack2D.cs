/*
 * Runs a timed jump attack for a 2D enemy. Entering zeroes velocity and starts a coroutine that
 * waits, tweens the transform up and back down with DOTween, and invokes ShootEvent on landing. It
 * then waits out the rest of timeToAttackEnd and sets finished, which lets the exit check return
 * to BasicEnemyMovement2D. Gravity keeps updating every frame. Exiting stops the coroutine and
 * kills tweens on the transform, so an interrupted jump does not keep moving the character.
 */
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Lightbug.CharacterControllerPro.Demo
{

	[AddComponentMenu( "Character/States/MacheteBell JumpAttack 2D" )]
	/// <summary>
	/// A jumping attack state for a 2D character.
	/// </summary>
	public class MacheteBellJumpAttack2D : CharacterState
	{

		#region SerializeField

		[SerializeField]
		protected NormalMovementParameters movementParameters = null;

		[SerializeField]
		protected float timeToJumpStart = 1;

		[SerializeField]
		protected float timeToJumpEnd = 1;

		[SerializeField]
		protected float timeToAttackEnd = 1;

		[SerializeField]
		protected float jumpHeight = 1;

		[SerializeField]
		[Range(0, 1)]
		protected float upDownRatio = 0.85f;

		[SerializeField]
		protected UnityEvent ShootEvent;

		#endregion


		private bool finished;

		private GravityProcessor gravityProcessor;

		protected override void Start()
		{
			base.Start();

			//Set up the gravity processor with its parameters.
			gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
		}

		/// <summary>
		/// Every phase is measured against timeToAttackEnd. With start 1, jump end 2, ratio 0.85
		/// and attack end 3, the character rises for 0.85s and falls for 0.15s, and timeLeft ends
		/// at 3 - 1 - 0.85 - 0.15 = 1 second of recovery.
		/// </summary>
		IEnumerator jumpAttack()
		{
			float timeLeft = timeToAttackEnd;

			yield return new WaitForSeconds(timeToJumpStart);
			timeLeft -= timeToJumpStart;


			// The airborne window between jump start and jump end is split by upDownRatio between
			// the rise and the descent.
			float timeToTop = (timeToJumpEnd - timeToJumpStart) * upDownRatio;
			float timeDown = (timeToJumpEnd - timeToJumpStart) * (1 - upDownRatio);

			// The starting position is captured before the tween so the descent brings the
			// character back to the exact take-off point.
			Vector3 destinationPos = CharacterActor.transform.position;

			// Jump power 1 and one jump, ending jumpHeight above the start after timeToTop
			// seconds.
			CharacterActor.transform.DOJump(destinationPos + Vector3.up * jumpHeight, 1, 1, timeToTop);
			yield return new WaitForSeconds(timeToTop);
			timeLeft -= timeToTop;

			// A linear ease makes the drop a constant-speed fall back to the take-off point.
			CharacterActor.transform.DOMove(destinationPos, timeDown).SetEase(Ease.Linear);
			yield return new WaitForSeconds(timeDown);
			timeLeft -= timeDown;
			ShootEvent.Invoke();

			yield return new WaitForSeconds(timeLeft);
			finished = true;
		}

		public override void CheckExitTransition()
		{
			// RecieveHit2D is queued on every check, ahead of the return to normal movement.
			CharacterStateController.EnqueueTransition<RecieveHit2D>();
			if (finished)
			{
				CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
			}
		}

		public override bool CheckEnterTransition( CharacterState fromState )
		{

			return true;

		}

		public override void EnterBehaviour( float dt, CharacterState fromState )
		{

			//Clear the variables.
			CharacterActor.Velocity = Vector2.zero;
			// finished is reset before the coroutine starts so a re-entry does not exit straight
			// away on the previous run's flag.
			finished = false;
			StartCoroutine(jumpAttack());

		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{
			StopAllCoroutines();
			CharacterActor.transform.DOKill();
		}

		public override void UpdateBehaviour( float dt )
		{

			//Update the gravity.
			gravityProcessor.UpdateGravity( dt );

		}

	}

}
