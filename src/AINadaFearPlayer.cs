/*
 * Drives an AI actor that keeps its distance from a player taken from a runtime set, writing its
 * movement into the character actions each update. While the horizontal gap exceeds
 * StartMovingDistance it stands facing the player. Once the gap closes, it moves straight away
 * until the gap exceeds StopMovingDistance, so the two thresholds form a band. After the actor
 * passes leftLimit on the x axis, both thresholds are overridden. JumpOut is a one-shot exit that
 * queues a NadaMoveUp state and raises FlyedAway.
 */
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Demo;

public class AINadaFearPlayer : AITransitionedBehaviour
{
    public CharacterActorRuntimeSet Players;
    public BasicEnemyMovement2D movement2D;
    public UnityEvent FlyedAway;

    /// <summary>
    /// With the defaults, a player closing within 35 units starts the retreat, which goes on until
    /// the gap grows past 45.
    /// </summary>
    public float StartMovingDistance = 35f;
    public float StopMovingDistance = 45f;

    private bool stopped = true;

    /// <summary>
    /// Taken from Players on an update that finds it null, then kept while it stays non-null.
    /// </summary>
    private Lightbug.CharacterControllerPro.Core.CharacterActor following;

    private Vector3 lastPosition;

    public Transform leftLimit;

    public bool jumpedOut = false;

    private void Start()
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
        movement2D.ignoreLookToInput = true;
    }

    public void SetFarDitanceTo(float distance)
    {
        StartMovingDistance = distance;
    }

    public void JumpOut()
    {
        if(jumpedOut) return;
        CharacterActor.CharacterStateController.EnqueueTransition<NadaMoveUp>();
        FlyedAway.Invoke();
        jumpedOut = true;
    }

    public override void PreUpdateBehaviour(float dt)
    {
        
        if(following == null)
        {
            following = Players.getOne();
        }

        // Past the limit the actor is forced into the stopped branch on every update, and with a
        // start distance of 0.1 its movement is zeroed whenever the player is more than 0.1 units
        // away horizontally; the new thresholds stay in the fields.
        if(CharacterActor.Position.x > leftLimit.position.x)
        {
            stopped = true;
            StartMovingDistance = 0.1f;
            StopMovingDistance = 10000;
        }

        if (following != null)
        {
            movement2D.forceLookTo = following.transform;
            lastPosition = following.Position;
            if (stopped)
            {
                if (Mathf.Abs(lastPosition.x - CharacterActor.Position.x) > StartMovingDistance)
                {
                    // Mandar a que s epare
                    CharacterActor.Forward = (lastPosition - CharacterActor.Position).x > 0 ? Vector3.right : Vector3.left;
                    characterActions.movement.value = Vector2.zero;
                    characterActions.freemovement.value = Vector2.zero;
                }
                else
                {
                    stopped = false;
                }
            }
            else
            {
                if (Mathf.Abs(lastPosition.x - CharacterActor.Position.x) > StopMovingDistance)
                {
                    stopped = true;
                }
                else
                {
                    // A player on the left gives a negative x difference, so the actor is sent
                    // right, away from the player.
                    if ((lastPosition - CharacterActor.Position).x < 0)
                    {
                        characterActions.movement.value = Vector2.right;
                        characterActions.freemovement.value = Vector2.right;
                    }
                    else
                    {
                        characterActions.movement.value = -Vector2.right;
                        characterActions.freemovement.value = -Vector2.right;
                    }
                }
            }
            
        }

        
    }

    public override void ExitBehaviour(float dt)
    {
        
    }

    
}
