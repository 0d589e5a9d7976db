/*
 * Turns this object's 2D trigger contacts into events configured in the inspector. Every enter,
 * exit or stay must first pass the tag, layer and custom-tag filters. Enters and exits also update
 * the inside list and must pass a direction check that compares the averaged center of this
 * object's colliders with the other collider's bounds center. Accepted enters and exits fire their
 * UnityEvent, collider event and Action, either immediately or after a delay, while stays fire on
 * every physics step. With DisableOnTrigguer, any fired event deactivates the whole GameObject.
 */
using DV.Utils;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A serializable subclass so that a Collider2D-typed UnityEvent can be stored and edited on the
/// component.
/// </summary>
[Serializable]
public class UnityCollider2DEvent : UnityEvent<Collider2D> { }

[RequireComponent(typeof(Collider2D))]
public class TriggerDetector : MonoBehaviour
{
    public bool LogEvents = false;
    public bool DisableOnTrigguer = false;



    [Header("Filters")]
    public bool FilterByTag = false;
    [ShowIf("FilterByTag")]
    public string Tag;
    public bool FilterByCustomTag = false;
    [ShowIf("FilterByCustomTag")]
    public CustomTags CustomTag;
    public bool FilterByLayer = false;
    [ShowIf("FilterByLayer"), Layer, SerializeField]
    public int Layer;
    /// <summary>
    /// Colliders that passed the filters and have entered but not yet exited, tracked whether or
    /// not enter or exit events are on. The list is not serialized and is created in Awake.
    /// </summary>
    [NonSerialized]
    public List<Collider2D> inside;

    [Header("On Enter")]
    public bool TriggerOnEnter = false;
    [ShowIf("TriggerOnEnter")]
    public bool triggerEnterForward = true;
    [ShowIf("TriggerOnEnter")]
    public bool triggerEnterBackward = true;
    [ShowIf("TriggerOnEnter")]
    public bool triggerEnterUpward = true;
    [ShowIf("TriggerOnEnter")]
    public bool triggerEnterDownward = true;
    [ShowIf("TriggerOnEnter")]
    public float OnEnterEventDelay = 0;
    [ShowIf("TriggerOnEnter")]
    public UnityEvent OnEnter;
    [ShowIf("TriggerOnEnter")]
    public UnityCollider2DEvent OnEnterCollider;
    /// <summary>
    /// A code-side listener alongside the inspector events. As a plain delegate it is assigned from
    /// scripts and is not serialized.
    /// </summary>
    [ShowIf("TriggerOnEnter")]
    public Action<Collider2D> OnEnterAction;

    [Header("On Exit")]
    public bool TriggerOnExit = false;
    [ShowIf("TriggerOnExit")]
    public bool triggerExitForward = true; 
    [ShowIf("TriggerOnExit")]
    public bool triggerExitBackward = true; 
    [ShowIf("TriggerOnExit")]
    public bool triggerExitUpward = true; 
    [ShowIf("TriggerOnExit")]
    public bool triggerExitDownward = true; 
    [ShowIf("TriggerOnExit")]
    public float OnExitEventDelay = 0;
    [ShowIf("TriggerOnExit")]
    public UnityEvent OnExit;
    [ShowIf("TriggerOnExit")]
    public UnityCollider2DEvent OnExitCollider;
    [ShowIf("TriggerOnExit")]
    public Action<Collider2D> OnExitAction;

    [Header("On Stay")]
    public bool TriggerOnStay = false;
    [ShowIf("TriggerOnStay")]
    public UnityEvent OnStay;
    [ShowIf("TriggerOnStay")]
    public UnityCollider2DEvent OnStayCollider;
    [ShowIf("TriggerOnStay")]
    public Action<Collider2D> OnStayAction;


    /// <summary>
    /// Every Collider2D on this object, gathered in Awake and averaged by getCenter.
    /// </summary>
    Collider2D[] colliders;

    public void SetTriggerOnEnter(bool trigger)
    {
        TriggerOnEnter = trigger;
    }

    public void SetTriggerOnExit(bool trigger)
    {
        TriggerOnExit = trigger;
    }

    public void SetTriggerOnStay(bool trigger)
    {
        TriggerOnStay = trigger;
    }



    void Awake()
    {
        colliders = GetComponents<Collider2D>();
        inside = new List<Collider2D>();
    }

    /// <summary>
    /// Averages the object's position plus each collider's offset. Offsets (0,0) and (2,0) on an
    /// object at (1,1) give a center of (2,1). As a side effect, it also switches each collider to
    /// trigger mode.
    /// </summary>
    Vector2 getCenter()
    {
        Vector2 center = Vector2.zero;
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].isTrigger = true;
            center += (Vector2)transform.position + colliders[i].offset;
        }
        return center / colliders.Length;
    }

    Collider2D drawCollider;
    void OnDrawGizmos()
    {
        // The first gizmo pass only caches the collider and draws nothing.
        if (drawCollider == null)
        {
            drawCollider = GetComponent<Collider2D>();
            return;
        }

        // Enter markers sit 1.3 units outside the bounds on the side a collider comes from,
        // pointing inward. The exit markers below sit 0.3 units out on the side it leaves toward,
        // pointing outward.
        if (TriggerOnEnter && triggerEnterForward)
            Extensions.Draw(Vector2.right, (Vector2)drawCollider.bounds.center + Vector2.up * .15f + Vector2.left * (1.3f + drawCollider.bounds.size.x / 2f), Color.blue);
        if (TriggerOnEnter && triggerEnterBackward)
            Extensions.Draw(Vector2.left, (Vector2)drawCollider.bounds.center + Vector2.up * .15f + Vector2.right * (1.3f + drawCollider.bounds.size.x / 2f), Color.blue);
        if (TriggerOnEnter && triggerEnterUpward)
            Extensions.Draw(Vector2.up, (Vector2)drawCollider.bounds.center + Vector2.right * .15f + Vector2.down * (1.3f + drawCollider.bounds.size.y / 2f), Color.blue);
        if (TriggerOnEnter && triggerEnterDownward)
            Extensions.Draw(Vector2.down, (Vector2)drawCollider.bounds.center + Vector2.right * .15f + Vector2.up * (1.3f + drawCollider.bounds.size.y / 2f), Color.blue);

        if (TriggerOnExit && triggerExitForward)
            Extensions.Draw(Vector2.right, (Vector2)drawCollider.bounds.center + Vector2.up * -.15f - Vector2.left * (.3f + drawCollider.bounds.size.x / 2f), Color.yellow);
        if (TriggerOnExit && triggerExitBackward)
            Extensions.Draw(Vector2.left, (Vector2)drawCollider.bounds.center + Vector2.up * -.15f - Vector2.right * (.3f + drawCollider.bounds.size.x / 2f), Color.yellow);
        if (TriggerOnExit && triggerExitUpward)
            Extensions.Draw(Vector2.up, (Vector2)drawCollider.bounds.center + Vector2.right * -.15f - Vector2.down * (.3f + drawCollider.bounds.size.y / 2f), Color.yellow);
        if (TriggerOnExit && triggerExitDownward)
            Extensions.Draw(Vector2.down, (Vector2)drawCollider.bounds.center + Vector2.right * -.15f - Vector2.up * (.3f + drawCollider.bounds.size.y / 2f), Color.yellow);

        if (TriggerOnStay)
        {
            Extensions.Draw(new Vector2(1, -1), (Vector2)drawCollider.bounds.center - new Vector2(.5f, -.5f), Color.blue, duration: 1, 0, false);
            Extensions.Draw(new Vector2(1, 1), (Vector2)drawCollider.bounds.center + new Vector2(-.5f, -.5f), Color.blue, duration: 1, 0, false);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (LogEvents) Debug.Log("Trigger Enter");

        if (!checkValidTagAndLayer(other))
            return;

        // The contact is recorded before the TriggerOnEnter and direction checks, so inside holds
        // every filtered collider even when no event fires.
        inside.Add(other);

        if (!TriggerOnEnter || !gameObject.activeInHierarchy || !checkValidDirectionEnter(other))
        {
            return;
        }

        // A delayed event runs as a coroutine on this object. If the object is deactivated before
        // the delay elapses, the coroutine stops and the event never fires.
        if (OnEnterEventDelay <= 0)
        {
            triggerOnEnter(other);
            return;
        }
        StartCoroutine(triggerEnterOn(OnEnterEventDelay, other));
    }

    IEnumerator triggerEnterOn(float delay, Collider2D other)
    {
        yield return new WaitForSeconds(delay);
        triggerOnEnter(other);
    }
    void triggerOnEnter(Collider2D other)
    {
        if (LogEvents) Debug.Log("Triggered");
        OnEnter?.Invoke();
        OnEnterCollider?.Invoke(other);
        OnEnterAction?.Invoke(other);
        if (DisableOnTrigguer)
        {
            Deactivate();
            return;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (LogEvents) Debug.Log("Trigger Exit");

        if (!checkValidTagAndLayer(other))
            return;

        inside.Remove(other);

        if (!TriggerOnExit || !gameObject.activeInHierarchy || !checkValidDirectionExit(other))
        {
            return;
        }

        if (OnExitEventDelay <= 0)
        {
            triggerOnExit(other);
            return;
        }
        StartCoroutine(triggerExitOn(OnExitEventDelay, other));
    }

    IEnumerator triggerExitOn(float delay, Collider2D other)
    {
        yield return new WaitForSeconds(delay);
        triggerOnExit(other);
    }
    void triggerOnExit(Collider2D other)
    {
        if (LogEvents) Debug.Log("Triggered");
        OnExit?.Invoke();
        OnExitCollider?.Invoke(other);
        OnExitAction?.Invoke(other);
        if (DisableOnTrigguer)
        {
            Deactivate();
            return;
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (LogEvents) Debug.Log("Trigger Stay");

        // Stay events skip the direction checks and leave inside untouched. With
        // DisableOnTrigguer, the first accepted stay deactivates the object.
        if (!gameObject.activeInHierarchy || !TriggerOnStay || !checkValidTagAndLayer(other))
        {
            if (LogEvents) Debug.Log("Discarded Stay");
            return;
        }

        if (LogEvents) Debug.Log("Triggered");
        OnStay?.Invoke();
        OnStayCollider?.Invoke(other);
        OnStayAction?.Invoke(other);
        if (DisableOnTrigguer)
        {
            Deactivate();
            return;
        }
    }

    /// <summary>
    /// Every enabled filter must pass. The custom-tag filter also fails when IndexedMonoBehaviour
    /// finds no TagManager on the other object.
    /// </summary>
    bool checkValidTagAndLayer(Collider2D other)
    {
        if (FilterByTag && !other.gameObject.CompareTag(Tag))
            return false;
        if (FilterByLayer && other.gameObject.gameObject.layer != Layer)
            return false;
        if (FilterByCustomTag && (!IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(other.gameObject, out TagManager tags, false, false) || !tags.taggedWith(CustomTag)))
            return false;
        return true;
    }

    /// <summary>
    /// away points from the other collider's center to this detector's center, so its sign shows
    /// the side the collider came from. A detector at (5,0) and another collider at (3,0) give away
    /// (2,0), which forward accepts; another at (7,0) gives (-2,0), which backward accepts. With
    /// all four flags on, every direction passes.
    /// </summary>
    bool checkValidDirectionEnter(Collider2D other)
    {
        Vector2 center = getCenter();
        Vector2 away = center - ((Vector2)other.bounds.center);
        bool valid = (triggerEnterForward && away.x >= 0) ||
                     (triggerEnterUpward && away.y >= 0) ||
                     (triggerEnterBackward && away.x <= 0) ||
                     (triggerEnterDownward && away.y <= 0);
        Extensions.Draw(away.normalized, center, valid ? Color.green : Color.red, 1, 1, true);
        return valid;
    }

    /// <summary>
    /// The signs are read the other way round for exits. A collider leaving at (7,0) from a center
    /// at (5,0) gives away (-2,0), which matches triggerExitForward, the side it leaves toward.
    /// </summary>
    bool checkValidDirectionExit(Collider2D other)
    {
        Vector2 center = getCenter();
        Vector2 away = center - ((Vector2)other.bounds.center);
        bool valid = (triggerExitBackward && away.x >= 0) ||
                     (triggerExitDownward && away.y >= 0) ||
                     (triggerExitForward && away.x <= 0) ||
                     (triggerExitUpward && away.y <= 0);
        Extensions.Draw(away.normalized, center, valid ? Color.green : Color.red, 1, 1, true);
        return valid;
    }

    /// <summary>
    /// Deactivating the GameObject also stops any pending delayed enter or exit coroutines.
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
