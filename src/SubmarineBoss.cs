/*
 * Runs a side-scrolling boss that sleeps until WakeUp triggers its animator. When the wake-up
 * animation event fires, StateCycle starts: it waits for the player to enter a detection zone,
 * then fires an upward or forward shot. Animation events set the timing. AtackMoment fires the
 * chosen shooter and splash, and DoneAttacking returns the state to Chaising, which releases the
 * coroutine's wait. Every physics step, FixedUpdate eases the boss horizontally toward the player
 * within optional limits; speedMultiplier is how states freeze movement. Hits lower Health: a
 * non-fatal hit pauses for two seconds and restarts the cycle, and reaching zero stops everything
 * and raises OnDead.
 */
using System;
using System.Collections;
using DV.Events;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;

public class SubmarineBoss : MonoBehaviour
{
	public enum State
	{
		Sleeping,
		Idle,
		Chaising,
		Shooting,
		Hitting,
		RecievingHit,
		Dead
	}

	public enum Direction
	{
		left,
		right,
		here
	}

	public enum DetectionZone
	{
		Up,
		Forward,
		ForwardClose,
		None
	}

	[Header("Movement")]
	public float speed = 2f;

	public float acceleration = 10f;

	public float deceleration = 10f;

	[Header("Detection")]
	public float UpWidth = 1f;

	/// <summary>
	/// Half-height of the vertical band around DetectionCenter in which the player counts as
	/// Forward.
	/// </summary>
	public float ForwardHeight = 2f;

	public float MeleeDistance = 5f;

	public Transform RightLimit;

	public Transform LeftLimit;

	public Transform DetectionCenter;

	private int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");

	private int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");

	private int shootUpParameter = Animator.StringToHash("ShootUp");

	private int shootForwardParameter = Animator.StringToHash("ShootForward");

	private int hitParameter = Animator.StringToHash("RecieveHit");

	private int wakeUpParameter = Animator.StringToHash("WakeUp");

	private int meleeParameter = Animator.StringToHash("Melee");

	private int dieParameter = Animator.StringToHash("Die");

	public int Health = 4;

	/// <summary>
	/// Scales the target speed only. At zero the boss stops by decelerating from its current
	/// velocity rather than halting instantly.
	/// </summary>
	private float speedMultiplier = 1f;

	public UnityEvent OnDead;

	[Header("Audio")]
	public EventReference constantHarmLoop;

	private FMODEventPlayer soundPlayer;

	[Header("References")]
	public ProjectileShooter shooterUp;

	public PoolInstantiator shooterUpSplash;

	public ParticleSystem harmedElectricity;

	public ProjectileShooter shooterForward;

	public PoolInstantiator shooterForwardSplash;

	public Harm2D meleeHarm;

	public Harm2D bodyHarm;

	public Harm2D bodyShootingHarm;

	public ParticleSystem bodyHarmParticles;

	public Rigidbody2D body;

	public Animator animator;

	public AnimationGameEvent DoneAttacking;

	public AnimationGameEvent DoneWakingUp;

	public AnimationGameEvent AtackMoment;

	public CharacterActorRuntimeSet Players;

	private State currentState;

	private Vector3 currentVelocity;

	private Vector3 currentMovementDirection;

	private CharacterActor player;

	/// <summary>
	/// Chosen by StateCycle before the shoot trigger and used later by onAttackMoment, so the shot
	/// comes from whichever shooter the animation was started for.
	/// </summary>
	private ProjectileShooter nextShoot;

	private PoolInstantiator nextSplash;

	public void WakeUp()
	{
		animator.SetTrigger(wakeUpParameter);
	}

	public float getSpeed()
	{
		return speed;
	}

	public void RecieveHit()
	{
		// With the default Health of 4, the first three hits recover and the fourth kills.
		// StopAllCoroutines ends the running StateCycle or an earlier recovery, so only one
		// coroutine drives the state.
		Health--;
		StopAllCoroutines();
		if (Health > 0)
		{
			StartCoroutine(RecieveHitCoroutine());
			return;
		}
		// currentVelocity is not cleared here, so the body slides to a stop at the deceleration
		// rate.
		speedMultiplier = 0f;
		harmedElectricity.Play();
		animator.SetTrigger(dieParameter);
		currentState = State.Dead;
		bodyHarm.setHarming(harming: false);
		bodyHarmParticles.Stop();
		soundPlayer.Stop(constantHarmLoop);
		OnDead.Invoke();
	}

	private IEnumerator RecieveHitCoroutine()
	{
		speedMultiplier = 0f;
		harmedElectricity.Play();
		animator.SetTrigger(hitParameter);
		currentState = State.RecievingHit;
		yield return new WaitForSeconds(2f);
		harmedElectricity.Stop();
		speedMultiplier = 1f;
		// StateCycle is restarted because StopAllCoroutines in RecieveHit ended the previous one.
		StartCoroutine(StateCycle());
	}

	protected void Awake()
	{
		soundPlayer = base.gameObject.AddComponent<FMODEventPlayer>();
		currentState = State.Sleeping;
		currentMovementDirection = Vector3.zero;
		// A zero multiplier keeps the boss still while sleeping, even though FixedUpdate computes
		// a direction every step.
		speedMultiplier = 0f;
		DoneAttacking.AddListener(base.gameObject, onDoneAttacking);
		AtackMoment.AddListener(base.gameObject, onAttackMoment);
		DoneWakingUp.AddListener(base.gameObject, onDoneWakingUp);
	}

	private void Start()
	{
		player = Players.getOne();
	}

	private bool onDoneWakingUp(Context ctx, AnimationEvent e)
	{
		// Only the Sleeping state starts the chase, so a repeated wake-up event cannot launch a
		// second StateCycle.
		if (currentState == State.Sleeping)
		{
			StartChase();
		}
		return true;
	}

	private bool onAttackMoment(Context ctx, AnimationEvent e)
	{
		if (currentState == State.Shooting)
		{
			nextShoot.ShootSome(1);
			nextSplash.Instantiate();
			// Only the forward shot also briefly switches on the body-shooting harm.
			if (nextShoot == shooterForward)
			{
				bodyShootingHarm.HarmFor(0.3f);
			}
		}
		else if (currentState == State.Hitting)
		{
			meleeHarm.HarmFor(0.3f);
		}
		return true;
	}

	private bool onDoneAttacking(Context ctx, AnimationEvent e)
	{
		if (currentState != State.Dead)
		{
			// Setting Chaising is what lets StateCycle's wait on ShootingFinished continue; a dead
			// boss keeps its Dead state.
			currentState = State.Chaising;
		}
		return true;
	}

	private Direction PlayerDirection
	{
		get
		{
			// Example with UpWidth 1 and the boss at x=10: a player at 10.5 gives here, at 7 gives
			// left, and at 12 gives right.
			Vector3 position = base.transform.position;
			if (Mathf.Abs(position.x - player.Position.x) < UpWidth)
			{
				return Direction.here;
			}
			if (position.x >= player.Position.x)
			{
				return Direction.left;
			}
			return Direction.right;
		}
	}

	private DetectionZone PlayerDetection
	{
		get
		{
			// Up is tested before Forward and from DetectionCenter rather than the transform.
			// Example with UpWidth 1 and ForwardHeight 2: horizontal 0.5 gives Up; horizontal 4
			// with vertical 1.5 gives Forward; horizontal 4 with vertical 3 gives None.
			Vector3 position = DetectionCenter.position;
			float horizontalDistance = Math.Abs(position.x - player.Position.x);
			float verticalDistance = Math.Abs(position.y - player.Center.y);
			if (horizontalDistance < UpWidth)
			{
				return DetectionZone.Up;
			}
			if (verticalDistance < ForwardHeight)
			{
				return DetectionZone.Forward;
			}
			return DetectionZone.None;
		}
	}

	private bool ShootingFinished()
	{
		return currentState != State.Shooting;
	}

	private bool HittingFinished()
	{
		return currentState != State.Hitting;
	}

	private bool PlayerDetected()
	{
		return PlayerDetection != DetectionZone.None;
	}

	public void StartChase()
	{
		StartCoroutine(StateCycle());
	}

	private IEnumerator StateCycle()
	{
		bodyHarmParticles.Play();
		soundPlayer.Play(constantHarmLoop, base.transform);
		// The WaitUntil objects are built once and reused on every loop pass.
		WaitUntil shootingFinished = new WaitUntil(ShootingFinished);
		WaitUntil hittingFinished = new WaitUntil(HittingFinished);
		WaitUntil playerDetected = new WaitUntil(PlayerDetected);
		while (currentState != State.Dead)
		{
			currentState = State.Chaising;
			speedMultiplier = 1f;
			// While waiting, the multiplier is 1, so FixedUpdate keeps tracking the player
			// horizontally.
			yield return playerDetected;
			switch (PlayerDetection)
			{
			case DetectionZone.Up:
			case DetectionZone.Forward:
				// The zone is read again to pick the shot; Up uses the upward shooter and Forward
				// the forward one.
				if (PlayerDetection == DetectionZone.Forward)
				{
					nextShoot = shooterForward;
					nextSplash = shooterForwardSplash;
					animator.SetTrigger(shootForwardParameter);
				}
				else
				{
					nextShoot = shooterUp;
					nextSplash = shooterUpSplash;
					animator.SetTrigger(shootUpParameter);
				}
				currentState = State.Shooting;
				speedMultiplier = 0f;
				// The coroutine resumes once onDoneAttacking, or a hit or death, changes the state
				// away from Shooting.
				yield return shootingFinished;
				currentState = State.Chaising;
				speedMultiplier = 1f;
				// A one-second cooldown while moving again, before the next detection check.
				yield return new WaitForSeconds(1f);
				break;
			}
		}
	}

	public void Die()
	{
		// Unlike a fatal RecieveHit, this zeroes velocity immediately and does not invoke OnDead
		// or stop the harm loop and particles.
		StopAllCoroutines();
		currentState = State.Dead;
		speedMultiplier = 0f;
		currentVelocity = Vector3.zero;
		animator.SetTrigger(dieParameter);
	}

	private void FixedUpdate()
	{
		switch (PlayerDirection)
		{
		case Direction.right:
			currentMovementDirection = base.transform.right;
			break;
		case Direction.left:
			currentMovementDirection = -base.transform.right;
			break;
		case Direction.here:
			currentMovementDirection = Vector3.zero;
			break;
		}
		// Example: speed 2 moving right gives (2,0,0) as the target; a zero multiplier turns it
		// into zero.
		Vector3 vector = currentMovementDirection * getSpeed() * speedMultiplier;
		// A limit only blocks movement further outward, so the boss can still move back from a
		// limit.
		if (vector.x > 0f && RightLimit != null && base.transform.position.x >= RightLimit.position.x)
		{
			vector.x = 0f;
		}
		else if (vector.x < 0f && LeftLimit != null && base.transform.position.x <= LeftLimit.position.x)
		{
			vector.x = 0f;
		}
		// The rate depends on whether the target is at least as fast as the current velocity.
		// Example: from 0 toward 2 with acceleration 10 and a step of 0.02, speed grows by 0.2 per
		// step and reaches 2 after 10 steps.
		bool accelerating = vector.magnitude >= currentVelocity.magnitude;
		currentVelocity = Vector3.MoveTowards(currentVelocity, vector, (accelerating ? acceleration : deceleration) * Time.deltaTime);
		// Without a Rigidbody2D the transform is moved directly; otherwise MovePosition moves the
		// body through physics.
		if (body == null)
		{
			base.transform.position += currentVelocity * Time.deltaTime;
		}
		else
		{
			body.MovePosition(body.position + (Vector2)(currentVelocity * Time.deltaTime));
		}
		UpdateAnimatorParamaters();
	}

	public virtual void UpdateAnimatorParamaters()
	{
		animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
		animator.SetFloat(horizontalAxisParameter, currentMovementDirection.x);
	}
}
