/*
 * Lets a character get into or out of an InputControlledPlatform, with each interaction toggling
 * between sitting and standing. Entering plays enterRequest and hands the actor's CharacterBrain
 * to the vehicle only after delayToControl seconds. Exiting plays exitRequest and removes the
 * brain at once. Further interaction stays blocked until each delay ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;

public class VehicleInteractable : Interactable
{

    public float delayToControl = 2f;
    
    public PlayAnimation2D.AnimationRequest enterRequest;
    public PlayAnimation2D.AnimationRequest exitRequest;

    public InputControlledPlatform vehicle;
    bool sitting = false;
    public override void Enter(CharacterActor actor)
    {

    }

    public override void Exit(CharacterActor actor)
    {
        
    }

    public override void Interact(CharacterActor actor)
    {
        // Both coroutines clear interactableNow during their delay, so repeated presses cannot
        // start overlapping transitions.
        if (!interactableNow)
            return;
        PlayAnimation2D playAnimation2D = actor.GetComponentInChildren<PlayAnimation2D>();
        if (sitting)
            StartCoroutine(ExitVehicle(playAnimation2D, actor));
        else
            StartCoroutine(EnterVehicle(playAnimation2D, actor));
    }

    IEnumerator EnterVehicle(PlayAnimation2D state, CharacterActor actor)
    {
        interactableNow = false;
        state.PlayAnimation(enterRequest);
        // Set before the wait, so sitting already reads true while the enter animation plays.
        sitting = true;
        yield return new WaitForSeconds(delayToControl);
        vehicle.Brain = actor.CharacterBrain;
        interactableNow = true;
    }

    IEnumerator ExitVehicle(PlayAnimation2D state, CharacterActor actor)
    {
        sitting = false;
        interactableNow = false;
        state.PlayAnimation(exitRequest);
        vehicle.Brain = null;
        yield return new WaitForSeconds(delayToControl);
        interactableNow = true;
    }
}
