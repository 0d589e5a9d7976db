/*
 * Pulls the camera toward this object by keeping its target in a Cinemachine target group. The
 * target's weight comes from the CameraModifier distance falloff around the player actor. When
 * both a group and an actor exist, each Update refreshes the target's entry in the group or adds
 * it if missing, and disabling removes it again.
 */
using System;
using Cinemachine;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class CameraMagnet : CameraModifier
{

[Range(0, 100)] public float targetSize = 2f;
    [Header("Target")]
    public Transform target = null;
    public CinemachineTargetGroupRuntimeSet TargetGroupSet;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Without an assigned target, the object's own transform is used.
        if (target == null)
            target = transform;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        TargetGroupSet.getOne()?.RemoveMember(target);

    }

    void Update()
    {
        CinemachineTargetGroup group = TargetGroupSet.getOne();
        CharacterActor actor = ActorReferenceSet.getOne();
        if (group == null || actor == null)
            return;
        var targets = group.m_Targets;
        for (int i = 0; i < targets.Length; i++)
        {
            CinemachineTargetGroup.Target t = targets[i];
            if (t.target == target)
            {
                t.radius = targetSize;
                t.weight = getWeight(actor.transform.position);
                // Target is a struct, so the edited copy must be written back into the array or
                // the change is lost.
                targets[i] = t;
                return;
            }
        }
        group.AddMember(target, getWeight(actor.transform.position), targetSize);
    }

    private void OnValidate()
    {
        transition = Mathf.Max(1f, transition);
    }
}
