/*
 * A serializable bundle of sound playback settings, used as the payload of PlaySoundGameEvent.
 */
using System;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

[System.Serializable]
public class PlaySound
{

    public AudioClip sound;
    public bool OnAudioListener = false;
    public Transform position;
    public bool follow = false;
    public bool randomizePitch = false;
    public bool loop = false;
    private object loopHandleObject;
    private bool InitializedHandle;
    /// <summary>
    /// Created on first read and then reused, giving each instance one stable object. The backing
    /// fields are private, so Unity does not serialize them.
    /// </summary>
    public object loopHandle {
        get {
            if (!InitializedHandle) {
                loopHandleObject = new object();
                InitializedHandle = true;
            }
            return loopHandleObject;

        }
    }

    [Range(0,1)]
    public float volume=1;

    /// <summary>
    /// Shown in the inspector only when randomizePitch is on. AllowNesting lets that attribute work
    /// inside this nested serializable class.
    /// </summary>
    [NaughtyAttributes.ShowIf("randomizePitch")]
    [NaughtyAttributes.AllowNesting]
    [Range(0,1)]
    public float pitchRange=0.2f;







}
