/*
 * Runs one dash of a specter as a small state machine. Update computes a velocity for the current
 * state, and FixedUpdate applies it through the Rigidbody2D, or through the transform when no body
 * is set. Each enable fades the specter in and holds it 0.75 s in Appearing; Dashing then pushes
 * it along dashDirection by a curve over dashImpulse.Duration. When the dash ends it fades out,
 * and 0.2 s into Dissapearing it calls invoker.PrefabDone. A harm-detector hit, or a ringing bell
 * in reach during the dash, calls Die, which knocks it back horizontally with harmedImpulse before
 * the same Dissapearing exit.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using UnityEngine;
using UnityEngine.Events;

public class BloodSpecter : MonoBehaviour
{
	[Serializable]
	public struct Impulse
	{
		public float Duration;

		public float MaxVelocity;

		public AnimationCurve Curve;
	}

	public enum State
	{
		Appearing,
		Dashing,
		Dissapearing,
		Dying
	}

	[Header("Impulses")]
	public Impulse dashImpulse;

	public Impulse harmedImpulse;

	[Header("References")]
	public Sprite2DFlipper spriteFlipper;

	public UnityEngine.ParticleSystem DashParticles;

	public Transform bellHarmOrigin;

	public UnityEvent OnDead;

	public TimeBubblePack DieTimeBubbles;

	public Rigidbody2D body;

	public SpriteRenderer sprite;

	public SpriteRenderer aura;

	public SpriteRenderer auraFrame;

	public Harm2D harm;

	public HarmDetector harmDetector;

	public ShakeTransform shaker;

	public Animator animator;

	public FloatGameEvent HitFreeze;

	public HitVisualFeedback hitVisualFeedback;

	public CharacterActorRuntimeSet Players;

	private int attackParameter = Animator.StringToHash("Attack");

	private int stopAttackParameter = Animator.StringToHash("StopAttack");

	private int dieParameter = Animator.StringToHash("Die");

	private int startParameter = Animator.StringToHash("Start");

	private Vector3 impulseDirection;

	/// <summary>
	/// Progress through the current impulse, from 0 to 1. Each frame adds deltaTime / Duration, so
	/// a 0.5 s impulse at 60 fps ends after about 30 frames.
	/// </summary>
	private float impulseCursor;

	private float timeEnteredState;

	private State currentState;

	private Vector3 currentVelocity;

	private Vector3 currentMovementDirection;

	private List<EnemyBell> ringingBells = new List<EnemyBell>();

	/// <summary>
	/// Must be set before the object is enabled, since OnEnable reads it for facing.
	/// </summary>
	[NonSerialized]
	public Vector2 dashDirection;

	[NonSerialized]
	public SpecterInvoker invoker;

	protected void Awake()
	{
		goToState(State.Appearing);
		spriteFlipper.Awake();
	}

	private void goToState(State nextState)
	{
		currentState = nextState;
		timeEnteredState = Time.time;
	}

	private void OnEnable()
	{
		harmDetector.onHarmed += onHarmed;
		spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.Manual;
		UpdateFacing();
		goToState(State.Appearing);
		harmDetector.active = true;
		shaker.enabled = true;
		FadeIn();
		animator.SetTrigger(startParameter);
	}

	public void UpdateFacing()
	{
		spriteFlipper.SetFacing(dashDirection.x < 0f);
	}

	private void OnDisable()
	{
		harmDetector.onHarmed -= onHarmed;
	}

	private void onHarmed(Harm2D harm, HarmDetector detector)
	{
		onEnemyHarmed(harm.Origin, harm);
	}

	private void onEnemyHarmed(Transform Origin, Harm2D harm)
	{
		spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.Manual;
		spriteFlipper.faceObjective = Players.getOne().transform;
		// Computed before Die so that the knockback in Dying heads away from the hit source.
		impulseDirection = getImpulseDirection(Origin);
		((GameEvent<float>)HitFreeze).Raise(this, EventScope.Containee, -1f);
		hitVisualFeedback.RunFeedback();
		Die();
		// Bell-triggered deaths pass a null harm, so they spawn no time bubbles.
		if (harm != null && DieTimeBubbles != null && harm.TimeDestination != null)
		{
			DieTimeBubbles.Trigger(harm.TimeDestination, base.transform, this, Vector3.zero);
		}
	}

	public void Die()
	{
		impulseCursor = 0f;
		DashParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		goToState(State.Dying);
		aura.color = aura.color.withAlpha(0f);
		auraFrame.color = auraFrame.color.withAlpha(0f);
		OnDead.Invoke();
		animator.SetTrigger(dieParameter);
		harmDetector.active = false;
		harm.setHarming(harming: false);
		shaker.enabled = false;
	}

	private Vector2 getImpulseDirection(Transform Origin)
	{
		// Negating the vector toward the origin points away from it, and zeroing y before
		// renormalising keeps only the horizontal sign. An origin at (2, 5) with the specter at
		// (0, 0) gives (-1, 0); an origin straight above gives a zero vector.
		Vector3 normalized = -(Origin.position - base.transform.position).normalized;
		normalized.y = 0f;
		return normalized.normalized;
	}

	private void Start()
	{
	}

	private void FixedUpdate()
	{
		if (body == null)
		{
			// Inside FixedUpdate, Time.deltaTime reports the fixed timestep.
			base.transform.position += currentVelocity * Time.deltaTime;
		}
		else
		{
			body.MovePosition(body.position + (Vector2)(currentVelocity * Time.deltaTime));
		}
	}

	private void FadeOut()
	{
		// DOKill stops any fade still running, so each new tween starts from the alpha set here.
		sprite.DOKill();
		sprite.color = sprite.color.withAlpha(1f);
		sprite.DOFade(0f, 0.2f);
		aura.DOKill();
		aura.color = aura.color.withAlpha(1f);
		aura.DOFade(0f, 0.2f);
		auraFrame.DOKill();
		auraFrame.color = auraFrame.color.withAlpha(1f);
		auraFrame.DOFade(0f, 0.2f);
	}

	private void FadeIn()
	{
		sprite.DOKill();
		sprite.color = sprite.color.withAlpha(0f);
		sprite.DOFade(1f, 0.15f);
		aura.DOKill();
		aura.color = aura.color.withAlpha(0f);
		// The aura and its frame fade up only to 0.75 alpha.
		aura.DOFade(0.75f, 0.15f);
		auraFrame.DOKill();
		auraFrame.color = auraFrame.color.withAlpha(0f);
		auraFrame.DOFade(0.75f, 0.15f);
	}

	private EnemyBell anyBellsRinging()
	{
		if (EnemyBell.ringingBells == null)
		{
			return null;
		}
		for (int i = 0; i < EnemyBell.ringingBells.Count; i++)
		{
			EnemyBell enemyBell = EnemyBell.ringingBells[i];
			if (Vector3.Distance(enemyBell.transform.position, bellHarmOrigin.position) < enemyBell.EffectReach)
			{
				return enemyBell;
			}
		}
		return null;
	}

	private void Update()
	{
		switch (currentState)
		{
		case State.Appearing:
			currentVelocity = Vector2.zero;
			if (Time.time - timeEnteredState > 0.75f)
			{
				goToState(State.Dashing);
				animator.SetTrigger(attackParameter);
				impulseCursor = 0f;
				harm.setHarming(harming: true);
			}
			break;
		case State.Dissapearing:
			if (Time.time - timeEnteredState > 0.2f)
			{
				goToState(State.Appearing);
				impulseCursor = 0f;
				harm.setHarming(harming: false);
				// Harm is switched off and the cursor reset before the invoker is told the dash is
				// done.
				invoker.PrefabDone(this);
				DashParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}
			break;
		case State.Dashing:
		{
			Vector3 vector = dashImpulse.MaxVelocity * dashImpulse.Curve.Evaluate(impulseCursor) * dashDirection;
			currentVelocity = vector;
			float num = Time.deltaTime / dashImpulse.Duration;
			impulseCursor += num;
			harm.setHarming(harming: true);
			// The end check runs before the bell check, so the final frame of a dash cannot cause
			// a bell death.
			if (impulseCursor >= 1f)
			{
				FadeOut();
				goToState(State.Dissapearing);
				animator.SetTrigger(stopAttackParameter);
				break;
			}
			EnemyBell enemyBell = anyBellsRinging();
			if (enemyBell != null)
			{
				onEnemyHarmed(enemyBell.transform, null);
			}
			// Dash particles start once 28% of the dash has passed and are stopped on death or
			// when Dissapearing ends.
			if (impulseCursor > 0.28f && !DashParticles.isPlaying)
			{
				DashParticles.Play();
			}
			break;
		}
		case State.Dying:
		{
			Vector3 vector = harmedImpulse.MaxVelocity * harmedImpulse.Curve.Evaluate(impulseCursor) * impulseDirection;
			currentVelocity = vector;
			float num = Time.deltaTime / harmedImpulse.Duration;
			impulseCursor += num;
			// After the knockback, Dissapearing calls PrefabDone after 0.2 s, the same as after a
			// normal dash.
			if (impulseCursor >= 1f)
			{
				currentVelocity = Vector2.zero;
				goToState(State.Dissapearing);
				DashParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}
			break;
		}
		}
	}
}
