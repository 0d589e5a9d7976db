/*
 * Binds the generic trigger to FMODEvent and FMODGameEvent, under the FMOD component menu.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("FMOD/FMOD GameEvent Trigger")]
public class FMODGameEventTrigger : GameEventTrigger<FMODEvent, FMODGameEvent>
{
}
