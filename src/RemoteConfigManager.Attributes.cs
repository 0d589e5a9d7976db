/// <summary>
/// The attributes sent with a remote config fetch. The game sends none.
/// </summary>
public partial class RemoteConfigManager
{
    public struct userAttributes
    {
    }

    public struct appAttributes
    {
    }
}
