// Stand-in for Epic Online Services and the PlayEveryWare EOS plugin (namespaces
// PlayEveryWare.EpicOnlineServices and Epic.OnlineServices.Achievements), not available here. src only
// declares an empty manager implementing the plugin's two interfaces (src/EpicAchievementManager.cs)
// and imports the namespaces; nothing calls into Epic.
namespace PlayEveryWare.EpicOnlineServices
{
    /// <summary>Marks a sub-manager of the EOS manager.</summary>
    public interface IEOSSubManager
    {
    }

    /// <summary>
    /// A sub-manager told about Connect logins. Holds no member: src/EpicAchievementManager.cs
    /// implements it with an empty body and nothing here logs in.
    /// </summary>
    public interface IEOSOnConnectLogin
    {
    }
}

namespace Epic.OnlineServices.Achievements
{
    internal static class AchievementsStandIn
    {
    }
}
