/*
 * Lends the player's character brain to another component and takes it back. controlledComponent
 * must implement ICharacterBrainControlled, since the cast in Start is used without a check.
 * Interact toggles between EnterInteraction and ExitInteraction, and controlStatus blocks calls
 * made mid-transition. Entering plays an animation, raises StartControlling, optionally switches
 * camera, waits delayToControl, connects the brain and starts a coroutine that tilts a lever
 * toward the character's hand anchor. Exiting reverses these steps, recentres the lever and,
 * unless singleUse, re-enables interaction after the same delay. Status runs None, Entering,
 * Controlling, Exiting, None.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;

public class SimpleBrainInteractable : Interactable
{
    /// <summary>
    /// A singleUse interactable stays in Exiting after its first exit, so Interact ignores it from
    /// then on.
    /// </summary>
    public enum ControlStatus
    {
        Entering = 0,
        Exiting = 1,
        Controlling = 2,
        None = 3
    }

    public ActionPrompt controllingPrompt;
    public PlayAnimation2D.AnimationRequest enterRequest;

    public PlayAnimation2D.AnimationRequest exitRequest;

    public float delayToControl = 1f;
    public Component controlledComponent;
    public bool canExitInteraction = true;

    public VirtualCameraHandler cameraHandler;

    public VoidGameEvent StartControlling;
    public VoidGameEvent StopControlling;

    public bool autoInteractOnContact; // When the player enters range Interacts automatically

    public bool singleUse; // After the first use becomes disabled

    public UnityEvent OnInteractionEnter;
    public UnityEvent OnInteractionExit;

    public bool disabledInteactable;

    public bool showPromptTemporarely;

    public Transform leverAnchorTransform;
    public float anchorRightAngle = 30.175f;
    public float anchorLeftAngle = -27.175f; 

    public float anchorCenterAngle = 0;

    private ICharacterBrainControlled controlled;

    private Coroutine handFollowing;

    private ControlStatus controlStatus = ControlStatus.None;

    private void Start()
    {
        // The as cast gives null when the component does not implement the interface.
        controlled = controlledComponent as ICharacterBrainControlled;
    }

    public override void Enter(CharacterActor actor)
    {
        if (autoInteractOnContact)
        {
            // Cleared so automatic interaction fires only on the first contact.
            autoInteractOnContact = false;
            Interact(actor);
        }
    }

    public void Deactivate()
    {
        interactableNow = false;
        if(highLight != null)
            highLight.enabled = false;
    }

    public override void Exit(CharacterActor actor)
    {
    }

    public override void Interact(CharacterActor actor)
    {
        if (disabledInteactable || !interactableNow || controlStatus == ControlStatus.Entering ||
            controlStatus == ControlStatus.Exiting)
            return;

        // While controlling, a second Interact exits only when exiting is allowed.
        if (controlStatus == ControlStatus.Controlling && !canExitInteraction)
            return;

        var anim = actor.GetComponentInChildren<PlayAnimation2D>();

        if (controlStatus == ControlStatus.Controlling)
            StartCoroutine(ExitInteraction(anim, actor));
        else if (controlStatus == ControlStatus.None) StartCoroutine(EnterInteraction(anim, actor));
    }

    IEnumerator followPlayerHands(Transform animationAnchor)
    {
        // One yield instruction is reused for every frame of the loop.
        var eof = new WaitForEndOfFrame();

        if(leverAnchorTransform == null)
            yield break;

        while (true)
        {
            // Runs at end of frame, so it reads the anchor after that frame's animation has moved
            // it.
            yield return eof;
        
            var playerPosition = (Vector2) (animationAnchor.position - leverAnchorTransform.position);
            // Angle from straight up, positive counterclockwise: an anchor directly left of the
            // lever gives +90, clamped to 30.175; directly right gives -90, clamped to -27.175.
            var angle = Vector2.SignedAngle(Vector2.up, playerPosition);
            angle = Mathf.Clamp(angle,anchorLeftAngle, anchorRightAngle);
            
            leverAnchorTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            
        }
    }

    private IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        controlStatus = ControlStatus.Entering;
        interactableNow = false;
        
        OnInteractionEnter.Invoke();
        
        if (highLight != null)
            highLight.Interacted();

        state.PlayAnimation(enterRequest);

        //Disables player if he was the one calling the object
        if(StartControlling != null)
            StartControlling.Raise(this, EventScope.Global, null);

        if (controlled.UseCamera() && cameraHandler != null) cameraHandler.Enter();

        // Scaled-time wait, so it stretches or stalls with the time scale.
        yield return new WaitForSeconds(delayToControl);

        controlled.Connect(actor.CharacterBrain);

        // The anchor is read after the delay, from whatever animation node is current then.
        handFollowing = StartCoroutine(followPlayerHands(state.CurrentAnimationNode));

        if (controllingPrompt != null)
        {
            if(showPromptTemporarely)
                controllingPrompt.ShowTemporarealy(5);
            else
                controllingPrompt.ShowPrompt(0);
        }

        interactAction = "interact";
        // Interact is already possible here but stays blocked until status becomes Controlling two
        // physics steps later.
        interactableNow = true;
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        if (prompt != null)
            prompt.HidePrompt(0);
        controlStatus = ControlStatus.Controlling;
    }

    private IEnumerator ExitInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        OnInteractionExit.Invoke();

        controlStatus = ControlStatus.Exiting;
        interactableNow = false;
        
        // The brain is disconnected first, before camera and lever are restored.
        controlled.Disconnect();

        if (StopControlling != null)
            StopControlling.Raise(this, EventScope.Global, null);

        if(controllingPrompt != null)
            controllingPrompt.HidePrompt();   

        if (controlled.UseCamera() && cameraHandler != null) cameraHandler.Exit();
        
        // The follow coroutine is stopped before recentring; otherwise its next frame would
        // overwrite the centred rotation.
        if(handFollowing != null)
            StopCoroutine(handFollowing);
        
        handFollowing = null;
        
        if (leverAnchorTransform != null)
            leverAnchorTransform.localRotation = Quaternion.Euler(0f, 0f, anchorCenterAngle); 
        
        state.PlayAnimation(exitRequest);
        // The highlight comes back after the same delay as interaction, and never for single-use
        // objects.
        if (highLight != null && !singleUse)
            highLight.EnableIn(delayToControl);

        yield return new WaitForSeconds(delayToControl);

        // Exits with interactableNow still false and status still Exiting, so the object stays
        // unusable.
        if (singleUse)
            yield break;

        interactableNow = true;
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        interactAction = "interact";
        if (prompt != null)
            prompt.ShowPrompt(0);
        controlStatus = ControlStatus.None;
    }
}
