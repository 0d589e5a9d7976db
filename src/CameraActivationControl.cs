/*
 * Switches a list of components on or off according to whether any VirtualCameraHandler under this
 * object, including inactive ones, is the live camera. Start reads Cinemachine's live state once
 * and passes the result to the AlsoControl list. After that, camera enter and exit events keep the
 * components in step. A blend between two of this object's own cameras changes nothing.
 */
using Cinemachine;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class CameraActivationControl : MonoBehaviour
{
    List<VirtualCameraHandler> Cameras;
    public List<Component> Components;
    public List<CameraActivationControl> AlsoControl;

    private void Awake()
    {
        Cameras = new List<VirtualCameraHandler>();
        // includeInactive true also collects cameras on disabled children.
        this.transform.GetComponentsInChildren(true, Cameras);
    }

    private void OnEnable()
    {
        for (int i = 0; i < Cameras.Count; i++)
        {
            Cameras[i].onCameraEnter += onEnter;
            Cameras[i].onCameraExit += onExit;
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < Cameras.Count; i++)
        {
            Cameras[i].onCameraEnter -= onEnter;
            Cameras[i].onCameraExit -= onExit;
        }
    }

    private void Start()
    {
        bool shouldBeEnabled = false;
        // The loop stops at the first live camera. With no cameras, the components start disabled.
        for (int i = 0; i < Cameras.Count; i++)
        {
            shouldBeEnabled = CinemachineCore.Instance.IsLive(Cameras[i].vCamera);
            if (shouldBeEnabled)
            {
                break;
            }
        }

        Components.SetEnableTo(shouldBeEnabled);

        // Linked controllers get the starting state only here. Later enter and exit events don't
        // reach them.
        for (int i = 0; i < AlsoControl.Count; i++)
        {
            AlsoControl[i].ForceEnabledTo(shouldBeEnabled);
        }
    }

    [NaughtyAttributes.Button("ForceEnabled", EButtonEnableMode.Playmode)]
    public void ForceEnabled()
    {
        ForceEnabledTo(true);
    }

    [NaughtyAttributes.Button("ForceDisabled", EButtonEnableMode.Playmode)]
    public void ForceDisabled()
    {
        ForceEnabledTo(false);
    }

    public void ForceEnabledTo(bool value)
    {
        if (value)
        {
            Components.EnableAll();
        }
        else
        {
            Components.DisableAll();
        }
    }

    public void onExit(VirtualCameraHandler from, VirtualCameraHandler to)
    {
        // Components are disabled only when the view leaves for a camera outside this group. Going
        // from one of its cameras to another keeps them on.
        if (!Cameras.Contains(to)) //if not enter camera - disable
        {
            Components.DisableAll();
        }
    }

    public void onEnter(VirtualCameraHandler from, VirtualCameraHandler to)
    {
        // Components are enabled only when the view arrives from a camera outside this group.
        if (!Cameras.Contains(from)) //if not exit camera - enable
        {
            Components.EnableAll();
        }
    }
}
