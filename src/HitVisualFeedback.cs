/*
 * Flashes a sprite with a colour overlay when it is hit. RunFeedback first runs each linked
 * feedback, then starts a coroutine that switches the sprite toolkit to the harmed profile. The
 * overlay is held fully opaque for 0.1 s, faded out over 0.1 s, and then the previous source is
 * restored. Each run bumps a counter, and an older run stops at its next check once a newer one
 * has begun.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.SpriteToolkit;
using DV.Utils;
using UnityEngine;
using NaughtyAttributes;

public class HitVisualFeedback : MonoBehaviour
{
    public SpriteToolkitReference ToolkitReference;
    public SpriteToolkitProfile HarmedProfile;

    private float timeAtOne = 0.1f;
    private float timeToFade = 0.1f;

    public List<HitVisualFeedback> AlsoRun;

    private bool started = false;
    
    /// <summary>
    /// If feedback already ran before Start, the profile it set is left in place.
    /// </summary>
    protected void Start()
    {
        if (!started && ToolkitReference != null)
        {
            ToolkitReference.ToolkitProfile = null;
        }

        started = true;
    }

    private int index;
    private ToolkitSource originalSource;
    
    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Playmode)]
    public void RunFeedback()
    {
        for (int i = 0; i < AlsoRun.Count; i++)
        {
            AlsoRun[i].RunFeedback();
        }
        
        StartCoroutine(FeedbackCoroutine());
    }

    private IEnumerator FeedbackCoroutine()
    {
        if (ToolkitReference == null)
            yield break;
        
        started = true;
        // currentIndex identifies this run; a later RunFeedback changes index and ends this one.
        index += 1;
        var currentIndex = index;
        // A hit during another's flash keeps the source saved before the first.
        if (ToolkitReference.ToolkitProfile != HarmedProfile) originalSource = ToolkitReference.Source;
        ToolkitReference.Source = ToolkitSource.Profile;
        ToolkitReference.ToolkitProfile = HarmedProfile;
        setContributionTo(1f);

        yield return new WaitForSeconds(timeAtOne);
        
        if(currentIndex != index) yield break;

        var spent = 0f;

        while (spent <= timeToFade)
        {
            yield return null;
            if(currentIndex != index) yield break;

            spent += Time.deltaTime;
            var fraction = spent / timeToFade;
            setContributionTo(EasingFunction.EaseInQuad(0, 1, 1-fraction));
        }
        
        // Only the run that was not superseded restores the source saved before the flash.
        ToolkitReference.ToolkitProfile = null;
        ToolkitReference.Source = originalSource;
    }

    /// <summary>
    /// Changes only the alpha of the overlay's first colour on the profile and assigns the overlay
    /// back.
    /// </summary>
    private void setContributionTo(float amount)
    {
        var prevOverlay = HarmedProfile.colorOverlay;
        prevOverlay.First = prevOverlay.First.withAlpha(amount);
        HarmedProfile.colorOverlay = prevOverlay;
    }
    
}
