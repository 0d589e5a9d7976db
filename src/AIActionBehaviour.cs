/*
 * Runs an AI action for a limited time: on entering, it restores the actions captured at Start and
 * can turn to face the last detected actor. Each pre-update then adds to the hold time and swaps
 * in a new CharacterActions once that time is passed.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Serialization;

public class AIActionBehaviour : AITransitionedBehaviour
{
    /// <summary>
    /// A negative value holds the action indefinitely; for example, 0.5 with 0.2 s steps releases
    /// on the third step, when 0.6 exceeds 0.5.
    /// </summary>
    public float holdActionFor = -1.0f;
    public AIActorDetector actorDetector;
    public bool lookAtActor = true;

    private bool holding;
    private float timeHolding;

    private CharacterActions startActions;

    void Start()
    {
        startActions = characterActions;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public override void PosEnterBehaviour(float dt)
    {
        holding = true;
        timeHolding = 0.0f;
        characterActions = startActions;

        if (lookAtActor && actorDetector != null)
        {
            var deltaPos = (actorDetector.lastDetected.Position - CharacterActor.Position);
            // Only the sign of x matters, and a zero difference faces left.
            if (deltaPos.x > 0)
            {
                CharacterActor.Forward = Vector2.right;
            }
            else
            {
                CharacterActor.Forward = -Vector2.right;
            }
        }
    }

    public override void PreUpdateBehaviour(float dt)
    {
        if (holding)
        {
            timeHolding += dt;
            if (holdActionFor >= 0 && timeHolding > holdActionFor)
            {
                holding = false;
                characterActions = new CharacterActions();
            }
        }
    }

    public override void ExitBehaviour(float dt)
    { }
}
