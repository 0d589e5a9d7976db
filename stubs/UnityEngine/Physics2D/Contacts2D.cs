// Stand-in for the result and filter types of the engine's 2D physics (the engine is not available
// here): RaycastHit2D, ContactPoint2D, Collision2D and ContactFilter2D, as plain data filled by the
// physics stand-in (PhysicsWorld2D).
using System;

namespace UnityEngine
{
    /// <summary>One hit of a ray or shape cast. A default value (no collider) is false.</summary>
    public struct RaycastHit2D
    {
        Collider2D m_Collider;

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }

        public Collider2D collider => m_Collider;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    /// <summary>A contact seen from one side: `collider` is the other collider.</summary>
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points from the other collider towards this side.</summary>
        public Vector2 normal { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    /// <summary>What OnCollisionEnter2D/Stay2D/Exit2D receive: `collider` is the incoming (other) collider.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }

    /// <summary>Which colliders a query or contact list keeps. A default filter drops triggers.</summary>
    [Serializable]
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useOutsideDepth;
        public bool useNormalAngle;
        public bool useOutsideNormalAngle;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;
        public float minNormalAngle;
        public float maxNormalAngle;
    }
}
