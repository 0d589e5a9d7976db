using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using System;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;
using Lightbug.CharacterControllerPro.Demo;

/// <summary>
/// Enemy state that stops the character, grounds it and starts the cry animation after a delay.
/// </summary>
[AddComponentMenu( "Character/States/Antar Cry 2D" )]
public class AntarCry2D : CharacterState
{
	[System.NonSerialized]
	public bool triggerEnter;
	public UnityEvent OnEnterState;
	public float cryDelay = 2;
	private Coroutine cryRoutine;

	#region Protected Methods

	/// <summary>
	/// This method is called one time before the first update, but after the awake.
	/// </summary>
	protected override void Start()
	{
		base.Start();
	}
	/// <summary>
	/// Is the condition to exit this behaviour satisfied?
	/// </summary>
	public override void CheckExitTransition()
	{
		// Queued every check so a hit always interrupts the cry; the cry itself never ends on its
		// own.
		CharacterStateController.EnqueueTransition<RecieveHit2D>();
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

	private IEnumerator StartCrying()
    {
		// Waits in scaled time, so slow motion delays it.
		yield return new WaitForSeconds(cryDelay);
		CharacterStateController.Animator.SetTrigger("Cry");
    }
	/// <summary>
	/// This method runs one time when enters the state.
	/// </summary>
	/// <param name="dt">Delta time</param>
	/// <param name="fromState">The previous state</param>
	public override void EnterBehaviour(float dt, CharacterState fromState)
	{
		OnEnterState.Invoke();
		CharacterActor.Velocity = Vector2.zero;
		CharacterActor.ForceGrounded();
		cryRoutine = StartCoroutine(StartCrying());
	}


	/// <summary>
	/// This method runs one time before changing the state.
	/// </summary>
	/// <param name="dt">Delta time</param>
	/// <param name="toState">The next state</param>
	public override void ExitBehaviour(float dt, CharacterState toState)
	{
		if (cryRoutine != null)
		{
			StopCoroutine(cryRoutine);
			cryRoutine = null;
		}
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
