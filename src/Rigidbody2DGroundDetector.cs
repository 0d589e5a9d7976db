/*
 * Works out, on each call, whether a 2D rigidbody stands on ground, using its current contacts.
 * updateGroundedStatus first moves current values into the last-frame fields and resets the
 * current ones. It then keeps contacts whose normal lies within maxSlopeInclination of groundUp,
 * drops those moving away from the surface, and averages the rest. Contacts on layers outside
 * GroundLayerMask only mark falling as obstructed.
 */
using UnityEngine;

[System.Serializable]
public class Rigidbody2DGroundDetector
{
    public bool grounded { get; private set; }
    public bool fallingObstructed { get; private set; }

    public bool wasGroundedLastFrame { get; private set; }

    public Vector2 lastGroundNormal { get; private set; }
    public Vector2 groundVelocity { get; private set; }
    public Vector2 groundNormal { get; private set; }

    public Vector2 groundContactPoint { get; private set; }
    public Vector2 lastGroundContactPoint { get; private set; }

    public Collider2D groundCollider { get; private set; }
    public Collider2D lastGroundCollider { get; private set; }

    public bool inSlope { get; private set; }
    public float inclination { get; private set; }

    public float lastTimeGrounded { get; private set; }
    public float lastRecordedNotGroundedSpeed { get; private set;}

    public Vector2 groundUp = Vector2.up;
    public LayerMask GroundLayerMask;

    [Range(0, 180)]
    public float maxSlopeInclination = 45;

    public void updateGroundedStatus(Rigidbody2D rb2d)
    {
        wasGroundedLastFrame = grounded;
        // Last-ground values refresh only when the previous call was grounded, so they keep the
        // most recent ground while airborne.
        lastGroundNormal = (wasGroundedLastFrame) ? groundNormal : lastGroundNormal;
        lastGroundContactPoint = (wasGroundedLastFrame) ? groundContactPoint : lastGroundContactPoint;

        if (wasGroundedLastFrame)
        {
            // groundCollider is cleared right after this swap, so the net effect is
            // lastGroundCollider taking the previous ground collider.
            var aux = lastGroundCollider;
            lastGroundCollider = groundCollider;
            groundCollider = aux;
        }

        groundNormal = Vector2.zero;
        groundContactPoint = Vector2.zero;
        groundVelocity = Vector2.zero;
        groundCollider = null;
        grounded = false;
        fallingObstructed = false;
        inclination = 0;

        // Only as many contacts as the buffer holds are read, five here, and the buffer is static,
        // so all detectors share it.
        int contactCount = rb2d.GetContacts(groundContactBuffer);
        int groundedCount = 0;

        for (int i = 0; i < contactCount; i++)
        {
            var cPoint = groundContactBuffer[i];

            if (ContactInDirection(cPoint, maxSlopeInclination, groundUp))
            {
                // Check if grounds contacts are entering or leaving
                if (cPoint.relativeVelocity.sqrMagnitude > 0.001f)
                {
                    // A moving contact is skipped when its relative velocity points more than 91
                    // degrees from the last ground normal, or more than 90 degrees from groundUp
                    // if the body was not grounded before; nearly still contacts bypass this test.
                    if (wasGroundedLastFrame)
                    {
                        const float transY = 1;
                        if (Vector3.Angle(cPoint.relativeVelocity, lastGroundNormal) > 90f + transY)
                            continue;
                    }
                    else if (Vector3.Angle(cPoint.relativeVelocity, groundUp) > 90f)
                    {
                        continue;
                    }
                }

                if (!ContainsLayer(GroundLayerMask, cPoint.collider.gameObject.layer))
                {
                    // Upward-facing contacts on other layers block falling without counting as
                    // ground.
                    fallingObstructed = true;
                    continue;
                }

                groundNormal += cPoint.normal;
                groundContactPoint += cPoint.point;
                groundedCount++;

                grounded = true;
                fallingObstructed = true;
                groundCollider = cPoint.collider;
            }
        }

        if (grounded)
        {
            // Normal and point are plain averages: normals (0,1) and (0.6,0.8) give (0.3,0.9), not
            // unit length, though Vector2.Angle below uses direction only.
            groundNormal /= (float)groundedCount;
            groundContactPoint /= (float)groundedCount;
            lastTimeGrounded = Time.time;
            inclination = Vector2.Angle(groundUp, groundNormal);
        }

        // Any tilt above 0.1 degrees counts as a slope.
        inSlope = grounded && (Vector2.Angle(groundNormal, groundUp) > 0.1f);

        if (!grounded)
        {
            // Vertical speed is recorded only while airborne, so after landing it holds the last
            // airborne value.
            lastRecordedNotGroundedSpeed = rb2d.velocity.y;
        }
    }

    private static ContactPoint2D[] groundContactBuffer = new ContactPoint2D[5];

    /// <summary>
    /// Rejects near-zero normals, then accepts normals within minAngle degrees of direction: with
    /// 45, a 30 degree slope counts and a vertical wall does not.
    /// </summary>
    protected static bool ContactInDirection(ContactPoint2D cPoint, float minAngle, Vector2 direction)
    {
        return (cPoint.normal.sqrMagnitude >= 0.001f) && (Vector2.Angle(cPoint.normal, direction) <= minAngle);
    }

    protected bool ContainsLayer(LayerMask mask, int layer)
    {
        // True only when the layer's bit is already in the mask, since OR-ing it in then changes
        // nothing.
        return mask == (mask | (1 << layer));
    }
}
