/*
 * Drives a DOTween animation through a small state machine of Start, Forward, End, Backward and
 * Paused. Most public commands first repeat themselves on each TweenControl in AlsoControl. Start
 * builds the tween once, records the target's starting transform, snaps to one end and hooks a
 * step-complete callback that moves the state to End or Start. goToState is the one place that
 * plays, pauses, completes or rewinds the tween, fires the Unity events and actions, and starts or
 * stops the FMOD sounds on the player added in Awake. Public methods call Start lazily, so they
 * work before Unity's own Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

using Random = UnityEngine.Random;
public class TweenControl : MonoBehaviour
{
	[Serializable]
	public enum State {
		Start,
		Forward,
		End,
		Backward,
		Paused
	}

	public State startState;
	public State currentState { get; private set; }
	
	public DOTweenAnimation tween;

	public EventReference movementSound;
	public EventReference movementForwardSound;
	public EventReference movementBackwardSound;
	public Transform soundPosition;
	public bool allowSkipSounds;

	public List<TweenControl> AlsoControl;
	
	[Space]
	public UnityEvent onReachedEnd;
	public UnityEvent onReachedStart;
	public UnityEvent onForwardStart;
	public UnityEvent onBackwardStart;
	public UnityEvent onPause;

	public Action OnReachedEnd;
	public Action OnReachedStart;

	public float ForwardSpeedMultiplier = 1;
	public float BackwardSpeedMultiplier = 1;

	private bool started;
	private FMODEventPlayer eventPlayer;
	private Vector3 startPosition;
	private Quaternion startRotation;
	private Vector3 startScale;
	
	void Awake()
	{
		// The FMOD player is added to soundPosition's object when one is set, otherwise to this
		// one.
		if (soundPosition == null) {
			eventPlayer = gameObject.AddComponent<FMODEventPlayer>();
			eventPlayer.allowSkipSounds = allowSkipSounds;
		} else {
			eventPlayer = soundPosition.gameObject.AddComponent<FMODEventPlayer>();
			eventPlayer.allowSkipSounds = allowSkipSounds;
		}
	}

	/// <summary>
	/// Restores the transform captured in Start without touching the tween or currentState.
	/// </summary>
	public void ForceStartPosition() {
		tween.target.transform.position = startPosition;
		tween.target.transform.localScale = startScale; 
		tween.target.transform.localRotation = startRotation;
	}

	void Start() 
	{
		// Public commands may call Start early, so this guard keeps Unity's own call from building
		// a second tween.
		if (started) {
			return;
		}

		started = true;
		tween.CreateTween(false, false);
		startPosition = tween.target.transform.position;
		startRotation = tween.target.transform.localRotation;
		startScale = tween.target.transform.localScale;

		// A Backward start state snaps to the start, and a Forward or Paused one snaps to the end.
		switch(startState) {
			case State.Start:
			case State.Backward:
				tween.tween.Rewind(false);
				currentState = State.Start;
			break;

			case State.Forward:
			case State.End:
			case State.Paused:
				tween.tween.Complete();
				currentState = State.End;
			break;
		}

		tween.tween.OnStepComplete(TweenCompleted);

	}

	/// <summary>
	/// The callback does not report direction, so currentState decides which end was reached.
	/// </summary>
	void TweenCompleted() {
		switch (currentState) {
			case State.Forward:
			case State.End:
				goToState(State.End);
				break;

			case State.Start:
			case State.Backward:
				goToState(State.Start);
				break;
		}
	}

	public void GoForward() {

		foreach(var k in AlsoControl) {
			k.GoForward();
		}

		if (!started) {
			Start();
		}

		// Ignored while already moving forward or at the end; from Paused it resumes forward.
		if (currentState != State.End && currentState != State.Forward) {
			goToState(State.Forward);
		}
	}

	public void GoForwardDelayed(float delay) {
		foreach(var k in AlsoControl) {
			k.GoForwardDelayed(delay);
		}
		StartCoroutine(GoForwardDelayedCoroutine(delay));
	}

	public IEnumerator GoForwardDelayedCoroutine(float delay) {
		yield return new WaitForSeconds(delay);
		GoForward();
	}

	public void GoForwardInstant() 
	{
		foreach(var k in AlsoControl) {
			k.GoForwardInstant();
		}

		if (!started) {
			Start();
		}

		// Setting the state before Complete means any completion callback finds it already End, so
		// no end events fire and no sounds stop.
		currentState = State.End;
		tween.tween.Complete();
	}

	public void GoBackwardInstant() 
	{
		foreach(var k in AlsoControl) {
			k.GoBackwardInstant();
		}

		if (!started) {
			Start();
		}

		currentState = State.Start;
		tween.tween.Rewind(false);
	}

	public void Toggle() {
		foreach(var k in AlsoControl) {
			k.Toggle();
		}

		if (!started) {
			Start();
		}

		if (currentState != State.End && currentState != State.Forward) {
			GoForward();
		} else {
			GoBackward();
		}
	}

	/// <summary>
	/// Acts only when resting at an end; moving or paused tweens are left alone.
	/// </summary>
	public void ToggleIfFinished() {
		foreach(var k in AlsoControl) {
			k.ToggleIfFinished();
		}

		if (!started) {
			Start();
		}

		if(currentState == State.End)
			GoBackward();
		else if(currentState == State.Start)
			GoForward();
	}

	public void GoBackward() {
		foreach(var k in AlsoControl) {
			k.GoBackward();
		}

		if (!started) {
			Start();
		}

		if (currentState != State.Start && currentState != State.Backward) {
			goToState(State.Backward);
		}
	}

	public void Pause() {
		foreach(var k in AlsoControl) {
			k.Pause();
		}

		if (!started) {
			Start();
		}

		// Does nothing at either end; a repeat call while Paused fires onPause again even though
		// the state is unchanged.
		if (currentState != State.Start && currentState != State.End) {
			goToState(State.Paused);
			onPause.Invoke();
		}
	}

	/// <summary>
	/// Pauses even at rest, and passes a plain Pause to AlsoControl.
	/// </summary>
	public void ForcePause() {
		foreach(var k in AlsoControl) {
			k.Pause();
		}

		if (!started) {
			Start();
		}

		goToState(State.Paused);
		onPause.Invoke();
	}

	/// <summary>
	/// currentState is assigned last, so an early return leaves it unchanged.
	/// </summary>
	private void goToState(State state) 
	{
		if (!started) {
			Start();
		}

		if (currentState == state)
			return;
		
		switch(state) {
			case State.Paused:
				tween.tween.Pause();
			break;

			case State.End:
				tween.tween.Complete();
				
				onReachedEnd.Invoke();
				OnReachedEnd?.Invoke();
				eventPlayer.Stop(movementSound);
				eventPlayer.Stop(movementForwardSound);
				eventPlayer.Stop(movementBackwardSound);
				break;

			case State.Forward:
				
				// Moving forward from End is refused until the tween has gone backward or been
				// rewound.
				if (currentState == State.End) {
					return;
				}

				if (tween.tween != null) {
					// The multiplier sets both the tween's speed and the DoorMultiplier sound
					// parameter for this direction.
					tween.tween.timeScale = ForwardSpeedMultiplier;
					tween.tween.PlayForward();
					
					if (currentState == State.Start || currentState == State.Paused || currentState == State.Backward) {
						onForwardStart.Invoke();
						eventPlayer.Play(movementSound, (Transform)null, true, new FMODEvent.ParamReferece() {
							Name = "DoorMultiplier",
							ValueFloat = ForwardSpeedMultiplier
						});
						eventPlayer.Play(movementForwardSound, (Transform)null, true, new FMODEvent.ParamReferece() {
							Name = "DoorMultiplier",
							ValueFloat = ForwardSpeedMultiplier
						});
					}
				}
			break;

			case State.Start:
				tween.tween.Rewind(false);
				
				onReachedStart.Invoke();
				OnReachedStart?.Invoke();
				eventPlayer.Stop(movementSound);
				eventPlayer.Stop(movementForwardSound);
				eventPlayer.Stop(movementBackwardSound);
				break;

			case State.Backward:
				
				// Moving backward from Start is refused.
				if (currentState == State.Start) {
					return;
				}

				if (tween.tween != null) {
					tween.tween.timeScale = BackwardSpeedMultiplier;
					tween.tween.PlayBackwards();
					
					if (currentState == State.End || currentState == State.Paused || currentState == State.Forward) {
						onBackwardStart.Invoke();
						eventPlayer.Play(movementSound, (Transform)null, true, new FMODEvent.ParamReferece() {
							Name = "DoorMultiplier",
							ValueFloat = BackwardSpeedMultiplier
						});

						eventPlayer.Play(movementBackwardSound, (Transform)null, true, new FMODEvent.ParamReferece() {
							Name = "DoorMultiplier",
							ValueFloat = BackwardSpeedMultiplier
						});
					}
					
				}
			break;
		}
		currentState = state;
	}
}
