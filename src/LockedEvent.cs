/*
 * Invokes unityEvent on Trigger only while unlocked; it starts locked until setLock(false) is
 * called.
 */
using UnityEngine;
using UnityEngine.Events;

public class LockedEvent : MonoBehaviour
{
    public bool locked = true;
    public UnityEvent unityEvent;

    public void Trigger() {
        if (!locked)
        {
            unityEvent.Invoke();
        }
    }

    public void setLock(bool value)
    {
        locked = value;
    }
}
