/*
 * Chases the actor found by the enter detector along x and runs a repeating attack cycle.
 * ChooseNextAction picks a jump attack or a ground attack and sets a time budget for it. A jump
 * attack presses jump for one update and then switches to the Attacking state with the jump
 * budget. Attacking releases jump and taps attack on and off until the budget runs out, then picks
 * again. Within MinDistance the character stops and faces the target, and otherwise it moves
 * toward it.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

public class AIJumpAttackBehaviour : AITransitionedBehaviour
{
    public enum State
    {
        Jumping,
        Attacking
    }
    public AIActorDetector actorDetectorEnter;
    public AIActorDetector actorDetectorExit;

    public float JumpAttackTime = 2f;//jumping time
    public float GroundAttackTime = 4f;//attacking time
    /// <summary>
    /// Compared as Random.value &gt; JumpProbability → ground attack. With 0.5, a roll of 0.7 gives
    /// a ground attack and a roll of 0.3 a jump attack.
    /// </summary>
    public float JumpProbability = 0.5f;// 1 all Jump Attack 0 all Ground Attack
    public float MinDistance = 1f;

    private float currentAttackTimeLeft;
    private bool presing;
    private float lastPress;

    private State currentState;


    CharacterActor following;
    Vector3 lastPosition;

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
        // Relies on the enter detector having found an actor before this behaviour was entered.
        following = actorDetectorEnter.lastDetected;
        lastPosition = actorDetectorEnter.lastDetectedPosition;
        ChooseNextAction();
    }

    void updateLastPosition()
    {
        // A disabled target is swapped for the exit detector's result. If nothing passes there,
        // lastDetected keeps its older value.
        if (!following.isActiveAndEnabled)
        {
            actorDetectorExit.ActorDetected();
            following = actorDetectorExit.lastDetected;
        }
        lastPosition = following.Position;
    }

    public override void PreUpdateBehaviour(float dt)
    {
        if (following != null)
        {
            updateLastPosition();
            if (Mathf.Abs(lastPosition.x - CharacterActor.Position.x) < MinDistance)
            {
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;
                CharacterActor.Forward = (lastPosition - CharacterActor.Position).x > 0 ? Vector2.right : -Vector2.right;
            }
            else if ((lastPosition - CharacterActor.Position).x > 0)
            {
                characterActions.movement.value = Vector2.right;
                characterActions.freemovement.value = Vector2.right;
            }
            else
            {
                characterActions.movement.value = -Vector2.right;
                characterActions.freemovement.value = -Vector2.right;
            }

            switch (currentState)
            {
                case State.Jumping:
                    {
                        // Jump is held for a single update, then the Attacking branch releases it
                        // on the next one.
                        characterActions.jump.value = true;
                        currentState = State.Attacking;
                    }
                    break;
                case State.Attacking:
                    {
                        //from true to false and again
                        characterActions.jump.value = false;
                        currentAttackTimeLeft -= dt;
                        // When the budget runs out, the next action is chosen and attack is
                        // released on this update.
                        if (currentAttackTimeLeft <= 0)
                        {
                            currentAttackTimeLeft -= dt;
                            ChooseNextAction();
                            characterActions.attack.value = false;
                            break;
                        }
                        else if (!presing && Time.time - lastPress > .1f)
                        {
                            presing = true;
                            characterActions.attack.value = true;
                            lastPress = Time.time;
                        }
                        else if (presing && Time.time - lastPress < .1f)
                        {
                            characterActions.attack.value = true;
                        }
                        else
                        {
                            characterActions.attack.value = false;
                            if (presing)
                            {
                                presing = false;
                                lastPress = Time.time;
                            }
                        }
                    }
                    break;
            }
        }
    }

    void ChooseNextAction()
    {
        currentState = UnityEngine.Random.value > JumpProbability ? State.Attacking : State.Jumping;

        if (currentState == State.Jumping)
        {
            currentAttackTimeLeft = JumpAttackTime;
        }
        else
        {
            currentAttackTimeLeft = GroundAttackTime;
        }

        // Setting lastPress to -1 puts it more than 0.1 s in the past, so the first attack press
        // can start on the first Attacking update.
        lastPress = -1;
    }

    public override void ExitBehaviour(float dt)
    {

    }
}
