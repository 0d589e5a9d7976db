/*
 * Runs a tap-to-push minigame. GetReady takes one player from the runtime set, adds its transform
 * to controlledTransforms and records each controlled transform's x as a target. While started,
 * each tap pushes every target forward by tapStepForwardSize while backwardForce drags it back.
 * Each transform moves toward its target at acceleration, or at the much larger deceleration when
 * the target is behind it. StartQuickTimeEvent does nothing until GetReady has found a player.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections.Generic;
using UnityEngine;

public class QuickTimeEvent : MonoBehaviour
{
    [Header("High Speed Tap")]
    public string TapAction = "pullpush";
    public float tapStepForwardSize = 0.3f;
    public float backwardForce = 1.5f;
    public float acceleration = 0.8f;
    public float deceleration = 100f;
    public float maxDiff = 0.5f;

    public CharacterActorRuntimeSet Players;

    CharacterBrain _brain = null;
    public CharacterBrain Brain { get => _brain; set => _brain = value; }
    public List<Transform> controlledTransforms;
    public PlayAnimation2D.AnimationRequest ForwardAnimation;
    public PlayAnimation2D.AnimationRequest BackwardAnimation;

    List<float> currentPositions;
    bool started = false;
    bool isReady = false;
    bool accelerating = false;
    PlayAnimation2D state;
    public void GetReady()
    {
        var player = Players.getOne();
        if (player == null) { return; }

        _brain = player.CharacterBrain;
        isReady = true;

        state = player.CharacterStateController.GetComponent<PlayAnimation2D>();
        controlledTransforms.Add(player.transform);
        
        currentPositions = new List<float>();
        for (int i =0; i < controlledTransforms.Count; i++)
        {
            currentPositions.Add(controlledTransforms[i].position.x);
        }

        state.PlayAnimation(ForwardAnimation);
    }
    public void StartQuickTimeEvent()
    {
        if (isReady) started = true;
    }

    public void StopQuickTimeEvent()
    {
        started = false;
        state.ExitAnimationState();
    }

    public void Update()
    {
        if (started is false) return;

        // Reads the action's Started flag, so each press counts once rather than holding the
        // button.
        var tapping = _brain.CharacterActions.GetBoolAction(TapAction).Started;

        bool isAccelerating = false;
        for (int i = 0; i < currentPositions.Count; i++)
        {
            if (tapping) currentPositions[i] += tapStepForwardSize;
            currentPositions[i] -= backwardForce * Time.deltaTime;

            Vector3 currentPosition = controlledTransforms[i].position;

            // Keeps the target within maxDiff of the transform; with maxDiff 0.5 and x = 2 it
            // stays in [1.5, 2.5], so rapid taps cannot bank more than half a unit ahead.
            currentPositions[i] = Mathf.Clamp(currentPositions[i], currentPosition.x - maxDiff, currentPosition.x + maxDiff);

            // Overwritten on each pass, so the last controlled transform decides which animation
            // plays.
            isAccelerating = currentPosition.x < currentPositions[i]; 

            currentPosition.x = Mathf.MoveTowards(currentPosition.x, currentPositions[i], (isAccelerating ? acceleration : deceleration) * Time.deltaTime);
            controlledTransforms[i].position = currentPosition;
        }

        // Animations are requested only when the direction flips, not every frame.
        if (isAccelerating)
        {
            if (!accelerating)
            {
                state.PlayAnimation(ForwardAnimation);
            }

            accelerating = true;
        }
        else
        {
            if (accelerating)
            {
                state.PlayAnimation(BackwardAnimation);
            }

            accelerating = false;
        }

        
    }
}
