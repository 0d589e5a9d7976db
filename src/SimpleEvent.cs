using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

public class SimpleEvent : MonoBehaviour
{

    #region Editor Variables
    public bool TriggerOnStart = false;
    public bool TriggerOnAwake = false;
    public bool TriggerOnEnable = false;
    /// <summary>
    /// The time should be between 0 and delay, randomly. 
    /// </summary>
    public bool randomDelay = false;
    /// <summary>
    ///  The default delay to trigger the event when the TriggerEvent method is called. 
    /// </summary>
    public float defaultDelay = -1f;
    
    public bool SameEvent = true;

    [Button(typeof(SimpleEvent), "TriggerEvent", "")]
    public UnityEvent Event;
    public List<IndexedEvent> Events;
    #endregion

    private int index;

    private int coroutineIndex = 0;

    #region Unity Methods

    private void Awake()
    {
        if (TriggerOnAwake)
            TriggerEvent();
    }

    private void OnEnable()
    {
        if (TriggerOnEnable)
            TriggerEvent();
    }

    private void Start()
    {
        if (TriggerOnStart)
            TriggerEvent();
    }

    #endregion

    #region Custom Methods
    /// <summary>
    /// Triggers the event with a delay, which can be random. 
    /// </summary>
    [ContextMenu("Trigger")]
    public void TriggerEvent()
    {
        // With randomDelay the delay is uniform in [0, defaultDelay); a non-positive default fires
        // at once, e.g. -1 or 0 never waits.
        TriggerEventDelayed(randomDelay ? (Random.value * defaultDelay) : (defaultDelay));
    }

    /// <summary>
    /// Triggers the event immediatly. 
    /// </summary>
    public void TriggerEventNow()
    {
        if (SameEvent)
            Event.Invoke();
        else
        {
            // Events are walked by the stored increment of the entry just fired, read before index
            // moves; an increment of 0 repeats the same entry, and running past the list end
            // throws.
            Events[index].Event.Invoke();
            index += Events[index].EventIndexIncrement;
        }

    }

    /// <summary>
    /// Cancel all triggers that are sceduled. 
    /// </summary>
    public void CancelSceduledTriggers()
    {
        // Pending coroutines compare the counter they captured, so bumping it makes every waiting
        // trigger skip its invoke without stopping the coroutine.
        coroutineIndex++;
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Triggers the event with a delay. This trigger is cancelable.
    /// </summary>
    /// <param name="delay">What is the delay until this event is </param> 
    public void TriggerEventDelayed(float delay)
    {
        // Zero or negative delays invoke synchronously, so they cannot be cancelled.
        if(delay <= 0)
        {
            TriggerEventNow();
            return;
        }
        StartCoroutine(Trigger(delay));
    }


    private IEnumerator Trigger(float time)
    {
        // Captures the cancel generation at scheduling time; a later CancelSceduledTriggers
        // changes coroutineIndex and this trigger is dropped.
        int index = coroutineIndex;
        yield return new WaitForSeconds(time);
        if (index == coroutineIndex)
            TriggerEventNow();
    }

    #endregion

    [System.Serializable]
    public class IndexedEvent
    {
        public int EventIndexIncrement;
        public UnityEvent Event;
    }
}
