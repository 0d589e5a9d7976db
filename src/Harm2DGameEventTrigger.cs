/*
 * Binds the generic trigger to Harm2D and Harm2DGameEvent, under the Game Events menu.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Harm2D GameEvent Trigger")]
public class Harm2DGameEventTrigger : GameEventTrigger<Harm2D, Harm2DGameEvent>
{
}
