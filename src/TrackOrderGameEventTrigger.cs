/*
 * Trigger component for a TrackOrderGameEvent; all its behaviour is inherited.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Audio/Track Order GameEvent Trigger")]
public class TrackOrderGameEventTrigger : GameEventTrigger<TrackOrder, TrackOrderGameEvent>
{
}
