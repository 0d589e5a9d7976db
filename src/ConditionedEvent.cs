/*
 * Fires OnAllConditionsFulfilled when every named condition has been marked fulfilled and the
 * trigger count has reached Triggers. Conditions are tracked in pending and fulfilled sets filled
 * from the list in Awake. TriggerUp and SetConditionFulfilled each check both flags and fire the
 * event at the moment the second one becomes true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConditionedEvent : MonoBehaviour
{
    private HashSet<string> fulfilled = new HashSet<string>();
    private HashSet<string> pending = new HashSet<string>();
    public List<string> conditions;

    public int Triggers;

    [Space]
    [Button(typeof(ConditionedEvent), "TriggerAllConditionsFullfilled", "")]
    public UnityEvent OnAllConditionsFulfilled;
    public UnityEvent OnTestConditionsFailed;
    public UnityEvent OnTestConditionsSuccess;
    public UnityEvent OnTriggerUp;
    public UnityEvent OnTriggerDown;

    private int triggersCount;
    private bool conditionsFulfilled;
    private bool triggersFulfilled;

    private void Awake()
    {
        for (var i = 0; i < conditions.Count; i++)
        {
            pending.Add(conditions[i]);
        }

        // An empty condition list counts as already met, and so does a Triggers value of zero or
        // less.
        if (conditions.Count == 0)
        {
            conditionsFulfilled = true;
        }

        if (Triggers <= 0)
        {
            triggersFulfilled = true;
        }
    }

    /// <summary>
    /// This puts the condition back in pending but leaves conditionsFulfilled set, so the event
    /// will not fire again.
    /// </summary>
    public void SetConditionPending(string condition)
    {
        fulfilled.Remove(condition);
        pending.Add(condition);
    }

    public void TriggerAllConditionsFullfilled()
    {
        OnAllConditionsFulfilled.Invoke();
    }

    public void TriggerUp()
    {
        triggersCount++;
        OnTriggerUp.Invoke();
        if (!triggersFulfilled)
        {
            // The count must equal Triggers exactly. For example, with Triggers 3 it is met on the
            // third TriggerUp, and a later TriggerDown does not clear it.
            if (triggersCount == Triggers)
            {
                triggersFulfilled = true;
            }

            if (triggersFulfilled && conditionsFulfilled)
            {
                TriggerAllConditionsFullfilled();
            }
        }
    }

    public void TriggerDown()
    {
        triggersCount--;
        OnTriggerDown.Invoke();
    }
    
    public void TestConditions()
    {
        if (triggersFulfilled && conditionsFulfilled)
        {
            OnTestConditionsSuccess.Invoke();
        }
        else
        {
            OnTestConditionsFailed.Invoke();
        }
    }

    /// <summary>
    /// Conditions missing from the list are only recorded. Once every listed one is fulfilled, the
    /// event fires if the trigger count is already met.
    /// </summary>
    public void SetConditionFulfilled(string condition)
    {
        pending.Remove(condition);
        fulfilled.Add(condition);
        if (!conditionsFulfilled)
        {
            if (pending.Count == 0)
            {
                conditionsFulfilled = true;
            }

            if (triggersFulfilled && conditionsFulfilled)
            {
                TriggerAllConditionsFullfilled();
            }
        }
    }
}
