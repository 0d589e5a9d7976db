/*
 * Runs an enemy that repeatedly summons a BloodSpecter beside the player, links itself to it with
 * two line renderers, and teleports when hit. OnEnable starts SpawnCycle, which calls Invoke every
 * InvokeEvery seconds while the component is enabled. Each Invoke places one specter, reusing the
 * one handed back through PrefabDone when there is one. A hit stops all coroutines. If health
 * remains, Teleport swaps the invoker's position with nextPosition and restarts SpawnCycle two
 * seconds later; otherwise the death sound, animation and EnemyDeadEvent follow.
 */
using System.Collections;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using FMODUnity;
using DV.Events;

public class SpecterInvoker : MonoBehaviour
{
	public float health = 3;
	public GameObject Prefab;
	public float InvokeEvery;
	public float distance;
	public float reach = 10;
	public bool startRight = true;
	public Vector3 offset;
	public float initialWait;
	public bool spawned;
	public float invokerAuraSize = 2;
	public float specterAuraSize = 2;
	public HarmDetector harmDetector;
	public CharacterActorRuntimeSet Players;
	public Transform AlternativePosition;

	[Header("Audio")]
	public EventReference teletransportSound;
	public EventReference invokeSound;
	public EventReference dieSound;
	public EventReference idleSound;

	[Header("References")]
	public GameObjectGameEvent EnemyDeadEvent;
	public Transform LeftLimit;
	public Transform RightLimit;
	public TimeBubblePack DieTimeBubbles;
	public SpriteRenderer sprite;
	public ParticleSystem DisapearParticles;
	public LineRenderer lineRenderer;
	public LineRenderer lineRendererSecondary;
	public SpriteRenderer aura;
	public Animator animator;
	public FloatGameEvent HitFreeze;
	public HitVisualFeedback hitVisualFeedback;

	/// <summary>
	/// Parameter hashes are computed once, so trigger calls skip the string lookup.
	/// </summary>
	private int attackParameter = Animator.StringToHash("Attack");
	private int stopAttackParameter = Animator.StringToHash("StopAttack");
	private int dieParameter = Animator.StringToHash("Die");
	private int harmedParameter = Animator.StringToHash("Harmed");

	/// <summary>
	/// Holds a specter returned through PrefabDone, so the next Invoke moves and reactivates it
	/// instead of instantiating another.
	/// </summary>
	private BloodSpecter lastSpecter;
	private BloodSpecter currentSpecter;

	private int invokeIndex;
	/// <summary>
	/// Starts at AlternativePosition and swaps with the current position on each teleport, so the
	/// invoker alternates between two spots.
	/// </summary>
	private Vector3 nextPosition;

	FMODEventPlayer soundPlayer;

	protected void Awake()
	{
		soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
	}

	private void Start()
	{
		nextPosition = AlternativePosition.position;
		aura.enabled = false;
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
		soundPlayer.Play(idleSound, transform, true);
	}

	IEnumerator SpawnCycle(bool includeInitialWait)
	{
		if (includeInitialWait)
		{
			// An invoker that is already spawned waits a random time of up to InvokeEvery and
			// picks a random starting side.
			if (spawned)
			{
				yield return new WaitForSeconds(Random.value * InvokeEvery);
				startRight = Random.value > 0.5f;
			}
			else
			{
				yield return new WaitForSeconds(initialWait);
			}
		}
		while (enabled)
		{
			// Invoke runs as its own coroutine, so its waits don't delay the next cycle.
			StartCoroutine(Invoke());
			yield return new WaitForSeconds(InvokeEvery);
		}

	}

	IEnumerator Invoke()
	{
		CharacterActor player = Players.getOne();

		// A missing player, or one beyond reach, skips this cycle without advancing invokeIndex.
		if (player == null) yield break;

		var playerPos = player.transform.position;

		if (Vector3.Distance(transform.position, playerPos) > reach) yield break;

		invokeSound.PlayOneShot(transform);

		animator.SetTrigger(attackParameter);
		yield return new WaitForSeconds(0.5f);

		aura.enabled = true;

		// Sides alternate with each invoke. With startRight true, index 0 gives left and index 1
		// gives right; with false the order reverses.
		var isRight = invokeIndex % 2 == (startRight ? 1 : 0);

		// The player position is read again after the 0.5 s wind-up.
		playerPos = player.transform.position;
		var nextPos = playerPos + offset + (isRight ? Vector3.right : Vector3.left) * distance;
		// A missing limit uses nextPos.x as its own bound, which leaves that side unclamped.
		nextPos.x = Mathf.Clamp(nextPos.x, LeftLimit != null ? LeftLimit.position.x : nextPos.x, RightLimit != null ? RightLimit.position.x : nextPos.x);

		if (lastSpecter == null)
		{
			currentSpecter = Instantiate(Prefab, nextPos, Quaternion.identity).GetComponent<BloodSpecter>();
			// The specter dashes back toward the player, away from the side it spawned on.
			currentSpecter.dashDirection = isRight ? Vector2.left : Vector2.right;
			currentSpecter.UpdateFacing();
			currentSpecter.invoker = this;
			currentSpecter.gameObject.SetActive(false);
		}
		else
		{
			lastSpecter.transform.position = nextPos;
			lastSpecter.dashDirection = isRight ? Vector2.left : Vector2.right;
			lastSpecter.invoker = this;
			currentSpecter = lastSpecter;
			lastSpecter = null;
		}
		currentSpecter.gameObject.SetActive(true);
		lineRenderer.enabled = true;
		lineRendererSecondary.enabled = true;
		// Update is called directly so the lines point at the specter in this frame rather than
		// the next.
		Update();

		invokeIndex++;

		yield return new WaitForSeconds(.75f);
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
	}

	/// <summary>
	/// Takes back a specter, parks it inactive for the next Invoke, and ends the attack visuals.
	/// </summary>
	public void PrefabDone(BloodSpecter specter)
	{
		lastSpecter = specter;
		lastSpecter.gameObject.SetActive(false);
		aura.enabled = false;
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
		currentSpecter = null;
		animator.SetTrigger(stopAttackParameter);
	}

	private void OnEnable()
	{
		harmDetector.onHarmed += onHarmed;
		StartCoroutine(SpawnCycle(true));
		aura.enabled = false;
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
		currentSpecter = null;
		animator.SetTrigger(stopAttackParameter);
	}

	private void OnDisable()
	{
		harmDetector.onHarmed -= onHarmed;
		// This also stops a pending Teleport, so a disabled invoker does not restart its spawn
		// cycle from there.
		StopAllCoroutines();
		aura.enabled = false;
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
		currentSpecter = null;
		animator.SetTrigger(stopAttackParameter);
	}

	public void Kill()
	{
		// 100 damage drives health to 0 through the clamp in Harmed, which also stops the cycles.
		Harmed(100);

		dieSound.PlayOneShot(transform);
		soundPlayer.Stop(idleSound);
		animator.SetTrigger(dieParameter);

		if (EnemyDeadEvent != null) EnemyDeadEvent.Raise(this, gameObject);
	}

	void Harmed(float damage)
	{
		aura.enabled = false;
		lineRenderer.enabled = false;
		lineRendererSecondary.enabled = false;
		health -= damage;
		// Health never drops below 0. Example: health 3 and damage 5 give 0.
		health = Mathf.Max(health, 0);

		HitFreeze.Raise(this, -1.0f);

		hitVisualFeedback.RunFeedback();

		// The detector stays off after a hit. Only Teleport turns it back on, so a dying invoker
		// takes no further hits.
		harmDetector.active = false;
		// This stops SpawnCycle and any running Invoke; Teleport later starts a fresh SpawnCycle.
		StopAllCoroutines();
	}

	void onHarmed(Harm2D harm, HarmDetector detector)
	{
		Harmed(harm.Damage);

		// Example: health 3 with damage 1 leaves 2, so the invoker teleports instead of dying.
		if (health <= 0)
		{
			dieSound.PlayOneShot(transform);
			soundPlayer.Stop(idleSound);
			animator.SetTrigger(dieParameter);

			if (EnemyDeadEvent != null) EnemyDeadEvent.Raise(this, gameObject);
		}
		else
		{
			if (DieTimeBubbles != null && harm.TimeDestination != null)
				DieTimeBubbles.Trigger(harm.TimeDestination, transform, this);

			StartCoroutine(Teleport());
		}
	}

	void Update()
	{
		if (lineRenderer.enabled && currentSpecter != null)
		{
			// The upper and lower lines run between points invokerAuraSize above and below the
			// invoker's aura and specterAuraSize above and below the specter's aura.
			lineRenderer.SetPosition(1, aura.transform.position + Vector3.up * invokerAuraSize);
			lineRenderer.SetPosition(0, currentSpecter.aura.transform.position + Vector3.up * specterAuraSize);
			lineRendererSecondary.SetPosition(1, aura.transform.position + Vector3.down * invokerAuraSize);
			lineRendererSecondary.SetPosition(0, currentSpecter.aura.transform.position + Vector3.down * specterAuraSize);
		}
	}

	IEnumerator Teleport()
	{
		teletransportSound.PlayOneShot(transform);
		harmDetector.active = false;

		//Play teleporting animation
		animator.SetTrigger(harmedParameter);
		DisapearParticles.Play();
		yield return new WaitForSeconds(.1f);

		var nextPos = transform.position;
		transform.position = nextPosition;
		nextPosition = nextPos;

		harmDetector.active = true;
		DisapearParticles.Play();

		yield return new WaitForSeconds(2);

		// Passing false skips the initial wait, so the first invoke follows right after the
		// two-second pause.
		StartCoroutine(SpawnCycle(false));
	}
}
