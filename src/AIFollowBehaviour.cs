/*
 * Walks after the actor found by the enter detector. It refreshes a target point each update,
 * stops within minDistance facing that point, and otherwise moves toward it. A new direction is
 * only written after minDirectionTime has gone by since the last change or stop. While airborne it
 * stops, unless followWhileNotGrounded is set. On exit, the last walking direction is passed to an
 * AIPatrolBehaviour on the same object.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

public class AIFollowBehaviour : AITransitionedBehaviour
{
    public enum Direction
    {
        Left,
        Right,
        None
    }

    public enum TrackStatus
    {
        Grounded,
        NotGrounded,
        GroundedAndNotGrounded
    }

    public AIActorDetector actorDetectorEnter;
    public AIActorDetector actorDetectorExit;

    public TrackStatus Tracking;
    public float minDirectionTime;
    public float minDistance;
    public bool followWhileNotGrounded;

    CharacterActor following;
    Vector3 lastPosition;
    Direction lastDirection = Direction.None;
    /// <summary>
    /// Starts at MaxValue so the first direction choice is not held back by minDirectionTime.
    /// </summary>
    float currentDirectionTime = float.MaxValue;

    void Start()
    {

    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public override void PosEnterBehaviour(float dt)
    {
        // Relies on the enter detector having found an actor, e.g. through the condition that led
        // here.
        following = actorDetectorEnter.lastDetected;
        lastPosition = actorDetectorEnter.lastDetectedPosition;
    }

    void updateLastPosition()
    {
        // If the target is disabled, the exit detector scans again. When no actor passes,
        // lastDetected keeps its older value.
        if (!following.isActiveAndEnabled)
        {
            actorDetectorExit.ActorDetected();
            following = actorDetectorExit.lastDetected;
        }

        switch (Tracking)
        {
            // Grounded mode moves the target point only while the target stands on stable ground,
            // so the point stays where it last stood during its jumps. NotGrounded is the reverse,
            // and the third mode always tracks.
            case TrackStatus.Grounded:
                {
                    if (following.CurrentState == CharacterActorState.StableGrounded)
                        lastPosition = following.Position;
                }
                break;
            case TrackStatus.NotGrounded:
                {
                    if (following.CurrentState == CharacterActorState.NotGrounded)
                        lastPosition = following.Position;
                }
                break;
            case TrackStatus.GroundedAndNotGrounded:
                {
                    lastPosition = following.Position;
                }
                break;
        }
    }

    public override void PreUpdateBehaviour(float dt)
    {
        if (following != null)
        {
            updateLastPosition();
            if (followWhileNotGrounded || CharacterActor.IsGrounded)
            {
                // Entering the stop zone resets the timer. With minDirectionTime 0.5, walking
                // resumes no sooner than 0.5 s after a stop.
                if (Mathf.Abs(lastPosition.x - CharacterActor.Position.x) < minDistance)
                {
                    characterActions.movement.value = Vector2.zero;
                    characterActions.freemovement.value = Vector2.zero;
                    lastDirection = Direction.None;
                    CharacterActor.Forward = (lastPosition - CharacterActor.Position).x > 0 ? Vector2.right : -Vector2.right;
                    currentDirectionTime = 0f;
                }

                else if ((lastPosition - CharacterActor.Position).x > 0)
                {
                    // Movement is only written when the direction changes. Keeping the same
                    // direction keeps the earlier value, and a change that comes too early leaves
                    // the character as it was, possibly stopped.
                    if (lastDirection != Direction.Right && currentDirectionTime >= minDirectionTime)
                    {
                        characterActions.movement.value = Vector2.right;
                        characterActions.freemovement.value = Vector2.right;
                        lastDirection = Direction.Right;
                        currentDirectionTime = 0f;
                    }
                }
                else
                {
                    if (lastDirection != Direction.Left && currentDirectionTime >= minDirectionTime)
                    {
                        characterActions.movement.value = -Vector2.right;
                        characterActions.freemovement.value = -Vector2.right;
                        lastDirection = Direction.Left;
                        currentDirectionTime = 0f;
                    }
                }

                currentDirectionTime += dt;
            }
            else
            {
                lastDirection = Direction.None;
                // MaxValue lets the follower pick a direction immediately once it is grounded
                // again.
                currentDirectionTime = float.MaxValue;
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;
            }
        }

        // Draws a black cross, 1 unit wide, at the target point in the scene view.
        Debug.DrawLine(lastPosition + (-Vector3.right) * .5f, lastPosition + (Vector3.right) * .5f, Color.black);
        Debug.DrawLine(lastPosition + (-Vector3.up) * .5f, lastPosition + (Vector3.up) * .5f, Color.black);
    }

    public override void ExitBehaviour(float dt)
    {
        // The patrol behaviour continues in the direction of the last walk. A None direction
        // leaves the patrol unchanged.
        AIPatrolBehaviour patrol = GetComponent<AIPatrolBehaviour>();
        if (patrol != null)
        {
            switch (lastDirection)
            {
                case Direction.Left:
                    {
                        patrol.setDirection(AIPatrolBehaviour.Direction.left);
                        break;
                    }
                case Direction.Right:
                    {
                        patrol.setDirection(AIPatrolBehaviour.Direction.right);
                        break;
                    }
            }
        }
    }

}
