/*
 * Resizes a BoxCollider2D each physics step so that one chosen edge follows the reference
 * transform's position plus sourceOffset, while the opposite edge stays where it is. OnEnable
 * starts a coroutine that waits for every fixed update and then calls updateCollider, and
 * OnDisable stops it. Each update finds the collider's current world edges from its transform
 * position, offset and size. It clamps the target so the box keeps at least minHeight along the
 * moving axis, then changes size by the difference and shifts offset by half of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColliderShapeController : MonoBehaviour
{
    /// <summary>
    /// The collider to change.
    /// </summary>
    public BoxCollider2D collider;

    /// <summary>
    /// The position used to change the shape of the body.
    /// </summary>
    public Transform ReferencePosition;

    /// <summary>
    /// The anchor position of the collider.
    /// </summary>
    public ColliderAnchor colliderAnchor;

    /// <summary>
    /// The offset of the reference position.
    /// </summary>
    public Vector3 sourceOffset;

    /// <summary>
    /// The minimum height of the area.
    /// </summary>
    public float minHeight = 0.1f;

    /// <summary>
    /// The fixed update wait.
    /// </summary>
    private WaitForFixedUpdate wait = new WaitForFixedUpdate();

    /// <summary>
    /// Updates the shape of the collider based on the variables.
    /// </summary>
    private void updateCollider()
    {
        // If either reference is unassigned, the update does nothing and the collider keeps its
        // current shape.
        if (ReferencePosition != null && collider != null)
        {
            // The anchor names the edge that moves; the opposite edge is the one held fixed.
            if (colliderAnchor == ColliderAnchor.Top)
            {
                var top = (ReferencePosition.position + sourceOffset).y;
                // Example: position.y 0, offset.y 0 and size.y 2 give a top of 1 and a bottom of
                // -1.
                var transformTop = collider.transform.position.y + (collider.offset).y + collider.size.y / 2;
                var transformBottom = transformTop - collider.size.y;

                // With a bottom of -1 and minHeight 0.1, a target of -0.95 is raised to -0.9, so
                // the box never gets thinner than 0.1.
                if (top < transformBottom + minHeight)
                {
                    top = transformBottom + minHeight;
                }

                // A target of 2 against a top of 1 gives an offset of 1, so the height grows from
                // 2 to 3.
                var offset = top - transformTop;

                collider.size = new Vector2(collider.size.x, collider.size.y + offset);
                // The centre moves up by half the change, from 0 to 0.5, which keeps the bottom at
                // -1 while the top reaches 2.
                collider.offset = new Vector2(collider.offset.x, collider.offset.y + offset / 2);
            }
            else if (colliderAnchor == ColliderAnchor.Bottom)
            {
                var bottom = (ReferencePosition.position + sourceOffset).y;
                var transformTop = collider.transform.position.y + (collider.offset).y + collider.size.y / 2;
                var transformBottom = transformTop - collider.size.y;

                if (bottom > transformTop - minHeight)
                {
                    bottom = transformTop - minHeight;
                }

                // The offset is positive when the target lies below the current bottom, so the box
                // grows downward.
                var offset = transformBottom - bottom;

                collider.size = new Vector2(collider.size.x, collider.size.y + offset);
                collider.offset = new Vector2(collider.offset.x, collider.offset.y - offset / 2);
            }
            else if (colliderAnchor == ColliderAnchor.Right)
            {
                var right = (ReferencePosition.position + sourceOffset).x;
                var transformRight = collider.transform.position.x + (collider.offset).x + collider.size.x / 2;
                var transformLeft = transformRight - collider.size.x;

                // On the horizontal anchors, minHeight acts as the minimum width.
                if (right < transformLeft + minHeight)
                {
                    right = transformLeft + minHeight;
                }

                var offset = right - transformRight;

                collider.size = new Vector2(collider.size.x + offset, collider.size.y);
                collider.offset = new Vector2(collider.offset.x + offset / 2, collider.offset.y);
            }
            else if (colliderAnchor == ColliderAnchor.Left)
            {
                var left = (ReferencePosition.position + sourceOffset).x;
                var transformRight = collider.transform.position.x + (collider.offset).x + collider.size.x / 2;
                var transformLeft = transformRight - collider.size.x;

                if (left > transformRight - minHeight)
                {
                    left = transformRight - minHeight;
                }

                var offset = transformLeft - left;

                collider.size = new Vector2(collider.size.x + offset, collider.size.y);
                collider.offset = new Vector2(collider.offset.x - offset / 2, collider.offset.y);
            }
        }
    }

    private void OnEnable()
    {
        StartCoroutine(updatePhysics());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Updates the physics each fixed update until object is disabled.
    /// </summary>
    private IEnumerator updatePhysics()
    {
        while (enabled)
        {
            // The loop waits before its first update, so the first resize happens after the first
            // fixed step.
            yield return wait;
            updateCollider();
        }
    }

    public enum ColliderAnchor
    {
        Top, Bottom, Right, Left
    }
}
