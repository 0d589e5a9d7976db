/*
 * Plays an idle clip. When scared, it waits a random 0–0.33 s, plays particles and the goBack
 * clip, and slides distance units along its local right over time seconds. It then deactivates
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PowerTools;
using DG.Tweening;

public class Fish : MonoBehaviour
{
	public SimpleSpriteAnimator animator;
	public AnimationClip idle;
	public AnimationClip goBack;

	public ParticleSystem particles;

	public float distance = 1;
	public float time = 5;

	public void Start()
	{
		animator.PlayClip(idle);
	}

	public void ScareAway()
	{
		StartCoroutine(ScareAwayCoroutine());
	}

	public IEnumerator ScareAwayCoroutine()
	{
		yield return new WaitForSeconds(UnityEngine.Random.value * 0.33f);
		if (particles != null)
		{
			particles.Play();
		}
		transform.DOMove(this.transform.position + this.transform.right * this.distance,
			this.time).SetDelay(0.17f);
		animator.PlayClip(goBack);
		yield return new WaitForSeconds(time);
		gameObject.SetActive(false);
	}
}
