/*
 * Serializable UnityEvent with a SceneLoad argument, editable in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class SceneLoadUnityEvent : UnityEvent<SceneLoad>
{
}
