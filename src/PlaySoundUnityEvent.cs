/*
 * A non-generic UnityEvent taking a PlaySound, so Unity can serialize it.
 */
using UnityEngine.Events;

[System.Serializable]
public class PlaySoundUnityEvent : UnityEvent<PlaySound>{}
