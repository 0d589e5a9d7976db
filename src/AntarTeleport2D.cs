using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using System;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;

/// <summary>
/// Enemy state that rises, reappears above nextTeleportPosition and sinks down onto it.
/// </summary>
[AddComponentMenu( "Character/States/Antar Teleport 2D" )]
public class AntarTeleport2D : CharacterState
{
	#region Protected Properties
	[SerializeField]
	protected float moveUpTime = 2;
	[SerializeField]
	protected float moveDownTime = 0.5f;
	[SerializeField]
	protected AnimationCurve movementUpCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
	[SerializeField]
	protected AnimationCurve movementDownCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
	[SerializeField]
	protected float displacement = 5;
	[SerializeField]
	protected ParticleSystem splashParticlesOrigin;
	[SerializeField]
	protected ParticleSystem splashParticlesDestination;
	#endregion

	public Vector3 nextTeleportPosition;
	private bool finished;
	[NonSerialized]
	public bool triggerEnter;
	#region Protected Methods

	/// <summary>
	/// This method is called one time before the first update, but after the awake.
	/// </summary>
	protected override void Start()
	{
		// Unparenting keeps the splash effects in place while the character moves away.
		splashParticlesOrigin.transform.parent = null;
		splashParticlesDestination.transform.parent = null;
		base.Start();
	}

	/// <summary>
	/// Routine that handles the teleportation
	/// </summary>
	/// <returns></returns>
	IEnumerator Teleport()
	{
		float spent = 0;
		Vector2 startPosition = CharacterActor.Position;

		do
		{
			// Example: with moveUpTime 2, after 1 s t is 0.5; the default curves run from 0 to 1.
			float t = spent / moveUpTime;
			CharacterActor.Position = startPosition + Vector2.up * displacement * movementUpCurve.Evaluate(t);
			yield return null;
			spent += Time.deltaTime;
		} while (spent <= moveUpTime);
		splashParticlesOrigin.transform.position = CharacterActor.Position;
		splashParticlesOrigin.Play();
		// Arrives at the same height above the target that the rise reached, so the sink can bring
		// it back down.
		CharacterActor.Teleport(nextTeleportPosition + Vector3.up * displacement);
		splashParticlesDestination.transform.position = nextTeleportPosition + Vector3.up * displacement;
		splashParticlesDestination.Play();
		spent = 0;
		startPosition = CharacterActor.Position;

		do
		{
			float t = spent / moveDownTime;
			CharacterActor.Position = startPosition + Vector2.down * displacement * movementDownCurve.Evaluate(t);
			yield return null;
			spent += Time.deltaTime;
		} while (spent <= moveDownTime);

		finished = true;
	}

	/// <summary>
	/// Is the condition to exit this behaviour satisfied?
	/// </summary>
	public override void CheckExitTransition()
	{
		if (finished)
		{
			CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
		}
	}

	/// <summary>
	/// Is the condition to enter this behaviour satisfied?
	/// </summary>
	/// <param name="fromState"></param>
	/// <returns></returns>
	public override bool CheckEnterTransition(CharacterState fromState)
	{
		if (triggerEnter)
		{
			triggerEnter = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// This method runs one time when enters the state.
	/// </summary>
	/// <param name="dt">Delta time</param>
	/// <param name="fromState">The previous state</param>
	public override void EnterBehaviour(float dt, CharacterState fromState)
	{
		CharacterActor.Velocity = Vector2.zero;
		// Kinematic and never grounded, so physics and ground snapping do not fight the scripted
		// movement.
		CharacterActor.IsKinematic = true;
		CharacterActor.alwaysNotGrounded = true;
		finished = false;
		StartCoroutine(Teleport());
	}

	/// <summary>
	/// This method runs one time before changing the state.
	/// </summary>
	/// <param name="dt">Delta time</param>
	/// <param name="toState">The next state</param>
	public override void ExitBehaviour(float dt, CharacterState toState)
	{
		CharacterActor.IsKinematic = false;
		CharacterActor.alwaysNotGrounded = false;
		CharacterActor.ForceGrounded();
		// Stops the teleport if the state is left early; finished then stays false.
		StopAllCoroutines();
	}

	/// <summary>
	/// The state behaviour. In this example it's being updated in the "Update" method, but you can also use the "PreUpdate" or "PostUpdate" methods. Check the CharacterState base class!
	/// </summary>
	/// <param name="dt">Delta time</param>
	public override void UpdateBehaviour(float dt)
	{

	}
	#endregion
}
