/*
 * Shows a popup with a vanitas item's sprite and localized description when the item-added event
 * fires, and takes control away from the player until they cancel. The event handler freezes a
 * player character and limits Rewired input to the Extras and UI categories. Update then waits for
 * the cancel button, gives control back and hides the panel.
 */
using DV.Events;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VanitasPopupUI : MonoBehaviour
{
    public Image vanitasImage;
    public TMP_Text descriptionText;
    public CanvasGroup DescriptionGroup;
    public ActionPrompt prompt;

    public ScriptableObjectGameEvent vanitasAddedGameEvent;

    void Start()
    {
        player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);

        vanitasAddedGameEvent.AddListener(gameObject, OnItemAdded);
        DescriptionGroup.alpha = 0;
    }

    bool OnItemAdded(Context ctx, ScriptableObject so)
    {
        actor = playersSet.getOne();
        // The component itself is the key passed here, and Update passes the same key when it
        // returns control.
        actor.CharacterBrain.GetComponent<RewiredInputHandler>().DisableControl(this);

        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        player.controllers.maps.SetMapsEnabled(true, "UI", "Default");

        inspecting = true;
        statedInspecting = Time.time;

        VanitasItem vanitasItem = so as VanitasItem;
        vanitasImage.sprite = vanitasItem.uiSprite;
        descriptionText.text = vanitasItem.loc_description.GetLocalizedString();
        DescriptionGroup.alpha = 1;

        prompt.HidePromptInstant();
        prompt.ShowPrompt(1);

        return false;
    }

    bool inspecting;
    float statedInspecting;

    Rewired.Player player;
    Lightbug.CharacterControllerPro.Core.CharacterActor actor;

    public CharacterActorRuntimeSet playersSet;

    private void Update()
    {
        if (!inspecting)
            return;
        // Cancel presses in the first second after opening are ignored, so the popup stays up for
        // at least that long.
        if (Time.time - statedInspecting < 1)
            return;

        if (player.GetButtonDown("UICancel"))
        {
            actor.CharacterBrain.GetComponent<RewiredInputHandler>().EnableControl(this);
            inspecting = false;
            DescriptionGroup.alpha = 0;
        }
    }
}
