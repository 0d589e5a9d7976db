/*
 * Tracks a glass part that a lighthouse ray wears down. While the ray touches it, the robot stops,
 * particles play, and exposure time accumulates. Each time that total passes the next entry in
 * breakTimes the glass cracks, and passing the last entry breaks it. Exposure is never reset on
 * exit, so separate hits add up.
 */
using UnityEngine;
using System.Collections.Generic;
using DV.Events;
using DV.Utils;
using UnityEngine.Events;

public class BigRobotGlass : MonoBehaviour
{
    public enum State { Safe, RecievingHit, Broken }
    public List<float> breakTimes;
    public UnityEvent glassBroken;
    [HideInInspector] public State currentState;
    [Space]
    public Collider2D rayDetector;
    public SpriteRenderer glass;
    public Animator glassAnim;
    public VoidGameEvent OnRayEnter;
    public VoidGameEvent OnRayExit;

    /// <summary>
    /// breakTimes must be non-empty. With breakTimes of 1, 2 and 3, it cracks after just over 1 s,
    /// cracks again after 2 s, and breaks after 3 s of total exposure.
    /// </summary>
    int breakIndex = 0;
    float hitTime = 0;

    public BasicEnemyMovement2D robotMovement;
    public ParticleSystem glassParticles;

    void Start()
    {
        OnRayEnter.AddListener(gameObject, onRayEnter);
        OnRayExit.AddListener(gameObject, onRayExit);
    }

    bool onRayEnter(Context ctx, Void _)
    {
        currentState = State.RecievingHit;
        glassParticles.Play();
        glass.color = LighthouseRay.color.withAlpha(1f);
        robotMovement.groundSpeedMultiplier = 0;
        return false;
    }
    bool onRayExit(Context ctx, Void _)
    {
        // Only an active hit reverts to Safe, so a broken glass stays Broken.
        if (currentState == State.RecievingHit)
            currentState = State.Safe;

        glassParticles.Stop();
        robotMovement.groundSpeedMultiplier = 1;
        glass.color = Color.white;
        return false;
    }
    void Crack()
    {
        glassAnim.SetTrigger("Crack");
    }
    void Break()
    {
        rayDetector.enabled = false;
        currentState = State.Broken;
        glassParticles.Stop();
        robotMovement.groundSpeedMultiplier = 1;
        glassAnim.SetTrigger("Break");
        glassBroken.Invoke();
    }
    void Update()
    {
        if (currentState != State.RecievingHit)
            return;

        hitTime += Time.deltaTime;
        // Only one threshold is checked per frame. Break sets Broken, which stops Update before
        // the index can run past the list.
        if (hitTime > breakTimes[breakIndex])
        {
            breakIndex++;
            if (breakIndex == breakTimes.Count)
            {
                Break();
            }
            else
                Crack();
        }
    }
}
