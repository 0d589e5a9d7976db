/*
 * Unity asset type, created from the Create menu, specializing the generic runtime set for
 * CinemachineTargetGroup.
 */
using UnityEngine;
using DV.Sets;
using Cinemachine;

[CreateAssetMenu(fileName = "New CinemachineTargetGroup Set", menuName = "Runtime Set/CinemachineTargetGroup Set")]
public class CinemachineTargetGroupRuntimeSet : RuntimeSet<CinemachineTargetGroup>
{

}
