/*
 * Counts hits from the harm detector or from direct Hit calls and breaks on the HitsToBreak-th
 * hit. With HitsToBreak 3 and two OnHitEvents, hits 1 and 2 raise entries 0 and 1, and hit 3
 * raises only OnEveryHit and OnBreak. Later hits are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BreakableMultihit : MonoBehaviour
{
	public int HitsToBreak;

	public UnityEvent OnEveryHit;

	public HarmDetector harmDetector;

	public List<UnityEvent> OnHitEvents;

	public UnityEvent OnBreak;

	private int currentHit;

	public bool IsBroken => currentHit >= HitsToBreak;

	private void Awake()
	{
		currentHit = 0;
	}

	private void OnEnable()
	{
		if (harmDetector != null)
		{
			harmDetector.onHarmed += onHarmed;
		}
	}

	private void OnDisable()
	{
		if (harmDetector != null)
		{
			harmDetector.onHarmed -= onHarmed;
		}
	}

	private void onHarmed(Harm2D harm, HarmDetector detector)
	{
		Hit();
	}

	public void Hit()
	{
		if (!IsBroken)
		{
			if (currentHit < OnHitEvents.Count)
			{
				OnHitEvents[currentHit].Invoke();
			}
			OnEveryHit.Invoke();
			currentHit++;
			if (IsBroken)
			{
				OnBreak.Invoke();
			}
		}
	}
}
