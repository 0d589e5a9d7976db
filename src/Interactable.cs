/*
 * Defines the base for things a character can use: CharacterEnter and CharacterExit show or hide
 * the optional prompt before delegating to the subclass's Enter and Exit, and Interact forwards to
 * the subclass. ActorFilter is a serializable test of an actor's facing and grounding state.
 */
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using System;
using UnityEngine;

// Base script for the other types of Interactables

[Serializable]
public class ActorFilter
{
    public enum Facing { Any, Forward, Backward }
    public enum ActorState { Any, NotGrounded, StableGrounded, UnstableGrounded }

    public Facing facing;
    public ActorState state;

    /// <summary>
    /// Both tests must pass, and a null actor fails. Facing uses the sign of Forward.x, so an actor
    /// with Forward.x of exactly 0 passes only Facing.Any.
    /// </summary>
    public bool Pass(CharacterActor actor)
    {
        if (actor == null) return false;

        bool facing =
            this.facing == Facing.Any
            || this.facing == Facing.Forward && actor.Forward.x > 0f
            || this.facing == Facing.Backward && actor.Forward.x < 0f;

        bool state =
            this.state == ActorState.Any
            || this.state == ActorState.NotGrounded && actor.CurrentState == CharacterActorState.NotGrounded
            || this.state == ActorState.StableGrounded && actor.CurrentState == CharacterActorState.StableGrounded
            || this.state == ActorState.UnstableGrounded && actor.CurrentState == CharacterActorState.UnstableGrounded;

        return facing && state;
    }
}

public abstract class Interactable : IndexedMonoBehaviour<Interactable>
{
    public InteractionHighlight highLight;
    public ActorFilter filter;

    [NonSerialized]
    public string interactAction = "interact";

    /// <summary>
    /// Not serialized, so every instance starts interactable regardless of saved data.
    /// </summary>
    [NonSerialized]
    public bool interactableNow = true;

    public bool interactIfEnterHolding;

    [Header("Sounds")]
    public FMODUnity.EventReference interactFMOD;

    [Space]
    public ActionPrompt prompt;
    protected FMODEventPlayer soundPlayer;

    public abstract void Enter(CharacterActor actor);
    public abstract void Exit(CharacterActor actor);
    public abstract void Interact(CharacterActor actor);

    public override Interactable GetSelf() { return this; }
    /// <summary>
    /// Each Awake adds a new FMODEventPlayer component and keeps it in soundPlayer.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    public void CharacterEnter(CharacterActor actor)
    {
        if (prompt != null)
            prompt.ShowPrompt(0f);

        Enter(actor);
    }

    public void CharacterExit(CharacterActor actor)
    {
        if (prompt != null)
            prompt.HidePrompt(0f);

        Exit(actor);
    }

    /// <summary>
    /// Overload with no actor; subclasses receive null.
    /// </summary>
    public void Interact()
    {
        Interact(null);
    }

}
