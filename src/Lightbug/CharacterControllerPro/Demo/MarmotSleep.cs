/*
 * Keeps a 2D enemy in an animation-driven sleep cycle tracked by a four-value State enum. WakeUp
 * fires the animator's Awake trigger and sets WakingUp. The WakeUpFinished listener then advances
 * WakingUp to Awake, or GoingToSleep to Sleeping. The exit check leaves for BasicEnemyMovement2D
 * once the state is Awake. currentState is never reset on exit, so the next entry picks its
 * animation from where the cycle stopped.
 */
using FMODUnity;

using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Core;
using FMOD.Studio;
using Random = System.Random;
using UnityEngine;
using DV.Events;

namespace Lightbug.CharacterControllerPro.Demo
{
	[AddComponentMenu("Character/States/Marmot Sleep")]
	/// <summary>
	/// A sleeping state for a 2D character that can be woken up.
	/// </summary>
	public class MarmotSleep : CharacterState
	{
        public enum State
        {
            Sleeping,
            WakingUp,
            GoingToSleep,
            Awake
        }
		#region SerializeField

		[SerializeField]
		protected NormalMovementParameters movementParameters = null;

		public AnimationGameEvent WakeUpFinished;

		#endregion

		private GravityProcessor gravityProcessor;
		private State currentState;

		public void WakeUp()
        {
			// Calls while another state is active are ignored, so an idle enemy cannot be woken.
			if (CharacterStateController.CurrentState == this)
			{
				CharacterStateController.Animator.SetTrigger("Awake");
				currentState = State.WakingUp;
			}
        }

		protected override void Start()
		{
			base.Start();

			//Set up the gravity processor with its parameters.
			gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
			// The listener only advances the cycle while this state is current, and it reports
			// true only in that case.
			WakeUpFinished.AddListener(this, (c, e) => {
				if (CharacterStateController.CurrentState == this)
                {
					if (currentState == State.WakingUp)
                    {
						currentState = State.Awake;
					} else if (currentState == State.GoingToSleep)
                    {
						currentState = State.Sleeping;
					}
					return true;
				}
				
				return false;
			});
		}

		public override void CheckExitTransition()
		{
			if (currentState == State.Awake)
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

			// Sleeping is the enum's first value and therefore the starting state, so the first
			// entry plays IdleSleep.
			switch (currentState)
            {
				case State.Sleeping:
					{
						CharacterStateController.Animator.Play("IdleSleep");
						currentState = State.Sleeping;
						break;
					}
                case State.WakingUp:
                    {
                        break;
                    }
				case State.GoingToSleep:
					{
						break;
					}
                case State.Awake:
					{
						CharacterStateController.Animator.Play("IdleAwake");
						// Re-entering after being awake plays the awake idle and marks
						// GoingToSleep. The next WakeUpFinished event then turns it back into
						// Sleeping, and no exit is queued meanwhile.
						currentState = State.GoingToSleep;
						break;
					}
			}


		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{
		}

		public override void UpdateBehaviour( float dt )
		{
            switch (currentState)
            {
                case State.Sleeping:
					{
						break;
					}
                case State.WakingUp:
                    {
                        break;
                    }
				case State.GoingToSleep:
					{
						break;
					}
                case State.Awake:
					{
						break;
					}
            }

            // Gravity applies every frame regardless of the sleep phase.
            gravityProcessor.UpdateGravity(dt);
		}

		

	}

}
