/*
 * Plays one configured FMOD event from this object or from soundPosition, either as one-shots or
 * as a single held instance. ActiveInstance creates that instance on demand. Play applies
 * parameters, position and attenuation and then starts it, while Stop and OnDestroy stop it,
 * release it and zero its handle. Update keeps it on the position when follow is set, and
 * PlayWhileEnabled ties Play and Stop to enabling and disabling.
 */
using FMODUnity;
using UnityEngine;
using FMOD.Studio;

public class FMODSimpleSoundEffect : MonoBehaviour
{
    public FMODEvent FOMDEvent;
    public Transform soundPosition;
    public bool follow;
    public bool PlayWhileEnabled;
    public bool PlayOneShotOnEnabled;
    public bool allowSkipSounds = false;


    EventInstance soundInstance;


    public void PlayOneShot()
    {
        if (FOMDEvent.Event.IsNull)
        {
            return;
        }
        if (allowSkipSounds && FMODExtensions.SkipSound())
        {
            return;
        }

        FOMDEvent.Event.PlayOneShot(GetSoundPosition());
    }
    public void Update()
    {
        if (follow && soundInstance.isValid())
        {
            soundInstance.set3DAttributes(GetSoundPosition().Get2DAttributes());
            soundInstance.setAttenuation();
        }
    }
    private void OnEnable()
    {
        if (PlayWhileEnabled)
        {
            Play();
        }

        if (PlayOneShotOnEnabled)
        {
            PlayOneShot();
        }


    }

    private void OnDisable()
    {
        if (PlayWhileEnabled)
        {
            Stop();
        }
    }

    /// <summary>
    /// Falls back to this object's transform when soundPosition is unset.
    /// </summary>
    Transform GetSoundPosition()
    {
        if (soundPosition == null)
        {
            return transform;

        }

        return soundPosition;

    }
    public void Play()
    {
        if (FOMDEvent.Event.IsNull)
        {
            return;
        }
        if (allowSkipSounds && FMODExtensions.SkipSound())
        {
            return;
        }
        // A held instance that is still valid is reused, so calling Play again restarts the same
        // instance rather than adding a second one.
        ActiveInstance(true);


        foreach (FMODEvent.ParamReferece p in FOMDEvent.Params)
        {
            p.setTo(soundInstance);
        }

        soundInstance.set3DAttributes(GetSoundPosition().Get2DAttributes());
        soundInstance.setAttenuation();
        soundInstance.start();
    }
    public void SetParameters()
    {
        if (FOMDEvent.Event.IsNull)
        {
            return;
        }

        // Parameters go only to an instance that already exists; none is created here.
        if (ActiveInstance(false))
        {
            foreach (FMODEvent.ParamReferece p in FOMDEvent.Params)
            {
                p.setTo(soundInstance);
            }
        }
        soundInstance.set3DAttributes(GetSoundPosition().Get2DAttributes());
        soundInstance.setAttenuation();
    }
    public void Stop()
    {
        if (FOMDEvent.Event.IsNull)
        {
            return;
        }

        if (ActiveInstance(false))
        {
            soundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            soundInstance.release();
            // Zeroing the handle makes isValid false, so the next Play creates a new instance.
            soundInstance.handle = System.IntPtr.Zero;
        }
    }

    /// <summary>
    /// With createIfNotActive false this only reports whether an instance exists.
    /// </summary>
    bool ActiveInstance(bool createIfNotActive)
    {
        if (!soundInstance.isValid() & createIfNotActive)
        {
            soundInstance = RuntimeManager.CreateInstance(FOMDEvent.Event);
        }

        return soundInstance.isValid();
    }

    void OnDestroy()
    {
        if (soundInstance.isValid())
        {
            soundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            soundInstance.release();
            soundInstance.handle = System.IntPtr.Zero;

        }
    }
}
