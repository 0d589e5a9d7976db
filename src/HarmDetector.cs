/*
 * Detects harm sources entering or staying in this object's trigger collider and turns each new
 * harm into callbacks, sound, splash, shatter and time-bubble effects. checkCollider filters by
 * the source's harming flag and the Skip list. It remembers the last harm index per collider, so a
 * lingering source counts once per attack. triggerHarm then runs the per-hit effects and the
 * OnHarmed entry matching the running hit count.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;

[System.Serializable]
public class UnityCharacterActorEvent: UnityEvent<CharacterActor>
{
    
}

public class HarmDetector: MonoBehaviour
{
    [System.Serializable]
    public class HarmedEvents
    {
        public UnityEvent Harmed;
        public UnityCharacterActorEvent HarmingActorEvent;
        public TimeBubblePack timeBubbles;
        /// <summary>
        /// When set, the matching hit disables this detector and its collider, so all later hits
        /// are ignored.
        /// </summary>
        public bool deactivateOnTrigger;
    }
    
    public bool active = true;

    public List<Harm2D.HarmType> Skip;
    public List<HarmedEvents> OnHarmed;

    public System.Action<Harm2D, HarmDetector> onHarmed;
    public UnityEvent OnEveryHarm;

    public EventReference soundPerHarm;
    public TimeBubblePack timeBubblesPerHarm;
    public PoolInstantiator HitSplash;
    public PiecesSplitterDynamic PiecesSplitter;
    public Harm2D.HarmedType HarmedType;

    /// <summary>
    /// Maps each overlapping collider to the harm index last seen from it; -1 marks a new entry.
    /// </summary>
    Dictionary<Collider2D, int> harmed = new Dictionary<Collider2D, int>();

    /// <summary>
    /// Counts every harm triggered and selects the OnHarmed entry; hits past the list's end run
    /// only the shared effects.
    /// </summary>
    private int harmedTimes = 0;

    private Collider2D colliderDetector;
    
    private void Awake()
    {
        colliderDetector = GetComponent<Collider2D>();

        if (colliderDetector.attachedRigidbody != null)
        {
            // Keeps the body awake so stay callbacks continue while nothing moves.
            colliderDetector.attachedRigidbody.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        checkCollider(other);
    }

    /// <summary>
    /// Unlike setting active directly, this also toggles the collider.
    /// </summary>
    public void setActive(bool active)
    {
        this.active = active;

        if (colliderDetector != null)
        {
            colliderDetector.enabled = active;
        }

    }

    void OnTriggerStay2D(Collider2D other)
    {
        checkCollider(other);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Forgetting the collider on exit lets a re-entry with the same harm index count again.
        harmed.Remove(other);
    }

    private void checkCollider(Collider2D other)
    {
        if (!active)
            return;

        if (DV.Utils.IndexedMonoBehaviour<Harm2D>.TryGetMonoBehaviour(other.gameObject, out var current) && current.IsHarming() && !Skip.Contains(current.harmType))
        {
            if (!harmed.ContainsKey(other))
                harmed[other] = -1;

            // A source that enters with index 3 differs from the stored -1, so harm fires and 3 is
            // stored; later stay frames with 3 do nothing until the source reports 4.
            if (harmed[other] != current.harmIndex)
            {
                triggerHarm(current);
            }

            harmed[other] = current.harmIndex;
        }
    }

    private void triggerHarm(Harm2D current)
    {
        if (onHarmed != null)
            onHarmed.Invoke(current, this);

        OnEveryHarm.Invoke();

        var coll = GetComponent<Collider2D>();

        current.harmedOther(coll, HarmedType);

        if (HitSplash != null)
        {
            // When the origin is at or left of this object, the splash sits at +extents.x with x
            // scale 1; otherwise both are mirrored, so extents 0.5 gives 0.5 or -0.5.
            var left = current.Origin.transform.position.x <= transform.position.x;
            
            var localPos = HitSplash.transform.localPosition;

            HitSplash.transform.localPosition = new Vector3((left? 1 : -1) * coll.bounds.extents.x, localPos.y, localPos.z);
            
            var d = HitSplash.GetDetailIndex(0);
            var detailInstance = new PoolInstantiator.InstantiationDetails(d.offset, d.rotationOffset, new Vector3(left ? 1 : -1, 1, 1), d.setVelocity, d.velocityAngle, d.velocity, d.setColor, d.color, d.zeroZPosition);
            HitSplash.Instantiate(detailInstance);
        }

        if (PiecesSplitter != null)
        {
            PiecesSplitter.Split(current.Origin.transform);
        }

        soundPerHarm.PlayOneShot(transform);

        if (timeBubblesPerHarm != null && current.TimeDestination != null)
        {
            timeBubblesPerHarm.Trigger(current.TimeDestination, transform, this, Vector3.zero);
        }
        
        // The first harm uses entry 0, the second uses entry 1, and so on.
        if (harmedTimes < OnHarmed.Count)
        {
            OnHarmed[harmedTimes].Harmed.Invoke();

            if(current.harmingActor != null)
                OnHarmed[harmedTimes].HarmingActorEvent.Invoke(current.harmingActor);

            if (OnHarmed[harmedTimes].timeBubbles != null && current.TimeDestination != null)
            {
                OnHarmed[harmedTimes].timeBubbles.Trigger(current.TimeDestination, transform, this, Vector3.zero);
            }

            if (OnHarmed[harmedTimes].deactivateOnTrigger)
            {
                setActive(false);
            }
        }
        
        harmedTimes++;
    }
}
