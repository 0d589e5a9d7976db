/*
 * Switches between Cinemachine virtual cameras by giving the active camera a high priority and
 * disabling the others. A shared stack of entered handlers means that leaving a camera goes back
 * to the one entered before it. Enter pushes this handler and Exit pops the top handler, and both
 * go through goFromTo. goFromTo sets the blend on the first brain, swaps priorities, fires the
 * exit and enter events and switches room covers. Fallback cameras stay enabled at half priority
 * and never join the stack.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using DV.Events;
using System;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;

public class VirtualCameraHandler : MonoBehaviour
{
    [Header("Initialization")]
    public CinemachineVirtualCameraBase vCamera;
    public bool FallBackCamera;

    public static CinemachineBlendDefinition defaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0);
    static Stack<VirtualCameraHandler> cameraHistory = new Stack<VirtualCameraHandler>();

    /// <summary>
    /// Active cameras get 100, fallback cameras 50 and inactive ones -1, so an entered camera
    /// always outranks a fallback.
    /// </summary>
    static int enabledCameraPriority = 100, disabledCameraPriority = -1;

    static VirtualCameraHandler currentCamera
    {
        get
        {
            VirtualCameraHandler temp = null;

            // In Unity a handler whose object was destroyed compares equal to null, so such
            // entries are dropped from the top before peeking. The result is null once the stack
            // is empty.
            while (cameraHistory.Count > 0 && cameraHistory.Peek() == null)
                cameraHistory.Pop();

            if (cameraHistory.Count > 0)
                temp = cameraHistory.Peek();

            return temp;
        }
    }

    [Header("Target Search Queue")]
    public Transform SimpleTransformTarget;
    public CinemachineTargetGroup TargetGroup;
    public List<CinemachineTargetGroupRuntimeSet> TargetGroupSets;
    public List<CharacterActorRuntimeSet> ActorSets;

    [Header("Blending In/Out")]
    [CinemachineBlendDefinitionProperty]
    public CinemachineBlendDefinition blendIn = defaultBlend;
    public bool customBlendIn;
    [CinemachineBlendDefinitionProperty]
    public CinemachineBlendDefinition blendOut = defaultBlend;
    public bool customBlendOut;

    [Header("Events")]
    public VoidGameEvent EnterCameraEvent;

    public UnityEngine.Events.UnityEvent OnCameraEnter;
    public Action<VirtualCameraHandler, VirtualCameraHandler> onCameraEnter;

    public UnityEngine.Events.UnityEvent OnCameraExit;
    public Action<VirtualCameraHandler, VirtualCameraHandler> onCameraExit;

    public RoomCover ControlsCover;

    private void Awake()
    {
        if (vCamera == null)
        {
            vCamera = GetComponent<CinemachineVirtualCamera>();

            if (vCamera == null)
            {
                vCamera = GetComponentInChildren<CinemachineVirtualCamera>();
            }
        }

        // A fallback camera starts enabled at priority 50, and any other camera starts disabled
        // until it is entered.
        vCamera.Priority = FallBackCamera ? enabledCameraPriority / 2 : disabledCameraPriority;
        vCamera.enabled = FallBackCamera;

        EnterCameraEvent?.AddListener(this, (ctx, v) => { Enter();  return false; });
    }

    private void Start()
    {
        UpdateCameraFollowTarget();
    }

    public void ClearSimpleTransfomrTarget()
    {
        SimpleTransformTarget = null;
        UpdateCameraFollowTarget();
    }

    public void UpdateCameraFollowTarget() 
    {
        if(vCamera == null)
            return;

        Transform target = null;

        // Sources are tried in order: the simple transform, the target group, the first non-empty
        // group set, then the first non-empty actor set. Follow is left null if none of them gives
        // a target.
        if (SimpleTransformTarget != null)
        {
            target = SimpleTransformTarget;
        }

        vCamera.Follow = target;
        if (target != null)
            return;

        if (TargetGroup != null)
        {
            target = TargetGroup.transform;
        }

        vCamera.Follow = target;
        if (target != null)
            return;

        target = getOneFrom(TargetGroupSets);

        vCamera.Follow = target;
        if (target != null)
            return;

        target = getOneFrom(ActorSets);
        vCamera.Follow = target;
    }

    #region Static Handling
    /// <summary>
    /// Pops whichever handler is on top of the stack, which need not be this one, using this
    /// handler's blend-out setting.
    /// </summary>
    public void Exit()
    {
        if (FallBackCamera)
        {
            Debug.LogWarning("Can not exit a fallback camera type. You should call enter con the camera you want to go to");
            return;
        }

        ExitCurrentCameraWithBlend(customBlendOut ? blendOut : defaultBlend);
    }

    public void Enter()
    {
        EnterWithBlend(customBlendIn ? blendIn : defaultBlend);
    }

    public static void ExitAll()
    {
        // Only the top camera is switched off and has its events fired; the other entries are then
        // thrown away with no events.
        goFromTo(currentCamera, null, defaultBlend);
        cameraHistory.Clear();
    }

    public static void ExitCurrentCamera()
    {
        currentCamera?.Exit();
    }

    public static void ExitCurrentCameraWithBlend(CinemachineBlendDefinition blend)
    {
        VirtualCameraHandler fromGO = currentCamera;

        if (fromGO == null)
            return;

        // The top is removed first, so currentCamera returns the camera beneath it, which becomes
        // the destination.
        cameraHistory.Pop();
        VirtualCameraHandler toGO = currentCamera;

        goFromTo(fromGO, toGO, blend);
    }

    public void EnterWithBlend(CinemachineBlendDefinition blend)
    {
        if (FallBackCamera)
        {
            Debug.LogWarning("Can not enter a fallback camera type. You should call exitAll()");
            return;
        }

        VirtualCameraHandler goFrom = currentCamera;
        VirtualCameraHandler goTo = this;

        // Entering a camera that is already on top, even through another handler that shares it,
        // changes nothing and pushes nothing.
        if(goFrom != null && goFrom.vCamera == goTo.vCamera)
            return;

        goFromTo(goFrom, goTo, blend);

        if (goTo != null)
        {
            cameraHistory.Push(goTo);
        }
    }

    static void printHistory()
    {
        string s = "History:\n";

        foreach (VirtualCameraHandler vch in cameraHistory)
        {
            if(vch == null) continue;

            s += "-> " + vch.gameObject.name + "\n";
        }

        Debug.Log(s);
    }

    static void goFromTo(VirtualCameraHandler goFrom, VirtualCameraHandler goTo, CinemachineBlendDefinition blend)
    {
        // With no Cinemachine brain present, nothing changes: no priorities, events or covers.
        if (CinemachineCore.Instance.BrainCount == 0)
            return;

        // The blend is set on the brain before the priorities change, so this switch uses it.
        CinemachineCore.Instance.GetActiveBrain(0).m_DefaultBlend = blend;

        if (goFrom != null)
        {
            goFrom.vCamera.Priority = disabledCameraPriority;
            goFrom.vCamera.enabled = false;

            goFrom.OnCameraExit.Invoke();
            goFrom.onCameraExit?.Invoke(goFrom, goTo);

            if (goFrom.ControlsCover != null)
            {
                // A cover shared by both cameras is left alone, so moving between cameras of the
                // same room does not exit and re-enter it.
                if (goTo == null || goTo.ControlsCover != goFrom.ControlsCover) 
                {
                    goFrom.ControlsCover.ExitRoom(0);
                }
            }
        }

        if (goTo != null)
        {
            goTo.vCamera.Priority = enabledCameraPriority;
            goTo.vCamera.enabled = true;

            goTo.OnCameraEnter.Invoke();
            goTo.onCameraEnter?.Invoke(goFrom, goTo);

            if (goTo.ControlsCover != null)
            {
                if (goFrom == null || goFrom.ControlsCover != goTo.ControlsCover)
                {
                    goTo.ControlsCover.EnterRoom(0);
                }
            }
        }
    }
    #endregion

    #region Helpers
    Transform getOneFrom(List<CinemachineTargetGroupRuntimeSet> groupSets)
    {
        Transform target = null;

        for (int i = 0; i < groupSets.Count; i++)
        {
            // The first non-null pick from any set wins, and empty sets are skipped without
            // calling getOne.
            if (groupSets[i].items.Count > 0)
            {
                CinemachineTargetGroup temp = groupSets[i].getOne();

                if (temp != null)
                {
                    target = temp.transform;
                    break;
                }
            }
        }

        return target;
    }

    Transform getOneFrom(List<CharacterActorRuntimeSet> actorSets)
    {
        Transform target = null;

        for (int i = 0; i < actorSets.Count; i++)
        {
            if (actorSets[i].items.Count > 0)
            {
                CharacterActor temp = actorSets[i].getOne();

                if (temp != null)
                {
                    target = temp.transform;
                    break;
                }
            }
        }

        return target;
    }
    #endregion
}
