/*
 * Flashes a sprite. Awake hides it, and each Flash makes it opaque white, holds it for timeWhite,
 * then fades it out over timeOut.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;
using DV.Events;
using FMODUnity;

public class FlashbackLocal : MonoBehaviour
{
    public float timeWhite = 0.2f;
    public float timeOut = 1f;

    public Ease fadeEasing = Ease.OutQuad;

    public SpriteRenderer SpriteRenderer;

    protected void Awake()
    {
        SpriteRenderer.enabled = false;
        SpriteRenderer.color = new Color(1, 1, 1, 0);

    }

    public void Flash()
    {
        // Killing earlier tweens lets repeated flashes restart from full opacity.
        SpriteRenderer.DOKill();
        SpriteRenderer.enabled = true;
        SpriteRenderer.color = new Color(1, 1, 1, 1);
        SpriteRenderer.DOFade(0, timeOut).SetEase(fadeEasing).SetDelay(timeWhite);
    }
}
