/*
 * Timeline marker that carries an FMOD event, an exposed anchor transform and an optional game
 * event to raise instead of playing it.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

[Serializable]
[DisplayName("FMOD/FMOD Event")]
public class FMODSignal : Marker, INotification
{
    public bool active = true;
    public FMODEvent FMODEvent;
    public ExposedReference<Transform> Anchor;


    public FMODGameEvent WrapEventIn;

    public PropertyName id { get { return new PropertyName(); } }
}
