/*
 * Receives timeline notifications and turns active PlayerControlMarker signals into game events.
 * Disable raises DisablePlayerControl and, when BlackBands is set, ShowBlackBands. Enable raises
 * EnablePlayerControl and then HideBlackBands. Other notification types and the None value do
 * nothing.
 */
using UnityEngine;
using DV.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine.Playables;

public class PlayerControlRouter : MonoBehaviour, INotificationReceiver
{
    public VoidGameEvent EnablePlayerControl;
    public VoidGameEvent DisablePlayerControl;
    public VoidGameEvent ShowBlackBands, HideBlackBands;

    public void OnNotify(Playable origin, INotification notification, System.Object context)
    {
        if (notification is PlayerControlMarker)
        {
            PlayerControlMarker marker = notification as PlayerControlMarker;
            // A marker with active turned off is ignored entirely.
            if (marker != null && marker.active)
                switch (marker.PlayerControl)
                {
                    case PlayerControlMarker.Control.Disable:
                        DisableControl(marker.BlackBands);
                        break;
                    case PlayerControlMarker.Control.Enable:
                        EnableControl(marker.BlackBands);
                        break;
                        
                }
        }
    }

    public void EnableControl(bool blackBands)
    {
        EnablePlayerControl.Raise(this);
        if (blackBands)
            HideBlackBands.Raise(this);
    }
    public void DisableControl(bool blackBands)
    {
        DisablePlayerControl.Raise(this);
        if (blackBands)
            ShowBlackBands.Raise(this);
    }
}
