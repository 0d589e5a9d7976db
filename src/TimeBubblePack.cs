/*
 * Defines an asset whose Trigger raises a local timer-change event carrying its action, plays an
 * optional exit effect at the origin, and spawns timeBubblesCount pooled bubbles. The bubbles
 * start at the origin and head for the destination plus an offset, using the action's delay.
 */
using System;
using DV.Events;
using DV.Utils;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "New TimeBubblePack", menuName = "Saviorless/TimeBubblePack")]
public class TimeBubblePack : ScriptableObject
{
	public TimerChange action;

	public int timeBubblesCount = 20;

	public PrefabPoolReference timeBubbles;

	public PrefabPoolReference bubblesExitEffect;

	public TimerChangeGameEvent timeChangeEvent;

	public void Trigger(Transform destination, Transform origin, MonoBehaviour sender, Vector3 offset = default)
	{
		timeChangeEvent.Raise(sender, EventScope.Local, action);
		PrefabPool pool = timeBubbles.getPrefabPool();
		if (bubblesExitEffect != null)
		{
			ParticleSystem exitEffect = bubblesExitEffect.getPrefabPool().GetPrefab<ParticleSystem>(true);
			exitEffect.transform.position = origin.position;
			exitEffect.Play();
			bubblesExitEffect.getPrefabPool().Claim(exitEffect.gameObject, 2f);
		}
		for (int i = 0; i < timeBubblesCount; i++)
		{
			TimeBubble bubble = pool.GetPrefab<TimeBubble>(false);
			bubble.transform.position = origin.position;
			bubble.destination = destination;
			bubble.destinationOffset = offset;
			bubble.delayToPlayer = action.delay;
			// Only the first bubble is flagged for sound, so a pack of 20 marks a single bubble.
			bubble.includeSound = i == 0;
			bubble.gameObject.SetActive(value: true);
			bubble.enabled = true;
		}
	}
}
