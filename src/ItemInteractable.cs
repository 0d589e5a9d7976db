/*
 * Runs a pickup for a world item. Whether the item was already taken comes from the save's
 * worldItems list. disableIfCollected reads that list into StartCollected. If it runs before
 * Start, Start applies the collected state. If it runs after Start, disableIfCollected applies it
 * directly. An interaction plays the actor's animation and waits delayToGameEvent. It then fires
 * OnTakeItem, adds the item to the save and switches the enableOnFinished and disableOnFinished
 * component lists.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Sets;
using DV.Utils;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using PowerTools;
using UnityEngine.Events;

public class ItemInteractable : Interactable
{
    public PlayAnimation2D.AnimationRequest InteractAnimation;

    /// <summary>
    /// Seconds between the interact animation starting and the item being taken; it is only waited
    /// when the actor has a PlayAnimation2D.
    /// </summary>
    public float delayToGameEvent = .5f;
    public WorldItem item;
    public SpriteRenderer itemRenderer;
    public DOTweenAnimation itemTween;
    public List<Component> enableOnFinished;
    public List<Component> disableOnFinished;
    public List<Component> enableOnInteract;
    public UnityEvent OnTakeItem;
    
    
    /// <summary>
    /// Cached result of the save lookup; Start reads it, so it must be set by disableIfCollected
    /// before Start for the item to begin hidden.
    /// </summary>
    bool StartCollected = false;
    bool started = false;

    protected override void Awake()
    {
        base.Awake();
        // Reset here so a disableIfCollected call made before Start only records StartCollected
        // and leaves the visual change to Start.
        started = false;
    }

    public void disableIfCollected()
    {
        StartCollected = SaveGameManager.Instance.CurrentSave.worldItems.Contains(item);
        // Once started is set, Start has already run, so the finished state has to be applied here
        // instead of there.
        if (StartCollected && started)
        {
            interactableNow = false;
            itemRenderer.sprite = null;
            if (highLight != null) highLight.enabled = false;
            // Kill(false) stops the floating tween where it is without jumping it to its end.
            if (itemTween != null) itemTween.tween.Kill(false);
            goToFinishedState();
        }
    }
    void Start()
    {
        started = true;
        
        // The sprite is assigned from the item data before the collected check, then cleared again
        // if the item was already taken.
        itemRenderer.sprite = item.worldSprite;
        if (StartCollected)
        {
            interactableNow = false;
            itemRenderer.sprite = null;
            if (highLight != null) highLight.enabled = false;
            goToFinishedState();
            return;
        }
        itemTween.tween.Play();
    }

    public override void Enter(CharacterActor actor)
    {
    
    }

    public override void Exit(CharacterActor actor)
    {
    
    }

    public override void Interact(CharacterActor actor)
    {
        // interactableNow is cleared at the start of EnterInteraction, so repeated presses during
        // the animation do nothing.
        if (interactableNow )
        {
            PlayAnimation2D state = null;
            if (actor != null) state = actor.CharacterStateController.GetComponent<PlayAnimation2D>();
            StartCoroutine(EnterInteraction(state,actor));
        }
    }
    
    IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        interactableNow = false;

        if (state != null) state.PlayAnimation(InteractAnimation);
        
        itemRenderer.sprite = item.worldSprite;
        
        enableOnInteract.EnableAll();
        
        interactFMOD.PlayOneShot(transform);
        
        
        // With no animation state there is nothing to sync to, so the item is taken in the same
        // frame.
        if (state != null) yield return new WaitForSeconds(delayToGameEvent);
        OnTakeItem.Invoke();
        // Recording the item in the save is what makes disableIfCollected report it as collected
        // later.
        SaveGameManager.Instance.addWorldItem(item);
        itemRenderer.sprite = null;
        
        if (highLight != null) highLight.Interacted();
        
        itemTween.tween.Kill(false);

        goToFinishedState();
    }

    void goToFinishedState()
    {
        disableOnFinished.DisableAll();
        enableOnFinished.EnableAll();
    }
}
