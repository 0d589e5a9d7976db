/*
 * Walks the character along x toward destination while it is grounded, and stops it inside the
 * tolerance or while airborne. Nothing is written when there is no destination.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

public class AIGoToBehaviour : AITransitionedBehaviour
{
    public float tolerance = .2f;
    public Transform destination;

    void Start()
    {

    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public override void PosEnterBehaviour(float dt)
    {

    }
    public override void PreUpdateBehaviour(float dt)
    {
        if (destination != null)
        {
            float dir = (destination.position - CharacterActor.Position).x;
            // With tolerance 0.2, an x difference of 0.15 stops the character and a difference of
            // -1 moves it left. In the air the movement is zeroed, whatever the distance.
            if (Mathf.Abs(dir) > tolerance && CharacterActor.IsGrounded)
            {
                if (dir > 0)
                {
                    characterActions.movement.value = Vector2.right;
                    characterActions.freemovement.value = Vector2.right;
                }
                else
                {
                    characterActions.movement.value = -Vector2.right;
                    characterActions.freemovement.value = -Vector2.right;
                }
            }
            else
            {
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;
            }

        }
    }

    public override void ExitBehaviour(float dt)
    {

    }

}
