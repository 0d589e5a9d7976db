/*
 * Trigger component for a SceneLoadGameEvent; all its behaviour is inherited.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Scene Load/Scene Load GameEvent Trigger")]
public class SceneLoadGameEventTrigger : GameEventTrigger<SceneLoad, SceneLoadGameEvent>
{
}
