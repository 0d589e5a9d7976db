/*
 * Timeline marker asking PlayerControlRouter to disable or enable player control, optionally with
 * black bands; that router ignores None and inactive markers.
 */
using System;
using System.ComponentModel;
using DV.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
[DisplayName("Player Control Signal")]
[CustomStyle("PlayerControl")]
public class PlayerControlMarker : Marker, INotification
{
    public Control PlayerControl;
    public enum Control
    {
        Disable,
        Enable,
        None
    }
        
    public PropertyName id { get {return new PropertyName(); }}
        
    public bool BlackBands = true;
    public bool active = true;
}
