/*
 * Connects an inspectable object to a dialogue trigger. Inspecting it starts the conversation, or,
 * when the skip option is on and the save data holds the linked world item, uses that item
 * instead.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using PixelCrushers.DialogueSystem;
using DV.Utils;

public class InteractableDialogue : MonoBehaviour
{
    public InspectInteractable Inspect;
    public DialogueTrigger dialogueTrigger;

    [ConversationPopup()]
    public string conversation;

    [Space]
    public bool skipDialogueWithItem;
    public WorldItemEvents ItemEvents;
    public ActionPrompt ItemPrompt;

    private CharacterActor actor;

    private bool disabled = false;

    private void Awake()
    {
        // With the skip option on, the item prompt appears only when the item is in the inventory.
        if (skipDialogueWithItem && ItemEvents != null && ItemPrompt != null)
        {
            ItemPrompt.ShowIfOnInventory = ItemEvents.item;
        }

        // A non-empty conversation here replaces the one set on the trigger.
        if (conversation != null && conversation != "")
        {
            dialogueTrigger.GetComponent<DialogueSystemTrigger>().conversation = conversation;
        }
    }

    private void onInspect(CharacterActor actor)
    {
        if (skipDialogueWithItem && ItemEvents != null && SingletonScriptableObject<SaveGameManager>.Instance.HasWorldItem(ItemEvents.item.name))
        {
            // The trigger is recorded on the save manager before the item is used, and no dialogue
            // starts on this path.
            SingletonScriptableObject<SaveGameManager>.Instance.lastDialogueTrigger = dialogueTrigger;
            SingletonScriptableObject<SaveGameManager>.Instance.UseWorldItem(ItemEvents.item.name);
        }
        else
        {
            dialogueTrigger.StartDialogue(actor.transform);
        }
    }

    private void OnEnable()
    {
        Inspect.onInspect += onInspect;
    }

    private void OnDisable()
    {
        Inspect.onInspect -= onInspect;
    }

    /// <summary>
    /// Once DisableDialogInteractions has run, this no longer makes the object interactable again.
    /// </summary>
    public void DoneWithDialogue()
    {
        if(!disabled)
            Inspect.interactableNow = true;
    }

    public void DisableDialogInteractions()
    {
        disabled = true;
        Inspect.interactableNow = false;
    }
}
