using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

/// <summary>
/// A short horizontal dash along the facing direction. On the ground the dash is always available;
/// in the air only availableNotGroundedDashes times until the actor lands again or the count is
/// restored with ResetDashes (Harmed2D does this when the player is hit). The dash ends after
/// duration seconds or against a wall, and hands back to NormalMovement2D, which keeps the speed.
/// </summary>
[AddComponentMenu("Character/States/Dash 2D")]
public class Dash2D : CharacterState
{
    [SerializeField] protected float speed = 16f;
    [SerializeField] protected float duration = 0.2f;
    [SerializeField] protected int availableNotGroundedDashes = 1;

    [Header("Animation")]
    [SerializeField] protected string dashParameter = "Dash";

    protected int notGroundedDashesLeft;
    protected float elapsed;
    protected Vector3 dashDirection = Vector3.right;

    /// <summary>Gives back every air dash.</summary>
    public void ResetDashes()
    {
        notGroundedDashesLeft = availableNotGroundedDashes;
    }

    protected override void Awake()
    {
        base.Awake();
        ResetDashes();
    }

    private void FixedUpdate()
    {
        // Landing restores the air dashes, whatever state is current.
        if (!isCurrent && CharacterActor != null && CharacterActor.IsGrounded) ResetDashes();
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        return CharacterActor.IsGrounded || notGroundedDashesLeft > 0;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        if (!CharacterActor.IsGrounded) notGroundedDashesLeft--;

        elapsed = 0f;
        dashDirection = CharacterActor.Forward.x < 0f ? Vector3.left : Vector3.right;
        CharacterActor.alwaysNotGrounded = false;
        CharacterActor.Velocity = dashDirection * speed;

        if (CharacterStateController.Animator != null) CharacterStateController.Animator.SetBool(dashParameter, true);
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        if (CharacterStateController.Animator != null) CharacterStateController.Animator.SetBool(dashParameter, false);
    }

    public override void UpdateBehaviour(float dt)
    {
        elapsed += dt;
        // No gravity during the dash: the path is flat.
        CharacterActor.Velocity = dashDirection * speed;
    }

    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();

        if (elapsed >= duration || CharacterActor.WallCollision)
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
    }
}
