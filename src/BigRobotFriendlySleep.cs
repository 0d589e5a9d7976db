/*
 * Sleep state for a friendly robot that stays still under gravity until the attack action wakes
 * it. An inner state field moves from Sleeping to WakingUp on the press. The WakeUpFinished
 * animation event then completes WakingUp to Awake, or GoingToSleep to Sleeping, and Awake queues
 * the movement state.
 */
using DG.Tweening;
using DV.Events;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;

[AddComponentMenu("Character/States/BigRobotFriendly Sleep")]
public class BigRobotFriendlySleep : CharacterState
{
	[SerializeField] protected NormalMovementParameters movementParameters;

	public AnimationGameEvent WakeUpFinished;

	public FMODUnity.EventReference wakeUp;
	public FMODUnity.EventReference toSleep;

	GravityProcessor gravityProcessor;

	public enum State { Sleeping, WakingUp, GoingToSleep, Awake }

	/// <summary>
	/// Starts as Sleeping, the enum's first value, and keeps its value between entries.
	/// </summary>
	State currentState;

    protected override void Start()
    {
        base.Start();

        gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
        WakeUpFinished.AddListener(this, (c, e) =>
        {
	        // The event is consumed only while this is the controller's current state; otherwise
	        // the listener returns false.
	        if(CharacterStateController.CurrentState == this)
            {
	            if(currentState == State.WakingUp)
		            currentState = State.Awake;
	            else if(currentState == State.GoingToSleep)
		            currentState = State.Sleeping;
	            return true;
            }
            return false;
        });
    }
	public override void CheckExitTransition()
	{
		if(currentState == State.Awake)
		{
			CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
		}
	}
	public override bool CheckEnterTransition(CharacterState fromState)
	{
		return true;
	}

	public override void EnterBehaviour( float dt, CharacterState fromState )
	{
		CharacterActor.Velocity = Vector2.zero;
		switch (currentState)
		{
			case State.Sleeping:
				CharacterStateController.Animator.Play("IdleSleep");
				wakeUp.PlayOneShot(CharacterActor.transform);
				currentState = State.Sleeping;
				break;
			// Entering while awake plays the awake idle and waits for the event to finish
			// GoingToSleep.
			case State.Awake:
				CharacterStateController.Animator.Play("IdleAwake");
				toSleep.PlayOneShot(CharacterActor.transform);
				currentState = State.GoingToSleep;
				break;
		}
	}

	public override void ExitBehaviour( float dt, CharacterState toState )
	{}

	public override void UpdateBehaviour( float dt )
	{
		switch (currentState)
		{
			case State.Sleeping:
				// Started holds only on the press frame, so one press starts one wake-up.
				if(CharacterActions.attack.Started)
				{
					CharacterStateController.Animator.SetTrigger("Awake");
					wakeUp.PlayOneShot(CharacterActor.transform);
					currentState = State.WakingUp;
				}
				break;
			case State.WakingUp: break;
			case State.GoingToSleep: break;
			case State.Awake: break;
		}
		gravityProcessor.UpdateGravity(dt);
	}
}
