/*
 * Transition condition on a CharacterState passed in as obj: Enter passes while that state is the
 * current one, and Exit, the default, passes while it is not; the timing arguments are ignored.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;

[System.Serializable]
[CreateAssetMenu(fileName = "New AIStateCondition", menuName = "Character AI/AIStateCondition")]
public class AIStateCondition : AICondition
{
    public enum Action
    {
        Enter,
        Exit
    }

    public Action action = Action.Exit;

    public override bool Pass(Object obj, CharacterAIBehaviour origin, float timeInState)
    {
        var state = (CharacterState)obj;

        bool pass = false;
        switch (action)
        {
            case Action.Enter:
                pass = state.isCurrent;
                break;
            case Action.Exit:
                pass = !state.isCurrent;
                break;
        }
        return pass;
    }
}
