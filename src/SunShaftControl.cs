/*
 * Fades the listed sprite lights in when this object's renderer becomes visible to a camera and
 * out when it leaves, starting transparent.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SunShaftControl : MonoBehaviour
{
	public List<SpriteRenderer> ControlledLights;

	public float time = 1f;

	private void Awake()
	{
		for (int i = 0; i < ControlledLights.Count; i++)
		{
			ControlledLights[i].color = new Color(1f, 1f, 1f, 0f);
		}
	}

	private void OnBecameVisible()
	{
		for (int i = 0; i < ControlledLights.Count; i++)
		{
			// Killing the running tween first keeps an unfinished opposite fade from fighting the
			// new one.
			ControlledLights[i].DOKill();
			ControlledLights[i].DOFade(1f, time);
		}
	}

	private void OnBecameInvisible()
	{
		for (int i = 0; i < ControlledLights.Count; i++)
		{
			ControlledLights[i].DOKill();
			ControlledLights[i].DOFade(0f, time);
		}
	}
}
