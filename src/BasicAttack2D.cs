/*
 * An attack state for a character state controller. It is entered when the attack action has just
 * started; on entry it zeroes velocity and starts a timer coroutine. That coroutine can fire
 * AttackEvent after a delay, then marks the attack finished after AttackTime. Each exit check
 * queues RecieveHit2D and, once the attack is finished, BasicEnemyMovement2D. On exit the state
 * disables the hitbox and raises eventOnFinished.
 */
using UnityEngine;
using UnityEngine.Events;

using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;
using DV.Events;
using Lightbug.CharacterControllerPro.Demo;

[AddComponentMenu( "Character/States/Basic Attack 2D" )]
public class BasicAttack2D : CharacterState
{
	[SerializeField]
	protected NormalMovementParameters movementParameters;

	/// <summary>
	/// AttackEvent is invoked only when this is above zero; at -1 or 0 it never fires.
	/// </summary>
	[SerializeField]
	protected float delayToAttackEvent = -1;
	[SerializeField]
	protected float AttackTime = 1;
	[SerializeField]
	protected UnityEvent AttackEvent;

	[Space]
	public bool customMovementSpeed;
	public AnimationCurve MovementSpeedCurve;

	[Header( "References" )]
	[SerializeField]
	protected Harm2D attackHarmArea;
	public VoidGameEvent eventOnFinished;

	private bool finished;
	private GravityProcessor gravityProcessor;
	#region Protected Methods

	protected override void Start()
	{
		base.Start();

		// Set the hitbox components to the default values
		if( attackHarmArea != null )
			attackHarmArea.Harming = false;

		gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
	}

	private IEnumerator waitForAttack()
	{
		if(delayToAttackEvent > 0)
        {
			yield return new WaitForSeconds(delayToAttackEvent);
			AttackEvent.Invoke();
		}
		// Total length is the delay plus AttackTime, e.g. 0.5 + 1 = 1.5 seconds.
		yield return new WaitForSeconds(AttackTime);
		finished = true;
	}

	public override void CheckExitTransition()
	{
		// This is queued on every check, ahead of the movement transition.
		CharacterStateController.EnqueueTransition<RecieveHit2D>();
		if (finished)
        {
			CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
		}
	}

	public override bool CheckEnterTransition( CharacterState fromState )
	{
		var localActions = CharacterActions;
		if( localActions.attack.Started )
			return true;

		return false;
	}
	public override void EnterBehaviour(float dt, CharacterState fromState)
	{
		CharacterActor.Velocity = Vector2.zero;
		finished = false;
		StartCoroutine(waitForAttack());
	}

	public override void ExitBehaviour(float dt, CharacterState toState)
	{
		// Stopping the timer keeps an early exit from invoking AttackEvent or setting finished
		// later.
		StopAllCoroutines();
		// Set the hitbox components to the default values
		if (attackHarmArea != null)
			attackHarmArea.Harming = false;


		eventOnFinished?.Raise(this, EventScope.Self, this.gameObject);
	}

	public override void UpdateBehaviour( float dt )
	{
		if (customMovementSpeed)
		{
			// Animator progress is scaled and clamped into the curve's 0..1 input. For example,
			// normalizedTime 0.5 gives 2.04 and t ≈ 0.742, while anything from about 0.674 onward
			// gives t = 1.
			var animatorOrientation = CharacterStateController.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime * 4.08f;
			float t = 0;
			if (animatorOrientation >= 2.75f)
			{
				t = 1;
			}
			else
			{
				t = animatorOrientation / 2.75f;
			}
			CharacterActor.Velocity = CharacterActor.Forward * MovementSpeedCurve.Evaluate(t);
		}

		// Gravity runs whether or not the custom speed curve drives velocity.
		gravityProcessor.UpdateGravity( dt );
	}
	#endregion
}
