/*
 * Tints a button's main text, optional secondary text and any listed images between a selected and
 * a deselected color as the UI selection moves. On each selection it can put a random sprite into
 * the button's pressed and selected states. With AutoClickOnSelected, it invokes the button's
 * onClick on every selection and once in Start. Enabling and disabling both reset everything to
 * the deselected color.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonTextTintEffect : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public TMP_Text text;
    public TMP_Text textSecondary;
    public List<Image> alsoUpdateColor;

    [Space]
    public Button button;

    public Color selected;
    public Color deselected;
    public bool AutoClickOnSelected;

    bool isSelected;

    public List<Sprite> selectedSpriteOptions;

    /// <summary>
    /// Resetting here means a button re-enabled after being selected does not keep its highlight
    /// until the next deselect.
    /// </summary>
    void OnEnable()
    {
        text.color = deselected;
        if (textSecondary != null)
            textSecondary.color = deselected;

        for (int i = 0; i < alsoUpdateColor.Count; i++)
        {
            alsoUpdateColor[i].color = deselected;
        }

        isSelected = false;
    }
    void OnDisable()
    {
        text.color = deselected;
        if (textSecondary != null)
            textSecondary.color = deselected;

        for (int i = 0; i < alsoUpdateColor.Count; i++)
        {
            alsoUpdateColor[i].color = deselected;
        }

        isSelected = false;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        text.color = deselected;
        if (textSecondary != null)
            textSecondary.color = deselected;

        for (int i = 0; i < alsoUpdateColor.Count; i++)
        {
            alsoUpdateColor[i].color = deselected;
        }

        isSelected = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        text.color = selected;
        if (textSecondary != null)
            textSecondary.color = selected;

        for (int i = 0; i < alsoUpdateColor.Count; i++)
        {
            alsoUpdateColor[i].color = selected;
        }

        isSelected = true;

        // With an empty list, the button's sprite state is left as it is.
        if (selectedSpriteOptions.Count > 0)
        {

            // The integer Random.Range excludes its upper bound, so any entry can be chosen. For
            // example, 3 sprites give index 0, 1 or 2.
            Sprite selectedSprite = selectedSpriteOptions[UnityEngine.Random.Range(0, selectedSpriteOptions.Count)];

            // SpriteState is a struct, so it must be copied, changed and assigned back for the
            // button to see the change.
            SpriteState state = button.spriteState;
            state.pressedSprite = selectedSprite;
            state.selectedSprite = selectedSprite;
            button.spriteState = state;

        }

        if (AutoClickOnSelected)
        {
            // This runs the button's click listeners on every selection, even when the selection
            // comes from navigation and not a press.
            button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Start runs after OnEnable, so isSelected is true here only if a selection arrived in
    /// between. The onClick call here fires once, whether or not the button is selected.
    /// </summary>
    void Start()
    {
        text.color = isSelected ? selected : deselected;
        if (textSecondary != null)
            textSecondary.color = isSelected ? selected : deselected;

        if (AutoClickOnSelected)
        {
            button.onClick.Invoke();
        }
    }

}
