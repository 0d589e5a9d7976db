/*
 * Moves a catcher aura along a fixed track so it follows a player and swaps any player who enters
 * it. Update eases the aura toward the player's offset position only while the horizontal gap is
 * within minTrackDistance. On entry, OnSaviorEntered calls the swapper and closes the spikes. It
 * then restarts the rotor and turns harm back on after a delay. ReadyToSwapBack disarms harm,
 * opens the spikes and re-arms the trigger, so the two methods alternate.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using PowerTools;
using UnityEngine;

public class PlayerSwapBreakable : MonoBehaviour
{
    [Header("Parameters")] public float AngularSeparation = 15f;

    /// <summary>
    /// Offset above the player that the aura aims at: 1.2 while harming, 2.85 while waiting to swap
    /// back; Start overwrites this initial value with 1.2.
    /// </summary>
    public Vector3 targetOffset = new Vector3(0, 2.85f, 0);
    public float minTrackDistance = 30f;

    public enum Type
    {
        Forward,
        Backward,
        Downward,
    }

    public Type SwapTpye;
    /// <summary>
    /// Filled by other code; getNextSlot walks it forward without wrapping, so more calls than
    /// entries run past the end of the list.
    /// </summary>
    [System.NonSerialized] public List<Transform> Slots = new List<Transform>();
    [Header("Sound")] 
    public EventReference macheteRotor;
    public EventReference headMovement;
    FMODEvent.ParamReferece speedParameter= new FMODEvent.ParamReferece()
    {
        Name = "Velocity",
    };
    
    [Header("References")] public Transform AuraCatcher;
    public PlayerSwapper Swapper;
    public TriggerDetector saviorDetector;
    public Harm2D Harm;
    public List<TrailRenderer> Trails;
    
    public Harm2D RotorHarm;
    public DOTweenAnimation RotorAnimation;
    public ParticleSystem HarmParticles;
    public Transform From;
    public Transform To;
    public CharacterActorRuntimeSet Players;
    public Transform UpperSpike;
    public Transform BottomSpike;
    public AnimationCurve TrackingEasing;

    float currentSpeed = 0;
    public SimpleSpriteAnimator animatedAura;
    public SpriteRenderer auraFrame;
    int currentSlot = 0;

    Transform target;
    
    FMODEventPlayer soundPlayer;

    void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }
    void setHarmTo(bool harming)
    {
        Harm.Harming = harming;
        RotorHarm.Harming = harming;
        if (harming)
        {
            // Re-picks the tracked player each time harm is enabled, since the swap may have
            // changed which actor is present.
            target = Players.getOne().transform;
        }
    }
    void Start()
    {
        // The catcher starts armed for harm, not for swapping; ReadyToSwapBack is what enables the
        // trigger.
        saviorDetector.TriggerOnEnter = false;
        auraFrame.enabled = false;
        animatedAura.GetComponent<SpriteRenderer>().sprite = null;
        target = Players.getOne().transform;
        RotorAnimation.RecreateTweenAndPlay();
        
        
        
        soundPlayer.Play(macheteRotor,transform,true);
        for (int i = 0; i < Trails.Count; i++)
        {
            Trails[i].enabled = true;
        }

        targetOffset = new Vector3(0, 1.2f, 0);
        setHarmTo(true);
        // Seeds the head-movement sound's velocity with lastSentSpeed, which is 0 at this point.
        speedParameter.ValueFloat = lastSentSpeed;
        
        soundPlayer.Play(headMovement,AuraCatcher.transform,true,speedParameter);
    }

    public Transform getNextSlot()
    {
        Transform toReturn = Slots[currentSlot];
        currentSlot++;
        return toReturn;
    }

    float lastSentSpeed = 0;
    void Update()
    {
        if (target!=null)
        {
            Vector3 auraPos =  AuraCatcher.position;
            Vector3 targetPos = target.position+targetOffset;

            // Only the horizontal gap gates tracking, so a player far above or below still counts
            // as near.
            float distance = Mathf.Abs(auraPos.x - targetPos.x);
            
            if (distance <= minTrackDistance)
            {
                if (SwapTpye != Type.Downward)
                {
                    float clampedHeight = Mathf.Clamp(targetPos.y, From.position.y, To.position.y);
                    // Smooth time comes from TrackingEasing at the gap's fraction of
                    // minTrackDistance, e.g. a 15 gap with minTrackDistance 30 samples the curve
                    // at 0.5. Height is clamped between From and To.
                    auraPos.y = Mathf.SmoothDamp(auraPos.y, clampedHeight, ref currentSpeed, TrackingEasing.Evaluate(distance / minTrackDistance));
                    AuraCatcher.position = auraPos;
                    // The FMOD parameter is only pushed when SmoothDamp's velocity changed, and is
                    // sent as a magnitude.
                    if (lastSentSpeed != currentSpeed)
                    {
                        lastSentSpeed = currentSpeed;
                        speedParameter.ValueFloat = Mathf.Abs(currentSpeed);
                        soundPlayer.SetParameters(headMovement,speedParameter);
                    }
                }
                else
                {
                    // Downward catchers slide horizontally instead, clamped between From.x and
                    // To.x, keeping height and forcing z to 0.
                    AuraCatcher.position = new Vector3(Mathf.Clamp(targetPos.x, From.position.x, To.position.x),auraPos.y,0);
                }
                
            }

        }
    }

    public void ReadyToSwapBack()
    {
        saviorDetector.TriggerOnEnter = true;
        auraFrame.enabled = false;
        animatedAura.GetComponent<SpriteRenderer>().sprite = null;
        setHarmTo(false);
        target = Players.getOne().transform;
        
        targetOffset = new Vector3(0, 2.85f, 0);
        for (int i = 0; i < Trails.Count; i++)
        {
            Trails[i].enabled = false;
        }
        // Stops the spinning rotor tween, then rotates the rotor back to zero over one second; the
        // spikes open to local x -2 after that second.
        RotorAnimation.DOKill();
        soundPlayer.Stop(macheteRotor);
        RotorAnimation.transform.DOLocalRotate(new Vector3(0, 0, 0), 1);
        UpperSpike.DOLocalMoveX( -2, 0.3f).SetDelay(1f);
        BottomSpike.DOLocalMoveX(-2, 0.3f).SetDelay(1f);
    }

    void OnEnable()
    {
        saviorDetector.OnEnterAction += OnSaviorEntered;
    }


    void OnDisable()
    {
        saviorDetector.OnEnterAction -= OnSaviorEntered;
    }

    void OnSaviorEntered(Collider2D savior)
    {
        CharacterActor actor;
        // Only colliders registered in the actor cache count; anything else entering the trigger
        // is ignored.
        if (CharacterActor.ActorColliderCache.TryGetValue(savior, out actor))
        {
            actor.CharacterStateController.GetComponent<Harmed2D>().transformingNow = true;
            // Disarmed right away so the same pass cannot trigger a second swap before
            // ReadyToSwapBack.
            saviorDetector.TriggerOnEnter = false;
            auraFrame.enabled = true;
            animatedAura.PlayDefaultAnim();
            Vector2 goingTo;
            switch (SwapTpye)
            {
                case Type.Backward:
                    goingTo = Vector2.left;
                    break;
                case Type.Downward:
                    goingTo = Vector2.down;
                    break;
                case Type.Forward:
                default:
                    goingTo = Vector2.right;
                    break;
            }

            Swapper.Swap(actor, goingTo);
            UpperSpike.DOLocalMoveX( 0, 0.3f).SetDelay(.3f);
            // Trails and rotor spin resume only after the bottom spike finishes closing, about 0.6
            // s after entry.
            BottomSpike.DOLocalMoveX(0, 0.3f).SetDelay(0.3f).OnComplete(() =>
            {
                for (int i = 0; i < Trails.Count; i++)
                {
                    Trails[i].enabled = true;
                }
                RotorAnimation.RecreateTweenAndPlay();
                soundPlayer.Play(macheteRotor,transform,true);
            });
            
            // Lowers the aim point from its current value to 1.2 over two seconds, starting after
            // 0.3 s.
            DOTween.To(() => { return targetOffset; }, (o) => { targetOffset = o; }, new Vector3(0, 1.2f, 0), 2).SetEase(Ease.InOutQuad).SetDelay(.3f);
            // Harm returns half a second later, giving the swapped actor a moment before the
            // blades hurt again.
            StartCoroutine(setHarmToCoroutine(true, .5f));
        }
    }

    IEnumerator setHarmToCoroutine(bool harming, float delay)
    {
        yield return new WaitForSeconds(delay);
        setHarmTo(harming);
    }
}
