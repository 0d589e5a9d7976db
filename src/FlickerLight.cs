/*
 * Makes a 2D light flicker around refIntensity. A coroutine picks a new target at random
 * intervals, and Update eases toward it with SmoothDamp. After FadeOut the target becomes zero,
 * and once intensity reaches zero the component and light are switched off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using NaughtyAttributes;

public class FlickerLight : MonoBehaviour
{
    [MinMaxSlider(0, 2)]
	public Vector2 intensityChangeInterval = new Vector2(0.1f, 0.4f);

	public float refIntensity = 1f;
	public float intensityPercent = 0.1f;

	[Range(0.01f, 1f)]
	public float intensityChangeSpeed = 0.1f;

	public Light2D light;

	private float targetIntensity;
	private float currentIntensity;

	private float intensityVelocity;

	bool faded = false;

	void setIntensity(float intensity)
	{
		currentIntensity = intensity;
		light.intensity = intensity;
	}

	void OnEnable()
	{
		currentIntensity = refIntensity;
		targetIntensity = refIntensity;
		light.intensity = refIntensity;
		StartCoroutine(lightFlicker());
	}

    IEnumerator lightFlicker()
	{
		// The loop ends at its next check once the component is disabled. OnEnable starts a fresh
		// loop.
		while(enabled)
		{
            yield return new WaitForSeconds(UnityEngine.Random.Range(intensityChangeInterval.x, intensityChangeInterval.y));
			if (faded) {
				targetIntensity = 0;
			} else {
				// Example: refIntensity 1 and intensityPercent 0.1 give a target between 0.9 and
				// 1.1.
				targetIntensity = refIntensity + refIntensity * UnityEngine.Random.Range(-intensityPercent, intensityPercent);
			}
        }
    }

    void Update()
    {
		setIntensity(Mathf.SmoothDamp(currentIntensity, targetIntensity, ref intensityVelocity, intensityChangeSpeed));

		if (faded && currentIntensity == 0)
		{
			this.enabled = false;
			light.enabled = false;
		}
    }

	public void FadeOut()
	{
		// The zero target only takes effect at the coroutine's next tick.
		if (faded)
			return;

		faded=true;
	}
}
