/*
 * Turns one boolean call into either the EnableRay or the DisableRay event.
 */
using UnityEngine;
using UnityEngine.Events;

public class Blocker : MonoBehaviour
{
	public UnityEvent EnableRay;

	public UnityEvent DisableRay;

	public void SetRayTo(bool enabled)
	{
		if (enabled)
		{
			EnableRay.Invoke();
		}
		else
		{
			DisableRay.Invoke();
		}
	}
}
