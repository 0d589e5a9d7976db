/*
 * Runs a left/right option picker that shows one entry from either a localized or a literal list.
 * While selected, it steps through the entries with the player's horizontal UI axis and calls
 * OnValueChange when the index changes. A Setup method supplies the options and player. Selection,
 * locale changes and axis input all go through updateCurrentEnum, which clamps the index and
 * refreshes the text and arrow tint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Rewired;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using DV.Utils;

public class EnumSelector : MonoBehaviour, ISelectHandler, IDeselectHandler {

    public TMP_Text Enum;
    public Image arrowRight;
    public Image arrowLeft;

    public Color ArrowsColor;
    [NonSerialized]
    public List<LocalizedString> localizedoptions;
    [NonSerialized]
    public List<string> literaloptions;
    [NonSerialized]
    public int currentSelection = 0;

    public Action<EnumSelector> OnValueChange;

    bool selected;
    /// <summary>
    /// This is set whenever input may still be held: on enable, select, deselect and after a step.
    /// One push of the stick therefore moves one option. It clears only when the axis returns
    /// inside ±0.3.
    /// </summary>
    bool waitingForAxisReset = false;
    Player player;

    void OnEnable ()
    {
        selected = false;
        arrowRight.color = ArrowsColor.withAlpha(0f);
        arrowLeft.color = ArrowsColor.withAlpha(0f);
        waitingForAxisReset = true;
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    public void SetupLocalized(LocalizedString[] options, int selected, Action<EnumSelector> OnValueChangeMethod, Player player)
    {
        this.localizedoptions = options.ToList();
        this.literaloptions = null;
        this.currentSelection = selected;
        // Removing before adding keeps a repeated Setup with the same method from subscribing it
        // twice.
        this.OnValueChange -= OnValueChangeMethod;
        this.OnValueChange += OnValueChangeMethod;
        this.player = player;
        // Action 0 only redraws the text. The index is unchanged, so OnValueChange is not raised.
        updateCurrentEnum(0);
    }

    public void SetupLiteral(string[] options, int selected, Action<EnumSelector> OnValueChangeMethod, Player player)
    {
        this.literaloptions = options.ToList();
        this.localizedoptions = null;
        this.currentSelection = selected;
        this.OnValueChange -= OnValueChangeMethod;
        this.OnValueChange += OnValueChangeMethod;
        this.player = player;
        updateCurrentEnum(0);
    }
    
    public void Update()
    {
        if (!selected) return;
        if (player == null) return;

        float axisValue = player.GetAxis("UIHorizontal");
        if (waitingForAxisReset && Mathf.Abs(axisValue) < 0.3f)
        {
            waitingForAxisReset = false;
        }
        if (!waitingForAxisReset && axisValue > 0.3f)
        {
            waitingForAxisReset = true;
            updateCurrentEnum(1);
        }
        else if (!waitingForAxisReset && axisValue < -0.3f)
        {
            waitingForAxisReset = true;
            updateCurrentEnum(-1);
        }
    }

    void OnLocaleChanged(Locale obj)
    {
        updateCurrentEnum(0);
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    string getOptionText(int index)
    {
        // The localized list is used when it has entries. With neither list filled, the
        // placeholder " - " is shown.
        if (localizedoptions != null && localizedoptions.Count > 0)
        {
            return localizedoptions[currentSelection].GetLocalizedString();
        }
        if (literaloptions != null && literaloptions.Count > 0)
        {
            return literaloptions[currentSelection];
        }
        return " - ";
    }

    int optionsCount()
    {
        // A non-null localized list decides the count, even when it is empty.
        if (localizedoptions != null)
        {
            return localizedoptions.Count;
        }
        if (literaloptions != null)
        {
            return literaloptions.Count;
        }
        return 0;
    }

    void updateCurrentEnum(int action)
    {
        int oldSelection = currentSelection;
        // With no options, the text and arrows keep their last state.
        if (optionsCount() == 0)
        {
            return;
        }
        switch (action)
        {
            case 0:
                Enum.text = getOptionText(currentSelection);
                break;
            case 1:
                currentSelection++;
                // The index is clamped, not wrapped. With 3 options at index 2, a step right gives
                // 3, which is clamped back to 2, and no change is reported.
                if (currentSelection > optionsCount() - 1)
                {
                    currentSelection = optionsCount() - 1;
                }
                Enum.text = getOptionText(currentSelection);
                break;
            case -1:
                currentSelection--;
                if (currentSelection < 0)
                {
                    currentSelection = 0;
                }
                Enum.text = getOptionText(currentSelection);
                break;
        }

        if (selected)
        {
            // While selected, an arrow dims to 0.2 alpha at its end of the list. When not
            // selected, both arrows are hidden.
            arrowRight.color = ArrowsColor.withAlpha(currentSelection == optionsCount() - 1 ? 0.2f : 1f);
            arrowLeft.color = ArrowsColor.withAlpha(currentSelection == 0 ? 0.2f : 1f);
        } else {
            arrowRight.color = ArrowsColor.withAlpha(0f);
            arrowLeft.color = ArrowsColor.withAlpha(0f);
        }
        if (currentSelection != oldSelection)
        {
            if (OnValueChange != null)
            {
                OnValueChange(this);
            }
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        selected = false;
        arrowRight.color = ArrowsColor.withAlpha(0f);
        arrowLeft.color = ArrowsColor.withAlpha(0f);
        waitingForAxisReset = true;
    }

    public void OnSelect(BaseEventData eventData)
    {
        selected = true;
        arrowRight.color = ArrowsColor.withAlpha(1f);
        arrowLeft.color = ArrowsColor.withAlpha(1f);
        waitingForAxisReset = true;
        updateCurrentEnum(0);
    }
}
