/*
 * Fades a projectile's sprites to transparent with DOTween, and restores full opacity when the
 * object is enabled again.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class ProjectileFader : MonoBehaviour
{
    public List<SpriteRenderer> sprites;
    public float fadeTime = 0.5f;
    public float fadeDelay = 1.5f;
    public UnityEvent startFading;

    public void FadeOut()
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            // Killing first stops an earlier fade, so calling FadeOut again starts the delay and
            // fade over.
            sprites[i].DOKill();
            // OnStart fires for each tween, so startFading is invoked once per sprite after
            // fadeDelay.
            sprites[i].DOFade(0f, fadeTime).SetDelay(fadeDelay).OnStart(() => {
                startFading.Invoke();
            });
        }
    }

    protected void OnEnable()
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            var col = sprites[i].color;
            sprites[i].color = new Color(col.r, col.g, col.b, 1f);
        }
    }

    protected void OnDisable()
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            sprites[i].DOKill();
        }
    }

}
