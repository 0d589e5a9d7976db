/*
 * Holds a piece of armor raised 2 units above its base until Drop lowers it to its placed
 * position, with dust particles and a chain sound. A hit on the HarmDetector splits it into
 * pieces. The detector is active only once the armor is down.
 */
using System;
using UnityEngine;
using DG.Tweening;
using FMODUnity;

public class FallingArmor : MonoBehaviour
{
	public bool startDropped;

	public Transform Armor;
	public Transform Base;

	public HarmDetector Detector;
	public PiecesSplitterDynamic splitterDynamic;

	public ParticleSystem dropParticles;

	private FMODEventPlayer soundPlayer;

	public FMODUnity.EventReference chainDownEvent;

	/// <summary>
	/// Do not modify directly, this variable is the original position of the armor settet at awake
	/// </summary>
	Vector3 dropPosition;

	bool dropped = false;

	void Awake()
	{
		soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
		// The placed position is the drop target, so it must be read before the armor is lifted.
		dropPosition = Armor.transform.position;

		if(!startDropped)
			Armor.position = Base.position + Vector3.up * 2;

		Detector.setActive(startDropped);
		dropped = startDropped;

		Detector.onHarmed += onHarmed;
	}

	void onHarmed(Harm2D arg1, HarmDetector arg2)
	{
		splitterDynamic.Split(arg1.Origin);
		soundPlayer.Stop(chainDownEvent);
	}


	public void Drop(float delay)
	{
		if (dropped)
		{
			return;
		}

		if (delay < 0)
		{
			// A negative delay means a random delay up to its magnitude. For example, -2 gives a
			// value between 0 and 2 seconds.
			delay = (UnityEngine.Random.value) * -delay;
		}
		dropped = true;
		Detector.setActive(true);

		dropParticles.Stop();
		dropParticles.Clear();
		var main = dropParticles.main;
		// The particles share the tween's delay, so the dust starts when the armor begins to fall.
		main.startDelay = delay;
		dropParticles.Play();

		Armor.DOMove(dropPosition, 1, false).SetDelay(delay).SetEase(Ease.Linear).Play()
			.OnStart(() =>
			{
				this.soundPlayer.Stop(chainDownEvent);
			})
			.OnComplete(() =>
			{
				this.soundPlayer.Play(chainDownEvent, base.transform, false, new FMODEvent.ParamReferece[0]);
			});
			
	}
}
