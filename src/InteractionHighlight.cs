/*
 * Shows a sprite highlight while the component is enabled and hides it when disabled. Interacted
 * forces the sprite on, plays a one-off clip from its first frame and disables the component once
 * the clip's length has passed. EnableIn and DisableIn set enabled after a delay through a
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class InteractionHighlight : MonoBehaviour
{
    public AnimationClip interactedClip;

    public SpriteRenderer sprite;
    public PowerTools.SimpleSpriteAnimator simpleSpriteAnimator;

    public bool staticHighlight;
    /// <summary>
    /// Set by the first Start so that OnEnable replays the setup only on later enables, not before
    /// Start has run.
    /// </summary>
    bool started;

    public void Interacted()
    {
        sprite.enabled=true;
        // Clearing randomStart makes the interaction clip start from its first frame. Start sets
        // it back for the looping highlight.
        simpleSpriteAnimator.randomStart = false;
        simpleSpriteAnimator.PlayClip(interactedClip);
        DisableIn(interactedClip.length);
    }

    public void EnableIn(float delay)
    {
        StartCoroutine(EnableCoroutine(delay, true));
    }

    public void DisableIn(float delay)
    {
        StartCoroutine(EnableCoroutine(delay, false));
    }

    IEnumerator EnableCoroutine(float delay, bool enable)
    {
        yield return new WaitForSeconds(delay);
        enabled = enable;
    }

    private void OnDisable()
    {
        sprite.enabled = false;
    }

    void OnEnable()
    {
        if(!started)
        {
            return;
        }
        Start();
    }

    private void Start()
    {
        started = true;
        sprite.enabled = true;
        simpleSpriteAnimator.randomStart=true;
        // A static highlight leaves the sprite showing without playing the default animation.
        if(!staticHighlight)
        {
            simpleSpriteAnimator.PlayDefaultAnim();
        }
    }
}
