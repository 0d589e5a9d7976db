using UnityEngine;
using PlayEveryWare.EpicOnlineServices;
using DV.Localization;

/// <summary>
/// Holds no members of its own.
/// </summary>
public class EpicStoreIntegration : MonoBehaviour
{
}
