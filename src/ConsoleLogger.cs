using UnityEngine;

/// <summary>
/// this monobehaviour allows you to log a message to the console in a escape of the gamespace.
/// </summary>
public class ConsoleLogger : MonoBehaviour
{
    /// <summary>
    /// Put in front of every message; empty by default so messages print unchanged.
    /// </summary>
    public string prefix = "";

    /// <summary>
    /// This function logs a message to the Unity console, but doesn't change the game's state in any way unlike
    /// breakpoiting.
    /// </summary>
    public void Log(string message)
    {
        Debug.Log(prefix + message);
    }

    /// <summary>
    /// Logs a message to the unity console and immediately breakpoints within the game state.
    /// </summary>
    public void Break(string message)
    {
        Debug.Log(prefix + message);
        // Pauses the editor at the end of this frame after logging; outside the editor this only
        // logs.
        Debug.Break();
    }
}
