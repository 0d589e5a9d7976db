/*
 * Plays clips requested through playSoundEvent on AudioSources taken from a prefab pool, and stops
 * looping ones on stopLoopSoundEvent. One-shot players are passed to the pool's Claim with a delay
 * of the clip length plus 0.1 seconds. Looping players are kept in activeLoops under the payload's
 * loopHandle until a stop event for that handle, or a scene load, passes them to Claim. Each
 * player is placed at the audio listener, at an explicit transform or at the sender, with z set to
 * 0, and it can follow that transform through a ParentConstraint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using DV.Utils;
using DV.Events;

using Random = UnityEngine.Random;

public class SoundEffectListener : MonoBehaviour
{
    public PrefabPoolReference SoundSourcePool;
    public PlaySoundGameEvent playSoundEvent;
    public PlaySoundGameEvent stopLoopSoundEvent;
    public AudioMixerGroup mixer;

    /// <summary>
    /// This dictionary is keyed by loopHandle and holds at most one playing loop per handle.
    /// </summary>
    Dictionary<object, GameObject> activeLoops;

    PrefabPool soundPlayerPool;

    void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // This guard covers a scene load that arrives before Awake has created the dictionary.
        if (activeLoops == null)
            return;

        foreach (var gameObj in activeLoops)
        {
            soundPlayerPool.Claim(gameObj.Value);
        }
        activeLoops.Clear();
    }

    void Awake()
    {
        activeLoops = new Dictionary<object, GameObject>();
    }

    void Start()
    {
        soundPlayerPool = SoundSourcePool.getPrefabPool();

        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

        playSoundEvent.AddListener(gameObject, OnPlaySound);
        stopLoopSoundEvent.AddListener(gameObject, OnStopLoopSound);
    }

    bool OnStopLoopSound(Context ctx, PlaySound payload)
    {
        // A stop request for an unknown handle does nothing.
        if (activeLoops.TryGetValue(payload.loopHandle, out var gameObj))
        {
            soundPlayerPool.Claim(gameObj);
            activeLoops.Remove(payload.loopHandle);
        }

        return false;//stop bubbling
    }

    bool OnPlaySound(Context ctx, PlaySound payload)
    {
        // This check also drops requests that arrive before Start has fetched the pool.
        if (payload.sound == null || soundPlayerPool == null)
            return false;//stop bubbling

        // A second loop request for a handle that is already playing is ignored, so loops never
        // stack.
        if (payload.loop && activeLoops.ContainsKey(payload.loopHandle))
        {
            return false;
        }

        AudioSource soundPlayer = soundPlayerPool.GetPrefab<AudioSource>(true);

        Transform audioTransform;

        if (payload.OnAudioListener)
        {
            audioTransform = FollowCameraAudioListener.MainListener.transform;
        }
        else if (payload.position != null)
        {
            audioTransform = payload.position;
        }
        else
        {
            audioTransform = ctx.sender.transform;
        }

        //setup parent constraing
        var parentConstraint = soundPlayer.GetComponent<ParentConstraint>();

        // Pooled players keep the constraint source from their last use, so that source is removed
        // and the constraint switched off before reuse.
        if (parentConstraint.sourceCount > 0)
            parentConstraint.RemoveSource(0);
        parentConstraint.constraintActive = false;
        parentConstraint.enabled = false;

        var setPos = audioTransform.position;
        // z is forced to 0, whatever the depth of the source transform.
        setPos.z = 0;
        soundPlayer.transform.position = setPos;

        // Sounds played on the audio listener always follow it, even when follow is false.
        if (payload.follow || payload.OnAudioListener)
        {
            ConstraintSource constraintSource = new ConstraintSource();
            constraintSource.sourceTransform = audioTransform;
            constraintSource.weight = 1;
            parentConstraint.AddSource(constraintSource);
            parentConstraint.enabled = true;
            parentConstraint.constraintActive = true;
        }

        soundPlayer.clip = payload.sound;
        soundPlayer.outputAudioMixerGroup = mixer;
        // Example: a pitchRange of 0.1 gives a pitch between 0.9 and 1.1.
        soundPlayer.pitch = payload.randomizePitch ? Random.Range(1f - payload.pitchRange, 1f + payload.pitchRange) : 1;
        soundPlayer.loop = payload.loop;
        soundPlayer.volume = payload.volume;
        soundPlayer.Play();

        if (soundPlayer.loop)
        {
            activeLoops[payload.loopHandle] = soundPlayer.gameObject;
        }
        else
        {
            // The player goes back to the pool 0.1 s after the clip's length.
            soundPlayerPool.Claim(soundPlayer.gameObject, payload.sound.length + 0.1f);
        }

        return false;//stop bubbling
    }
}
