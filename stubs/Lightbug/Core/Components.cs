// Stand-in for the parts of Lightbug Character Controller Pro's actor (the asset is not available
// here): the CharacterBody (size, mass, 2D), the collider and rigidbody wrappers, the actor's physics
// component (casts on the 2D physics stand-in) and its ground check.
using Lightbug.Utilities;
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Core
{
    /// <summary>The actor's body: default size (width, height), mass and whether it is 2D.</summary>
    public class CharacterBody : MonoBehaviour
    {
        public bool is2D = true;
        /// <summary>Width and height of the body; the actor's default body size.</summary>
        public Vector2 bodySize = new Vector2(1f, 2f);
        public float mass = 50f;

        public bool Is2D => is2D;

        public float Mass => mass;

        /// <summary>The body collider's wrapper (set up by the actor).</summary>
        public ColliderComponent ColliderComponent { get; internal set; }

        public RigidbodyComponent RigidbodyComponent { get; internal set; }
    }

    /// <summary>Wraps the body collider; enabling or disabling the wrapper does the same to the collider.</summary>
    public abstract class ColliderComponent : MonoBehaviour
    {
        Collider2D wrapped;

        public Collider2D collider
        {
            get
            {
                if (wrapped == null) wrapped = FindCollider();
                return wrapped;
            }
        }

        internal void Bind(Collider2D c) => wrapped = c;

        protected abstract Collider2D FindCollider();

        void OnEnable()
        {
            if (collider != null) collider.enabled = true;
        }

        void OnDisable()
        {
            if (collider != null) collider.enabled = false;
        }
    }

    public abstract class ColliderComponent2D : ColliderComponent
    {
    }

    public class BoxColliderComponent2D : ColliderComponent2D
    {
        protected override Collider2D FindCollider() => GetComponent<BoxCollider2D>();
    }

    public class CapsuleColliderComponent2D : ColliderComponent2D
    {
        protected override Collider2D FindCollider() => GetComponent<CapsuleCollider2D>();
    }

    /// <summary>Wraps a rigidbody: position, velocity, kinematic moves and forces.</summary>
    public abstract class RigidbodyComponent : MonoBehaviour
    {
        public abstract Vector3 Position { get; set; }

        /// <summary>Where the body will be after the pending kinematic move (its position when there is none).</summary>
        public abstract Vector3 DesiredPosition { get; }

        public abstract Vector3 Velocity { get; set; }

        public abstract bool IsKinematic { get; set; }

        /// <summary>Moves the body to that position at the next physics step.</summary>
        public abstract void Move(Vector3 position);

        public abstract void AddForceToRigidbody(Vector3 force, ForceMode forceMode = ForceMode.Force);
    }

    /// <summary>Wraps the object's Rigidbody2D (added when missing).</summary>
    public class RigidbodyComponent2D : RigidbodyComponent
    {
        Rigidbody2D body;

        Rigidbody2D Body
        {
            get
            {
                if (body == null)
                {
                    body = GetComponent<Rigidbody2D>();
                    if (body == null) body = gameObject.AddComponent<Rigidbody2D>();
                }
                return body;
            }
        }

        void Awake() => _ = Body;

        public override Vector3 Position
        {
            get => Body.position;
            set => Body.position = value;
        }

        public override Vector3 DesiredPosition => Body.pendingPosition ?? Body.position;

        public override Vector3 Velocity
        {
            get => Body.velocity;
            set => Body.velocity = value;
        }

        public override bool IsKinematic
        {
            get => Body.isKinematic;
            set => Body.isKinematic = value;
        }

        public bool simulated
        {
            get => Body.simulated;
            set => Body.simulated = value;
        }

        public override void Move(Vector3 position) => Body.MovePosition(position);

        public override void AddForceToRigidbody(Vector3 force, ForceMode forceMode = ForceMode.Force)
        {
            var rb = Body;
            switch (forceMode)
            {
                case ForceMode.Impulse:
                    rb.AddForce(force, ForceMode2D.Impulse);
                    break;
                case ForceMode.VelocityChange:
                    if (rb.bodyType == RigidbodyType2D.Dynamic) rb.velocity += (Vector2)force;
                    break;
                case ForceMode.Acceleration:
                    rb.AddForce((Vector2)force * rb.mass, ForceMode2D.Force);
                    break;
                default:
                    rb.AddForce(force, ForceMode2D.Force);
                    break;
            }
        }
    }

    /// <summary>The actor's physics queries and contact lists.</summary>
    public class PhysicsComponent
    {
        readonly CharacterActor actor;

        internal PhysicsComponent(CharacterActor actor) => this.actor = actor;

        /// <summary>The layers the actor collides with (from the 2D layer collision matrix).</summary>
        public LayerMask CollisionLayerMask => actor.CollisionMask();

        /// <summary>A ray from `origin` along `castDisplacement` (its length is the distance); the actor's own colliders are skipped.</summary>
        public bool Raycast(ref HitInfo hitInfo, Vector3 origin, Vector3 castDisplacement, HitInfoFilter hitInfoFilter)
        {
            hitInfo = default;
            float distance = castDisplacement.magnitude;
            if (distance < 1e-6f) return false;
            Vector2 dir = (Vector2)castDisplacement / distance;
            foreach (var h in Physics2D.RaycastAll(origin, dir, distance, hitInfoFilter.collisionLayerMask))
            {
                if (actor.IsOwn(h.collider) || !hitInfoFilter.Keeps(h)) continue;
                hitInfo = new HitInfo(h, dir);
                return true;
            }
            return false;
        }

        /// <summary>Forgets the wall and ceiling contacts.</summary>
        public void ClearContacts() => actor.ClearContacts();

        /// <summary>Forgets the triggers the body is in (they come back with the next trigger messages).</summary>
        public void ClearTriggers() => actor.ClearTriggers();
    }

    /// <summary>The actor's ground check.</summary>
    public class CharacterCollisions
    {
        readonly CharacterActor actor;

        internal CharacterCollisions(CharacterActor actor) => this.actor = actor;

        /// <summary>
        /// Casts the actor's footprint down from `stepOffset` above `position` to `backstepDistance` below
        /// it; true when it meets ground the filter keeps.
        /// </summary>
        public bool CheckForGround(out CollisionInfo collisionInfo, Vector3 position, float stepOffset, float backstepDistance, HitInfoFilter hitInfoFilter)
        {
            collisionInfo = default;
            var size = new Vector2(actor.BodySize.x, 0.04f);
            Vector2 from = position + actor.Up * stepOffset;
            float distance = stepOffset + backstepDistance;
            var center = from + Vector2.up * (size.y * 0.5f);
            foreach (var h in Physics2D.BoxCastAll(center, size, 0f, Vector2.down, distance, hitInfoFilter.collisionLayerMask))
            {
                if (actor.IsOwn(h.collider) || !hitInfoFilter.Keeps(h)) continue;
                collisionInfo.collisionFound = true;
                collisionInfo.hitInfo = new HitInfo(h, Vector2.down);
                collisionInfo.contactPoint = h.point;
                collisionInfo.contactNormal = h.normal;
                collisionInfo.displacement = Vector2.down * h.distance - (Vector2)(actor.Up * stepOffset);
                return true;
            }
            return false;
        }
    }
}
