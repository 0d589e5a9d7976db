/// <summary>
/// Payload of TimerChangeGameEvent: a change to the player's life timer.
/// </summary>
[System.Serializable]
public class TimerChange
{
    public enum Action
    {
        /// <summary>Adds time seconds.</summary>
        Add,
        /// <summary>Adds time seconds after delay seconds.</summary>
        AddDelayed,
        /// <summary>Removes time seconds.</summary>
        Remove,
        /// <summary>Sets the timer to time seconds.</summary>
        Set,
        /// <summary>Starts the timer.</summary>
        Enable,
        /// <summary>Stops the timer.</summary>
        Disable
    }

    public Action action;

    /// <summary>
    /// Seconds to add, remove or set.
    /// </summary>
    public float time;

    /// <summary>
    /// Seconds before an AddDelayed change applies.
    /// </summary>
    public float delay;
}
