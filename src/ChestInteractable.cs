/*
 * Runs a chest that gives out either the vanitas or a page item. Start sets the lid, content
 * sprite and highlight from the save state. Vanitas chests cannot be used until setLockedTo(false)
 * is called, while page chests can be used at once but need keyItem in the save. Interact checks
 * for the key, then starts the EnterInteraction coroutine, which times the player animation, the
 * lid, the item reveal, an optional description dialogue and the save writes. The shared
 * onDialogueEnded handler, hooked in OnEnable, both ends the coroutine's dialogue wait and reopens
 * a key chest after the no-key dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DOTween=DG.Tweening;
using Lightbug.CharacterControllerPro.Core;
using PowerTools;
using UnityEngine.Events;
using FMODUnity;
using DV.Utils;

public class ChestInteractable : Interactable
{
    /// <summary>
    /// Chosen by which side the actor stands on: the Right request is used when the actor's x is
    /// greater than the chest's x.
    /// </summary>
    public PlayAnimation2D.AnimationRequest enterAnimationRight;
    public PlayAnimation2D.AnimationRequest enterAnimationLeft;
    public PlayAnimation2D.AnimationRequest exitAnimation;
    public bool isUnlocked=false;
    public AchievementsManager.AchievementEnum vanitasAchievement;
    /// <summary>
    /// Optional; when set, it is assigned as the save's current spawn point just before the vanitas
    /// save is committed.
    /// </summary>
    public SceneSpawnPoint saveWhenVanitasTaken = null;
    public DV.Events.VoidGameEvent CheckpointGameSaved;

    public bool isVanitas = true;
    [Header("Page Settings")]
    public CollectableItem pageItem;
    /// <summary>
    /// Read only when isVanitas is false: it must be in the save for Interact to open the chest,
    /// and EnterInteraction spends it after the lid starts opening.
    /// </summary>
    public WorldItem keyItem;
    public float delayBeforeAction = 0.5f;
    public ActionPrompt ItemPrompt;
    public DialogueTrigger dialogueTriggerNoKey;
    [Space]
    public InteractableDialogue dialogueClosed;
    public  DialogueTrigger dialogueTriggerDescription;
    public List<Component> enableOnInteract;
    public GameObject topLidOpen;
    public SimpleSpriteAnimator topLidClosed;
    public InteractionHighlight chestHighlight;
    [Space]
    public InteractionHighlight itemHighlight;
    public DOTween.DOTweenAnimation itemTween;
    public SpriteRenderer chestContent;
    [Space]
    public UnityEvent OnTakeItem;
    public EventReference takeSound;



    protected override void Awake()
    {
        base.Awake();

        //Set the prompt if there is a key item
        if (!isVanitas &&  keyItem!=null)
        {
            ItemPrompt.ShowIfOnInventory = keyItem;
        }

    }

    /// <summary>
    /// Collected state comes from the save. Vanitas chests ask whether the vanitas is done, and
    /// page chests look up pageItem by its name.
    /// </summary>
    private bool isCollected()
    {
        if (isVanitas)
        {
            return SaveGameManager.Instance.IsVanitasDone();
        }
        else
        {
            return SaveGameManager.Instance.HasCollectableItem(pageItem.name);
        }
    }

    /// <summary>
    /// Unlocking makes the chest interactable and turns off the closed-chest dialogue. The
    /// highlight shows only while the chest is unlocked and not yet collected, so an emptied chest
    /// stays dark.
    /// </summary>
    public  void setLockedTo(bool locked)
    {
        isUnlocked = !locked;
        if (!locked)
        {
            dialogueClosed.DisableDialogInteractions();
        }
        interactableNow = !locked;

        if (chestHighlight != null)
        {
            chestHighlight.enabled = isUnlocked && !isCollected();
        }

    }


    // Start is called before the first frame update
    void Start()
    {

        // A collected chest starts open and cannot be used. In both branches the content sprite
        // stays hidden until the opening sequence reveals it.
        if (isCollected())
        {
            topLidOpen.SetActive(true);
            topLidClosed.gameObject.SetActive(false);
            interactableNow = false;
            chestContent.enabled = false;

        }
        else
        {
            topLidOpen.SetActive(false);
            topLidClosed.gameObject.SetActive(true);
            // Page chests can be used at once, while vanitas chests wait for setLockedTo(false).
            interactableNow = !isVanitas;
            chestContent.enabled = false;
        }


        if (chestHighlight != null)
        {
            chestHighlight.enabled = isUnlocked && !isCollected();
        }
        if (itemHighlight != null)
        {
            itemHighlight.enabled = false;
        }

        // Shows the current vanitas's worldSprite from the save, or the page item's own
        // worldSprite.
        if (isVanitas)
        {
            chestContent.sprite = SaveGameManager.Instance.getCurrent().worldSprite;
        }
        else
        {
            chestContent.sprite = pageItem.worldSprite;
        }

    }

    public override void Enter(CharacterActor actor)
    {
    }

    public override void Exit(CharacterActor actor)
    {
    }

    public override void Interact(CharacterActor actor)
    {
        if (!interactableNow)
        {
            return;
        }

        // Without the key, the chest blocks itself and plays the no-key dialogue. onDialogueEnded
        // makes it usable again when that dialogue ends.
        if (!isVanitas && !SaveGameManager.Instance.HasWorldItem(keyItem.name))
        {
            interactableNow = false;
            dialogueTriggerNoKey.StartDialogue(actor);
            return;
        }

        PlayAnimation2D state = null;
        // With a null actor, state stays null and no player animation is played.
        if (actor!=null)
        {
            state = actor.CharacterStateController.GetComponent<PlayAnimation2D>();

            
        }


        StartCoroutine(EnterInteraction(state,actor));
    }

    /// <summary>
    /// Timeline: block further use, play the facing animation and the interact sound, wait 2s, open
    /// the lid and spend the key, wait 0.3s, reveal and tween the item, wait 1s, optionally wait
    /// for the description dialogue, then hide the item and record it. From the press to the take
    /// is at least 3.3s.
    /// </summary>
    IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        interactableNow = false;

        if (state != null)
        {
            if (actor.Position.x > transform.position.x)
            {
                state.PlayAnimation(enterAnimationRight);
            }
            else
            {
                state.PlayAnimation(enterAnimationLeft);
            }

        }


        
        interactFMOD.PlayOneShot(transform);
        if (chestHighlight != null)
        {
            chestHighlight.Interacted();
        }

        yield return new WaitForSeconds(2f);

        topLidClosed.PlayDefaultAnim();

        if (!isVanitas)
        {
            SaveGameManager.Instance.UseWorldItem(keyItem.name);
        }

        yield return new WaitForSeconds(0.3f);






        chestContent.enabled = true;
        itemTween.tween.Play();

        if (itemHighlight != null)
        {
            itemHighlight.enabled = true;
        }

        yield return new WaitForSeconds(1f);



        //description
        if (dialogueTriggerDescription != null)
        {
            // Reset before the dialogue starts, so the end of an earlier dialogue does not release
            // the wait straight away.
            dialogueEnded = false;
            dialogueTriggerDescription.StartDialogue(actor.transform);
            // chestContent is still enabled here, so onDialogueEnded does not make the chest
            // interactable again.
            yield return new WaitUntil(() => dialogueEnded);

        }


        if (itemHighlight != null)
        {
            itemHighlight.Interacted();
        }
        chestContent.enabled = false;
        takeSound.PlayOneShot(transform);

        if (isVanitas)
        {
            //VANITASSSS
            SaveGameManager.Instance.GiveVanitas();
            AnalyticsManager.RecordVanitasCollected(transform.position);

            if (saveWhenVanitasTaken!=null)
            {
                // Assigned before the commit call below.
                SaveGameManager.Instance.CurrentSave.currentSpawnPoint = saveWhenVanitasTaken;
            }
            SaveGameManager.Instance.commitCurrentSaveWithoutItems();

            // Raised only after the commit call has returned.
            CheckpointGameSaved.Raise(this);
            

            SingletonScriptableObject<AchievementsManager>.Instance.UnlockAchievement(vanitasAchievement);
            

        }
        else
        {
            //PAGE
            SaveGameManager.Instance.addCollectableItem(pageItem);
            AnalyticsManager.RecordPageCollected(transform.position);
        }


        // Runs for both item kinds, after the save calls.
        OnTakeItem.Invoke();
        if (state != null)
        {
            state.PlayAnimation(exitAnimation);
        }
    }
    /// <summary>
    /// Set by onDialogueEnded. The coroutine's WaitUntil checks it every frame.
    /// </summary>
    bool dialogueEnded = false;

    

    /// <summary>
    /// Shared by both dialogues; for key chests the no-key dialogue also makes the chest usable again.
    /// </summary>
    void onDialogueEnded()
    {
        dialogueEnded = true;
        // During the description dialogue chestContent is still enabled, because it is hidden only
        // after the wait. So only the end of the no-key dialogue reaches this branch, and vanitas
        // chests are never reopened here.
        if (!isVanitas && !chestContent.enabled)
        {
            interactableNow = true;
        }
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable, so a disabled chest gets no callbacks and
    /// re-enabling it does not add the handler twice.
    /// </summary>
    void OnEnable()
    {
       if (dialogueTriggerDescription != null)
       {
           dialogueTriggerDescription.onEnd += onDialogueEnded;
        }

       if (dialogueTriggerNoKey != null)
       {
           dialogueTriggerNoKey.onEnd += onDialogueEnded;
        }
    }
    void OnDisable()
    {
        if (dialogueTriggerDescription != null)
        {
            dialogueTriggerDescription.onEnd -= onDialogueEnded;
        }
        if (dialogueTriggerNoKey != null)
        {
            dialogueTriggerNoKey.onEnd -= onDialogueEnded;
        }
    }
}
