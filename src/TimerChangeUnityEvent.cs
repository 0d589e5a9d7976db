/*
 * Serializable UnityEvent with a TimerChange argument, editable in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class TimerChangeUnityEvent : UnityEvent<TimerChange>
{
}
