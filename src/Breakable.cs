/*
 * Breaks an object and, recursively, every object in Dependants, either at once or after a delay.
 * Breaking disables and enables the listed components, raises OnBreak, and plays a one-shot FMOD
 * sound at this transform.
 */
using System.Collections;
using System.Collections.Generic;
using DV.SpriteToolkit;
using DV.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class Breakable : MonoBehaviour
{
	[Button(typeof(Breakable), "BreakNow", "")]
	public List<Breakable> Dependants;

	[Space]
	public UnityEvent OnBreak;

	public List<Component> DisableOnBreak;

	public List<Component> EnableOnBreak;

	public SpriteToolkit Toolkit;

	public Color breakColor;

	[Header("Sounds")]
	public EventReference breakSoundEvent;

	[Header("OLD")]
	public PlaySound breakSound;

	public void BreakNow()
	{
		BreakMe();
		for (int i = 0; i < Dependants.Count; i++)
		{
			Dependants[i].BreakNow();
		}
	}

	private void BreakMe()
	{
		DisableOnBreak.DisableAll();
		EnableOnBreak.EnableAll();
		OnBreak.Invoke();
		FMODExtensions.PlayOneShot(breakSoundEvent, base.transform);
	}

	public void BreakIn(float delay)
	{
		StartCoroutine(breakCoroutine(delay));
		for (int i = 0; i < Dependants.Count; i++)
		{
			Dependants[i].BreakIn(delay);
		}
	}

	private IEnumerator breakCoroutine(float delay)
	{
		ColorOverlay originalColorOverlay;
		if (!(Toolkit == null))
		{
			float spent = 0f;
			while (spent <= delay)
			{
				// With a toolkit, the delay fades the overlay in: t = spent / delay, so at delay 1
				// and spent 0.5 the overlay alpha is half of breakColor.a. Without a toolkit it
				// just waits.
				float t = spent / delay;
				originalColorOverlay = Toolkit.colorOverlay;
				originalColorOverlay.First = breakColor.withAlpha(breakColor.a * t);
				Toolkit.colorOverlay = originalColorOverlay;
				spent += Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(delay);
		}
		BreakMe();
	}
}
