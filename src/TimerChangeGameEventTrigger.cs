/*
 * Trigger component for a TimerChangeGameEvent; all its behaviour is inherited.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Scene Load/Timer Change GameEvent Trigger")]
public class TimerChangeGameEventTrigger : GameEventTrigger<TimerChange, TimerChangeGameEvent>
{
}
