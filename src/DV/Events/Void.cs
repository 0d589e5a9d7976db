namespace DV.Events
{
    /// <summary>
    /// The empty payload of events that carry nothing (VoidGameEvent).
    /// </summary>
    [System.Serializable]
    public struct Void
    {
    }
}
