/*
 * Passes once the timeInState argument reaches the field of the same name, which is why the field
 * is read through this.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;

[System.Serializable]
[CreateAssetMenu(fileName = "New AITimeCondition", menuName = "Character AI/AITimeCondition")]
public class AITimeCondition : AICondition
{
    public float timeInState = 1;

    public override bool Pass(Object obj, CharacterAIBehaviour origin, float timeInState)
    {
        return timeInState >= this.timeInState;
    }
}
