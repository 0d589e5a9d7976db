/*
 * Timeline marker that carries the title of a Dialogue System conversation to start, plus the
 * controlDirector, active and once flags. Its id returns a fresh default PropertyName each time.
 */
using System;
using System.ComponentModel;
using System.Timers;
using DV.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

[Serializable]
[DisplayName("Dialogue Signal")]
public class DialogueMarker : Marker, INotification
{
    [Tooltip("The conversation to start."), ConversationPopup]
    public string conversation;
    public PropertyName id { get {return new PropertyName(); }}
        
    public bool controlDirector = true;
    public bool active = true;

    public bool once = true;
}
