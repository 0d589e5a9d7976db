/*
 * Produces a wind force that oscillates over time and along x; it joins GlobalBehaviour's
 * registration in Awake and OnDestroy only when isGlobal is set.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Wind : GlobalBehaviour<Wind> 
{
    public bool isGlobal = true;
    [Space]
    public bool active = true;
    public float baseWind = 1f;
    public float period = 1f;
    public float oscilationScale = 1f;
    [Range(0f, 10f)]
    public float offsetScale = 1f;
    public float windScale = 1f;

    protected override void Awake()
    {
        if (isGlobal)
            base.Awake();
    }

    /// <summary>
    /// Offset shifts the sine's phase; with baseWind 1 and all scales 1 the force swings between 0
    /// and 2.
    /// </summary>
    public float getWindForce(float offset = 0) {
        return (baseWind + Mathf.Sin(Time.time * period + (offset * offsetScale)) * oscilationScale) * windScale;
    }

    protected override void OnDestroy()
    {
        if (isGlobal)
            base.OnDestroy();
    }
}
