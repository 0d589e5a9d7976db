/*
 * Charged two-arm punch for a hostile robot, entered on the frame the attack is pressed. A
 * coroutine started on entry winds the arms back while the button is held and maps the hold time
 * to a reach. It drives both arms and their hit areas out at attackSpeed and keeps harm on for 0.2
 * s into the return. It then fades the tint and sets Done, which queues the movement state.
 * ExitBehaviour stops the coroutine and switches off harm, sound, tint and particles.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using DV.SpriteToolkit;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Implementation;

[AddComponentMenu("Character/States/BigRobotHostile Attack 2D")]
public class BigRobotHostileAttack2D : NormalMovement2D
{
	public enum State { Anticipating, Attacking, Returning, Done }

	[Header("References")]
	public GameObject LeftArm;
	public GameObject RightArm;
	public ShakeTransform LeftArmShake;
	public ShakeTransform RightArmShake;
	public ParticleSystem LeftArmSpeedParticles;
	public ParticleSystem RightArmSpeedParticles;
	public Harm2D HardHitLeft;
	public Harm2D HardHitRight;
	public List<Collider2D> HardHitColliders;

	[Header("Visuals")]
	public List<SpriteToolkitReference> toolkitReferences;
	public SpriteToolkitProfile HarmingProfile;
	public ParticleSystem particles;


	[Header("Sounds")]
	public EventReference charging;
	public EventReference attack;

	[Space]
	public float attackSpeed = 0.1f;
	public float returnSpeed = 0.5f; 
	/// <summary>
	/// Hold times outside HoldingTimeRange are clamped, then mapped linearly onto HoldingTimeReach.
	/// </summary>
	[MinMaxSlider(0, 10, 3)] public MinMax HoldingTimeReach = new MinMax(1, 3);
	[MinMaxSlider(0, 10, 3)] public MinMax HoldingTimeRange = new MinMax(0, 3);

	/// <summary>
	/// Start captures the arms' local positions here. Each attack snaps the arms back to these
	/// positions before winding up and tweens them back toward these positions afterwards.
	/// </summary>
	Vector3 leftArmStartPos;
	Vector3 rightArmStartPos;

	State currentState;

	protected override void Start()
	{
		base.Start();

		LeftArmShake.enabled = false;
		for (int i = 0; i < toolkitReferences.Count; i++) 
			toolkitReferences[i].ToolkitProfile = null;
		particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		RightArmShake.enabled = false;

		gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, this);

		leftArmStartPos = LeftArm.transform.localPosition;
		rightArmStartPos = RightArm.transform.localPosition;

		HardHitLeft.Harming = false;
		HardHitRight.Harming = false;
		for(int i = 0; i < HardHitColliders.Count; i++)
		{
			HardHitColliders[i].enabled = false;
		}
	}

	public override void CheckExitTransition()
	{
		// Dead2D is queued on every check, whatever the attack's progress.
		CharacterStateController.EnqueueTransition<Dead2D>();
		if(currentState == State.Done)
		{
			CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
		}
	}

	public override bool CheckEnterTransition(CharacterState fromState)
	{
		var cActions = CharacterActions;

		if (cActions.attack.Started)
			return true;

		return false;
	}

	protected override void PostEnterBehaviour(float dt, CharacterState fromState)
	{
		for (int i = 0; i < toolkitReferences.Count; i++)
			toolkitReferences[i].ToolkitProfile = null;
		particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		StartCoroutine(attackCoroutine());
	}

	void setContributionTo(float amount)
	{
		// colorReplacement is read, changed and assigned back whole, so the profile holds the new
		// Contribution whether that member is a reference or a value type.
		var ctribCopy = HarmingProfile.colorReplacement;
		ctribCopy.Contribution = amount;
		HarmingProfile.colorReplacement = ctribCopy;
	}

	IEnumerator attackCoroutine()
	{
		currentState = State.Anticipating;
		{
			LeftArm.transform.localPosition = leftArmStartPos;
			RightArm.transform.localPosition = rightArmStartPos;
			LeftArm.transform.DOKill();
			RightArm.transform.DOKill();
			// The wind-up pulls each arm 0.5 units opposite to its strike direction over
			// HoldingTimeRange.Max seconds.
			LeftArm.transform.DOLocalMoveX(0.5f, HoldingTimeRange.Max).SetEase(Ease.OutQuad).SetRelative();
			RightArm.transform.DOLocalMoveX(-0.5f, HoldingTimeRange.Max).SetEase(Ease.OutQuad).SetRelative();
			float timeHolded = 0;

			for (int i = 0; i < toolkitReferences.Count; i++)
				toolkitReferences[i].ToolkitProfile = HarmingProfile;

			particles.Play();
			
			soundPlayer.Play(charging, CharacterActor.transform, true);
			// The tint eases to full after HoldingTimeRange.Max seconds of holding, and beyond
			// that point the arms start shaking.
			while (CharacterActions.attack.value)
			{
				timeHolded += Time.deltaTime;
				float t = timeHolded / HoldingTimeRange.Max;
				setContributionTo(EasingFunction.EaseOutQuad(0, 1, Mathf.Clamp01(t)));

				LeftArmShake.enabled = timeHolded > HoldingTimeRange.Max;
				RightArmShake.enabled = timeHolded > HoldingTimeRange.Max;
				yield return null;
			}

			LeftArmShake.enabled = false;
			RightArmShake.enabled = false;
			// Example with range (0, 3) and reach (1, 3): a 1.5 s hold gives 0.5 normalized and a
			// reach of 2. A 5 s hold clamps to 3 and gives a reach of 3.
			timeHolded = Mathf.Clamp(timeHolded, HoldingTimeRange.Min, HoldingTimeRange.Max);
			float normalizedTimeHolded = Mathf.InverseLerp(HoldingTimeRange.Min, HoldingTimeRange.Max, timeHolded);
			float reach = Mathf.Lerp(HoldingTimeReach.Min, HoldingTimeReach.Max, normalizedTimeHolded);

			currentState = State.Attacking;
			LeftArm.transform.DOKill();
			RightArm.transform.DOKill();
			// Duration is distance over speed, so a reach of 2 at an attackSpeed of 0.1 gives 20
			// seconds.
			var attackTime = reach / attackSpeed;
			LeftArm.transform.DOLocalMoveX(-reach, attackTime).SetEase(Ease.Linear).SetRelative();
			RightArm.transform.DOLocalMoveX(reach, attackTime).SetEase(Ease.Linear).SetRelative();

			HardHitLeft.transform.DOKill();
			HardHitRight.transform.DOKill();
			HardHitLeft.transform.localScale = Vector3.one;
			HardHitRight.transform.localScale = Vector3.one;
			// Hit areas stretch along X by (reach + 1.5) / 1.5 over the strike time, about 2.33
			// for a reach of 2.
			HardHitLeft.transform.DOScaleX((reach + 1.5f) / 1.5f, attackTime).SetEase(Ease.Linear);
			HardHitRight.transform.DOScaleX((reach + 1.5f) / 1.5f, attackTime).SetEase(Ease.Linear);
			HardHitLeft.Harming = true;
			HardHitRight.Harming = true;
			for(int i =0; i <HardHitColliders.Count; i++)
			{
				HardHitColliders[i].enabled = true;
			}
			LeftArmSpeedParticles.Play();
			RightArmSpeedParticles.Play();
			soundPlayer.Stop(charging);
			attack.PlayOneShot(CharacterActor.transform);
			yield return new WaitForSeconds(attackTime);
			LeftArmSpeedParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			RightArmSpeedParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			LeftArm.transform.DOKill();
			RightArm.transform.DOKill();

			// The return time comes from the left arm's remaining offset and is used for both
			// arms.
			var returnTime = Mathf.Abs(LeftArm.transform.localPosition.x - leftArmStartPos.x) / returnSpeed;
			LeftArm.transform.DOLocalMoveX(leftArmStartPos.x, returnTime).SetEase(Ease.OutQuad);
			RightArm.transform.DOLocalMoveX(rightArmStartPos.x, returnTime).SetEase(Ease.OutQuad);

			HardHitLeft.transform.DOKill();
			HardHitRight.transform.DOKill();
			HardHitLeft.transform.DOScaleX(1, returnTime).SetEase(Ease.OutQuad);
			HardHitRight.transform.DOScaleX(1, returnTime).SetEase(Ease.OutQuad);
			// Harm stays on for the first 0.2 s of the return.
			yield return new WaitForSeconds(0.2f);
			HardHitLeft.Harming = false;
			HardHitRight.Harming = false;
			for (int i = 0; i < HardHitColliders.Count; i++)
			{
				HardHitColliders[i].enabled = false;
			}
			currentState = State.Returning;

			// The tint fades from full to none over the rest of the return. If the return lasts
			// 0.2 s or less, the loop is skipped and the tint is cleared at once.
			float time_left = returnTime-.2f;
			float total_time = time_left;
			while(time_left > 0)
			{
				float t = time_left / total_time;
				setContributionTo(EasingFunction.EaseOutQuad(0, 1, Mathf.Clamp01(t)));
				time_left -= Time.deltaTime;
				yield return null;
			}
			setContributionTo(0);
			particles.Stop();
			currentState = State.Done;
		}
	}

	public override void ExitBehaviour(float dt, CharacterState toState)
	{
		base.ExitBehaviour(dt, toState);

		StopAllCoroutines();
		HardHitLeft.Harming = false;
		HardHitRight.Harming = false;
		soundPlayer.Stop(charging);
		for (int i = 0; i < toolkitReferences.Count; i++)
			toolkitReferences[i].ToolkitProfile = null;
		particles.Stop();
		for (int i = 0; i < HardHitColliders.Count; i++)
		{
			HardHitColliders[i].enabled = false;
		}
		// Done stays set until the next entry, when the coroutine resets it to Anticipating.
		currentState = State.Done;
	}
}
