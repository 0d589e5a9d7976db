/*
 * Opens and closes a layered cover by sliding each layer in turn along local Y, while also driving
 * extra TweenControls. After the full time has passed, it reports the new state to the caller's
 * IOppenable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections;

public class CoverAnimator : MonoBehaviour
{
	public List<Transform> Layers;
	public List<TweenControl> AlsoControl;
	public float distance = 0.43f;
	public float time = 1;
	public UnityEvent OnOpen;
	public UnityEvent OnClose;

	public void Open(IOppenable blocker, bool instant)
	{
		// Layers move one after another: with time 1 and 4 layers, each takes 0.25s and layer i
		// starts at i*0.25s.
		float singleLayerTime = time / Layers.Count;

		for (int i = 0; i < Layers.Count; i++)
		{
			Layers[i].DOLocalMoveY(distance, singleLayerTime).SetRelative().SetDelay(i * singleLayerTime);
		}
		for (int i = 0; i < AlsoControl.Count; i++)
		{
			if (instant)
			{
				AlsoControl[i].GoForwardInstant();
			}
			else
			{
				AlsoControl[i].GoForward();
			}
		}
		StartCoroutine(SetOpen(true, blocker));
	}

	IEnumerator SetOpen(bool open, IOppenable blocker)
	{
		yield return new WaitForSeconds(0.5f);
		if (open) OnOpen.Invoke();
		// The two waits add up to time, so blocker.SetOpen fires when the last layer finishes;
		// OnOpen fires 0.5s in, but only when opening.
		yield return new WaitForSeconds(time - 0.5f);
		blocker.SetOpen(open);
	}

	public void Close(IOppenable blocker)
	{
		float singleLayerTime = time / Layers.Count;

		// Closing runs in reverse order, so the last layer moves down first.
		for (int i = Layers.Count - 1; i >= 0; i--)
		{
			Layers[i].DOLocalMoveY(-distance, singleLayerTime).SetRelative().SetDelay((Layers.Count - 1 - i) * singleLayerTime);
		}
		for (int i = 0; i < AlsoControl.Count; i++)
		{
			AlsoControl[i].GoBackward();
		}
		StartCoroutine(SetOpen(false, blocker));
		OnClose.Invoke();
	}
}
