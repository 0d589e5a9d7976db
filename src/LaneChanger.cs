/*
 * Shows and hides the top and bottom action prompts. Activate marks the changer activated, hides
 * both prompts and sets both tinters to full tint.
 */
using Lightbug.CharacterControllerPro.Demo;
using UnityEngine;
using UnityEngine.Events;
using DV.Events;
using DG.Tweening;

public class LaneChanger : MonoBehaviour
{
    public SpriteRendererTinter TopTinter;
    public ActionPrompt TopPrompt;
    public SpriteRendererTinter BottomTinter;
    public ActionPrompt BottomPrompt;

    /// <summary>
    /// NonSerialized keeps the flag out of Unity serialization, so it starts false on every load.
    /// </summary>
    [System.NonSerialized]
    public bool activated = false;
    public void ShowPrompts()
    {
        BottomPrompt.ShowPrompt(0);
        TopPrompt.ShowPrompt(0);
    }

    public void HidePrompts()
    {
        BottomPrompt.HidePromptAndDisable(0);
        TopPrompt.HidePromptAndDisable(0);
    }

    public void Activate()
    {
        activated = true;
        HidePrompts();
        TopTinter.setTint(1);
        BottomTinter.setTint(1);
    }
}
