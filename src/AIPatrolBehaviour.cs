/*
 * Walks an AI actor left or right by writing movement values and left/right flags into the
 * character actions. It turns away from walls it hits and from edges steeper than the slope limit.
 * When limitPatrol is set, it also steers back toward a range fixed once in Awake around its
 * position, shifted by patrolStartOffset. PatrolDirection points back into that range while the
 * actor is outside it. discoveryMode suppresses that pull after a wall or edge has turned the
 * actor away from the range, and is cleared once the actor is inside the range again.
 */
using UnityEngine;

public class AIPatrolBehaviour : AITransitionedBehaviour
{
    public enum Direction
    {
        left,
        right,
        none,
        random
    }

    public Direction startDirection = Direction.random;

    [Header("Patrol Limits")]
    public bool limitPatrol = false;
    public float patrolStartOffset = 0;

    [Range(1, 30)]
    public float patrolDistance = 10f;

    private Vector3 patrolLimitLeft;
    private Vector3 patrolLimitRight;

    private bool discoveryMode = false;
    private Direction currentDirection;

    protected override void Awake()
    {
        base.Awake();

        calculatePatrolLimits();
    }

    Direction PatrolDirection
    {
        get
        {
            if (!limitPatrol) return Direction.none;

            float x = transform.position.x;

            if (x < patrolLimitLeft.x) return Direction.right;
            if (x > patrolLimitRight.x) return Direction.left;

            return Direction.none;
        }
    }

    /// <summary>
    /// Example: at x = 5 with offset 2 and distance 10, the range is centred on 7 and spans 2 to
    /// 12; it is not recomputed if the object moves later.
    /// </summary>
    void calculatePatrolLimits()
    {
        var center = transform.position;
        center += Vector3.right * patrolStartOffset;
        patrolLimitLeft = center + Vector3.left * patrolDistance / 2;
        patrolLimitRight = center + Vector3.right * patrolDistance / 2;
    }

    public void setDirection(Direction dir)
    {
        switch (dir)
        {
            case Direction.left:
                characterActions.movement.value = -Vector2.right;
                characterActions.freemovement.value = -Vector2.right;

                characterActions.right.value = false;
                characterActions.left.value = true;
                break;
            case Direction.right:
                characterActions.movement.value = Vector2.right;
                characterActions.freemovement.value = Vector2.right;

                characterActions.right.value = true;
                characterActions.left.value = false;
                break;
            // The random pick is resolved here and applied through the recursive call, so dir, and
            // with it currentDirection, ends up as left or right, never random.
            case Direction.random:
                dir = Random.value > 0.5 ? Direction.right : Direction.left;
                setDirection(dir);
                break;
            // none stops the actor, and flipDirection leaves an actor in this state standing.
            case Direction.none:
                characterActions.movement.value = Vector2.zero;
                characterActions.freemovement.value = Vector2.zero;

                characterActions.right.value = false;
                characterActions.left.value = false;
                break;
        }

        currentDirection = dir;
    }

    private void OnEnable()
    {
        CharacterActor.OnWallHit += OnWallHit;
        // Applies the start direction each time the component is enabled, so random is rolled
        // again on every re-enable.
        setDirection(startDirection);
    }

    private void OnDisable()
    {
        CharacterActor.OnWallHit -= OnWallHit;
    }

    private void OnWallHit(Lightbug.Utilities.Contact contact)
    {
        // A wall normal pointing right means the wall is on the left, so the actor turns right;
        // discoveryMode is set when that turn leads away from the range, so the limit check does
        // not push it straight back into the wall.
        if (CharacterActor.WallContact.normal.x > 0)
        {
            setDirection(Direction.right);
            discoveryMode = PatrolDirection == Direction.left;
        }
        else
        {
            setDirection(Direction.left);
            discoveryMode = PatrolDirection == Direction.right;
        }

        CharacterActor.Velocity = Vector2.zero;
    }

    public override void PreUpdateBehaviour(float dt)
    {
        // A ground contact point lying behind the actor relative to its travel direction means its
        // centre already hangs over the steep edge it is walking toward.
        if (CharacterActor.IsOnEdge && CharacterActor.EdgeAngle > CharacterActor.SlopeLimit)
        {
            Vector3 toEdge = (CharacterActor.Position - CharacterActor.GroundContactPoint).normalized;
            if ((toEdge.x < 0 && currentDirection == Direction.left) ||
                (toEdge.x > 0 && currentDirection == Direction.right))
            {
                // Set when the actor was heading back toward the range and the flip now turns it
                // away, for the same reason as after a wall hit.
                discoveryMode = PatrolDirection == currentDirection;
                flipDirection();
            }
                
        }

        // Inside the range, or with limits off, discoveryMode is cleared; outside it, the actor is
        // turned to face the range unless discoveryMode holds it.
        switch (PatrolDirection)
        {
            case Direction.right:
                if (currentDirection != Direction.right && !discoveryMode)
                {
                    flipDirection();
                }
                break;
            case Direction.left:
                if (currentDirection != Direction.left && !discoveryMode)
                {
                    flipDirection();
                }
                break;
            default:
                discoveryMode = false;
                break;
        }
    }

    private void flipDirection()
    {
        CharacterActor.Velocity = Vector2.zero;
        switch (currentDirection)
        {
            case Direction.left:
                setDirection(Direction.right);
                break;
            case Direction.right:
                setDirection(Direction.left);
                break;
        }
    }

    public override void PosEnterBehaviour(float dt)
    {
        for (int i = 0; i < Transitions.Count; i++)
        {
            Transitions[i].EnterIn(this);
        }
    }

    public override void ExitBehaviour(float dt)
    {
        base.ExitBehaviour(dt);
    }

    public void OnDrawGizmos()
    {
        if (limitPatrol)
        {
            var color = Color.red;
            Vector3 pos;
            // In play mode the gizmo is centred on the stored limits; in edit mode it follows the
            // transform, because the limits are only computed in Awake.
            if(Application.isPlaying)
                pos = (patrolLimitRight + patrolLimitLeft) * 0.5f;
            else
                pos = transform.position + Vector3.up * 0.3f + Vector3.right * patrolStartOffset;

            Lightbug.Utilities.CustomUtilities.DrawArrowGizmo(pos, pos + Vector3.right * patrolDistance / 2, color);
            Lightbug.Utilities.CustomUtilities.DrawCross(pos, 0.5f, color);
            Lightbug.Utilities.CustomUtilities.DrawArrowGizmo(pos, pos - Vector3.right * patrolDistance / 2, color);
        }
    }
}
