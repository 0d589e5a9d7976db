/*
 * A lever that a character pulls. Interact starts a timed sequence: it plays the character's
 * animation, and after delayToFollowTransform it plays a sound and turns the lever every frame
 * toward the animation's hand node. At delayToEvent it fires OnInteract, then OnInteractVisual.
 * interactableNow gates every pull and is cleared at the start of the sequence. Activate swings
 * the lever to anchorReadyAngle and re-arms it; Deactivate swings it to anchorUsedAngle and forces
 * OneTime so that no pending re-arm can reactivate it.
 */
using DG.Tweening;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SwitchInteractable : Interactable
{
    public PlayAnimation2D.AnimationRequest InteractAnimation;

    /// <summary>
    /// Lever Z angles in degrees. followPlayerHands clamps between them with anchorReadyAngle as
    /// the lower bound and anchorUsedAngle as the upper.
    /// </summary>
    public float anchorUsedAngle = 30.1750011f;
    public float anchorReadyAngle = -27.1750011f;
    /// <summary>
    /// OneTime switches stay spent after one pull. MultipleTimes switches re-arm themselves through
    /// makeInteractableCoroutine.
    /// </summary>
    public enum Type
    {
        OneTime,
        MultipleTimes
    }
    public Type type;
    public Transform leverAnchorTransform;
    public float delayToFollowTransform;
    /// <summary>
    /// Seconds from the pull to the events, counted from the same start as delayToFollowTransform.
    /// EnterInteraction waits only the difference once following has begun.
    /// </summary>
    public float delayToEvent = 1f;
    public float delayToReInteract = 1f;
    public bool StartActivated = false;
    

    public UnityEvent OnInteractVisual;
    public UnityEvent OnInteract;

    /// <summary>
    /// The running followPlayerHands coroutine, kept so OnAnimationDone can stop it. That is the
    /// only code here that ends its endless loop.
    /// </summary>
    private Coroutine handFollowing;

    

    private void Start()
    {
        // A pre-activated switch starts in the used pose with no highlight, and it stays unusable
        // until something such as Activate sets interactableNow again.
        if (StartActivated)
        {
            interactableNow = false;
            if (leverAnchorTransform != null)
                leverAnchorTransform.localRotation = Quaternion.Euler(0, 0, anchorUsedAngle);
            if (highLight != null)
                highLight.enabled = false;
        }
    }

    public void Activate()
    {
        interactableNow = true;
        // Running tweens are killed first so an earlier swing does not compete with the new 0.5
        // second rotation to the ready angle.
        if (leverAnchorTransform != null)
            leverAnchorTransform.DOKill();
        if (leverAnchorTransform != null)
            leverAnchorTransform.DOLocalRotate(new Vector3(0, 0, anchorReadyAngle), 0.5f);
        if (highLight != null)
            highLight.EnableIn(0.5f);
    }

    public override void Enter(CharacterActor actor)
    {
    }

    public override void Exit(CharacterActor actor)
    {
    }
    public override void Interact(CharacterActor actor)
    {
        // A pull while a sequence or a block is running is ignored.
        if (!interactableNow) return;
        PlayAnimation2D state = actor.CharacterStateController.GetComponent<PlayAnimation2D>();
        StartCoroutine(EnterInteraction(state, actor));
    }

    void OnAnimationDone()
    {
        if (handFollowing != null)
            StopCoroutine(handFollowing);
        handFollowing = null;
    }

    IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        // Cleared before any wait, so a second Interact during the delays cannot start a parallel
        // sequence.
        interactableNow = false;

        if (highLight != null)
            highLight.Interacted();
        state.PlayAnimation(InteractAnimation, OnAnimationDone);

        yield return new WaitForSeconds(delayToFollowTransform);

        interactFMOD.PlayOneShot(transform);
        handFollowing = StartCoroutine(followPlayerHands(state.AnimationNode));

        // Example: with delayToFollowTransform 0.3 and delayToEvent 1, the waits are 0.3 then 0.7,
        // so the events fire 1 second after the pull.
        yield return new WaitForSeconds(delayToEvent - delayToFollowTransform);

        OnInteract.Invoke();
        OnInteractVisual.Invoke();


        // Re-arming runs inside this coroutine. A negative delayToReInteract leaves the switch
        // spent until makeInteractable, makeInteractableNow or Activate is called.
        if (type == Type.MultipleTimes && delayToReInteract >= 0)
            yield return makeInteractableCoroutine(delayToReInteract);
    }
    /// <summary>
    /// Locks the switch as if it were pulled for delayToReInteract seconds, then unlocks it without
    /// checking type, so OneTime switches are re-enabled as well.
    /// </summary>
    IEnumerator blockInteractionCoroutine()
    {
        interactableNow = false;
        if (highLight != null)
            highLight.DisableIn(0);
        yield return new WaitForSeconds(delayToReInteract);
        interactableNow = true;
        if (highLight != null)
            highLight.EnableIn(0);
    }

    public void blockLikeInteracted()
    {
        StartCoroutine(blockInteractionCoroutine());
    }

    IEnumerator followPlayerHands(Transform animationAnchor)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        while (true)
        {
            yield return eof;
            if (leverAnchorTransform != null)
            {
                Vector2 dir = animationAnchor.position - leverAnchorTransform.position;
                // Signed angle from straight up to the lever-to-hand direction, counterclockwise
                // positive. A hand straight to the right gives -90, clamped to -27.175 by default;
                // a hand up-left at 45 degrees gives 45, clamped to 30.175.
                float angle = Vector2.SignedAngle(Vector2.up, dir);
                angle = Mathf.Clamp(angle, anchorReadyAngle, anchorUsedAngle);
                leverAnchorTransform.localRotation = Quaternion.Euler(0, 0, angle);
            }
        }
    }

    public void Deactivate()
    {
        // Forcing OneTime makes any pending makeInteractableCoroutine skip Activate, so the switch
        // stays off.
        type = Type.OneTime;
        if (leverAnchorTransform != null)
            leverAnchorTransform.DOKill();
        if (leverAnchorTransform != null)
            leverAnchorTransform.DOLocalRotate(new Vector3(0, 0, anchorUsedAngle), 0.5f);
        interactableNow = false;
        if (highLight != null)
            highLight.enabled = false;

    }

    public void makeInteractable()
    {
        StartCoroutine(makeInteractableCoroutine(delayToReInteract));
    }
    public void makeInteractableNow()
    {
        StartCoroutine(makeInteractableCoroutine(0));
    }
    /// <summary>
    /// Waits delay seconds, then activates unless the switch is OneTime. makeInteractable passes
    /// delayToReInteract and makeInteractableNow passes zero.
    /// </summary>
    public IEnumerator makeInteractableCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (type != Type.OneTime)
            Activate();
    }
}
