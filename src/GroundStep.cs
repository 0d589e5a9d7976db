/*
 * A ground marker that relays a character stepping on or off it to inspector events and to code
 * listeners.
 */
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using System;
using UnityEngine;
using UnityEngine.Events;

public class GroundStep : IndexedMonoBehaviour<GroundStep>
{
    public UnityEvent OnStepIn;
    public UnityEvent OnStepOut;

    public Action<CharacterActor> onStepIn;
    public Action<CharacterActor> onStepOut;

    public void OnCharacterStepIn(CharacterActor actor)
    {
        // The inspector event fires before the code delegate, which also receives the actor.
        OnStepIn.Invoke();
        onStepIn?.Invoke(actor);
    }

    public void OnCharacterStepOut(CharacterActor actor)
    {
        OnStepOut.Invoke();
        onStepOut?.Invoke(actor);
    }

    public override GroundStep GetSelf() => this;
}
