/*
 * Lets a player take over another character's brain by interacting, with each accepted interaction
 * alternating between entering and leaving. Entering plays an animation, raises StartControlling,
 * waits delayToControl, switches the camera and connects the external brain. Leaving disconnects,
 * waits until the brain reports Disconnected, restores the camera and plays the exit animation.
 * interactableNow is cleared at the start of each coroutine, so further presses are ignored until
 * it reopens.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public class BrainControlInteractable : Interactable
{
    public float delayToControl = 2;
    public bool canExitInteraction = true;
    public ActionPrompt controllingPrompt;

    public PlayAnimation2D.AnimationRequest enterRequest;
    public PlayAnimation2D.AnimationRequest exitRequest;

    public AIExternalBrainBehaviour externalBrain;

    public VirtualCameraHandler cameraHandler;

    public VoidGameEvent StartControlling;
    public VoidGameEvent StopControlling;

    public CharacterActorRuntimeSet Players;

    private bool sitting = false;

    /// <summary>
    /// Picks any player from the set; the call still does nothing while interaction is disabled.
    /// </summary>
    public void ForceInteraction()
    {
        if(Players != null)
        {
            Interact(Players.getOne());
        }
    }

    public override void Enter(Lightbug.CharacterControllerPro.Core.CharacterActor actor)
    {
       
    }

    public override void Exit(Lightbug.CharacterControllerPro.Core.CharacterActor actor)
    {
        
    }

    public override void Interact(Lightbug.CharacterControllerPro.Core.CharacterActor actor)
    {
        if (!interactableNow) return;

        var state = actor.GetComponentInChildren<PlayAnimation2D>();

        if (sitting)
        {
            StartCoroutine(ExitInteraction(state, actor));
        }
        else
        {
            StartCoroutine(EnterInteraction(state, actor));
        }
    }

    /// <summary>
    /// Predicate polled by WaitUntil once per frame.
    /// </summary>
    bool isConnected() => externalBrain.currentState == AIExternalBrainBehaviour.State.Connected;
    private IEnumerator EnterInteraction(PlayAnimation2D state, Lightbug.CharacterControllerPro.Core.CharacterActor actor)
    {
        interactableNow = false;

        state.PlayAnimation(enterRequest);

        sitting = true;
        if(StartControlling != null)
        {
            StartControlling.Raise(this);
        }

        yield return new WaitForSeconds(delayToControl);

        if(cameraHandler != null)
            cameraHandler.Enter();

        externalBrain.Connect(actor.CharacterBrain);

        yield return new WaitUntil(isConnected);
        if (controllingPrompt != null)
        {
            controllingPrompt.ShowPrompt();
        }

        // Without canExitInteraction, interaction stays disabled after entering, so the player
        // cannot leave this way.
        if (canExitInteraction)
        {
            interactAction = "interact";
            interactableNow = true;
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }

        if (prompt != null)
        {
            prompt.HidePrompt();
        }
    }

    private IEnumerator ExitInteraction(PlayAnimation2D state, Lightbug.CharacterControllerPro.Core.CharacterActor actor)
    {
        sitting = false;
        interactableNow = false;

        externalBrain.Disconnect();

        

        if(StopControlling != null)
        {
            StopControlling.Raise(this);
        }
        

        if (controllingPrompt != null)
        {
            controllingPrompt.HidePrompt();
        }

        // Polls each frame so the camera and exit animation only switch back once the brain has
        // fully disconnected.
        while(externalBrain.currentState != AIExternalBrainBehaviour.State.Disconnected)
        {
            yield return null;
        }

        if (cameraHandler != null)
            cameraHandler.Exit();

        state.PlayAnimation(exitRequest);

        yield return new WaitForSeconds(delayToControl);

        // Interaction reopens after the exit delay, and the prompt returns two physics steps
        // later.
        interactableNow = true;
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        interactAction = "interact";
        prompt.ShowPrompt();
    }
}
