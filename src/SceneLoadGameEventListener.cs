/*
 * Listener component for SceneLoadGameEvent that forwards each payload it receives to a serialized
 * UnityEvent, and does nothing when none is assigned.
 */
using UnityEngine;
using DV.Events;
using DV.Utils;

[AddComponentMenu("Game Events/Scene Load/Scene Load GameEvent Listener")]
public class SceneLoadGameEventListener : GameEventListener<SceneLoad, SceneLoadGameEvent>
{
    public SceneLoadUnityEvent EventResponse;

    protected override void InvokeUnityEventResponse(Context context, SceneLoad payload)
    {
        EventResponse?.Invoke(payload);
    }
}
