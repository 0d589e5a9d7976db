/*
 * Holds named UnityEvents and invokes every entry whose name equals the given string, in list
 * order. Duplicate names all fire, and an unknown name does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NamedEvents : MonoBehaviour
{
    [System.Serializable]
    public class NamedEventGroup
    {
        public string name;
        public UnityEvent action;
    }

    public List<NamedEventGroup> events;

    public void TriggerEvent(string name)
    {
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].name == name)
            {
                events[i].action.Invoke();
            }
        }
    }
}
