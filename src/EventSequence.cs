/*
 * Plays a list of timed UnityEvents once, in order, from a coroutine that restarts each time the
 * component is enabled. Each step waits timeBefore plus a random extra of up to randomTimeBefore,
 * invokes the event, then waits timeAfter plus up to randomTimeAfter. Each event's jump sets how
 * far the index moves after it. Once the index passes the end, the component disables itself and
 * the index resets, so enabling it again starts from the first event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventSequence : MonoBehaviour
{

    public float initialDelay;

    [System.Serializable]
    public class Event {
        [Range(0,20)]
        public float timeBefore;
        public float randomTimeBefore;
        public UnityEvent timedEvent;
        [Range(0,20)]
        public float timeAfter;
        public float randomTimeAfter;
        /// <summary>
        /// Added to the index after this event plays: 1 moves to the next entry, 2 skips one.
        /// </summary>
        public int jump = 1;
    }

    public List<Event> events;

    /// <summary>
    /// -1 means nothing has played yet; GetNext turns it into 0.
    /// </summary>
    int current = -1;
    public Event Current {
        get {
            // Running past the end resets the index to -1 and returns null, which ends the
            // coroutine.
            if (current >= events.Count) {
                current = -1;
                return null;
            }
            return events[current];
        }
    }

    public Event GetNext() {

        if (current == -1)
            current = 0;

        else 
            current += Current.jump;

        return Current;
    }

    Coroutine sequenceRoutine;

    void OnEnable() {
        if (sequenceRoutine != null)
            StopCoroutine(sequenceRoutine);
        sequenceRoutine = StartCoroutine(StartEventSequence());
    }

    IEnumerator StartEventSequence() {
        if (initialDelay > 0)
            yield return new WaitForSeconds(initialDelay);

        while(enabled) {
            Event current = GetNext();

            if (current ==  null) {
                enabled = false;
                yield break;
            }

            yield return new WaitForSeconds(current.timeBefore + Random.value * current.randomTimeBefore);
            // Disabling the component does not stop its coroutines, so this check keeps the event
            // from firing after a disable during the wait.
            if (!enabled)
                yield break;
            current.timedEvent.Invoke();
            yield return new WaitForSeconds(current.timeAfter + Random.value * current.randomTimeAfter);
        }

    }

}
