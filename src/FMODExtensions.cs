/*
 * Extension helpers that fire FMOD Studio events as fire-and-forget one-shots. Each PlayOneShot
 * overload returns early for a null reference or when SkipSound says so, which the shown code
 * never does. It then creates an instance from the event GUID and, in the positioned overloads,
 * places it from a Transform or CharacterActor and applies the shared min/max distances. Finally
 * it sets each passed parameter, then starts and releases the instance, so FMOD frees it once
 * playback ends without the caller holding a handle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DV.Events;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;
using Lightbug.CharacterControllerPro.Core;

public static class FMODExtensions {
    static public bool SkipSound() {
        return false;
    }

    static public void PlayOneShot (this EventReference e, params FMODEvent.ParamReferece[] parameters) {
        if (e.IsNull || SkipSound()) return;

        var instance = RuntimeManager.CreateInstance(e.Guid);

        for (int i = 0; i < parameters.Length; i++)
            parameters[i].setTo(instance);

        // Release comes after start, so the sound still plays to its end and is destroyed
        // afterwards.
        instance.start();
        instance.release();
    }

    static public void PlayOneShot (this EventReference e, Transform t, params FMODEvent.ParamReferece[] parameters) {
        if (e.IsNull || SkipSound()) return;

        var instance = RuntimeManager.CreateInstance(e.Guid);
        instance.set3DAttributes(t.Get2DAttributes());

        setAttenuation(instance);

        for (int i = 0; i < parameters.Length; i++)
            parameters[i].setTo(instance);

        instance.start();
        instance.release();
    }

    static public void PlayOneShot(this EventReference e, Transform t, float volume, params FMODEvent.ParamReferece[] parameters)
    {
        if (e.IsNull || SkipSound()) return;

        var instance = RuntimeManager.CreateInstance(e.Guid);
        instance.set3DAttributes(t.Get2DAttributes());

        setAttenuation(instance);

        for (int i = 0; i < parameters.Length; i++)
            parameters[i].setTo(instance);
        // Applied after the parameters and before start, as a linear scale on the instance volume.
        instance.setVolume(volume);
        instance.start();
        instance.release();
    }

    public static FMOD.ATTRIBUTES_3D Get2DAttributes(this Transform t)
    {
        // Maps the transform's right axis, not its forward axis, to FMOD's forward; velocity stays
        // at the struct default of zero.
        return new FMOD.ATTRIBUTES_3D
        {
            forward = t.right.ToFMODVector(),
            up = t.up.ToFMODVector(),
            position = t.position.ToFMODVector()
        };
    }

    /// <summary>
    /// Overrides the event's own distance range with the values from FollowCameraAudioListener, so
    /// every positioned one-shot here shares one falloff range.
    /// </summary>
    public static void setAttenuation (this EventInstance instance) {
        instance.setProperty (FMOD.Studio.EVENT_PROPERTY.MINIMUM_DISTANCE, FollowCameraAudioListener.minDistance);
        instance.setProperty (FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, FollowCameraAudioListener.maxDistance);
    }




    /// <summary>
    /// Unlike the Transform version, this uses the actor's Forward and also passes its Velocity.
    /// </summary>
    static public FMOD.ATTRIBUTES_3D Get2DAttributes(this CharacterActor c) {
        return new FMOD.ATTRIBUTES_3D {
            forward = c.Forward.ToFMODVector(),
            up = c.Up.ToFMODVector(),
            position = c.Position.ToFMODVector(),
            velocity = c.Velocity.ToFMODVector()
        };
    }

    static public void PlayOneShot (this EventReference e, CharacterActor c, params FMODEvent.ParamReferece[] parameters) {
        if (e.IsNull || SkipSound()) return;

        var instance = RuntimeManager.CreateInstance(e.Guid);
        instance.set3DAttributes(c.Get2DAttributes());

        setAttenuation(instance);

        for (int i = 0; i < parameters.Length; i++)
            parameters[i].setTo(instance);

        instance.start();
        instance.release();
    }
}
