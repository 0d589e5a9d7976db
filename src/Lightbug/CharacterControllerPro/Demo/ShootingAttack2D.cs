/*
 * Holds a 2D enemy in place for AttackTime seconds while gravity keeps applying, optionally
 * invoking ShootEvent after delayToShootEvent. It then sets finished so the exit check returns to
 * BasicEnemyMovement2D, while RecieveHit2D is queued on every check. Leaving the state for any
 * reason stops the timer and raises eventOnFinished.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using DV.Events;

namespace Lightbug.CharacterControllerPro.Demo
{
	[AddComponentMenu( "Character/States/Shooting Attack 2D" )]
	/// <summary>
	/// A shooting attack state for a 2D character.
	/// </summary>
	public class ShootingAttack2D : CharacterState
	{

		#region SerializeField

		[Header("References")]
		[SerializeField]
		public VoidGameEvent eventOnFinished;

		[SerializeField]
		protected NormalMovementParameters movementParameters = null;

		[SerializeField]
		protected float delayToShootEvent = -1;

		[SerializeField]
		protected float AttackTime = 1;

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

		IEnumerator waitForAttack()
		{
			float timeLeft = AttackTime;
            // A delay of zero or less, including the default -1, skips ShootEvent. With AttackTime
            // 1 and delay 0.3, the shot fires at 0.3s and the attack finishes at 1.0s.
            if (delayToShootEvent > 0)
            {
				yield return new WaitForSeconds(delayToShootEvent);
				timeLeft -= delayToShootEvent;
				ShootEvent.Invoke();
            }
			yield return new WaitForSeconds(timeLeft);
			finished = true;
		}

		public override void CheckExitTransition()
		{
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
			// Cleared before the timer starts so a previous run's flag cannot end the new attack
			// at once.
			finished = false;
			StartCoroutine(waitForAttack());

		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{
			StopAllCoroutines();
			// This is raised on every exit, including when a hit interrupts the attack before it
			// finishes.
			eventOnFinished?.Raise(this, EventScope.Self, gameObject);
		}

		public override void UpdateBehaviour( float dt )
		{

			//Update the gravity.
			gravityProcessor.UpdateGravity( dt );

		}

	}

}
