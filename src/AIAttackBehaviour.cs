/*
 * On entering, turns the character left or right to face the actor last found by the detector and
 * sets the attack action. The update and exit hooks leave the actions untouched.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

public class AIAttackBehaviour : AITransitionedBehaviour
{
    public AIActorDetector actorDetector;
    public bool lookAtActor = true;

    private void Start()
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
        if (lookAtActor && actorDetector != null)
        {
            // Reads lastDetected, so the detector must have found an actor before this point. An x
            // difference of zero faces left.
            if ((actorDetector.lastDetected.Position - CharacterActor.Position).x > 0)
            {
                CharacterActor.Forward = Vector2.right;
            }
            else
            {
                CharacterActor.Forward = -Vector2.right;
            }
        }
        characterActions.attack.value = true;
    }

    public override void PreUpdateBehaviour(float dt)
    {

    }

    public override void ExitBehaviour(float dt)
    {

    }
}
