/*
 * A non-generic UnityEvent taking an FMODEvent, so Unity can serialize it.
 */
using UnityEngine.Events;

[System.Serializable]
public class FMODUnityEvent : UnityEvent<FMODEvent> {}
