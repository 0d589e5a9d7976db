using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

/// <summary>
/// Sliding down a wall. The game's code only looks this state up: NormalMovement2D grants one extra
/// air jump when it is entered from here with jump pressed. Nothing enqueues it, so it has no
/// behaviour of its own.
/// </summary>
[AddComponentMenu("Character/States/Wall Slide")]
public class WallSlide : CharacterState
{
    public override void UpdateBehaviour(float dt)
    {
    }
}
