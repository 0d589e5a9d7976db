/*
 * Swaps the player between two CharacterActors: the one that reaches a trigger or is passed in by
 * script, and one alternative actor instantiated from alternativePrefab. alternative, activated
 * and current are static, so every swapper in the scene flips the same pair. Swap starts the
 * SeamlessSwap coroutine, which hides the old actor and places the other one at the spawn point.
 * It then carries over facing, sets velocity and grounding, primes the animator and raises timer,
 * music and swap events. Two fixed steps later it clears physics contacts and ends the Harmed2D
 * transforming flag.
 */
using System.Collections;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;

public class PlayerSwapper : MonoBehaviour
{
	/// <summary>
	/// current holds the character now in control; it is reset to Antar whenever a new alternative
	/// is created.
	/// </summary>
	public enum Character
	{
		Antar,
		Savior
	}

	/// <summary>
	/// OnEnter swaps on trigger entry, OnEnterAndExit also on exit, and Script only through
	/// SwapFromCollider or Swap.
	/// </summary>
	public enum SwapTrigger
	{
		OnEnter,
		OnEnterAndExit,
		Script
	}

	/// <summary>
	/// Holds the actor not in control; each swap trades it with the actor passed in, which then
	/// waits here.
	/// </summary>
	private static CharacterActor alternative;

	private static CharacterActor activated;

	public static Character current;

	public SwapTrigger swapTrigger = SwapTrigger.Script;

	public GameObject alternativePrefab;

	public Transform SpawnPosition;

	public VoidGameEvent TransformedToSavior;

	public VoidGameEvent TransformedToAntar;

	public TimerChangeGameEvent TimerChangeEvent;

	[Header("Sound")]
	public FMODGameEvent FMODMusicEvent;

	public FMODGameEvent FMODAmbientEvent;

	[Space]
	public UnityEvent OnSwapToSavior;

	public FMODEvent toSaviorMusicEvent;

	public FMODEvent toSaviorAmbientEvent;

	[Space]
	public UnityEvent OnSwapToAntar;

	public FMODEvent toAntarMusicEvent;

	public FMODEvent toAntarAmbientEvent;

	/// <summary>
	/// Per instance, so the 0.5 s cooldown applies only to swaps started by this swapper.
	/// </summary>
	private float changedTime;

	private void Awake()
	{
		// Only the first swapper to wake while alternative is null creates the copy; later ones
		// reuse the static.
		if (alternative == null)
		{
			// The prefab is deactivated around Instantiate so the copy starts inactive, then
			// reactivated so the prefab itself is unchanged.
			alternativePrefab.gameObject.SetActive(value: false);
			alternative = Object.Instantiate(alternativePrefab).GetComponent<CharacterActor>();
			alternativePrefab.gameObject.SetActive(value: true);
			current = Character.Antar;
		}
	}

	private void OnDestroy()
	{
		if (alternative != null)
		{
			// Destroying any swapper destroys the alternative CharacterActor component and clears
			// the static, so the next Awake creates a new one.
			Object.Destroy(alternative);
			alternative = null;
		}
	}

	public IEnumerator Start()
	{
		// Only waits one frame; nothing else is set up here.
		yield return null;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// Besides the trigger mode, the collider must map to an active actor in
		// ActorColliderCache, and more than 0.5 s of scaled time must have passed since this
		// swapper's last swap.
		if (swapTrigger != SwapTrigger.Script && CharacterActor.ActorColliderCache.TryGetValue(other, out var value) && value.isActiveAndEnabled && Time.time - changedTime > 0.5f)
		{
			Swap(value, Vector2.zero);
		}
	}

	public void SwapFromCollider(Collider2D other)
	{
		// The same checks as trigger entry, but allowed only in Script mode.
		if (swapTrigger == SwapTrigger.Script && CharacterActor.ActorColliderCache.TryGetValue(other, out var value) && value.isActiveAndEnabled && Time.time - changedTime > 0.5f)
		{
			Swap(value, Vector2.zero);
		}
	}

	public CharacterActor getAlternative()
	{
		return alternative;
	}

	public CharacterActor getCurrent()
	{
		return activated;
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		// Only OnEnterAndExit swaps on exit, and unlike entry there is no cooldown check.
		if (swapTrigger != SwapTrigger.Script && swapTrigger == SwapTrigger.OnEnterAndExit && CharacterActor.ActorColliderCache.TryGetValue(other, out var value) && value.isActiveAndEnabled)
		{
			Swap(value, Vector2.zero);
		}
	}

	public void Swap(CharacterActor actor, Vector2 direction)
	{
		// The Vector2 direction becomes a Vector3 with z = 0 for the coroutine.
		StartCoroutine(SeamlessSwap(actor, direction));
	}

	private IEnumerator SeamlessSwap(CharacterActor actor, Vector3 direction)
	{
		changedTime = Time.time;
		// Grounding, position and facing are read before the actor is deactivated below.
		bool grounded = actor.CurrentState == CharacterActorState.StableGrounded;
		// Without a SpawnPosition, the new actor appears where the old one stood.
		Vector3 position = ((SpawnPosition == null) ? actor.Position : SpawnPosition.position);
		_ = actor.Velocity;
		_ = actor.PlanarVelocity;
		Vector3 forward = actor.Forward;
		// The flag is set on both actors, but it is cleared later only on the newly activated one.
		actor.CharacterStateController.GetComponent<Harmed2D>().transformingNow = true;
		NormalMovement2D component = actor.CharacterStateController.GetComponent<NormalMovement2D>();
		// The old actor is forced into NormalMovement2D before it is deactivated.
		actor.CharacterStateController.ForceTransitionTo(component);
		if (current == Character.Savior)
		{
			// Leaving Savior resets the timer to 10 and then disables it.
			TimerChangeEvent.Raise(this, default(EventScope), new TimerChange
			{
				action = TimerChange.Action.Set,
				time = 10f
			}, null);
			TimerChangeEvent.Raise(this, default(EventScope), new TimerChange
			{
				action = TimerChange.Action.Disable
			}, null);
		}
		actor.gameObject.SetActive(false);
		// The references are traded: the stored alternative takes control and the passed actor
		// becomes the new alternative.
		activated = alternative;
		alternative = actor;
		activated.CharacterStateController.GetComponent<Harmed2D>().transformingNow = true;
		if (current == Character.Antar)
		{
			activated.transform.position = position;
			// Position is set as well only when the body and rigidbody exist, besides the
			// transform.
			if (activated.CharacterBody != null && activated.RigidbodyComponent != null)
			{
				activated.Position = position;
			}
		}
		else if (current == Character.Savior)
		{
			// Returning to Antar places the actor 1 unit above the swap position; the move to
			// Savior uses the position unchanged.
			activated.transform.position = position + Vector3.up * 1f;
			if (activated.CharacterBody != null && activated.RigidbodyComponent != null)
			{
				activated.Position = position + Vector3.up * 1f;
			}
		}
		activated.gameObject.SetActive(true);
		component = activated.CharacterStateController.GetComponent<NormalMovement2D>();
		NormalMovementParameters movementParameters = component.movementParameters;
		if (current == Character.Antar)
		{
			// The new Savior keeps the old facing, starts with zero velocity and copies the old
			// actor's grounded state.
			activated.Forward = forward;
			activated.Velocity = Vector2.zero;
			if (grounded)
			{
				activated.ForceGrounded();
			}
			else
			{
				activated.ForceNotGrounded(1);
			}
		}
		else if (current == Character.Savior)
		{
			// Velocity comes from direction. No direction gives none, a nonzero y gives (0,-1);
			// otherwise the sign of x picks (7,2) or (-7,2).
			activated.Forward = forward;
			// Every trigger and SwapFromCollider swap passes Vector2.zero, so those returns to
			// Antar start with no velocity.
			if (direction == Vector3.zero)
			{
				activated.Velocity = new Vector3(0f, 0f, 0f);
			}
			else if (direction.y == 0f)
			{
				if (direction.x > 0f)
				{
					activated.Velocity = new Vector3(7f, 2f, 0f);
				}
				else
				{
					activated.Velocity = new Vector3(-7f, 2f, 0f);
				}
			}
			else
			{
				activated.Velocity = new Vector3(0f, -1f, 0f);
			}
			activated.ForceNotGrounded(2);
		}
		// The new actor's animator is primed with its current speeds and input, flagged as not
		// grounded, triggered with FromSwap, and updated by 0 so this takes effect in the same
		// frame.
		activated.CharacterStateController.Animator.SetBool(movementParameters.groundedParameter, false);
		activated.CharacterStateController.Animator.SetBool(movementParameters.stableParameter, false);
		activated.CharacterStateController.Animator.SetFloat(movementParameters.verticalSpeedParameter, activated.LocalVelocity.y);
		activated.CharacterStateController.Animator.SetFloat(movementParameters.planarSpeedParameter, activated.PlanarVelocity.magnitude);
		activated.CharacterStateController.Animator.SetFloat(movementParameters.horizontalAxisParameter, activated.CharacterBrain.CharacterActions.movement.value.x);
		activated.CharacterStateController.Animator.SetFloat(movementParameters.verticalAxisParameter, activated.CharacterBrain.CharacterActions.movement.value.y);
		activated.CharacterStateController.Animator.SetFloat(movementParameters.heightParameter, activated.BodySize.y);
		activated.CharacterStateController.Animator.SetTrigger("FromSwap");
		activated.CharacterStateController.Animator.Update(0f);
		if (current == Character.Antar)
		{
			current = Character.Savior;
			TransformedToSavior.Raise(this);
			// The timer is reset to 10 and enabled one frame after TransformedToSavior is raised.
			yield return null;
			TimerChangeEvent.Raise(this, default(EventScope), new TimerChange
			{
				action = TimerChange.Action.Set,
				time = 10f
			}, null);
			TimerChangeEvent.Raise(this, default(EventScope), new TimerChange
			{
				action = TimerChange.Action.Enable
			}, null);
			OnSwapToSavior.Invoke();
			FMODMusicEvent.Raise(this, default(EventScope), toSaviorMusicEvent, null);
			FMODAmbientEvent.Raise(this, default(EventScope), toSaviorAmbientEvent, null);
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			// Two fixed physics steps pass before contacts and triggers are cleared and the
			// transforming flag is lifted.
			for (int i = 0; i < 2; i++)
			{
				yield return wait;
			}
			activated.PhysicsComponent.ClearContacts();
			activated.PhysicsComponent.ClearTriggers();
			activated.CharacterStateController.GetComponent<Harmed2D>().transformingNow = false;
		}
		else if (current == Character.Savior)
		{
			// current is flipped before the coroutine yields, so a later swap already sees the new
			// character.
			current = Character.Antar;
			TransformedToAntar.Raise(this);
			OnSwapToAntar.Invoke();
			FMODMusicEvent.Raise(this, default(EventScope), toAntarMusicEvent, null);
			FMODAmbientEvent.Raise(this, default(EventScope), toAntarAmbientEvent, null);
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			for (int i = 0; i < 2; i++)
			{
				yield return wait;
			}
			activated.PhysicsComponent.ClearContacts();
			activated.PhysicsComponent.ClearTriggers();
			activated.CharacterStateController.GetComponent<Harmed2D>().transformingNow = false;
		}
	}
}
