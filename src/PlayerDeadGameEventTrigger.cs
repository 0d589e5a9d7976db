/*
 * Binds the generic trigger to PlayerDead and PlayerDeadGameEvent, under the Player Dead menu.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Game Events/Player Dead/Player Dead GameEvent Trigger")]
public class PlayerDeadGameEventTrigger : GameEventTrigger<PlayerDead, PlayerDeadGameEvent>
{
}
