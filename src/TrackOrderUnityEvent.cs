/*
 * Serializable UnityEvent with a TrackOrder argument, editable in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class TrackOrderUnityEvent : UnityEvent<TrackOrder>
{
}
