/*
 * Plays FMOD sounds for a character from animation events, timeline signals and direct calls, with
 * each named effect saying what to do with its FMOD event. Looping or stoppable sounds are kept as
 * one EventInstance per event GUID in soundCache. This lets later Stop, SetParameters and Restart
 * actions reach the instance an earlier Play created. Update keeps following instances positioned
 * on their source, and disabling or destroying the component stops and releases everything cached.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Playables;
using GUID = FMOD.GUID;

public class CharacterSoundEffect : MonoBehaviour, INotificationReceiver
{
    [System.Serializable]
    public class CharacterSoundEffectParameters
    {
        public string reference;
        public FMODEvent FOMDEvent;
        public SoundAction action;
        public Transform soundPosition;
        public bool follow;
        public bool groundedOnly;
        /// <summary>
        /// Toggled at runtime by SetSkip and ResetSkip.
        /// </summary>
        public bool skip;
        public bool stopOtherPlayingEffects;

        [Range(0, 1)]
        public float Volume = 1;
    }

    /// <summary>
    /// PlayOneShot is fire and forget; the other play actions go through the cached instance.
    /// </summary>
    [System.Serializable]
    public enum SoundAction
    {
        PlayOneShot,
        Play,
        SetParameters,
        Stop,
        Restart,
        PlayOneShotStoppable
    }

    public AnimationGameEvent animationEvent;
    public CharacterActor actor;
    public Transform position;
    public List<CharacterSoundEffectParameters> Effects;
    public bool debug;
    public bool allowSkipSounds;
    
    private Dictionary<string, CharacterSoundEffectParameters> effectsPool;
    /// <summary>
    /// Keyed by GUID rather than by effect, so two effects using the same FMOD event share one
    /// instance.
    /// </summary>
    private Dictionary<GUID, EventInstance> soundCache;

    /// <summary>
    /// Only active SoundEffectSignal notifications play, looked up by name through PlayEffect.
    /// </summary>
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification is SoundEffectSignal sfxS && sfxS.active)
        {
            PlayEffect(sfxS.soundEffect);
        }
    }

    void Awake()
    {
        effectsPool = new Dictionary<string, CharacterSoundEffectParameters>();
        soundCache = new Dictionary<GUID, EventInstance>();

        for (int i = 0; i < Effects.Count; i++)
        {
            effectsPool[Effects[i].reference] = Effects[i];
        }

        if (animationEvent != null)
            animationEvent.AddListener(this.gameObject, OnAnimEvent);
    }

    /// <summary>
    /// These edit the shared parameter object; an unknown name throws KeyNotFoundException.
    /// </summary>
    public void SetSkip(string name)
    {
        effectsPool[name].skip = true;
    }

    public void SetVolume1(string name)
    {
        effectsPool[name].Volume = 1;
    }
    public void SetVolume0(string name)
    {
        effectsPool[name].Volume = 0;
    }

    public void ResetSkip(string name)
    {
        effectsPool[name].skip = false;
    }

    /// <summary>
    /// Unknown names, and calls made before Awake, are ignored.
    /// </summary>
    public void PlayEffect(string name)
    {
        if (effectsPool != null && effectsPool.ContainsKey(name))
        {
            PlayAnimEvent(effectsPool[name]);
        }
    }

    public void PlayEffect(int index)
    {
        PlayAnimEvent(Effects[index]);
    }

    private void Update()
    {
        EventInstance instance;
        for (var i = 0; i < Effects.Count; i++)
        {
            CharacterSoundEffectParameters p = Effects[i];
            // Only instances already cached are moved, because passing false never creates one.
            if (p.follow && GetInstance(p, false, out instance))
            {
                Transform transform = getSoundSource(p);
                if (transform != null)
                {
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
                }

                instance.setAttenuation();
            }
        }
    }

    /// <summary>
    /// Returns false while disabled or before Awake; a bad index or unknown name is logged and
    /// reports true.
    /// </summary>
    private bool OnAnimEvent(Context ctx, AnimationEvent e)
    {
        if (!enabled)
        {
            return false;
        }

        if (effectsPool == null)
        {
            return false;
        }

        CharacterSoundEffectParameters p;

        if (string.IsNullOrEmpty(e.stringParameter))
        {
            if(e.intParameter>=Effects.Count || e.intParameter<0)
            {
                Debug.Log("Wrong index "+e.intParameter+" for sound effect");
                return true;
            }
            p = Effects[e.intParameter];
        }
        else
        {
            if (!effectsPool.ContainsKey(e.stringParameter))
            {
                Debug.Log("Wrong string " + e.stringParameter + " for sound effect");
                return true;
            }

            p = effectsPool[e.stringParameter];
        }

        return PlayAnimEvent(p);
    }

    /// <summary>
    /// Returns false only when the effect is marked skip; every other early exit and every action
    /// returns true.
    /// </summary>
    private bool PlayAnimEvent(CharacterSoundEffectParameters p)
    {
        // The global skip check applies only when allowSkipSounds is set.
        if (allowSkipSounds && FMODExtensions.SkipSound())
            return true;

        if (p.FOMDEvent.Event.IsNull)
        {
            return true; // No Event
        }

        if (p.skip)
            return false;

        if (debug)
            Debug.Log("Asked to play: " + p.reference);

        if (p.groundedOnly && actor!=null && !actor.IsGrounded)
        {
            return true;
        }



        EventInstance instance;
        Transform source = getSoundSource(p);

        switch (p.action)
        {
            case SoundAction.PlayOneShot:

                p.FOMDEvent.Event.PlayOneShot(source, p.Volume);

                // One-shots are never cached, so there is no own instance to spare, and default is
                // passed instead of this event's GUID.
                if (p.stopOtherPlayingEffects)
                    stopOtherEffects(default);

                break;

            case SoundAction.Play:
            case SoundAction.Restart:
            case SoundAction.PlayOneShotStoppable:

                // GetInstance reports false for an instance it just created, so a new instance is
                // configured and started. An existing valid instance keeps playing untouched
                // unless the action is Restart, which reapplies parameters and starts it again.
                if (!GetInstance(p, true, out instance)||p.action==SoundAction.Restart)
                {

                    foreach (var param in p.FOMDEvent.Params)
                    {
                        param.setTo(instance);
                    }

                    if (source != null)
                    {
                        instance.set3DAttributes(RuntimeUtils.To3DAttributes(source));
                    }

                    instance.setAttenuation();
                    instance.setVolume(p.Volume);
                    instance.start();

                    if (p.action == SoundAction.PlayOneShotStoppable)
                    {
                        // Released right after start, the instance is freed by FMOD once it stops.
                        // The handle stays cached, so Stop can still cut it; once it is freed it
                        // fails isValid, and the next play creates a new one.
                        instance.release();
                    }
                }

                // Passing this event's GUID spares its own instance.
                if (p.stopOtherPlayingEffects)
                    stopOtherEffects(p.FOMDEvent.Event.Guid);

                break;
            case SoundAction.SetParameters:

                // Parameters are pushed only to an instance that already exists; this action never
                // creates one.
                if (GetInstance(p, false, out instance))
                {
                    foreach (var param in p.FOMDEvent.Params)
                    {
                        param.setTo(instance);
                    }
                }

                if (source != null)
                {
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(source));
                }

                instance.setVolume(p.Volume);
                instance.setAttenuation();

                break;

            case SoundAction.Stop:
                // Fades out, releases and forgets the instance, so the next Play starts a fresh
                // one.
                if (GetInstance(p, false, out instance))
                {
                    instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    instance.release();
                    soundCache.Remove(p.FOMDEvent.Event.Guid);
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// Collects keys so they can be removed after the loop, since a Dictionary cannot be modified
    /// while it is enumerated.
    /// </summary>
    List< GUID> toRemove = new List<GUID>();

    /// <summary>
    /// Prefers the effect's own transform, then the actor, then the position field, which may
    /// itself be null.
    /// </summary>
    Transform getSoundSource(CharacterSoundEffectParameters p)
    {
        if (p.soundPosition != null)
        {
            return p.soundPosition;
        }

        if (actor != null)
        {
            return actor.transform;
        }

       return position;
    }

    void stopOtherEffects(GUID guid)
    {
        toRemove.Clear();
        foreach (KeyValuePair<GUID, EventInstance> instance in soundCache)
        {
            if (instance.Key != guid)
            {
                instance.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                instance.Value.release();
                toRemove.Add(instance.Key);
            }
        }

        for(int i = 0; i< toRemove.Count; i++)
        {
            soundCache.Remove(toRemove[i]);
        }
    }

    bool GetInstance(CharacterSoundEffectParameters p, bool createIfNotFound, out EventInstance instance)
    {
        // Returns true only when a valid instance already existed. A freshly created one returns false,
        // which is why Play treats false as the signal to start.
        var toRet = soundCache.TryGetValue(p.FOMDEvent.Event.Guid, out instance) && instance.isValid();
        if (!toRet && createIfNotFound)
        {
            instance = RuntimeManager.CreateInstance(p.FOMDEvent.Event);
            // Overwrites any cached handle that is no longer valid.
            soundCache[p.FOMDEvent.Event.Guid] = instance;
        }

        return toRet;
    }

    protected void OnDisable()
    {
        releaseAllAudio();
    }

    void releaseAllAudio()
    {
        // Guards against a disable that comes before Awake has created the cache.
        if (soundCache == null)
        {
            return;
        }

        foreach (KeyValuePair<GUID, EventInstance> instance in soundCache)
        {
            instance.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            instance.Value.release();
        }

        // Clearing after release keeps later lookups from reaching released handles.
        soundCache.Clear();
    }

    void OnDestroy()
    {
        releaseAllAudio();
    }
}
