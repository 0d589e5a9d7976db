/*
 * Runs a fall-and-recover cycle for a platform when a character steps on its ground step. It
 * shakes for fallDelay seconds, disables one component set, waits recoverDelay seconds, then
 * re-enables another set and raises the matching events. Disabling this component stops the shake
 * and puts the platform back in its recovered state: it re-enables the recover components, stops
 * simulating both rigidbodies, zeros both tween targets' local rotations and reactivates the
 * one-way edge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;

public class FallRecoverPlatform : MonoBehaviour
{
    public GroundStep groundStep;

    public float fallDelay = 2f;
    public float recoverDelay = 3f;

    [Header("Visuals")]
    public ParticleSystem  shakeSmoke;
    public ParticleSystem  shakeParticles;
    public List<ShakeTransform>  shakeSources;
    
    public Rigidbody2D p1;
    public Rigidbody2D p2;
    public DOTweenAnimation a1;
    public DOTweenAnimation a2;
    public OneWayEdge edge;

    public List<Component>  disableOnFall;
    public List<Component>  enableOnRecover;

    [Header("Event")]
    public UnityEvent OnFall;
    public UnityEvent OnRecover;

    /// <summary>
    /// True from the start of Fall until recovery; OnSteppedIn checks it so steps during a running
    /// cycle start nothing.
    /// </summary>
    bool falling ;

    public virtual void Awake()
    {
        falling = false;
        groundStep.onStepIn  += OnSteppedIn;
        groundStep.onStepOut += OnSteppedOut;
    }

    void OnSteppedOut(CharacterActor obj)
    {
        
    }

    public void StartShake()
    {
        if (shakeSmoke!=null)
        {
            shakeSmoke.Play();
        }

        if (shakeParticles!=null)
        {
            shakeParticles.Play();    
        }
        
        // Null entries are skipped, but the list itself must be assigned.
        for (int i = 0; i < shakeSources.Count; i++)
        {
            shakeSources[i]?.StartShake();
        }
    }

    public void StopShake()
    {
        if (shakeSmoke!=null)
        {
            shakeSmoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
        if (shakeParticles!=null)
        {
            shakeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);    
        }

        for (int i = 0; i < shakeSources.Count; i++)
        {
            shakeSources[i]?.EndShake();
        }
    }

    void OnSteppedIn(CharacterActor obj)
    {
        if (falling)
        {
            return;
        }
        StartCoroutine(Fall());
    }

    

    protected void OnEnable()
    {
        
    }

    protected void OnDisable()
    {
        StopShake();
        // Cleared so the first step after the platform is re-enabled can start a new cycle.
        falling = false;
        enableOnRecover.EnableAll();
        p1.simulated = false;
        p2.simulated = false;
        a1.target.transform.localRotation = Quaternion.identity;
        a2.target.transform.localRotation = Quaternion.identity;
        edge.gameObject.SetActive(true);
    }

    /// <summary>
    /// One fall-and-recover cycle. A delay of zero or less skips that wait; e.g. with fallDelay 0
    /// the shake starts and stops and the components are disabled in the same frame.
    /// </summary>
    IEnumerator Fall()
    {
        falling = true;
        StartShake();
        if (fallDelay > 0)
        {
            yield return new WaitForSeconds(fallDelay);
        }
        StopShake();
        
        disableOnFall.DisableAll();

        OnFall.Invoke();
        if (recoverDelay > 0)
        {
            yield return new WaitForSeconds(recoverDelay);
        }
        falling = false;
        
        enableOnRecover.EnableAll();

        OnRecover.Invoke();
    }
}
