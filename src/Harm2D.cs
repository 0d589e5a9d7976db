/*
 * Marks a 2D object as a source of harm with a type, damage, on/off switch and helpers for origin
 * and direction. harmIndex rises each time harming is switched on, and harmedOther reports a hit
 * only once per harmIndex value, raising callbacks and optionally placing a pooled effect between
 * the source and the target. HarmFor and the coroutines switch harming on or off after delays, and
 * coroutineIndex lets only the latest timed window switch it off. Awake caches this object's
 * colliders and searches up the hierarchy for a CharacterActor and a Rigidbody2D, which feed
 * Origin and Direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;

public class Harm2D : IndexedMonoBehaviour<Harm2D>
{
    public enum HarmDirectionMode { Velocity, Body }
    public enum HarmType 
    { 
        Spikes,
        Hit, 
        DeadlyHit, 
        Failure, 
        InfiniteFall, 
        Vapor, 
        Ray, 
        Electricity, 
        Drown, 
        None,
        PlayerHit,
        PlayerDash,
        EnemyProjectile,
        TimeIsUp,
        Swapper,
        StepDown,
        Tentacles
    }
    
    public enum HarmedType { Unknown, Prop, Enemy, Player }

    public HarmType harmType = HarmType.Hit;
    public HarmDirectionMode harmDirectionMode = HarmDirectionMode.Velocity;
    public bool ForceDirection = false;
    /// <summary>
    /// The default forced direction points left.
    /// </summary>
    public Vector2 ForcedDirection = - Vector2.right;
    public bool Harming = true;
    public float Damage = 1f;
    public Transform TimeDestination;
    
    public Action<Collider2D, HarmedType> OnHarmedSomething;
    public PrefabPoolReference effectPool;
    public Transform effectPosition;
    [NonSerialized] public int harmIndex = 0;
    [NonSerialized] public CharacterActor harmingActor;
    [NonSerialized] public Rigidbody2D harmingBody;
    public Transform harmingTransform;

    public UnityEvent OnHarm;

    /// <summary>
    /// Starts at -1 so the first harmedOther call, with harmIndex still 0, is reported.
    /// </summary>
    int lastHarmedIndex = -1;
    Collider2D[] colliders;

    public override Harm2D GetSelf()
    {
        return this;
    }

    public bool collidersEnabled()
    {
        var value = true;
        // True only when every collider on this object is enabled, and also true when it has none;
        // colliders is only filled in Awake.
        for (int i = 0; i < colliders.Length; i++)
        {
            value &= colliders[i].enabled;
        }
        return value;
    }

    public bool IsHarming()
    {
        return Harming && enabled && gameObject.activeInHierarchy && collidersEnabled();
    }
    
    public Transform Origin
    {
        get
        {
            // Checked in order: the explicit transform, then the actor's, and otherwise this
            // object's own transform, which also covers the case with only a body.
            if (harmingTransform != null) { return harmingTransform; }
            if (harmingActor != null) { return harmingActor.transform; }
            if (harmingBody != null) { return transform; }
            return transform;
        }
    }

    public bool HasDirection
    {
        // Ignores ForceDirection, so Direction can return a forced vector while this is false.
        get { return harmingActor != null || harmingBody != null; }
    }

    public Vector3 Direction
    {
        get
        {
            // A forced direction wins, then the actor's forward, then the body's velocity; with
            // none of them it returns zero.
            if (ForceDirection) { return ForcedDirection; }
            if (harmingActor != null) { return harmingActor.Forward.normalized; }
            if (harmingBody != null) { return harmingBody.velocity.normalized; }
            return Vector3.zero;
        }
    }
    
    int coroutineIndex = 0;

    public void setHarming(bool harming)
    {
        // Only switching on increments the index, so each activation, even one repeated without
        // switching off first, opens a new window in which one hit is reported.
        if (harming) { harmIndex++; }
        Harming = harming;
    }
    
    public IEnumerator stopHarmingNextFixedUpdate()
    {
        // Bumping the counter stops any pending harmCoroutine from switching harming off; this
        // coroutine then switches it off unconditionally after two fixed steps.
        coroutineIndex++;
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        setHarming(false);
    }

    public void HarmFor(float time)
    {
        StartCoroutine(harmCoroutine(time));
    }

    IEnumerator harmCoroutine(float delay)
    {
        coroutineIndex++;
        // With HarmFor(1) at t=0 and again at t=0.5, the windows take indices 1 and 2; at t=1 the
        // first sees 2 and skips, and harming ends at t=1.5.
        int index = coroutineIndex;
        setHarming(true);
        yield return new WaitForSeconds(delay);
        if (index == coroutineIndex)
        {
            setHarming(false);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.colliders = GetComponents<Collider2D>();
        // Both searches start on this object and stop at the nearest match going up, independently
        // of each other.
        findActorInParents(transform);
        findBodyInParents(transform);
    }

    public void harmedOther(Collider2D other, HarmedType harmType = HarmedType.Unknown)
    {
        if (lastHarmedIndex != harmIndex)
        {
            // Marks this activation as used, so further contacts before the next setHarming(true)
            // are ignored.
            lastHarmedIndex = harmIndex;

            OnHarmedSomething?.Invoke(other, harmType);
            OnHarm.Invoke();

            if (effectPool != null)
            {
                var pool = effectPool.getPrefabPool();
                var eff = pool.GetPrefab(true).transform;

                // effectPosition must be assigned whenever effectPool is.
                var fromPos = effectPosition.position;
                var damagedPos = other.bounds.center;
                var middle = (fromPos + damagedPos) / 2f;

                // The effect takes the x midpoint, effectPosition's y and z 0; with effectPosition
                // at (2,1,5) and the target centred at (6,3,0), it lands at (4,1,0).
                eff.SetPositionAndRotation(new Vector3(middle.x, effectPosition.position.y, 0f), effectPosition.rotation);

                // The effect is mirrored when effectPosition is flipped on x.
                if (effectPosition.lossyScale.x < 0f)
                {
                    eff.localScale = new Vector3(-1f, 1f, 1f);
                }
                else
                {
                    eff.localScale = new Vector3(1f, 1f, 1f);
                }
                pool.Claim(eff.gameObject, 3f);
            }
        }
    }

    void findActorInParents(Transform go)
    {
        // Recursion ends when the parent chain runs out at the root.
        if (go == null) return;
        var act = go.GetComponent<CharacterActor>();
        if (act != null) { harmingActor = act; }
        else { findActorInParents(go.transform.parent); }
    }

    void findBodyInParents(Transform go)
    {
        // Same upward search, but for a Rigidbody2D.
        if (go == null) return;
        var body = go.GetComponent<Rigidbody2D>();
        if (body != null) { harmingBody = body; }
        else { findBodyInParents(go.transform.parent); }
    }
}
