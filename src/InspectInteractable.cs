/*
 * An interactable that, when used, plays an inspect animation on the actor, waits, then fires its
 * events. interactableNow gates use and is cleared as soon as an inspection starts. Only
 * MultipleTimes restores it after a delay, while OneTime and ScriptControlled stay locked until
 * MakeInspectable is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine.Events;
using System;

public class InspectInteractable : Interactable
{

    public enum Type
    {
        OneTime,
        MultipleTimes,
        ScriptControlled
    }

    public PlayAnimation2D.AnimationRequest InspectAnimation;
    public Type type = Type.MultipleTimes;

    public bool StartInspected;
    public bool instantInteraction;

    public float delayToEvent = 1f, delayToReInspect = 1f;

    public UnityEvent OnInspect;
    public UnityEvent<Transform> OnInspectTransform;

    public Action<CharacterActor> onInspect;

    void Start()
    {
        // Starting inspected locks the object and hides its highlight, so only MakeInspectable can
        // open it.
        if (StartInspected)
        {
            interactableNow = false;
            if (highLight != null) highLight.enabled = false;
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

        if (!interactableNow) return;

        var inspector = actor.CharacterStateController.GetComponent<PlayAnimation2D>();
        StartCoroutine(EnterInteraction(inspector, actor));
    }

    public void MakeInspectable()
    {
        interactableNow = true;
        if (highLight != null) highLight.enabled = true;
    }

    IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        // Cleared before any waiting, so repeated presses during the animation start no second
        // coroutine.
        interactableNow = false;

        FMODExtensions.PlayOneShot(interactFMOD, transform);

        if (highLight != null) highLight.Interacted();

        // Instant interaction skips both the animation and the delayToEvent wait.
        if (!instantInteraction)
        {
            state.PlayAnimation(InspectAnimation);
            yield return new WaitForSeconds(delayToEvent);
        }

        // All three callbacks fire in this order, after the wait.
        OnInspect.Invoke();
        if(onInspect != null) onInspect(actor);
        OnInspectTransform.Invoke(actor.transform);

        if (type == Type.MultipleTimes)
        {
            yield return new WaitForSeconds(delayToReInspect);
            interactableNow = true;
        }
    }
}
