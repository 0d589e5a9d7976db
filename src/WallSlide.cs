using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

/// <summary>
/// Sliding down a wall: entered in the air against a wall while not rising, the actor keeps to the
/// wall and falls at no more than slideSpeed. It goes back to NormalMovement2D on landing, when the
/// wall ends, when the input points away from the wall, or on a jump press; the jump pushes away from
/// the wall, and NormalMovement2D grants one extra air jump when it is entered from here with jump
/// pressed.
/// </summary>
[AddComponentMenu("Character/States/Wall Slide")]
public class WallSlide : CharacterState
{
    [SerializeField] protected float slideSpeed = 2f;
    [SerializeField] protected float slideAcceleration = 20f;
    /// <summary>Horizontal speed away from the wall when jumping off it.</summary>
    [SerializeField] protected float wallJumpSpeed = 6f;

    [Header("Animation")]
    [SerializeField] protected string wallSlideParameter = "WallSlide";

    /// <summary>Points from the wall towards the actor.</summary>
    protected Vector3 wallNormal = Vector3.right;
    protected bool leaveWall;

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        return !CharacterActor.IsGrounded && CharacterActor.WallCollision && CharacterActor.Velocity.y <= 0f;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        wallNormal = CharacterActor.WallContact.normal.x >= 0f ? Vector3.right : Vector3.left;
        leaveWall = false;
        // Faces away from the wall, the way a wall jump goes.
        CharacterActor.Forward = wallNormal;
        CharacterActor.alwaysNotGrounded = false;
        if (CharacterActor.Velocity.y > 0f) CharacterActor.Velocity = new Vector3(CharacterActor.Velocity.x, 0f, 0f);

        if (CharacterStateController.Animator != null) CharacterStateController.Animator.SetBool(wallSlideParameter, true);
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        if (CharacterActions.jump.Started) CharacterActor.PlanarVelocity = wallNormal * wallJumpSpeed;

        if (CharacterStateController.Animator != null) CharacterStateController.Animator.SetBool(wallSlideParameter, false);
    }

    public override void UpdateBehaviour(float dt)
    {
        // A slight push into the wall keeps the wall contact from one step to the next.
        float down = Mathf.MoveTowards(CharacterActor.Velocity.y, -slideSpeed, slideAcceleration * dt);
        CharacterActor.Velocity = -wallNormal + Vector3.up * down;
    }

    public override void PostUpdateBehaviour(float dt)
    {
        // Set after the move: the wall is gone when the push into it was not blocked.
        leaveWall = !CharacterActor.WallCollision;
    }

    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();

        float input = CharacterActions.movement.value.x;
        bool inputAway = input * wallNormal.x > 0f;

        if (CharacterActor.IsGrounded || leaveWall || inputAway || CharacterActions.jump.Started)
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
    }
}
