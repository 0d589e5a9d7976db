/*
 * Clears all character actions when entered and leaves them unchanged while active.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public class AIIdleBehaviour : AITransitionedBehaviour
{
    public override void PosEnterBehaviour(float dt)
    {
        characterActions.Reset();
    }

    public override void PreUpdateBehaviour(float dt)
    {
    }
}
