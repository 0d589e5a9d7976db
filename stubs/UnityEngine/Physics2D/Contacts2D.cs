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

        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }

        public Collider2D collider => m_Collider;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        /// <summary>The body's transform when the collider is attached to one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                var body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }

        internal RaycastHit2D(Collider2D collider, Vector2 centroid, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            this.centroid = centroid;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
        }

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    /// <summary>A contact seen from one side: `collider` is the other collider, `otherCollider` this side's.</summary>
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points from the other collider towards this side.</summary>
        public Vector2 normal { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public float separation { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public bool enabled => collider != null;
    }

    /// <summary>What OnCollisionEnter2D/Stay2D/Exit2D receive: `collider` is the incoming (other) collider.</summary>
    public class Collision2D
    {
        internal ContactPoint2D[] contactsValue = Array.Empty<ContactPoint2D>();

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public bool enabled => collider != null;

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;

        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;

        public ContactPoint2D[] contacts => (ContactPoint2D[])contactsValue.Clone();

        public int contactCount => contactsValue.Length;

        public ContactPoint2D GetContact(int index) => contactsValue[index];

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, contactsValue.Length);
            Array.Copy(contactsValue, contacts, n);
            return n;
        }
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

        public bool isFiltering => !useTriggers || useLayerMask || useDepth || useNormalAngle;

        /// <summary>A filter that keeps everything, triggers included.</summary>
        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            useLayerMask = false;
            layerMask = Physics2D.AllLayers;
            useDepth = false;
            useOutsideDepth = false;
            minDepth = float.NegativeInfinity;
            maxDepth = float.PositiveInfinity;
            useNormalAngle = false;
            useOutsideNormalAngle = false;
            minNormalAngle = 0f;
            maxNormalAngle = 359.9999f;
            return this;
        }

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        public void ClearLayerMask() => useLayerMask = false;

        public void SetDepth(float minDepth, float maxDepth)
        {
            this.minDepth = minDepth;
            this.maxDepth = maxDepth;
            useDepth = true;
        }

        public void ClearDepth() => useDepth = false;

        public void SetNormalAngle(float minNormalAngle, float maxNormalAngle)
        {
            this.minNormalAngle = minNormalAngle;
            this.maxNormalAngle = maxNormalAngle;
            useNormalAngle = true;
        }

        public void ClearNormalAngle() => useNormalAngle = false;

        public bool IsFilteringTrigger(Collider2D collider) => !useTriggers && collider.isTrigger;

        public bool IsFilteringLayerMask(GameObject obj) => useLayerMask && (layerMask.value & (1 << obj.layer)) == 0;
    }
}
