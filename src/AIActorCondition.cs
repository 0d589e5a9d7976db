/*
 * Condition asset that compares a character's current state with a configured state and passes
 * always, on a match, or on a mismatch.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;

[System.Serializable]
[CreateAssetMenu(fileName = "New AIActorCondition", menuName = "Character AI/AIActorCondition")]
public class AIActorCondition : AICondition
{
    [Header("GroundStep State")]
    public Condition groundStateCondition = Condition.Any;
    public CharacterActorState groundState;

    public override bool Pass(Object obj, CharacterAIBehaviour origin, float timeInState)
    {
        // The object must be a CharacterActor, since any other type makes this cast throw.
        var actor = (CharacterActor)obj;

        switch (groundStateCondition)
        {
            case Condition.Any:
                return true;
            case Condition.Is:
                return groundState == actor.CurrentState;
            case Condition.IsNot:
                return !(groundState == actor.CurrentState);
        }

        // Reached only for a Condition value outside the three handled cases.
        return false;
    }
}
