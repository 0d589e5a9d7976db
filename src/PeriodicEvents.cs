/*
 * Repeatedly plays timed UnityEvents grouped into sequences while the component is enabled. After
 * initialDelay, each step takes the next event from the current sequence, waits its timeBefore,
 * invokes it and waits its timeAfter. A sequence wraps to its first event after its last, and
 * goToNextSequence moves to the next sequence, wrapping to the first past the end. Enabling the
 * component restarts the coroutine, but each sequence keeps its own position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PeriodicEvents : MonoBehaviour
{       
    [Range(0,20)]
    public float initialDelay;
    

    [System.Serializable]
    public class Event {
        [Range(0,20)]
        public float timeBefore;
        public UnityEvent timedEvent;
        [Range(0,20)]
        public float timeAfter;
    }

    [System.Serializable]
    public class EventSequence {
        public List<Event> events;
        /// <summary>
        /// Each sequence keeps its own index, so returning to a sequence continues where it left
        /// off.
        /// </summary>
        int current = -1;

        public Event Current {
            get {
                // Wraps lazily: past the end, the read goes back to index 0.
                if (current >= events.Count)
                    current = 0;
                return events[current];
            }
        }

        public Event GetNext() {
            // Increments before reading; starting at -1, the first event played is index 0.
            current++;
            return Current;
        }
    }

    public List<EventSequence> periodicEvents;
    /// <summary>
    /// May sit one past the end after goToNextSequence; CurrentSequence wraps it when read.
    /// </summary>
    int currentEventSequence;

    public EventSequence CurrentSequence {
        get {
            if (currentEventSequence >= periodicEvents.Count)
                currentEventSequence = 0;
            return periodicEvents[currentEventSequence];
        }
    }

    public void goToNextSequence() {
        // Takes effect at the next step; the event being waited on still runs in the old sequence.
        currentEventSequence++;
    }

    Coroutine sequenceRoutine;

    void OnEnable() {
        if (sequenceRoutine != null)
            StopCoroutine(sequenceRoutine);
        sequenceRoutine = StartCoroutine(StartEventSequence());
    }

    IEnumerator StartEventSequence() {
        yield return new WaitForSeconds(initialDelay);
        while(enabled) {
            // The sequence is looked up at each step, so a switch made during the waits applies
            // here.
            Event current = CurrentSequence.GetNext();

            yield return new WaitForSeconds(current.timeBefore);
            current.timedEvent.Invoke();
            yield return new WaitForSeconds(current.timeAfter);
        }
    }

}
