/*
 * Counts raises of a VoidGameEvent, subscribed in Awake, until ResetCounter clears the count;
 * Triggered only reports whether at least one has arrived.
 */
using DV.Events;
using UnityEngine;

public class AIVoidEventListener : MonoBehaviour
{
    public VoidGameEvent gameEvent;

    private int triggeredCount = 0;

    void Awake()
    {
        gameEvent.AddListener(gameObject, eventRecieved);
    }

    private bool eventRecieved(Context ctx, Void payload)
    {
        triggeredCount += 1;
        return false;
    }

    public void ResetCounter()
    {
        triggeredCount = 0;
    }

    public bool Triggered()
    {
        return triggeredCount > 0;
    }
}
