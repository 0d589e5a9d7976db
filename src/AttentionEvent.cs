/*
 * Runs a scripted attention sequence as a coroutine. It takes control from the player, optionally
 * shows black bands, blends to this object's virtual camera, and holds there for timeInAttention.
 * It then blends back and returns control, raising UnityEvents at the start, on arrival, at the
 * end and when the camera return completes. While the sequence runs, the linked room cover is told
 * to skip its fades.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DV.Events;
using UnityEngine;
using UnityEngine.Events;
public class AttentionEvent : MonoBehaviour
{
    public VoidGameEvent EnablePlayerControl;
    public VoidGameEvent DisablePlayerControl;
    public bool ControlBlackBands = true;
    public VoidGameEvent ShowBlackBands;
    public VoidGameEvent HideBlackBands;

    public VirtualCameraHandler CameraHandler;

    [CinemachineBlendDefinitionProperty]
    public CinemachineBlendDefinition blendIn = new(CinemachineBlendDefinition.Style.EaseInOut, 2f);

    [CinemachineBlendDefinitionProperty]
    public CinemachineBlendDefinition blendOut = new(CinemachineBlendDefinition.Style.EaseInOut, 2f);
    public float timeInAttention = 5;

    [NaughtyAttributes.Button]
    public void StartAttention()
    {
        // StartCoroutine cannot run on an inactive object, so the request is ignored in that case.
        if (!gameObject.activeInHierarchy)
            return;

        StartCoroutine(StartAttentionCoroutine());
    }
    public IEnumerator StartAttentionCoroutine()
    {
        // Fades on the linked room cover are suppressed for the whole sequence and restored just
        // before the final wait.
        if (KeepCover != null)
            KeepCover.SkipFades = true;

        OnAttentionStart.Invoke();

        DisableControl();
        CameraHandler.EnterWithBlend(blendIn);

        yield return new WaitForSeconds(blendIn.BlendTime);
        OnCameraReached.Invoke();

        yield return new WaitForSeconds(timeInAttention);

        VirtualCameraHandler.ExitCurrentCameraWithBlend(blendOut);

        // Control comes back 0.75 s before the blend-out ends. With the default 2 s blend it waits
        // 1.25 s, enables control, and then waits 0.75 s more, so OnAttentionCameraReturnEnd fires
        // at about the end of the blend. Blends of 0.75 s or less give control back immediately.
        var time = blendOut.BlendTime - .75f;
        if (time > 0)
            yield return new WaitForSeconds(time);

        EnableControl();

        OnAttentionEnd.Invoke();

        if (KeepCover != null)
            KeepCover.SkipFades = false;

        yield return new WaitForSeconds(.75f);
        OnAttentionCameraReturnEnd.Invoke();
    }

    private void EnableControl()
    {
        EnablePlayerControl.Raise(this);

        if (ControlBlackBands)
            HideBlackBands.Raise(this);
    }
    private void DisableControl()
    {
        DisablePlayerControl.Raise(this);

        if (ControlBlackBands)
            ShowBlackBands.Raise(this);
    }

    public UnityEvent OnAttentionStart;
    public UnityEvent OnCameraReached;
    public UnityEvent OnAttentionEnd;
    public UnityEvent OnAttentionCameraReturnEnd;

    [NaughtyAttributes.ShowAssetPreview]
    public RoomCover KeepCover;
}
