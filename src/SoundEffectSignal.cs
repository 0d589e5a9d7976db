/*
 * Timeline marker that delivers a sound effect name and an active flag as a notification.
 */
using UnityEngine;
using UnityEngine.Timeline;
using System.ComponentModel;
using UnityEngine.Playables;

[System.Serializable]
[DisplayName("Sound Effect Signal")]
public class SoundEffectSignal : Marker, INotification
{
    public bool active = true;

    public string soundEffect;
    public PropertyName id
    {
        // Returns a new default PropertyName on every read.
        get    {  return new PropertyName();  }
    }
}
