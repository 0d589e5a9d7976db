/*
 * Fades every listed CanvasGroup to fully visible or fully transparent over 0.3 seconds, in
 * response to two void game events registered in Awake.
 */
using DG.Tweening;
using DV.Events;
using System.Collections.Generic;
using UnityEngine;

public class CanvasGroupControl : MonoBehaviour
{
    public VoidGameEvent ShowCanvas;
    public VoidGameEvent HideCanvas;
    public List<CanvasGroup> canvas;
    void Awake()
    {
        ShowCanvas.AddListener(gameObject, onShowEvent);
        HideCanvas.AddListener(gameObject, onHideEvent);
    }

    private bool onShowEvent(Context ctx, Void v)
    {
        for (int i = 0; i < canvas.Count; i++)
        {
            // Killing any running tween first keeps a quick show-then-hide from leaving two fades
            // fighting over alpha.
            canvas[i].DOKill();
            canvas[i].DOFade(1, 0.3f);
        }

        return false;
    }

    private bool onHideEvent(Context ctx, Void v)
    {
        for (int i = 0; i < canvas.Count; i++)
        {
            canvas[i].DOKill();
            canvas[i].DOFade(0, 0.3f);
        }

        return false;
    }
}
