/*
 * Shifts the active Cinemachine virtual camera by extensionOffset, scaled by this modifier's
 * distance weight, by writing into that camera's CinemachineCameraOffset component. The component
 * is looked up once per camera and cached. Disabling zeroes every cached offset.
 */
using System.Collections.Generic;
using Cinemachine;
using DV.Utils;
using UnityEngine;

public class CameraMover : CameraModifier
{
    CinemachineBrain brain;

    [Header("Movement")]
    public Vector3 extensionOffset;
    Dictionary<ICinemachineCamera, CinemachineCameraOffset> cameraCache = new Dictionary<ICinemachineCamera, CinemachineCameraOffset>();



    private void Start()
    {
        // Only the brain at index 0 is used, and it is fetched once.
        brain = CinemachineCore.Instance.GetActiveBrain(0);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        foreach (var cachedOffset in cameraCache.Values)
        {
            if (cachedOffset != null)
                cachedOffset.m_Offset = Vector3.zero;
        }
    }

    void Update()
    {
        var actor = ActorReferenceSet.getOne();
        var activeCamera = brain.ActiveVirtualCamera;
        if (actor == null || activeCamera == null)
            return;
        
        // Cameras tagged SkipCameraMover keep whatever offset they already have.
        if (IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(brain.ActiveVirtualCamera.VirtualCameraGameObject, out var tag) && tag.taggedWith(CustomTags.SkipCameraMover))
            return;
        
        if (!cameraCache.TryGetValue(activeCamera, out var offset))
        {
            offset = activeCamera.VirtualCameraGameObject.GetComponent<CinemachineCameraOffset>();
            // A missing component is cached as null too, so the lookup is not repeated for that
            // camera.
            cameraCache[activeCamera] = offset;
        }

        if (offset != null)
        {
            float weight = getWeight(actor.transform.position);
            offset.m_Offset = weight * (extensionOffset);
        }
    }
}
