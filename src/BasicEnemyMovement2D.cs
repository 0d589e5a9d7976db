/*
 * Ground movement state for a 2D enemy, built on NormalMovement2D. Other code can force one
 * transition by state name or turn the character left or right. Exits are queued in order: the
 * forced state, then the unconditional list, then the action-driven entries. On entry, animator
 * triggers fire according to the state that was left. The animation's loop position can drive
 * ground speed through a curve, and the graphics can be tilted to the ground normal and reset on
 * exit.
 */
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;

[AddComponentMenu("Character/States/Basic Enemy Movement2D")]
public class BasicEnemyMovement2D : NormalMovement2D
{
	[Space]
	public bool alignToGround;
	public Transform graphicsAnchor;
	public bool customMovementSpeed;
	public AnimationCurve MovementSpeedCurve;

	[Space]
    public List<CharacterState> TryExitTo;
    public List<BasicEnemyIdle2D.ActionTransition> ActionTransitions;


    [Space]
    public List<StateTransitions> StateStransitions;


    /// <summary>
    /// ForceState sets this and the next CheckExitTransition clears it, so each call yields one
    /// queued transition.
    /// </summary>
    CharacterState forcedState;

    public void ForceState(string state)
    {
        forcedState = CharacterStateController.GetState(state);
    }

    public void ForceForward(bool right)
    {
		// True faces +X and false faces -X.
		CharacterActor.Forward = right ? Vector3.right : -Vector3.right;
    }

    protected override void PostEnterBehaviour(float dt, CharacterState fromState)
    {
        for (int i = 0; i < StateStransitions.Count; i++)
        {
	        // Every matching entry fires its trigger, so several triggers can fire on one entry.
	        if(StateStransitions[i].fromState == fromState)
	        {
		        CharacterActor.CharacterStateController.Animator.SetTrigger(StateStransitions[i].trigger);
	        }
        }
    }

	public override void CheckExitTransition()
	{
		if (forcedState != null)
		{
			CharacterStateController.EnqueueTransition(forcedState);
			forcedState = null;
		}

		for (int i = 0; i < TryExitTo.Count; i++)
			CharacterStateController.EnqueueTransition(TryExitTo[i]);

		for (int i = 0; i < ActionTransitions.Count; i++)
		{
			var t = ActionTransitions[i];
			switch (t.actionType)
			{
				case BasicEnemyIdle2D.ActionType.Started:
					if (CharacterActions.GetBoolAction(t.action).Started)
						CharacterStateController.EnqueueTransition(t.state);
					break;
				case BasicEnemyIdle2D.ActionType.Active:
					if (CharacterActions.GetBoolAction(t.action).value)
						CharacterStateController.EnqueueTransition(t.state);
					break;
				default:
					break;
			}

		}

	}

    public override void UpdateAnimatorParamaters()
    {
        // Swtiches
        CharacterStateController.Animator.SetBool(movementParameters.groundedParameter, CharacterActor.IsGrounded);
        CharacterStateController.Animator.SetBool(movementParameters.stableParameter, CharacterActor.IsStable);

        // Speeds
        CharacterStateController.Animator.SetFloat(movementParameters.verticalSpeedParameter, CharacterActor.LocalVelocity.y);
        CharacterStateController.Animator.SetFloat(movementParameters.planarSpeedParameter, CharacterActor.PlanarVelocity.magnitude);

        // Inputs
        CharacterStateController.Animator.SetFloat(movementParameters.horizontalAxisParameter, CharacterActions.movement.value.x);
        CharacterStateController.Animator.SetFloat(movementParameters.verticalAxisParameter, CharacterActions.movement.value.y);

        // Other
        CharacterStateController.Animator.SetFloat(movementParameters.heightParameter, CharacterActor.BodySize.y);
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        base.ExitBehaviour(dt, toState);

	    if (alignToGround)
	    {
		    // Drops any slope tilt left from PostUpdateBehaviour.
		    graphicsAnchor.localRotation = Quaternion.identity;
	    }
    }

    public override void PreUpdateBehaviour(float dt)
    {
        base.PreUpdateBehaviour(dt);
        
		if(customMovementSpeed)
        {
	        var normalizedTime =
		        CharacterStateController.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
	        groundSpeedMultiplier = MovementSpeedCurve.Evaluate(normalizedTime);
        }

    }

    public override void PostUpdateBehaviour(float dt)
    {
	    base.PostUpdateBehaviour(dt);

	    if (alignToGround)
	    {
		    // The angle from the normal to up is negated so the graphics turn with the slope. A
		    // normal of (-0.5, 0.866) is 30° counterclockwise of up, so SignedAngle gives -30 and
		    // the graphics tilt 30° counterclockwise.
		    graphicsAnchor.localRotation = 
			    Quaternion.Euler(0f, 0f, -Vector2.SignedAngle(CharacterActor.GroundContactNormal, Vector2.up));
	    }
    }

    [System.Serializable]
    public class StateTransitions
    {
        public CharacterState fromState;
        public string trigger;
    }
}
