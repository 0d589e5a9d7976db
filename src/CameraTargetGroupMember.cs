/*
 * Adds configured objects, and every object in configured runtime sets, to a Cinemachine target
 * group, using the group field directly or asking TargetGroupSet when that field is unassigned.
 * Membership is refreshed in Start, whenever one of the listed void events fires, and on each
 * re-enable. Disabling re-adds the same members with weight zero, so they stay listed but no
 * longer pull the camera. A non-zero refresh also prunes targets that are destroyed or inactive.
 */
using System;
using System.Collections.Generic;
using DV.Events;
using DV.Sets;
using Cinemachine;
using UnityEngine;
using Void = DV.Events.Void;

public class CameraTargetGroupMember : MonoBehaviour
{
    [Serializable]
    public struct GameObjectMember
    {
        public GameObject member;

        [Range(0, 100)]
        public float targetSize;

        [Range(0, 10)]
        public float weight;
    }

    [Serializable]
    public struct GameObjectSetMember
    {
        public GameObjectRuntimeSet members;

        [Range(0, 100)]
        public float targetSize;

        [Range(0, 10)]
        public float weight;
    }
    public List<GameObjectMember> gameObjectsToInclude;
    public List<GameObjectSetMember> gameObjectsSetsToInclude;

    public List<VoidGameEvent> updateMembersOn;
    public CinemachineTargetGroup TargetGroup;
    public CinemachineTargetGroupRuntimeSet TargetGroupSet;

    private bool initialized;
    private void Awake()
    {
        for (int i = 0; i < updateMembersOn.Count; i++)
        {
            updateMembersOn[i].AddListener(this.gameObject, onUpdateMember);
        }
    }

    private bool onUpdateMember(Context ctx, Void v)
    {
        UpdateMemebers(1);
        return false;
    }

    private void Start()
    {
        initialized = true;
        UpdateMemebers(1);
    }

    /// <summary>
    /// The inspector reference wins, and TargetGroupSet is consulted only when it is null; a null
    /// result makes every update a no-op.
    /// </summary>
    CinemachineTargetGroup GetTargetGroup()
    {
        CinemachineTargetGroup tg = this.TargetGroup;
        if (tg == null)
        {
            if (TargetGroupSet != null)
                tg = TargetGroupSet.getOne();
        }

        return tg;
    }

    /// <summary>
    /// weight scales each configured weight: with a member weight of 2, a factor of 1 adds it at 2
    /// and a factor of 0 adds it at 0. Each member is removed before it is added, so repeated
    /// refreshes replace its settings instead of listing it twice.
    /// </summary>
    private void UpdateMemebers(float weight)
    {
        // Setting the flag here, not only in Start, lets OnEnable refresh after any earlier
        // update, including one triggered by an event.
        initialized = true;

        var targetgroup = GetTargetGroup();

        if (targetgroup == null)
            return;

        for (int i = 0; i < gameObjectsToInclude.Count; i++)
        {
            var m = gameObjectsToInclude[i];
            if (targetgroup.FindMember(m.member.transform) >= 0)
            {
                targetgroup.RemoveMember(m.member.transform);
            }

            targetgroup.AddMember(m.member.transform, m.weight * weight, m.targetSize);
        }

        for (int i = 0; i < gameObjectsSetsToInclude.Count; i++)
        {
            var m = gameObjectsSetsToInclude[i];
            var set = m.members.items;
            foreach (var kvp in set)
            {
                if (targetgroup.FindMember(kvp.Value.transform) >= 0)
                {
                    targetgroup.RemoveMember(kvp.Value.transform);
                }

                targetgroup.AddMember(kvp.Value.transform, m.weight * weight, m.targetSize);
            }
        }

        // Pruning is skipped for the zero-weight pass run from OnDisable.
        if (weight == 0)
            return;

        for (int i = 0; i < targetgroup.m_Targets.Length; i++)
        {
            var t = targetgroup.m_Targets[i].target;

            if (t == null||!t.gameObject.activeInHierarchy)
            {
                targetgroup.RemoveMember(t);
                // Stepping back re-checks the same index, since the removal shifts the later
                // targets down one slot.
                i--;
            }
        }
    }

    /// <summary>
    /// Skipped before the first update so that Start performs the initial fill.
    /// </summary>
    private void OnEnable()
    {
        if (initialized)
            UpdateMemebers(1);
    }

    private void OnDisable()
    {
        UpdateMemebers(0);
    }
}
