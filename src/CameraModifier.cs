/*
 * Base for camera effects that fade in as the player actor nears this object. getWeight turns the
 * actor's distance into a target weight: 1 within reach, falling linearly to 0 across transition,
 * and 0 beyond. It eases the stored weight toward that target with SmoothDamp and maps the result
 * through transitionWeight. Both subclasses call getWeight every frame. DisableWithTransition
 * instead fades the stored weight on a coroutine, and getWeight returns that weight directly,
 * without the curve, until EnableNow or OnEnable clears the disabling flag.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;

public abstract class CameraModifier : MonoBehaviour
{
    [Header("References")]
    public CharacterActorRuntimeSet ActorReferenceSet;

    [Header("Shape")] public DistanceType distanceType;
    [Range(0, 100), Tooltip("This is the vertical and horizontal reach when the distance type is horizontal and vertical respectively. Not used when distance is Euclidean.")]
    public float secondaryReach = 20f;
    [Range(0, 100)]
    public float reach = 20f;
    public AnimationCurve transitionWeight;
    
    [Header("Transition")]
    [Range(0, 100)]
    public float transition = 20f;

    [Range(0, 100)]
    public float reactionSpeed = 1f;
    private float currentWeight;
    private float velocityRef;
    bool disabling = false;
    bool forcedEnable = false;
    public enum DistanceType
    {
        Euclidean,
        Horizontal,
        Vertical
    }

    protected virtual void OnEnable()
    {
        disabling = false;
    }

    protected virtual void OnDisable()
    {
    }
    

    public void EnableNow()
    {
        disabling = false;
        forcedEnable = true;
        enabled = true;
    }
    public void DisableWithTransition(float time)
    {
        disabling = true;
        // A coroutine cannot start on an inactive object, so in that case, or with no fade time,
        // the weight drops to zero at once.
        if (time <= 0 || !gameObject.activeInHierarchy)
        {
            currentWeight = 0f;
            enabled = false;
            return;
        }
        StartCoroutine(DisableWithTransitionCoroutine(time));

    }

    System.Collections.IEnumerator DisableWithTransitionCoroutine(float time)
    {
        float startWeight = currentWeight;
        float startTime = Time.time;
        // Cleared here so that only an EnableNow call made during this fade stops it.
        forcedEnable = false;
        while (currentWeight > 0f && !forcedEnable)
        {
            yield return null;
            float t = Mathf.Clamp01(1-(Time.time-startTime)/time);
            // Ease-in-out on t, which runs from 1 down to 0: t = 0.5 gives 0.5 and t = 0.25 gives
            // 0.125, so the weight leaves its start slowly and settles into zero slowly.
            float coeff = t < 0.5 ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
            currentWeight = startWeight * coeff;
        }
        if (!forcedEnable)
            this.enabled = false;
    }

    public float getWeight(Vector3 position)
    {
        if (disabling)
            return currentWeight;
        float weight = 0f;
        Vector3 modPos = transform.position;
        float distance;
        bool far = false;

        switch (distanceType)
        {
            case DistanceType.Horizontal:
                distance = Mathf.Abs(position.x - modPos.x);
                // Outside a band of secondaryReach/2 on the other axis, the actor counts as far;
                // e.g. a secondaryReach of 20 allows 10 units above or below.
                far = distance > reach + transition || Mathf.Abs(position.y - modPos.y) > secondaryReach / 2;
                break;

            case DistanceType.Vertical:
                distance = Mathf.Abs(position.y - modPos.y);
                far = distance > reach + transition || Mathf.Abs(position.x - modPos.x) > secondaryReach / 2;
                break;

            case DistanceType.Euclidean:
            default:
                distance = Vector3.Distance(position, modPos);
                far = distance > reach + transition;
                break;
        }



        if (far)
        {
            weight = 0f;
        }
        else if (distance < reach)
        {
            weight = 1f;
        }
        else
        {
            // E.g. reach 20, transition 20 and distance 30 give 1 - 10/20 = 0.5.
            weight = 1f - (distance - reach) / transition;
        }

        currentWeight =  Mathf.SmoothDamp(currentWeight, weight, ref velocityRef, reactionSpeed);
        return transitionWeight.Evaluate(currentWeight);
    }

    private void OnValidate()
    {
        transition = Mathf.Max(1f, transition);
    }
}
