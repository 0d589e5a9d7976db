/*
 * Drives a converter station that swaps the interacting actor and moves it to antarDestination. If
 * startDisabled, Start lowers the converter 3 units and hides the aura. ActivateSwapping raises it
 * back over two seconds, and ActivateSwappingInstant raises it at once. Interacting pulls the
 * actor toward antarDestination over delayToSwap, then calls Swapper.Swap and starts the savior
 * sound. It then hides the station and lowers the converter unless aereal. When TransformedToAntar
 * is raised, the savior sound stops. The linked PlayerSwapBreakable, if any, is then readied to
 * swap back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Sets;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using PowerTools;
using UnityEngine;

public class PlayerSwapInteractable : Interactable
{
    public float delayToSwap = .5f;
    public PlayerSwapper Swapper;
    
    [Header("References")]
    public SimpleSpriteAnimator anim1;
    public SimpleSpriteAnimator anim2;
    public SpriteRenderer auraFrame;
    public SpriteRenderer aura;
    public GameObject eyesLight;
    public Transform Converter;
    
    
    [Header("Sound")]
    public EventReference SaviorSoundEvent;
    public EventReference ConverterDown;
    public EventReference ConverterUp;
    public EventReference ConverterRay;
    FMODEventPlayer FOMODEventPlayer;
    
    public Sprite SwappedSprite;
    public SimpleSpriteAnimator AntarEndAnim;
    public List<Component> DisableOnTransform;

    public PlayAnimation2D.AnimationRequest swapAnimation;
    public Transform antarDestination;

    public PlayerSwapBreakable swapBreakable;
    public bool startDisabled = false;
    public bool aereal = false;
    bool started = false;
    public VoidGameEvent TransformedToAntar;
    /// <summary>
    /// Listener for TransformedToAntar; it only stops the sound started at the end of
    /// EnterInteraction.
    /// </summary>
    bool onTransformedBackToAntar(Context ctx, Void payload)
    {
        FOMODEventPlayer.Stop(SaviorSoundEvent);
        return false;
    }
    void Start()
    {
        started = true;
        FOMODEventPlayer = gameObject.AddComponent<FMODEventPlayer>();
        if (startDisabled)
        {
            interactableNow = false;
            aura.enabled = false;
            // Lowered by 3 so that the 3-unit rise in either activation method returns the
            // converter to its placed height.
            Converter.localPosition += Vector3.down * 3;
            if (highLight != null) highLight.enabled = false;
        }
        auraFrame.enabled = true;
        // Spins the frame half a turn per second, adding on each loop, indefinitely.
        auraFrame.transform.DOLocalRotate(new Vector3(0, 0, 180*-1), 1).SetRelative().SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);

        TransformedToAntar.AddListener(gameObject,onTransformedBackToAntar);
    }

    public void Activate()
    {
        
    }
    public override void Enter(CharacterActor actor)
    {
        
    }

    public override void Exit(CharacterActor actor)
    {
        
    }

    public void ActivateSwapping()
    {
        StartCoroutine(ActivateSwappingCoroutine());
    }

    public void ActivateSwappingInstant()
    {
        // Before Start, clearing startDisabled is enough, as Start then skips the lowered setup;
        // raising here too would lift the converter above its placed height.
        if (!started)
        {
            startDisabled = false;
            return;
        }
        startDisabled = false;
        auraFrame.enabled = true;
        Converter.localPosition +=  Vector3.up * 3;
        interactableNow = true;
        aura.enabled = true;
        if (highLight != null) highLight.enabled = true;
        aura.color = new Color(1, 1, 1, 1);
    }
    IEnumerator ActivateSwappingCoroutine()
    {
        anim1.PlayDefaultAnim();
        ConverterRay.PlayOneShot(anim1.transform);
        auraFrame.enabled = true;
        yield return new WaitForSeconds(.2f);
        soundPlayer.Play(ConverterUp,transform,true);
        Converter.DOLocalMoveY(3, 2).SetRelative().SetEase(Ease.Linear);
        yield return new WaitForSeconds(2);
        soundPlayer.Stop(ConverterUp);
        interactableNow = true;
        aura.enabled = true;
        if (highLight != null) highLight.enabled = true;
        aura.DOKill();
        // Alpha is reset to 0 before the fade so the aura always fades in fully, even if a
        // previous tween was cut off.
        aura.color = new Color(1, 1, 1, 0);
        aura.DOFade(1, .3f);
    }

    public override void Interact(CharacterActor actor)
    {
        if (interactableNow)
        {
            // Cleared before the coroutine starts so repeat presses during the transformation do
            // nothing.
            interactableNow = false;
            PlayAnimation2D state = actor.GetComponentInChildren<PlayAnimation2D>();
            StartCoroutine(EnterInteraction(state, actor));
        }
    }
    
    IEnumerator EnterInteraction(PlayAnimation2D state, CharacterActor actor)
    {
        // Flags the actor as transforming before any movement, as OnSaviorEntered does for the
        // breakable catcher.
        actor.CharacterStateController.GetComponent<Harmed2D>().transformingNow = true;
        state.PlayAnimation(swapAnimation);

        if (highLight != null) highLight.Interacted();
        float starTime = Time.time;
        float progress = 0;
        Vector3 startPosition = actor.Position;
        anim2.PlayDefaultAnim();
        anim1.PlayDefaultAnimDelayed(.2f);
        yield return new WaitForFixedUpdate();
        while (progress <= 1)
        {
            // Progress is elapsed time over delayToSwap, e.g. 0.25 s into a 0.5 s delay moves the
            // actor halfway. The last step can exceed 1, which Vector3.Lerp clamps to the
            // destination.
            progress = (Time.time - starTime) / delayToSwap;
            actor.Move(Vector3.Lerp(startPosition, antarDestination.position, progress));
            yield return new WaitForFixedUpdate();
        }
        AntarEndAnim.PlayDefaultAnim();
        yield return new WaitForSeconds(.15f);
        // Vector2.zero passes no push direction, unlike the breakable catcher which passes left,
        // right or down.
        Swapper.Swap(actor, Vector2.zero);
        // The sound is placed on the transform returned by Swapper.getCurrent() after the swap.
        FOMODEventPlayer.Play(SaviorSoundEvent, Swapper.getCurrent(),true);

        DisableOnTransform.DisableAll();
        aura.DOKill();
        auraFrame.enabled = false;
        aura.enabled = false;
        eyesLight.gameObject.SetActive(false);
        // Aerial stations keep their converter in place; ground ones sink 3 units after a second,
        // stopping the sound when done.
        if (!aereal)
        {
            soundPlayer.Play(ConverterDown , transform , true);
            Converter.DOLocalMoveY(-3, 2).SetDelay(1).SetRelative().SetEase(Ease.Linear).OnComplete(() => soundPlayer.Stop(ConverterDown));
        }

        if (swapBreakable != null)
        {
            // Readies the linked catcher to swap back.
            swapBreakable.ReadyToSwapBack();
        }
        
    }
}
