/*
 * Makes the character hop repeatedly relative to the actor found by the detector: toward it, or
 * away when opposite is set. After each landing it waits timeGrounded seconds before the detector
 * is checked again. If nothing is detected when the wait ends, control passes to gotToOnFinished.
 * The components in enableInTheAir are enabled only for the duration of a jump, and are disabled
 * on landing, on harm, on entry and on exit. A harm event from harmEvent cancels a jump and
 * restarts the ground wait.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using DV.Events;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;
using System.Collections.Generic;

public class AIJumpBehaviour : CharacterAIBehaviour
{
    public enum State
    {
        JumpingRight,
        JumpingLeft,
        Finding
    }

    public AIActorDetector actorDetector;
    public List<Component> enableInTheAir;
    public CharacterAIBehaviour gotToOnFinished;
    public bool opposite;
    public Harm2DGameEvent harmEvent;
    public float timeGrounded = 1.5f;
    State currentState = State.Finding;

    float timeGroundEntered;
    float timeJumpEntered;

    private void Start()
    {
        // Subscribes the harm handler once, when the component starts.
        harmEvent.AddListener(this, OnHarmRecieved);
    }

    private bool OnHarmRecieved(Context ctx, Harm2D harm)
    {
        // Harm drops back to the waiting state and restarts the timeGrounded wait from now.
        currentState = State.Finding;
        timeGroundEntered = Time.time;
        enableInTheAir.DisableAll();
        return false;
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public override void EnterBehaviour(float dt)
    {
        // timeGroundEntered is not reset here, so if the wait has already run out, the first
        // update checks the detector right away.
        currentState = State.Finding;
        enableInTheAir.DisableAll();
    }

    public override void UpdateBehaviour(float dt)
    {
        switch (currentState)
        {
            case State.JumpingLeft:
                {
                    // Landing only counts after more than 1 s since the jump began, so the
                    // grounded state at takeoff does not end the jump at once.
                    if (Time.time - timeJumpEntered > 1f && base.CharacterActor.CurrentState == CharacterActorState.StableGrounded)
                    {
                        currentState = State.Finding;
                        timeGroundEntered = Time.time;
                        enableInTheAir.DisableAll();
                    }
                    else
                    {
                        // JumpingLeft pushes movement right, and JumpingRight below pushes it
                        // left. Jump stays held for the whole jump.
                        characterActions.movement.value = Vector2.right;
                        characterActions.freemovement.value = Vector2.right;
                        characterActions.jump.value = true;
                    }
                    break;
                }
            case State.JumpingRight:
                {
                    if (Time.time - timeJumpEntered > 1f && base.CharacterActor.CurrentState == CharacterActorState.StableGrounded)
                    {
                        currentState = State.Finding;
                        timeGroundEntered = Time.time;
                        enableInTheAir.DisableAll();
                    }
                    else
                    {
                        characterActions.movement.value = -Vector2.right;
                        characterActions.freemovement.value = -Vector2.right;
                        characterActions.jump.value = true;
                    }
                    break;
                }
            case State.Finding:
                {
                    // With timeGrounded 1.5, a landing at t = 10 s allows the next check only
                    // after t = 11.5 s.
                    if (Time.time - timeGroundEntered > timeGrounded)
                    {
                        if (actorDetector.ActorDetected())
                        {
                            // An actor to the right selects JumpingLeft, which moves right. The
                            // opposite flag then swaps the two.
                            if ((actorDetector.lastDetectedPosition - CharacterActor.Position).x > 0)
                            {
                                currentState = State.JumpingLeft;
                            }
                            else
                            {
                                currentState = State.JumpingRight;
                            }
                            if (opposite)
                            {
                                if (currentState == State.JumpingLeft) currentState = State.JumpingRight;
                                else currentState = State.JumpingLeft;
                            }
                            timeJumpEntered = Time.time;
                            enableInTheAir.EnableAll();
                        }
                        else
                        {
                            // No actor found after the wait means the jumping is over, and control
                            // goes to gotToOnFinished.
                            CharacterBrain.SetAIBehaviour(gotToOnFinished);
                        }
                    }
                    else
                    {
                        // While waiting, the character stands still with jump released.
                        characterActions.movement.value = Vector2.zero;
                        characterActions.freemovement.value = Vector2.zero; ;
                        characterActions.jump.value = false;
                    }
                    break;
                }
        }
    }

    public override void ExitBehaviour(float dt)
    {
        // Turns off the in-air components however this behaviour is left.
        enableInTheAir.DisableAll();
    }
}
