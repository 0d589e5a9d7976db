/*
 * Routes a light ray through a blocker whose forward exit ray shines only when an incoming ray
 * hits, a spark is in and the blocker is open. setRayHitting, putSpark/removeSpark and SetOpen
 * each change one of those three flags and check the other two before switching the forward ray.
 * TurnOnFor starts a timed blast that swaps the forward ray for the turn ray and then restores it.
 * Both ray helpers also tint their exit glass and drive one shared idle sound player.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.U2D;

public class RayBlockerTurn : MonoBehaviour, IOppenable
{
    public bool startsWithSpark;
    public AttentionEvent rayHitAttention;

    [Header("References")]
    public LighthouseRay exitRayTurn;
    public LighthouseRay exitRayForward;
    public Timer timer;
    public InteractableDialogue dialogue;
    public SwitchInteractable enableInteractable;
    public SpriteRenderer enterGlass;
    public SpriteRenderer exitGlassTurn;
    public SpriteRenderer exitGlassForward;
    public SpriteRenderer spark;
    public CoverAnimator coverAnim;

    public EventReference startBlast;
    public EventReference turnOn;
    public EventReference soundIdle;
    private FMODEventPlayer soundPlayer;

    private bool rayHitting;
    private bool sparkIn;
    private bool open;

    public float rayDelayToAttention = 1.0f;

    private int coroutineIndex;
    
    public void ClearAttentionCamera()
    {
        rayHitAttention = null;
    }

    protected void Awake()
    {
        // Added at runtime, so each blocker gets its own player for the idle loop.
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    public void SetOpen(bool value)
    {
        open = value;
        // Opening while no ray hits changes nothing, and the forward ray then waits for
        // setRayHitting.
        if (open && rayHitting)
        {
            if (sparkIn)
            {
                setExitRayForward(true);
            }

            enterGlass.color = LighthouseRay.color.withAlpha(enterGlass.color.a);
            timer.StopTimer();
        }
        else if (!open)
        {
            setExitRayForward(false);
        }
    }
    
    public bool SparkAndRay
    {
        get
        {
            return rayHitting && sparkIn;
        }
    }

    void Start()
    {
        if (enableInteractable != null)
        {
            enableInteractable.interactableNow = false;
        }

        if (startsWithSpark)
        {
            putSparkControlled(false);
        }

        // Starts the timer display full, the same value a ray loss resets it to.
        timer.setProgress(1.0f);
    }

    public void putSparkControlled(bool playSound)
    {
        if (spark != null) spark.enabled = true;
        if (coverAnim != null) coverAnim.Open(this, !playSound);
        dialogue?.DisableDialogInteractions();
        sparkIn = true;

        if (playSound)
        {
            FMODExtensions.PlayOneShot(turnOn, spark.transform);
        }

        if (rayHitting && open)
        {
            setExitRayForward(true);
        }

        if (enableInteractable != null)
        {
            enableInteractable.makeInteractableNow();
        }
    }

    public void putSpark()
    {
        putSparkControlled(true);
    }

    public void TurnOnFor(float time)
    {
        StartCoroutine(onCoroutine(time));
    }
    
    IEnumerator onCoroutine(float time)
    {
        // The spark-and-ray check is made once, before any attention delay.
        if (!SparkAndRay)
        {
            yield break;
        }
        
        if (rayHitAttention)
        {
            rayHitAttention.StartAttention();
            // The blast timer and the ray swap start only after this delay, so a run lasts
            // rayDelayToAttention plus time.
            yield return new WaitForSeconds(rayDelayToAttention);
        }

        timer.StartTimer(time);

        // Example: blasts of 3 s started at 0 s and 1 s get indexes 1 and 2. At 3 s the first sees
        // 1 ≠ 2 and leaves the turn ray on, and at 4 s the second turns it off.
        coroutineIndex++;
        
        int index = coroutineIndex;
        
        setExitRayForward(false);
        FMODExtensions.PlayOneShot(startBlast, transform);
        setExitRayTurn(true);
        
        yield return new WaitForSeconds(time);
        
        // Only the latest blast restores the forward ray (if spark, ray and open cover remain) and
        // stops the timer; an overlapped earlier run does nothing here.
        if (index == coroutineIndex)
        {
            setExitRayTurn(false);
            setExitRayForward(SparkAndRay && open);
            timer.StopTimer();
        }
    }

    public void removeSpark()
    {
        if (spark != null) spark.enabled = false;
        if (coverAnim != null) coverAnim.Close(this);
        
        sparkIn = false;
        setExitRayForward(false);
        
        if (enableInteractable != null)
        {
            enableInteractable.interactableNow = false;
        }
    }
    

    private void setExitRayForward(bool enabled)
    {
        if (exitRayForward != null) 
        {
            exitRayForward.enabled = enabled;
            
            if (enabled)
            {
                // The idle loop is positioned at the enter glass for both exit rays.
                soundPlayer.Play(soundIdle, enterGlass.transform, false);
            }
            else
            {
                soundPlayer.Stop(soundIdle);
            }
        }

        // A lit exit takes the ray colour and an unlit one white, in both cases keeping its
        // current alpha.
        if (exitGlassForward != null) exitGlassForward.color = (enabled ? LighthouseRay.color : Color.white).withAlpha(exitGlassForward.color.a);
    }

    private void setExitRayTurn(bool enabled)
    {
        if (exitRayTurn != null)
        {
            exitRayTurn.enabled = enabled; 
            if (enabled)
            {
                soundPlayer.Play(soundIdle, enterGlass.transform, false);
            }
            else
            {
                soundPlayer.Stop(soundIdle);
            }
        }
        if (exitGlassTurn != null) exitGlassTurn.color = (enabled ? LighthouseRay.color : Color.white).withAlpha(exitGlassTurn.color.a);
    }
    
    public void setRayHitting(bool hitting)
    {
        rayHitting = hitting;

        if (rayHitting)
        {
            if (sparkIn && open)
            {
                setExitRayForward(true);
            }
        
            enterGlass.color = LighthouseRay.color.withAlpha(enterGlass.color.a);
            timer.StopTimer();
        } 
        else
        {
            // Losing the ray turns off both exits, stops the timer and resets it to full. A blast
            // that is still waiting later recomputes the forward ray from the flags, so that ray
            // stays off.
            enterGlass.color = Color.white.withAlpha(enterGlass.color.a);
            setExitRayForward(false);
            setExitRayTurn(false);
            timer.StopTimer();
            timer.setProgress(1.0f);
        }
    }
}
