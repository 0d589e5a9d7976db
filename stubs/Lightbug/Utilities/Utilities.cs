// Stand-in for Lightbug Character Controller Pro's utilities (Lightbug.Utilities; the asset is not
// available here): the contact, trigger and hit records the actor fills, the cast filter, and the
// helper functions the game calls. HitInfoFilter lives here in this project's copy of the asset.
using UnityEngine;

namespace Lightbug.Utilities
{
    /// <summary>A collision contact of the actor (a wall, the ceiling or the ground).</summary>
    public struct Contact
    {
        public Vector3 point;
        /// <summary>Points from the touched surface towards the actor.</summary>
        public Vector3 normal;
        /// <summary>Velocity of the touched object relative to the actor.</summary>
        public Vector3 relativeVelocity;
        public Collider2D collider2D;
        public GameObject gameObject;

        public Contact(Vector3 point, Vector3 normal, Vector3 relativeVelocity, Collider2D collider2D)
        {
            this.point = point;
            this.normal = normal;
            this.relativeVelocity = relativeVelocity;
            this.collider2D = collider2D;
            gameObject = collider2D != null ? collider2D.gameObject : null;
        }
    }

    /// <summary>A trigger collider the actor's body is inside.</summary>
    public struct Trigger
    {
        public Collider2D collider2D;
        public GameObject gameObject;
        public Transform transform;
        /// <summary>True during the first physics step after the body entered the trigger.</summary>
        public bool firstContact;

        public Trigger(Collider2D collider2D)
        {
            this.collider2D = collider2D;
            gameObject = collider2D.gameObject;
            transform = collider2D.transform;
            firstContact = true;
        }
    }

    /// <summary>The result of a cast: the first solid collider along it.</summary>
    public struct HitInfo
    {
        public bool hit;
        public Vector3 point;
        /// <summary>Surface normal at the hit point.</summary>
        public Vector3 normal;
        public Vector3 direction;
        public float distance;
        public Collider2D collider2D;
        public Rigidbody2D rigidbody2D;
        public Transform transform;

        internal HitInfo(RaycastHit2D h, Vector3 direction)
        {
            hit = h.collider != null;
            point = h.point;
            normal = h.normal;
            this.direction = direction;
            distance = h.distance;
            collider2D = h.collider;
            rigidbody2D = h.rigidbody;
            transform = h.collider != null ? h.collider.transform : null;
        }
    }

    /// <summary>What a cast of the physics component keeps.</summary>
    public struct HitInfoFilter
    {
        public LayerMask collisionLayerMask;
        /// <summary>Skips colliders attached to a non-kinematic Rigidbody2D.</summary>
        public bool ignoreRigidbodies;
        public bool ignoreTriggers;
        /// <summary>Hits nearer than this are skipped.</summary>
        public float minimumDistance;
        /// <summary>Hits farther than this are skipped.</summary>
        public float maximumDistance;

        public HitInfoFilter(LayerMask collisionLayerMask, bool ignoreRigidbodies, bool ignoreTriggers)
            : this(collisionLayerMask, ignoreRigidbodies, ignoreTriggers, 0f, float.PositiveInfinity) { }

        public HitInfoFilter(LayerMask collisionLayerMask, bool ignoreRigidbodies, bool ignoreTriggers, float minimumDistance, float maximumDistance)
        {
            this.collisionLayerMask = collisionLayerMask;
            this.ignoreRigidbodies = ignoreRigidbodies;
            this.ignoreTriggers = ignoreTriggers;
            this.minimumDistance = minimumDistance;
            this.maximumDistance = maximumDistance;
        }

        internal bool Keeps(RaycastHit2D h)
        {
            var c = h.collider;
            if (c == null || !c.enabled) return false;
            if (ignoreTriggers && c.isTrigger) return false;
            if (ignoreRigidbodies && c.attachedRigidbody != null && c.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic) return false;
            return h.distance >= minimumDistance && h.distance <= maximumDistance;
        }
    }

    /// <summary>What a ground check found.</summary>
    public struct CollisionInfo
    {
        public bool collisionFound;
        public HitInfo hitInfo;
        /// <summary>Displacement from the checked position to the ground.</summary>
        public Vector3 displacement;
        public Vector3 contactPoint;
        public Vector3 contactNormal;
    }

    public static class CustomUtilities
    {
        /// <summary>An arrow from `from` to `to` (debug lines only; nothing is drawn here).</summary>
        public static void DrawArrowGizmo(Vector3 from, Vector3 to, Color color, float headSize = 0.25f)
        {
            Debug.DrawLine(from, to, color);
            Vector3 dir = to - from;
            if (dir.sqrMagnitude < 1e-8f) return;
            Vector3 back = -dir.normalized * headSize;
            Vector3 side = Vector3.Cross(dir.normalized, Vector3.forward) * headSize * 0.5f;
            Debug.DrawLine(to, to + back + side, color);
            Debug.DrawLine(to, to + back - side, color);
        }

        /// <summary>A cross of the given size around a point (debug lines only).</summary>
        public static void DrawCross(Vector3 center, float size, Color color)
        {
            float h = size * 0.5f;
            Debug.DrawLine(center - Vector3.right * h, center + Vector3.right * h, color);
            Debug.DrawLine(center - Vector3.up * h, center + Vector3.up * h, color);
        }

        /// <summary>Whether `a` is within `tolerance` of `b`.</summary>
        public static bool isCloseTo(float a, float b, float tolerance) => Mathf.Abs(a - b) <= tolerance;

        /// <summary>The object's T, added when it has none.</summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var found = gameObject.GetComponent<T>();
            return found != null ? found : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The first T2 in the branch rooted at the nearest T1 at or above the component (the
        /// component's own object and below when there is no T1).
        /// </summary>
        public static T2 GetComponentInBranch<T1, T2>(this Component component, bool includeInactive = true)
            where T1 : Component where T2 : Component
        {
            var root = component.GetComponentInParent<T1>(true);
            var from = root != null ? root.gameObject : component.gameObject;
            return from.GetComponentInChildren<T2>(includeInactive);
        }
    }
}
