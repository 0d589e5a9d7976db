/*
 * Binds the generic trigger to PlaySound and PlaySoundGameEvent, under the Audio component menu.
 */
using UnityEngine;
using DV.Events;

[AddComponentMenu("Audio/Play Sound GameEvent Trigger")]
public class PlaySoundGameEventTrigger : GameEventTrigger<PlaySound, PlaySoundGameEvent>
{
}
