/*
 * Platform that falls after enough counted steps, enough hard collisions or a direct call, then
 * deactivates itself. Step-in and step-out events add to hitCount according to stepInCounts and
 * stepOutCounts. Once hitCount reaches FallAfterSteps, checkFall starts a delayed fall that shakes
 * first. Each delayed routine records coroutineRef when it starts and acts only if the value is
 * unchanged when it resumes, so a step-out reset, Fall or CancelAction voids any pending fall or
 * disappearance. Fall swaps the component sets, plays the break sound and schedules Disapear five
 * seconds later; Restore reactivates a fallen platform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;

using DV.Events;
using DV.Utils;

using UnityEngine.Serialization;
using FMODUnity;

public class FallingPlatform : MonoBehaviour
{
    [ButtonAttribute(typeof(FallingPlatform), "Fall", "")]
    public GroundStep groundStep;

    public bool  shakeWhileStepping ;
    public bool  stopShakeWhileNotStepping ;

    public bool CanFallStepping = true;

    /// <summary>
    /// Counted step events needed to fall; with both stepInCounts and stepOutCounts, stepping on
    /// and off counts twice.
    /// </summary>
    public int  FallAfterSteps = 1;
    public bool stepInCounts  = true;
    public bool stepOutCounts  = true;
    public bool stepOutResetsCountdown  = true;

    public float fallDelay = 1f;

    [Header("Collision Interaction")]
    public bool breakOnCollision  = true;
    /// <summary>
    /// Qualifying collisions needed. Hit falls on the one that reaches this, so with 1 the first
    /// qualifying hit falls without the sprite, particle and sound feedback.
    /// </summary>
    public int  collisionsNeeded = 1;


    public Sprite  collidedTopSprite;
    public SpriteRenderer collidedTopRenderer;
    
    public CustomTags requiredTag = CustomTags.Braker;
    [Range(0f, 100f)]
    public float       minForce = 5f;

    public EventReference  collisionSound;
    
    [Header("Visuals")]
    [FormerlySerializedAs("shakeSmoke")]
    public ParticleSystem  shakeParticles;
    public ParticleSystem  colissionsParticles;
    public List<ShakeTransform>  shakeSources;
    public List<Component>  disableOnFall;
    public List<Component>  enableOnFall;
    
    [Header("Event")]
    public UnityEvent OnFall;

    [Header("Sounds")]
    public EventReference breakSound;

    public AttackSustainReleasePlayer ASRPlayer;

    private int   hitCount;
    private int   collisionsSoFar;
    private bool  falled;
    private bool  aboutToFall;

    /// <summary>
    /// Time.time of the last FallAfter or DisapearAfter start; CancelAction(false) uses it to bank
    /// the time already waited.
    /// </summary>
    private float startedTime;
    /// <summary>
    /// Waiting time banked by CancelAction(false) and subtracted from later delays.
    /// </summary>
    private float elapsedTime ;
    private int   coroutineRef ;
    private bool  disapearing ;
    private bool  shaking ;
    /// <summary>
    /// Actors on the ground step now; it changes before the falled check, so step-ins and step-outs
    /// stay balanced after a fall.
    /// </summary>
    private int   actorsStepping = 0;

    /// <summary>
    /// Counted steps left before checkFall schedules a fall; zero or negative once the threshold is
    /// reached.
    /// </summary>
    public int HitsLeft => FallAfterSteps - hitCount;

    public void SetCanFall(bool canFall)
    {
        CanFallStepping = canFall;
    }

    public virtual void Awake()
    {       
        groundStep.onStepIn  += OnSteppedIn;
        groundStep.onStepOut += OnSteppedOut;
    }

    public void Hit()
    {
        collisionsSoFar++;
        if (collisionsSoFar >= collisionsNeeded)
        {
            Fall();
            return;
        }
        if (collidedTopRenderer!=null && collidedTopSprite!=null)
        {
            collidedTopRenderer.sprite = collidedTopSprite;
        }
        if (colissionsParticles!=null)
        {
            colissionsParticles.Play();
        }
        collisionSound.PlayOneShot(transform);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Only colliders with a TagManager tagged with requiredTag count, and only when the
        // relative speed is strictly greater than minForce.
        if (breakOnCollision && DV.Utils.IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(other.collider, out var fallingPlatformTag) && fallingPlatformTag.taggedWith(requiredTag))
        {
            if (other.relativeVelocity.magnitude > minForce)
            {
                Hit();
            }
        }
    }

    void OnSteppedIn(CharacterActor obj)
    {
        actorsStepping++;
        if (falled)
        {
            return;
        }
        if (shakeWhileStepping)
        {
            StartShake();
        }
        // CanFallStepping blocks only the counting; checkFall still runs, so hits added through
        // IncreaseHitCount can still trigger a fall.
        if (stepInCounts && CanFallStepping)
        {
            hitCount++;
        }
        checkFall();
    }
    void OnSteppedOut(CharacterActor obj)
    {
        actorsStepping--;
        if (falled)
        {
            return;
        }
        if (stepOutCounts && CanFallStepping)
        {
            hitCount++;
        }
        // This reset runs after the step-out was counted, so a counted step-out is discarded.
        // Together with the coroutineRef bump, it means a character must stay on for the whole
        // fallDelay.
        if (stepOutResetsCountdown)
        {
            hitCount = 0;
            coroutineRef++;
            aboutToFall = false;
        }
        // Stops the shake on leaving only when nobody is left, shakeWhileStepping and
        // stopShakeWhileNotStepping are set and the countdown is not being reset.
        if (!stepOutResetsCountdown && shakeWhileStepping && actorsStepping <= 0 && stopShakeWhileNotStepping )
        {
            StopShake();
        }
        checkFall();
        
    }

    public void StartShake()
    {
        // The shaking flag makes StartShake and StopShake no-ops when repeated, so each extra
        // step-in leaves the particles running as they are.
        if (shaking)
        {
            return;
        }
        shaking = true;
        if (shakeParticles!=null)
        {
            shakeParticles.Play();    
        }
        
        for (int i = 0; i < shakeSources.Count; i++)
        {
            shakeSources[i]?.StartShake();
        }
    }

    public void StopShake()
    {
        if (!shaking)
        {
            return;
        }
        shaking = false;
        
        if (shakeParticles!=null)
        {
            shakeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);    
        }

        for (int i = 0; i < shakeSources.Count; i++)
        {
            shakeSources[i]?.EndShake();
        }
    }

    public void checkFall()
    {
        // aboutToFall keeps a second delayed fall from starting while one is pending. Example:
        // FallAfterSteps 2, both step events counting, stepOutResetsCountdown off: stepping on
        // makes 1, stepping off makes 2, and a fall is scheduled fallDelay seconds later.
        if (hitCount >= FallAfterSteps && !aboutToFall)
        {
            FallAfter(fallDelay);
        }
    }

    public void IncreaseHitCount()
    {
        hitCount++;
        checkFall();
    }
    public void IncreaseHitCountDelayed(float delay)
    {
        StartCoroutine(IncreaseHitCountDelayedCoroutine(delay));
    }
    public IEnumerator IncreaseHitCountDelayedCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        IncreaseHitCount();
    }

    /// <summary>
    /// Banked time shortens the delay; e.g. fallDelay 1 with 0.4 s banked waits 0.6 s. elapsedTime
    /// is not cleared here, so it keeps applying until CancelAction(true).
    /// </summary>
    public void FallAfter(float time)
    {
        startedTime = Time.time;
        StartCoroutine(FallAfterRuotine(time - elapsedTime));
    }

    public void DisapearAfter(float time)
    {
        startedTime = Time.time;
        StartCoroutine(DisapearAfterRuotine(time - elapsedTime));
    }


    private IEnumerator FallAfterRuotine(float time)
    {
        // Claiming a new reference also voids any routine started earlier.
        coroutineRef++;
        var reference = coroutineRef;
        aboutToFall = true;
        StartShake();
        if (time > 0)
        {
            yield return new WaitForSeconds(time);
        }
        
        // Skipped if Fall, a step-out reset, CancelAction or a newer routine changed coroutineRef
        // during the wait.
        if (reference == coroutineRef)
        {
            Fall();
        }
    }
    
    private IEnumerator DisapearAfterRuotine(float time)
    {
        coroutineRef++;
        var reference = coroutineRef;
        // Stays true even if this routine is later voided; OnDisable reads it.
        disapearing = true;
        if (time > 0)
        {
            yield return new WaitForSeconds(time);
        }
        
        if (reference == coroutineRef)
        {
            Disapear();
        }
    }

    /// <summary>
    /// Acts only on a fallen platform: it reactivates the object, stops pending routines including
    /// the scheduled disappearance, and re-enables the fall-disabled components. hitCount,
    /// collisionsSoFar and the enableOnFall components keep their current state.
    /// </summary>
    public void Restore()
    {
        if (falled)
        {
            gameObject.SetActive(true);
            StopAllCoroutines();
            falled = false;
            aboutToFall = false;
            disableOnFall.EnableAll();
        }
    }

    /// <summary>
    /// The falled guard makes it run once until Restore or CancelAction. The coroutineRef bump
    /// voids a pending delayed fall before DisapearAfter claims its own reference.
    /// </summary>
    public virtual void Fall()
    {
        if (!falled)
        {
            coroutineRef++;
            falled = true;
            aboutToFall = false;
            enableOnFall.EnableAll();
            disableOnFall.DisableAll();
            OnFall.Invoke();
            StopShake();
            breakSound.PlayOneShot(transform);
            // DisapearAfter also subtracts elapsedTime, so banked time shortens these five seconds
            // too.
            DisapearAfter(5f);
        }
    }

    protected void OnDisable()
    {
        // If a disappearance is scheduled when this component is disabled, the whole GameObject is
        // deactivated at once and the flag cleared.
        if (disapearing)
        {
            gameObject.SetActive(false);
            disapearing = false;
        }
    }

    public virtual void Disapear()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Voids pending routines and clears falled. With restartTime false it adds the time since the
    /// last start to elapsedTime; e.g. a 1 s fall started at t=10 and cancelled at t=10.3 banks 0.3
    /// s, so the next FallAfter(1) waits 0.7 s.
    /// </summary>
    public void CancelAction(bool restartTime)
    {
        coroutineRef++;
        falled = false;
        if (restartTime)
        {
            elapsedTime = 0;
        }
        else
        {
            elapsedTime = Time.time - startedTime + elapsedTime;
        }
    }

   
}
