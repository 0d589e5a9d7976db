/*
 * Defines an upward wind column. Awake builds a trigger box of width by height above the origin on
 * the PlayerOnly layer. getForceAt returns a force along the local up axis, shaped by curves near
 * the bottom and top. SetActiveToDetailed switches the wind loop, particles and sprite on or off.
 * It does this either instantly (from Start and re-enables) or gradually with a one-shot sound and
 * fades (from SetActiveTo).
 */
using System.Collections.Generic;
using UnityEngine;

using FMODUnity;
using DG.Tweening;

using DV.Utils;

public class FloatArea : IndexedMonoBehaviour<FloatArea>
{	
	public float width = 5;
	public float height = 15;
	public Transform soundSource; 

	public AnimationCurve TopIntensity;
	public AnimationCurve BottomIntensity;

	public bool isActive = true;

	public float strength = 70;
	public float maxSpeed = 5;

	public float minVerticalSpeed = 7;

	public List<GameObject> Effects;

	public float TopHeight = 5;
	public float CenterIntensity = 0.5f;
	public float BottomHeight = 5;

	public EventReference startWind;
	public EventReference startWindLoop;

	public bool allowSkipSounds = false;

	BoxCollider2D box;
	FMODEventPlayer soundPlayer;

	bool started = false;

    public override FloatArea GetSelf()
    {
		return this;
    }

    protected override void Awake()
	{
		base.Awake();
		
		soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
		soundPlayer.allowSkipSounds = allowSkipSounds;

		box = gameObject.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		// Offsetting by half the height puts the box's bottom edge at the origin, so the column
		// spans 0 to height along local up.
		box.offset = new Vector2(0, height / 2);
		box.isTrigger = true;
		gameObject.layer = LayerMask.NameToLayer("PlayerOnly");

		// Because of the break, only the first effect with a SpriteRenderer is made transparent
		// here.
		for (int i = 0; i < Effects.Count; i++)
		{
			SpriteRenderer spriteRenderer = Effects[i].GetComponentInChildren<SpriteRenderer>();
			if (spriteRenderer != null) {
				spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b, 0);
				break;
			}
		}

		
	}

	void Start()
	{
		SetActiveToDetailed(isActive, true);
		started = true;
	}

	protected void OnEnable()
	{
		// The first enable happens before Start, which handles it. Later re-enables re-apply the
		// current state instantly.
		if (started)
		{
			SetActiveToDetailed(isActive, true);
		}
		
	}

	public void SetActiveTo(bool active)
	{
		SetActiveToDetailed(active, false);
	}

	public void SetActiveToDetailed(bool active, bool instant)
	{
		isActive = active;
		if (instant)
		{
			if (active)
			{
				this.soundPlayer.Play(startWindLoop, this.soundSource, false, new FMODEvent.ParamReferece[0]);
			}
			else
			{
				this.soundPlayer.Stop(startWindLoop);
			}
		}
		else if (active)
		{
			this.soundPlayer.Play(startWindLoop, this.soundSource, false, new FMODEvent.ParamReferece[0]);
			this.startWind.PlayOneShot(transform);
		}
		else
		{
			soundPlayer.Stop(startWindLoop);
		}

		for (int i = 0; i < Effects.Count; i++)
		{
			ParticleSystem particleSystem = Effects[i].GetComponentInChildren<ParticleSystem>();
			var main = particleSystem.main;
			// Lifetime scales with height. For example, a height of 15 gives 1.5 s.
			main.startLifetime = height / 10;

			SpriteRenderer spriteRenderer = Effects[i].GetComponentInChildren<SpriteRenderer>();
			if (spriteRenderer != null) {
				spriteRenderer.transform.localScale = new Vector3(2.5f, height, 1f);
				// Stops any earlier fade so it cannot overwrite the alpha set below.
				spriteRenderer.DOKill();
			}

			if (instant)
			{
				if (active)
				{
					var prewarm = particleSystem.main;
					// Prewarm makes the particles appear already filled in. The gradual path turns
					// it off so emission builds up.
					prewarm.prewarm = true;

					particleSystem.Play();
					if (spriteRenderer != null)
					{
						spriteRenderer.color = spriteRenderer.color.withAlpha(0.7f);
					}
				}
				else
				{
					particleSystem.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);
					if (spriteRenderer != null)
					{
						spriteRenderer.color = spriteRenderer.color.withAlpha(0f);
					}
				}

				continue;
			}

			if (active)
			{
				var prewarm = particleSystem.main;
				prewarm.prewarm = false;

				particleSystem.Play();

				if (spriteRenderer != null)
					spriteRenderer.DOFade(0.7f, 4f);
			}
			else
			{
				// Without the clear, existing particles live out their lifetime while the sprite
				// fades over 3 s.
				particleSystem.Stop();

				if (spriteRenderer != null)
					spriteRenderer.DOFade(0f, 3);
			}


		}
	}
	public Vector3 getForceAt(Vector3 position)
	{
		// Distances are straight-line from the origin and from the top point (origin plus up times
		// the box height). This depends on Awake having created box.
		float sideways = Vector3.Distance(position, transform.position);
		if (sideways < BottomHeight)
		{
			float f = Mathf.Clamp01(sideways / BottomHeight);
			return transform.up * strength * BottomIntensity.Evaluate(f);
		}
		
		float upper = Vector3.Distance(position, transform.position + transform.up * box.size.y);
		if (upper < TopHeight)
		{
			float f = Mathf.Clamp01(upper / TopHeight);
			return transform.up * strength * TopIntensity.Evaluate(f);
		}
		// Example: with strength 70, height 15 and both ranges 5, a point 7.5 units up gets 70 ×
		// 0.5 = 35. A point 2.5 units from the origin gets 70 × BottomIntensity(0.5).
		return transform.up * strength * CenterIntensity ;
	}
}
