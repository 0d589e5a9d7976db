/*
 * Character state for a boss that jumps to one of two ledges and waits there, protected, until
 * told to leave. On the first entry it only plays the Invoke animation and freezes in place,
 * treating the left ledge as its spot. Later entries first jump to the nearer ledge.
 * ExitProtection plays the exit animation and jumps down on the same side, then sets finished,
 * which lets CheckExitTransition queue BasicEnemyMovement2D.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine.Events;
using NaughtyAttributes;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;

[AddComponentMenu("Character/States/Vide Protected 2D")]
public class VideProtected2D : CharacterState
{
    [SerializeField]
    protected NormalMovementParameters movementParameters;

    public CharacterGraphics2DRotator rotator;
        
    public UnityEvent OnProtected;
    public UnityEvent OnExitProtected;

    public VideBossJumpAttack2D JumpAttackState;

    bool firstTime = true;

    bool finished;

    GravityProcessor gravityProcessor;

    public Transform JumpRightPosition;
    public Transform JumpLeftPosition;

    public Transform JumpRightPositionDown;
    public Transform JumpLeftPositionDown;

    Transform jumpedTo;

    protected override void Start()
    {
        base.Start();
    }

    public void ExitProtection()
    {
        StartCoroutine(ExitProtectionCoroutine());
    }

    IEnumerator ExitProtectionCoroutine()
    {
        CharacterStateController.Animator.SetTrigger("Exit");

        yield return new WaitForSeconds(0.75f);

        CharacterStateController.Animator.SetTrigger("Jump");
        // The exit events fire one second after the jump starts, while the jump is still running.
        StartCoroutine(ExitProtectedEvent());

        // Both the landing target and the left flag follow the ledge chosen when the state was
        // entered.
        bool left = jumpedTo == JumpLeftPosition;

        yield return JumpAttackState.jumpAttack(jumpedTo == JumpLeftPosition ? JumpLeftPositionDown.position : JumpRightPositionDown.position, 2, true, left);

        finished = true;
    }

    IEnumerator ExitProtectedEvent()
    {
        yield return new WaitForSeconds(1);
        OnExitProtected.Invoke();
    }

    IEnumerator EnterProtectionCoroutine()
    {
        if (firstTime)
        {
            yield return null; // skip one frame for things to load

            jumpedTo = JumpLeftPosition;
            CharacterStateController.Animator.SetTrigger("Invoke");
            CharacterActor.Velocity = Vector2.zero;
            // Making the actor kinematic stops physics from moving it while it waits.
            CharacterActor.IsKinematic = true;
            firstTime = false;

            yield break;
        }

        OnProtected.Invoke();

        bool left;
        // Picks the nearer ledge, and a tie goes to the left. For example, 3 units from the left
        // ledge and 5 from the right: the left distance is not greater, so it picks left.
        if (Vector3.Distance(JumpLeftPosition.position, transform.position) > Vector3.Distance(JumpRightPosition.position, transform.position))
        {
            jumpedTo = JumpRightPosition;
            left = false;
        }
        else
        {
            jumpedTo = JumpLeftPosition;
            left = true;
        }
        // finished is cleared before the jump, so an earlier exit cannot end this new visit at
        // once.
        finished = false;

        yield return JumpAttackState.jumpAttack(jumpedTo.position, 0.2f, false,left);

        CharacterStateController.Animator.SetTrigger("Invoke");
        CharacterActor.Velocity = Vector2.zero;
    }

    public override void CheckExitTransition()
    {
        if (finished)
        {
            // Exit
            CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
        }
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        // Enter the state 
        return true;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        rotator.enabled = false;

        StartCoroutine(EnterProtectionCoroutine());
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        rotator.enabled = true;
        // Leaving the state stops every coroutine this component started, including a pending
        // enter, an exit jump or the delayed exit event.
        StopAllCoroutines();
    }

    public override void UpdateBehaviour(float dt)
    {
    }
}
