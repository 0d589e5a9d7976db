/*
 * Declares a class with no members that implements both EOS manager interfaces.
 */
using UnityEngine;
using PlayEveryWare.EpicOnlineServices;
using Epic.OnlineServices.Achievements;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class EpicAchievementManager : IEOSSubManager, IEOSOnConnectLogin
{
}
