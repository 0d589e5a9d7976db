/*
 * Turns the movement of a Rigidbody2D, or velocities passed in, into idle, start, moving and stop
 * FMOD sounds. Awake adds its own FMODEventPlayer. UpdateMovmement runs a small state machine that
 * swaps the looping Idle and Moving events through that player and fires Start and Stop as
 * one-shots on transitions.
 */
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Serialization;
using FMODUnity;
using System;


public class FMODMovementPlayer : MonoBehaviour
{
    public enum State{ None, Moving, Idle}

    public Rigidbody2D trackBody;
    public EventReference Idle;
    public EventReference Start;
    [FormerlySerializedAs("Walking")]
    public EventReference Moving;
    public EventReference Stop;

    public float speedThreshold = 0.1f;
    public bool GroundedOnly;

    public bool Horizontal = true;
    public bool Vertical = true;

    State currentState = State.None;
    FMODEventPlayer eventPlayer;

    FMODEvent.ParamReferece speedParameter = new FMODEvent.ParamReferece()
    {
        Name = "Velocity"
    };

    Vector2 lastPosition;

    private void Awake()
    {
        eventPlayer = gameObject.AddComponent<FMODEventPlayer>();

        if (trackBody != null)
        {
            lastPosition = trackBody.position;
        }
    }

    /// <summary>
    /// Resetting to None makes the next update begin again from scratch, replaying Start if the
    /// body is moving.
    /// </summary>
    public void StopMovemement()
    {
        eventPlayer.Stop(Idle);
        eventPlayer.Stop(Moving);
        currentState = State.None;
    }

    public void FixedUpdate()
    {
        if(trackBody != null)
        {
            // The delta is the position change per physics step, not divided by time, so
            // speedThreshold and the Velocity parameter use that unit. For example, a move of 0.15
            // on x in one step passes a 0.1 threshold.
            UpdateMovmement(trackBody.position - lastPosition);
            lastPosition = trackBody.position;
        }
    }
    public void UpdateMovmement(Vector2 velocity, CharacterActor actor = null)
    {
        State newState = State.Idle;

        if (Horizontal && Math.Abs(velocity.x) > speedThreshold)
        {
            newState = State.Moving;
        }

        if (Vertical && Math.Abs(velocity.y) > speedThreshold)
        {
            newState = State.Moving;
        }

        // Grounding only overrides the state when an actor is passed, which FixedUpdate never
        // does.
        if (GroundedOnly)
        {
            if(actor != null)
            {
                if (actor.CurrentState != CharacterActorState.StableGrounded)
                {
                    newState = State.Idle;
                }
            }

        }

        if (newState == State.Moving)
        {

            // Start plays only when leaving Idle or None; staying in Moving just updates the
            // Velocity parameter.
            if (currentState == State.Idle || currentState == State.None)
            {
                eventPlayer.Stop(Idle);
                Start.PlayOneShot(transform);
                eventPlayer.Play(Moving, transform, true);
            }

            speedParameter.ValueFloat = velocity.magnitude;
            eventPlayer.SetParameters(Moving, speedParameter);
        }
        else if (newState == State.Idle && currentState != newState)
        {

            //If we transitioned away from moving. play the stop sound
            if (currentState == State.Moving)
            {

                    eventPlayer.Stop(Moving);

                    Stop.PlayOneShot(transform);
                    eventPlayer.Play(Idle, transform, true);
            }
            else if (currentState == State.None)
            {
                eventPlayer.Play(Idle, transform, true);
            }

        }


        currentState = newState;
    }
}
