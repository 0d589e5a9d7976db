/*
 * Turns an AIActorDetector into a transition condition: the entity is cast to the detector, and
 * ActorDetected is returned as is or negated.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "New AIActorDetectorCondition", menuName = "Character AI/AIActorDetectorCondition")]
public class AIActorDetectorCondition : AICondition
{
    public enum ConditionType
    {
        Detected,
        NotDetected
    };
    public ConditionType condition;

    public override bool Pass(UnityEngine.Object obj, CharacterAIBehaviour origin, float timeInState)
    {
        // The cast throws if the entity is not an AIActorDetector.
        AIActorDetector a = (AIActorDetector)obj;
        switch (condition)
        {
            case ConditionType.Detected:
                // A successful check also stores lastDetected, which a behaviour entered through
                // this transition can read.
                return a.ActorDetected();
            case ConditionType.NotDetected:
                return !a.ActorDetected();
        }
        return false;
    }
}
