/*
 * Idle state for a 2D enemy. Each update it applies only gravity. On entry it can change the body
 * height and zero the velocity, and on exit it restores the default body size. Exits are queued
 * from two inspector lists, one unconditional and one tied to named bool actions. The nested
 * ActionTransition type is also reused by the movement state.
 */
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;

[AddComponentMenu("Character/States/Basic Enemy Idle 2D")]
public class BasicEnemyIdle2D : CharacterState
{    
    /// <summary>
    /// Only values above zero are used; the default -1 keeps the current height.
    /// </summary>
    public float customBodyHeight = -1;

    [SerializeField] protected NormalMovementParameters movementParameters;

    public bool killVelocityOnEnter = false;

    [Space]
    public List<CharacterState> TryExitTo;
    public List<ActionTransition> ActionTransitions;

    GravityProcessor gravityProcessor;

    protected override void Start()
    {
        base.Start();

        gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
    }


    public override void CheckExitTransition()
    {
        // Every listed state is queued on each check, with no condition of its own.
        for (int i = 0; i < TryExitTo.Count; i++)
            CharacterStateController.EnqueueTransition(TryExitTo[i]);


        for (int i = 0; i < ActionTransitions.Count; i++)
        {
            var t = ActionTransitions[i];
            switch (t.actionType)
            {
                // Started holds only on the frame the action begins, while Active holds on every
                // frame the action stays pressed.
                case ActionType.Started:
                    if (CharacterActions.GetBoolAction(t.action).Started)
                        CharacterStateController.EnqueueTransition(t.state);
                    break;
                case ActionType.Active:
                    if (CharacterActions.GetBoolAction(t.action).value)
                        CharacterStateController.EnqueueTransition(t.state);
                    break;
                default:
                    break;
            }

        }
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        base.EnterBehaviour(dt, fromState);
        CharacterActor.IsKinematic = false;
        if (customBodyHeight > 0)
        {
            CharacterActor.SetBodySize(new Vector2(CharacterActor.BodySize.x, customBodyHeight));
        }
        if (killVelocityOnEnter) 
        {
            CharacterActor.Velocity = Vector3.zero;
        }
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        base.ExitBehaviour(dt, toState);

        // This reset runs even when no custom height was set on entry.
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
    }




    public override void UpdateBehaviour(float dt)
    {
        gravityProcessor.UpdateGravity(dt);
    }


    [System.Serializable]
    public class ActionTransition
    {
        public string action;
        public CharacterState state;
        public ActionType actionType;
    }
    public enum ActionType {Started, Active}

}
