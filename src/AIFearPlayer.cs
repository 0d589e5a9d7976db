/*
 * Drives a character that keeps away from a player taken from Players, in a fixed order of cases.
 * Past CryPosition on x, it stands facing the player and starts crying once the player comes
 * within 6 units. If a run target was set with StartRun, it moves right until it reaches that x,
 * jumping if JumpForward was called. If the player is farther than FarDistance, it stands and
 * faces the player. Otherwise it moves away from the player. The public methods are triggers for
 * outside callers. TeleportTo and StartCry set flags on other state components.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;

public class AIFearPlayer : AITransitionedBehaviour
{
    public float FarDistance = 10f;
    public CharacterActorRuntimeSet Players;
    public AntarTeleport2D teleportState;
    public AntarCry2D cryState;
    public EnemyHealth health;
    public Transform CryPosition;

    CharacterActor following;
    Vector3 lastPosition;
    bool crying = false;
    Transform jumpUntil;
    bool jumpNow;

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

    }

    public void SetFarDitanceTo(float distance)
    {
        FarDistance = distance;
    }

    public void TeleportTo(Transform destination)
    {
        teleportState.nextTeleportPosition = destination.position;
        // Sets the target position first, then raises the trigger flag for the teleport state.
        teleportState.triggerEnter = true;
    }

    public void JumpForward()
    {
        jumpNow = true;
    }

    public void StartRun(Transform after)
    {
        jumpUntil = after;
    }

    public void StartCry()
    {
        crying = true;
        cryState.triggerEnter = true;
    }

    public override void PreUpdateBehaviour(float dt)
    {
        // Once dead or crying, returns before writing any action, so the actions keep the values
        // from the last update.
        if (health.isDead || crying) return;
        if (following == null)
        {
            following = Players.getOne();
        }
        if (following != null)
        {
            lastPosition = following.Position;
            if (!crying && CharacterActor.Position.x > CryPosition.position.x)
            {
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;
                CharacterActor.Forward = (lastPosition - CharacterActor.Position).x > 0 ? Vector2.right : -Vector2.right;
                // With the character at x 20 and the player at x 15, the difference is 5 < 6 and
                // crying starts. A player ahead of the character gives a negative difference and
                // also starts crying.
                if ((CharacterActor.Position - lastPosition).x < 6f)
                {
                    StartCry();
                }
            }
            else if (!crying && jumpUntil != null)
            {
                // Runs right while short of the target x. Reaching it clears the run target and
                // the jump request and stops movement.
                if (CharacterActor.Position.x < jumpUntil.position.x)
                {
                    if (jumpNow)
                    {
                        characterActions.jump.value = true;
                    }
                    characterActions.movement.value = new Vector2(1f, 0f);
                    characterActions.freemovement.value = new Vector2(1f, 0f);
                }
                else
                {
                    jumpUntil = null;
                    jumpNow = false;
                    characterActions.jump.value = false; ;
                    characterActions.movement.value = Vector2.zero;
                    characterActions.freemovement.value = Vector2.zero;
                }
            }
            else if (crying || Mathf.Abs(lastPosition.x - CharacterActor.Position.x) > FarDistance)
            {
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;
                CharacterActor.Forward = (lastPosition - CharacterActor.Position).x > 0 ? Vector2.right : -Vector2.right;
            }
            else
            {
                // Moves away from the player: a player to the left, i.e. a negative difference,
                // sends the character right.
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

    public override void ExitBehaviour(float dt)
    {

    }

}
