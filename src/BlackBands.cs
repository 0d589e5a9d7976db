/*
 * Slides a top and bottom letterbox band between a rest position at anchored zero and stored
 * visible positions, driven by two game events or by direct calls, and fades a list of canvas
 * groups the opposite way. Each of Show, Hide and ToggleInstant does nothing while the build
 * manager's trailer mode is on.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DV.Events;
using DV.Utils;


public class BlackBands : MonoBehaviour
{
    public Vector2 topVisiblePos;
    public Vector2 bottomVisiblePos;
    public float time = 1;
    public Image top;
    public Image bottom;
    public List<CanvasGroup> hideWithBands;
    public VoidGameEvent ShowBlackBands;
    public VoidGameEvent HideBlackBands;

    /// <summary>
    /// Editor context-menu action that records the bands' current placement as their visible
    /// positions.
    /// </summary>
    [ContextMenu("Set Current Positions")]
    public void SetCurrentAsVisible()
    {
        topVisiblePos = top.rectTransform.anchoredPosition;
        bottomVisiblePos = bottom.rectTransform.anchoredPosition;
    }

    private void Awake()
    {
        // Bands start at anchored zero, which ToggleInstant treats as the hidden state.
        top.rectTransform.anchoredPosition = Vector2.zero;
        bottom.rectTransform.anchoredPosition = Vector2.zero;
        ShowBlackBands.AddListener(this.gameObject, onShowEvent);
        HideBlackBands.AddListener(this.gameObject, onHideEvent);
    }

    private bool onShowEvent(DV.Events.Context ctx, DV.Events.Void v)
    {
        Show();
        return false;
    }

    private bool onHideEvent(DV.Events.Context ctx, DV.Events.Void v)
    {
        Hide();
        return false;
    }

    public void Show()
    {
        if (SingletonScriptableObject<BuildGameManager>.Instance.TrailerMode) return;
        // Killing running tweens first lets a show interrupt a half-finished hide without two
        // tweens driving the same position.
        top.rectTransform.DOKill();
        bottom.rectTransform.DOKill();
        top.rectTransform.DOAnchorPos(topVisiblePos, time);
        bottom.rectTransform.DOAnchorPos(bottomVisiblePos, time);
        for (int i = 0; i < hideWithBands.Count; i++)
        {
            hideWithBands[i].DOKill();
            // The groups fade out over a fixed 0.35 seconds, whatever time is set to.
            hideWithBands[i].DOFade(0,0.35f);
        }
    }
    public void ToggleInstant()
    {
        if (SingletonScriptableObject<BuildGameManager>.Instance.TrailerMode) return;
        // Only the top band is checked: at zero both bands snap visible, otherwise both snap back
        // to zero.
        if(top.rectTransform.anchoredPosition == Vector2.zero)
        {
            top.rectTransform.anchoredPosition = topVisiblePos;
        bottom.rectTransform.anchoredPosition = bottomVisiblePos;
            for (int i = 0; i < hideWithBands.Count; i++)
            {
                hideWithBands[i].DOKill();
                hideWithBands[i].alpha = 0;
            }
        }
        else
        {
            top.rectTransform.DOKill();
            bottom.rectTransform.DOKill();
            top.rectTransform.anchoredPosition = Vector2.zero;
            bottom.rectTransform.anchoredPosition = Vector2.zero;
            for (int i = 0; i < hideWithBands.Count; i++)
            {
                hideWithBands[i].DOKill();
                hideWithBands[i].alpha = 1;
            }
        }

        
    }
    public void Hide()
    {
        if (SingletonScriptableObject<BuildGameManager>.Instance.TrailerMode) return;
        top.rectTransform.DOKill();
        bottom.rectTransform.DOKill();
        // Only Y is tweened back to zero, so any X offset in the visible positions remains.
        top.rectTransform.DOAnchorPosY(0, time);
        bottom.rectTransform.DOAnchorPosY(0, time);
        for (int i = 0; i < hideWithBands.Count; i++)
        {
            hideWithBands[i].DOKill();
            // The groups wait two thirds of time, then fade in over the last third; with time 1
            // they start at 0.6666 s and reach alpha 1 at about 1 s, as the bands arrive.
            hideWithBands[i].DOFade(1, time*0.3333f).SetDelay(time*0.6666f);
        }
    }

}
