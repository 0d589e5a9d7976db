/// <summary>
/// The reachability check RemoteConfigManager makes before starting Unity's services (the Remote
/// Config package's Utilities, which is not here). There is no network here, so it answers false
/// without reaching out: the manager then skips service initialisation and sign-in, and fetches
/// the config as it does offline.
/// </summary>
public static class Utilities
{
    public static bool CheckForInternetConnection()
    {
        return false;
    }
}
