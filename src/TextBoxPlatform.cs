/*
 * Controls a platform that expands and collapses with tweens. Show widens the sprite, enables the
 * collider, swaps the looping sounds, triggers the animator's "On" and fades the text in once
 * fully open. Hide reverses all of this. The hidden flag makes both calls do nothing when
 * repeated. Stepping onto the platform swaps in the stepping text and tints it.
 */
using DG.Tweening;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

public class TextBoxPlatform : MonoBehaviour
{
	public GroundStep groundStep;

	public TMP_Text textBox;

	public SpriteRenderer platformSprite;

	public Collider2D platformCollider;

	public Animator saviorAnimator;

	/// <summary>
	/// Sprite widths for the collapsed and expanded states; the tweens change only the x size and
	/// keep the current height.
	/// </summary>
	private float startWidth = 1.85f;

	private float targetWidth = 7.41f;

	public UnityEvent OnShowEvent;

	public EventReference openLoop;

	public EventReference closedLoop;

	public EventReference changingToBad;

	public EventReference changingToGood;

	private FMODEventPlayer soundPlayer;

	public LocalizedString stepping;

	public Color steepingColor;

	public LocalizedString nonStepping;

	public Color outsideColor;

	/// <summary>
	/// Starts false, so the Hide call in Start actually runs and collapses the platform.
	/// </summary>
	private bool hidden;

	public virtual void Awake()
	{
		groundStep.onStepIn += OnSteppedIn;
		groundStep.onStepOut += OnSteppedOut;
		soundPlayer = base.gameObject.AddComponent<FMODEventPlayer>();
	}

	private void Start()
	{
		textBox.text = nonStepping.GetLocalizedString();
		Hide();
	}

	public void Show()
	{
		if (hidden)
		{
			hidden = false;
			platformSprite.DOFade(1f, 0.25f);
			soundPlayer.Play(openLoop);
			soundPlayer.Stop(closedLoop);
			DOTween.To(() => platformSprite.size, delegate(Vector2 size)
			{
				platformSprite.size = size;
			}, new Vector2(targetWidth, platformSprite.size.y), 0.5f).SetEase(Ease.InBack).SetDelay(0.2f)
				.OnComplete(delegate
				{
					textBox.enabled = true;
					textBox.color = outsideColor.withAlpha(0f);
					// Any pending text fade is killed, so the fade-in starts cleanly from zero
					// alpha.
					textBox.DOKill();
					textBox.DOFade(1f, 0.3f);
				});
			OnShowEvent.Invoke();
			platformCollider.enabled = true;
			saviorAnimator.SetTrigger("On");
		}
	}

	public void Hide()
	{
		if (!hidden)
		{
			hidden = true;
			soundPlayer.Stop(openLoop);
			soundPlayer.Play(closedLoop);
			DOTween.To(() => platformSprite.size, delegate(Vector2 size)
			{
				platformSprite.size = size;
			}, new Vector2(startWidth, platformSprite.size.y), 0.5f).SetEase(Ease.InBack).OnComplete(delegate
			{
				// Resetting the text on completion means the next Show opens with the non-stepping
				// message.
				textBox.text = nonStepping.GetLocalizedString();
				textBox.color = outsideColor.withAlpha(0f);
			});
			// The delayed fade starts just before the 0.5-second collapse ends.
			platformSprite.DOFade(0f, 0.25f).SetDelay(0.45f);
			platformCollider.enabled = false;
			textBox.DOKill();
			textBox.DOFade(0f, 0.3f);
			saviorAnimator.SetTrigger("Off");
		}
	}

	private void OnSteppedOut(CharacterActor obj)
	{
	}

	private void OnSteppedIn(CharacterActor obj)
	{
		textBox.text = stepping.GetLocalizedString();
		textBox.DOKill();
		textBox.DOColor(steepingColor, 1f);
		changingToBad.PlayOneShot(base.transform);
	}
}
