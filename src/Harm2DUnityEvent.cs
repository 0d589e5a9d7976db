/*
 * A non-generic UnityEvent taking a Harm2D, so Unity can serialize it.
 */
using UnityEngine.Events;

[System.Serializable]
public class Harm2DUnityEvent : UnityEvent<Harm2D>{}
