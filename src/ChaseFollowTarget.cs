/*
 * Moves a kinematic Rigidbody2D so it follows one player along a single axis, but never past a
 * threshold transform. Forward keeps x at or beyond the threshold's x, Up keeps y at or above the
 * threshold's y, and Backward keeps x at or below the threshold's x. The player is taken lazily
 * from a shared runtime set in FixedUpdate. When the set reports that player removed, it is
 * dropped and a new one is picked on the next physics step.
 */
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ChaseFollowTarget : MonoBehaviour
{
    public CharacterActorRuntimeSet Players;
    public Transform threshold;
    public enum Direction { Forward, Backward, Up}
    public Direction direction;

    private Rigidbody2D body;
    private CharacterActor currentPlayer = null;
    private void Awake()
    {
        // The body is kinematic with interpolation, so MovePosition drives it smoothly and physics
        // forces never push it.
        body = gameObject.AddComponent<Rigidbody2D>();
        body.isKinematic = true;
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
    }

    private void OnEnable()
    {
        Players.OnObjectRemoved += OnPlayerRemoved;
    }
    private void OnDisable()
    {
        Players.OnObjectRemoved -= OnPlayerRemoved;
    }

    private void OnPlayerRemoved(CharacterActor player)
    {
        if (player == currentPlayer)
        {
            currentPlayer = null;
        }
    }

    private void FixedUpdate()
    {
        if (currentPlayer == null)
        {
            // If the set is empty, nothing moves this step and the lookup is retried on the next
            // one.
            currentPlayer = Players.getOne();
            if (currentPlayer == null)
            {
                return;
            }
        }
        switch (direction)
        {
            case Direction.Forward:
                // For example, threshold x 10 and player x 7 keeps the body at 10; player x 12
                // moves it to 12. The other axis is always taken from the threshold.
                body.MovePosition(new Vector2(Mathf.Max(threshold.position.x, currentPlayer.Position.x), threshold.position.y));
                break;
            case Direction.Up:
                body.MovePosition(new Vector2(threshold.position.x, Mathf.Max(threshold.position.y, currentPlayer.Position.y)));
                break;
            case Direction.Backward:
                body.MovePosition(new Vector2(Mathf.Min(threshold.position.x, currentPlayer.Position.x), threshold.position.y));
                break;
        }
    }
}
