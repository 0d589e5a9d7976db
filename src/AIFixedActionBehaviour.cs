/*
 * Holds a fixed set of actions. Set copies the given actions and makes this the active AI
 * behaviour, switching the brain to AI if needed. Clear switches the brain back to non-AI. The
 * update does nothing, so the copied values stay in place.
 */
using Lightbug.CharacterControllerPro.Implementation;

public class AIFixedActionBehaviour : CharacterAIBehaviour
{
    public CharacterBrain characterBrain;

    public override void UpdateBehaviour(float dt)
    {

    }

    public void Set(CharacterActions actions)
    {
        characterActions.SetValues(actions);
        if (!characterBrain.IsAI)
            characterBrain.SetBrainType(true, this);
        else if (characterBrain.getCurrentAIBehaviour() != (CharacterAIBehaviour)this)
            characterBrain.SetAIBehaviour(this);
    }

    public void Clear()
    {
        characterBrain.SetBrainType(false);
    }
}
