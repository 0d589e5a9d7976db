/*
 * Passes when its listener has received the event since the last pass, and resets the listener's
 * count, so one batch of raises satisfies only one check.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Implementation;

[System.Serializable]
[CreateAssetMenu(fileName = "New AIVoidEventCondition", menuName = "Character AI/AIVoidEventCondition")]
public class AIVoidEventCondition : AICondition
{
    public override bool Pass(Object obj, CharacterAIBehaviour origin, float timeInState)
    {
        var listener = (AIVoidEventListener)obj;

        var pass = listener.Triggered();
        if (pass)
            listener.ResetCounter();

        return pass;
    }
}
