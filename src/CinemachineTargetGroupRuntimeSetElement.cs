/*
 * Component, added under Runtime Sets, that ties a CinemachineTargetGroup to a
 * CinemachineTargetGroupRuntimeSet asset.
 */
using Cinemachine;
using DV.Sets;
using UnityEngine;

[AddComponentMenu("Runtime Sets/CinemachineTargetGroup Set Member")]
public class CinemachineTargetGroupRuntimeSetElement : RuntimeSetMember<CinemachineTargetGroup,CinemachineTargetGroupRuntimeSet>
{
}
