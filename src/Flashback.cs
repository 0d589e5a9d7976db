/*
 * Shows a full-screen image flash when flashbackEvent fires. The canvas group snaps to opaque and
 * post-processing and a sound are triggered. After timeWhite, the group fades out over timeOut.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;
using DV.Events;
using FMODUnity;

public class Flashback : MonoBehaviour
{
	public float timeWhite = 0.2f;
	public float timeOut = 1f;

	public Ease fadeEasing = Ease.OutQuad;

	public ObjectGameEvent flashbackEvent;
	public Image screenImage;
	public Sprite defaultSprite;

	public EventDrivenPostProcessing post;

	public CanvasGroup group; 

	public EventReference sound;


    protected void Awake()
    {
		group.alpha = 0f;

		flashbackEvent.AddListener(gameObject, flashback);
    }

	[NaughtyAttributes.Button("Trigger", EButtonEnableMode.Playmode)]
	public void Trigger()
	{
		flashback(default, null);
	}

    bool flashback(Context ctx, UnityEngine.Object payload)
    {
        // Kills any running fade so a new flash restarts from full opacity instead of competing
        // with the old tween.
        group.DOKill();

        // A null payload, as sent by Trigger, uses defaultSprite. Any other payload must be a
        // Sprite, or the cast throws.
        if (payload == null)
			screenImage.sprite = defaultSprite;
        else
            screenImage.sprite = (Sprite)payload;

        group.alpha = 1f;
        post.Trigger();
        sound.PlayOneShot();
        group.DOFade(0, timeOut).SetEase(fadeEasing).SetDelay(timeWhite);
        return true;
    }
}
