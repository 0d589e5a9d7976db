using Rewired;
using static SettingsMenu;
using UnityEngine;

/// <summary>
/// Vibrates every joystick of the main player that supports it, if the vibration setting is on.
/// </summary>
public class RumbleManager : MonoBehaviour
{
    public float motorLevel = 1;
    public float duration = 0.2f;

    Player player;
    protected void OnEnable()
    {
        // The player is only looked up when Rewired is ready at enable time; otherwise Rumble does
        // nothing until the next enable.
        if (ReInput.isReady)
        {
            player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
        }
    }

    public void Rumble()
    {
        if (player == null)
            return;
        
        if (!SettingsManager.Vibration)
            return;
        
        foreach (Joystick joystick in player.controllers.Joysticks)
        {
            // Performing vibration (for xbox controllers) using Rewired to avoid having to implement platform specific code. (using windows.gaming.input)
            if (!joystick.supportsVibration)
                continue;
            
            // Only the second motor runs here.
            joystick.SetVibration(0f, motorLevel, 0f, duration);
        }
    }
}
