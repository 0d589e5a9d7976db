/*
 * Timeline marker carrying one TrackOrder for music and one for ambience, which TrackOrderRouter
 * raises as events while active is set.
 */
using System;
using System.ComponentModel;
using DV.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
[DisplayName("Track Order Signal")]
public class TrackOrderMarker : Marker, INotification
{
    public TrackOrder musicTrackOrder;
    public TrackOrder ambientTrackOrder;
    public PropertyName id { get {return new PropertyName(); }}
    public bool active = true;
}
