/*
 * Base asset for transition tests. A subclass decides from the entity object, the origin behaviour
 * and the time spent in the state.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public abstract class AICondition : ScriptableObject
{
    public enum Condition
    {
        Is,
        IsNot,
        Any
    };

    public abstract bool Pass(UnityEngine.Object obj, CharacterAIBehaviour origin, float timeInState);
}
