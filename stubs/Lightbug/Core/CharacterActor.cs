// Stand-in for Lightbug Character Controller Pro's CharacterActor (the asset is not available here),
// with the members this project added to its copy. A kinematic 2D body moved on the physics stand-in:
// each physics step it runs its state controller, then moves by Velocity * dt casting its box against
// the solid colliders of its collision layers (horizontal, then vertical, with a small step up), finds
// the ground with a short cast down, and keeps the wall, ceiling and trigger contacts. Gravity is not
// applied here: the states apply it (src/GravityProcessor.cs).
using System;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Core
{
    /// <summary>Ground state. Grounded and OnTheGround are this project's names for the stable and unstable grounded states.</summary>
    public enum CharacterActorState
    {
        NotGrounded = 0,
        StableGrounded = 1,
        UnstableGrounded = 2,
        Grounded = StableGrounded,
        OnTheGround = UnstableGrounded,
    }

    /// <summary>The body height against the default one (this project's addition).</summary>
    public enum BodySizeState
    {
        Default,
        Reduced,
        Enlarged,
    }

    [RequireComponent(typeof(CharacterBody), typeof(Rigidbody2D))]
    public class CharacterActor : MonoBehaviour
    {
        /// <summary>Each live actor's own colliders (the body collider), to find the actor a collider belongs to.</summary>
        public static Dictionary<Collider2D, CharacterActor> ActorColliderCache = new Dictionary<Collider2D, CharacterActor>();

        static CharacterActor() => EngineStandIn.ResetHooks += () => ActorColliderCache.Clear();

        /// <summary>Gap kept between the cast box and the surfaces (world units).</summary>
        const float Skin = 0.01f;
        /// <summary>How far below the feet ground still counts when the actor was not grounded.</summary>
        const float GroundCheckDistance = 0.05f;

        /// <summary>Steps up to this height are climbed while grounded.</summary>
        const float StepUpDistance = 0.5f;
        /// <summary>While grounded, ground this far below is followed (steps down).</summary>
        const float StepDownDistance = 0.5f;

        [Header("Ground")]
        /// <summary>Never grounded while set (this project's addition).</summary>
        public bool alwaysNotGrounded;
        /// <summary>Moves without collisions while set.</summary>
        public bool isKinematic;

        [Header("Weight")]
        /// <summary>Whether states push their weight (mass × weightGravity) on dynamic ground.</summary>
        public bool applyWeightToGround = true;
        public float weightGravity = 9.8f;

        // ---------------------------------------------------------------- runtime state

        bool initialized;
        CharacterBody characterBody;
        Rigidbody2D body2D;
        Collider2D bodyCollider;
        ColliderComponent colliderComponent;
        RigidbodyComponent rigidbodyComponent;
        PhysicsComponent physicsComponent;
        CharacterCollisions collisions;
        CharacterStateController stateController;
        CharacterBrain brain;
        readonly List<Collider2D> ownColliders = new List<Collider2D>();
        readonly List<Trigger> triggers = new List<Trigger>();

        Vector3 velocity;
        Vector3 forward = Vector3.right;
        Vector2 bodySize;
        bool isGrounded, wasGrounded, isStable;
        int forceNotGroundedFrames;
        Vector3? pendingMove;
        bool teleported;

        Collider2D groundCollider;
        Vector3 groundPoint, groundNormal = Vector3.up;
        Vector3 lastGroundColliderPosition;
        Transform indirectGround;
        Vector3 lastIndirectGroundPosition;
        bool isOnEdge;
        float edgeAngle;
        float notGroundedTime;

        bool wallCollision, headCollision;
        Contact wallContact, headContact;
        Collider2D lastHeadCollider;
        Vector3 lastHeadColliderPosition;

        // ---------------------------------------------------------------- events

        /// <summary>The horizontal move was blocked by a wall this step.</summary>
        public event Action<Contact> OnWallHit;

        /// <summary>Teleport was called (new position and rotation).</summary>
        public event Action<Vector3, Quaternion> OnTeleport;

        // ---------------------------------------------------------------- parts

        public CharacterBody CharacterBody { get { Init(); return characterBody; } }

        public ColliderComponent ColliderComponent { get { Init(); return colliderComponent; } }

        public RigidbodyComponent RigidbodyComponent { get { Init(); return rigidbodyComponent; } }

        public PhysicsComponent PhysicsComponent { get { Init(); return physicsComponent; } }

        public CharacterCollisions characterCollisions { get { Init(); return collisions; } }

        /// <summary>The state controller on this object or below (this project's addition).</summary>
        public CharacterStateController CharacterStateController
        {
            get
            {
                if (stateController == null) stateController = GetComponentInChildren<CharacterStateController>(true);
                return stateController;
            }
        }

        /// <summary>The brain on this object, below, or above (this project's addition).</summary>
        public CharacterBrain CharacterBrain
        {
            get
            {
                if (brain == null)
                {
                    brain = GetComponentInChildren<CharacterBrain>(true);
                    if (brain == null) brain = GetComponentInParent<CharacterBrain>(true);
                }
                return brain;
            }
        }

        // ---------------------------------------------------------------- position and velocity

        public Vector3 Up => Vector3.up;

        /// <summary>The facing: right or left. A vector with no horizontal part keeps the facing.</summary>
        public Vector3 Forward
        {
            get => forward;
            set
            {
                if (Mathf.Abs(value.x) > 1e-4f) forward = value.x > 0f ? Vector3.right : Vector3.left;
            }
        }

        /// <summary>Faces right or left (this project's addition).</summary>
        public void ForceForward(bool right) => forward = right ? Vector3.right : Vector3.left;

        /// <summary>The feet: the bottom center of the body.</summary>
        public Vector3 Position
        {
            get => transform.position;
            set
            {
                var p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        public Vector3 Velocity
        {
            get => velocity;
            set => velocity = new Vector3(value.x, value.y, 0f);
        }

        /// <summary>The part of the velocity across Up (horizontal).</summary>
        public Vector3 PlanarVelocity
        {
            get => Vector3.ProjectOnPlane(velocity, Up);
            set => Velocity = Vector3.ProjectOnPlane(value, Up) + VerticalVelocity;
        }

        /// <summary>The part of the velocity along Up.</summary>
        public Vector3 VerticalVelocity
        {
            get => Vector3.Project(velocity, Up);
            set => Velocity = PlanarVelocity + Vector3.Project(value, Up);
        }

        /// <summary>The velocity in the actor's frame (the actor stays upright, so the world one).</summary>
        public Vector3 LocalVelocity => velocity;

        /// <summary>The velocity the body really moved with in the last step (ground carrying left out).</summary>
        public Vector3 PostSimulationVelocity { get; private set; }

        public bool IsKinematic
        {
            get => isKinematic;
            set => isKinematic = value;
        }

        // ---------------------------------------------------------------- geometry

        public Vector2 BodySize { get { Init(); return bodySize; } }

        public Vector2 DefaultBodySize => CharacterBody.bodySize;

        public BodySizeState BodySizeHeightState
        {
            get
            {
                float d = BodySize.y - DefaultBodySize.y;
                return Mathf.Abs(d) < 1e-3f ? BodySizeState.Default : d < 0f ? BodySizeState.Reduced : BodySizeState.Enlarged;
            }
        }

        public Vector3 Center => Position + Up * (BodySize.y * 0.5f);

        public Vector3 Top => Position + Up * BodySize.y;

        public Vector3 Bottom => Position;

        /// <summary>The center of the lower round end of the capsule.</summary>
        public Vector3 BottomCenter => Position + Up * (BodySize.x * 0.5f);

        /// <summary>The steepest ground that is stable (degrees).</summary>
        public float SlopeLimit => 55f;

        // ---------------------------------------------------------------- ground

        public bool IsGrounded => isGrounded;

        public bool WasGrounded => wasGrounded;

        public bool IsStable => isGrounded && isStable;

        public bool IsAscending => !isGrounded && velocity.y > 0f;

        public bool IsFalling => !isGrounded && velocity.y < 0f;

        public CharacterActorState CurrentState
            => !isGrounded ? CharacterActorState.NotGrounded : isStable ? CharacterActorState.StableGrounded : CharacterActorState.UnstableGrounded;

        /// <summary>Seconds since the actor left the ground (0 while grounded).</summary>
        public float NotGroundedTime => notGroundedTime;

        public Collider2D GroundCollider2D => isGrounded ? groundCollider : null;

        public GameObject GroundObject => isGrounded && groundCollider != null ? groundCollider.gameObject : null;

        /// <summary>The last ground stood on, kept in the air (this project's addition).</summary>
        [NonSerialized] public GameObject lastGroundObject;

        public Vector3 GroundContactPoint => isGrounded ? groundPoint : Position;

        public Vector3 GroundContactNormal => isGrounded ? groundNormal : Up;

        public Vector3 GroundStableNormal => IsStable ? groundNormal : Up;

        public float GroundSlopeAngle => isGrounded ? Vector3.Angle(Up, groundNormal) : 0f;

        /// <summary>Grounded with the feet's center past the edge of the ground.</summary>
        public bool IsOnEdge => isGrounded && isOnEdge;

        public float EdgeAngle => IsOnEdge ? edgeAngle : 0f;

        // ---------------------------------------------------------------- walls, head, triggers

        public bool WallCollision => wallCollision;

        public Contact WallContact => wallContact;

        public bool HeadCollision => headCollision;

        public Contact HeadContact => headContact;

        /// <summary>Angle between Up and the ceiling's normal (180 for a flat ceiling).</summary>
        public float HeadAngle => headCollision ? Vector3.Angle(Up, headContact.normal) : 0f;

        /// <summary>The trigger colliders the body is inside.</summary>
        public List<Trigger> Triggers => triggers;

        // ---------------------------------------------------------------- setup

        protected virtual void Awake() => Init();

        void OnEnable()
        {
            Init();
            foreach (var c in ownColliders)
                if (c != null) ActorColliderCache[c] = this;
        }

        /// <summary>No exit messages reach an inactive object: the triggers are entered again when it comes back.</summary>
        void OnDisable() => triggers.Clear();

        void OnDestroy()
        {
            foreach (var c in ownColliders)
                if (c != null && ActorColliderCache.TryGetValue(c, out var a) && a == this) ActorColliderCache.Remove(c);
        }

        void Init()
        {
            if (initialized) return;
            initialized = true;

            characterBody = GetComponent<CharacterBody>();
            if (characterBody == null) characterBody = gameObject.AddComponent<CharacterBody>();
            bodySize = characterBody.bodySize;

            body2D = GetComponent<Rigidbody2D>();
            if (body2D == null) body2D = gameObject.AddComponent<Rigidbody2D>();
            body2D.bodyType = RigidbodyType2D.Kinematic;
            body2D.useFullKinematicContacts = true;
            body2D.velocity = Vector2.zero;

            foreach (var c in GetComponents<Collider2D>())
                if (!c.isTrigger && (c is CapsuleCollider2D || c is BoxCollider2D)) { bodyCollider = c; break; }
            if (bodyCollider == null) bodyCollider = gameObject.AddComponent<CapsuleCollider2D>();
            ApplyColliderSize();

            colliderComponent = GetComponent<ColliderComponent>();
            if (colliderComponent == null)
                colliderComponent = bodyCollider is BoxCollider2D
                    ? gameObject.AddComponent<BoxColliderComponent2D>()
                    : (ColliderComponent)gameObject.AddComponent<CapsuleColliderComponent2D>();
            colliderComponent.Bind(bodyCollider);
            characterBody.ColliderComponent = colliderComponent;

            rigidbodyComponent = GetComponent<RigidbodyComponent>();
            if (rigidbodyComponent == null) rigidbodyComponent = gameObject.AddComponent<RigidbodyComponent2D>();
            characterBody.RigidbodyComponent = rigidbodyComponent;

            physicsComponent = new PhysicsComponent(this);
            collisions = new CharacterCollisions(this);

            ownColliders.Clear();
            ownColliders.AddRange(GetComponents<Collider2D>());
            foreach (var c in ownColliders) ActorColliderCache[c] = this;
        }

        void ApplyColliderSize()
        {
            var offset = new Vector2(0f, bodySize.y * 0.5f);
            if (bodyCollider is CapsuleCollider2D capsule)
            {
                capsule.size = bodySize;
                capsule.offset = offset;
            }
            else if (bodyCollider is BoxCollider2D box)
            {
                box.size = bodySize;
                box.offset = offset;
            }
        }

        // ---------------------------------------------------------------- commands

        /// <summary>Resizes the body (feet kept in place); false when the new body would overlap something.</summary>
        public bool SetBodySize(Vector2 size)
        {
            Init();
            size = new Vector2(Mathf.Max(size.x, 0.01f), Mathf.Max(size.y, 0.01f));
            if (size == bodySize) return true;
            if ((size.x > bodySize.x + 1e-4f || size.y > bodySize.y + 1e-4f) && !FitsAt(Position, size)) return false;
            bodySize = size;
            ApplyColliderSize();
            return true;
        }

        /// <summary>Whether the body fits at that position (feet) without overlapping a solid collider (this project's addition).</summary>
        public bool canBeOn(Vector3 position)
        {
            Init();
            return FitsAt(position, bodySize);
        }

        /// <summary>Moves there at once and tells OnTeleport.</summary>
        public void Teleport(Vector3 position)
        {
            Init();
            Position = position;
            teleported = true;
            pendingMove = null;
            OnTeleport?.Invoke(Position, transform.rotation);
        }

        /// <summary>Moves the body to that position in this physics step, instead of by its velocity.</summary>
        public void Move(Vector3 position) => pendingMove = position;

        /// <summary>Sticks to the ground below, when there is some close to the feet.</summary>
        public void ForceGrounded()
        {
            Init();
            forceNotGroundedFrames = 0;
            var pos = (Vector2)Position;
            if (CastBody(pos, Vector2.down, StepDownDistance + GroundCheckDistance, out var hit, out float d))
            {
                pos.y -= d;
                Position = pos;
                SetGround(hit, pos);
                if (velocity.y < 0f) velocity.y = 0f;
            }
        }

        /// <summary>Leaves the ground now and ignores it for the next physics steps.</summary>
        public void ForceNotGrounded(int ignoreGroundContactFrames = 3)
        {
            forceNotGroundedFrames = Mathf.Max(forceNotGroundedFrames, Mathf.Max(1, ignoreGroundContactFrames));
            isGrounded = false;
        }

        /// <summary>Moves with that body (ladders, ropes) until cleared (this project's addition).</summary>
        public void SetIndirectGround(RigidbodyComponent ground) => SetIndirect(ground != null ? ground.transform : null);

        public void SetIndirectGround(Rigidbody2D ground) => SetIndirect(ground != null ? ground.transform : null);

        public void ClearIndirectGround() => indirectGround = null;

        void SetIndirect(Transform t)
        {
            indirectGround = t;
            if (t != null) lastIndirectGroundPosition = t.position;
        }

        internal void ClearContacts()
        {
            wallCollision = false;
            headCollision = false;
            wallContact = default;
            headContact = default;
        }

        internal void ClearTriggers() => triggers.Clear();

        // ---------------------------------------------------------------- the physics step

        void FixedUpdate()
        {
            Init();
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            bool groundedBefore = isGrounded;
            RefreshTriggers();

            var controller = CharacterStateController;
            bool runStates = controller != null && controller.isActiveAndEnabled;
            if (runStates) controller.PreSimulation(dt);

            Simulate(dt, groundedBefore);

            if (runStates) controller.PostSimulation(dt);

            for (int i = 0; i < triggers.Count; i++)
            {
                var t = triggers[i];
                t.firstContact = false;
                triggers[i] = t;
            }
        }

        void Simulate(float dt, bool groundedBefore)
        {
            wasGrounded = groundedBefore;
            wallCollision = false;
            headCollision = false;

            Vector2 pos = Position;

            // Carried by the ground or by the indirect ground since the last step.
            Vector2 carried = Vector2.zero;
            if (!teleported)
            {
                if (indirectGround != null)
                {
                    carried = indirectGround.position - lastIndirectGroundPosition;
                }
                else if (groundedBefore && groundCollider != null && groundCollider.enabled)
                {
                    carried = groundCollider.transform.position - lastGroundColliderPosition;
                }
                if (carried.sqrMagnitude > 25f) carried = Vector2.zero;
            }
            teleported = false;

            Vector2 moved;
            if (pendingMove.HasValue)
            {
                pos = pendingMove.Value;
                pendingMove = null;
                moved = pos - (Vector2)Position;
            }
            else if (isKinematic)
            {
                // A kinematic actor is not simulated: only its ground carries it, the state moves it by hand.
                pos += carried;
                moved = carried;
            }
            else
            {
                if (carried != Vector2.zero) pos = MoveFree(pos, carried);
                pos = Depenetrate(pos, groundedBefore);
                Vector2 start = pos;
                if (groundedBefore && isStable && velocity.y < 0f && forceNotGroundedFrames == 0) velocity.y = 0f;
                pos = MoveHorizontal(pos, velocity.x * dt, groundedBefore);
                pos = MoveVertical(pos, velocity.y * dt);
                moved = pos - start;
            }

            Position = pos;
            PostSimulationVelocity = moved / dt;

            ProbeGround(pos, groundedBefore);
            ProbeHead(dt);

            if (isGrounded) notGroundedTime = 0f;
            else notGroundedTime += dt;
            if (forceNotGroundedFrames > 0) forceNotGroundedFrames--;

            if (groundCollider != null) lastGroundColliderPosition = groundCollider.transform.position;
            if (indirectGround != null) lastIndirectGroundPosition = indirectGround.position;

            if (wallCollision) OnWallHit?.Invoke(wallContact);
        }

        /// <summary>A move with collisions on each axis, no contacts recorded (ground carrying).</summary>
        Vector2 MoveFree(Vector2 pos, Vector2 delta)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                float d = delta[axis];
                if (Mathf.Abs(d) < 1e-6f) continue;
                var dir = axis == 0 ? new Vector2(Mathf.Sign(d), 0f) : new Vector2(0f, Mathf.Sign(d));
                if (CastBody(pos, dir, Mathf.Abs(d), out _, out float free)) d = Mathf.Sign(d) * free;
                pos += dir * Mathf.Abs(d);
            }
            return pos;
        }

        Vector2 MoveHorizontal(Vector2 pos, float dx, bool grounded)
        {
            if (Mathf.Abs(dx) < 1e-6f) return pos;
            var dir = new Vector2(Mathf.Sign(dx), 0f);
            float dist = Mathf.Abs(dx);
            if (!CastBody(pos, dir, dist, out var hit, out float free)) return pos + dir * dist;

            // A low step in front of a grounded actor is climbed.
            if (grounded && Mathf.Abs(hit.normal.x) > 0.5f)
            {
                float rise = StepUpDistance;
                if (CastBody(pos, Vector2.up, rise, out _, out float room)) rise = room;
                if (rise > Skin)
                {
                    var raised = pos + Vector2.up * rise;
                    bool blocked = CastBody(raised, dir, dist, out _, out float freeRaised);
                    float ahead = blocked ? freeRaised : dist;
                    if (ahead > free + 1e-3f)
                    {
                        var over = raised + dir * ahead;
                        if (CastBody(over, Vector2.down, rise, out var step, out float drop) && step.normal.y > 0.5f && drop < rise - 1e-4f)
                            return over + Vector2.down * drop;
                    }
                }
            }

            pos += dir * free;
            wallCollision = true;
            wallContact = new Contact(hit.point, hit.normal, VelocityOf(hit.collider, 0f) - velocity, hit.collider);
            velocity.x = 0f;
            return pos;
        }

        Vector2 MoveVertical(Vector2 pos, float dy)
        {
            if (Mathf.Abs(dy) < 1e-6f) return pos;
            var dir = new Vector2(0f, Mathf.Sign(dy));
            float dist = Mathf.Abs(dy);
            if (!CastBody(pos, dir, dist, out var hit, out float free)) return pos + dir * dist;
            pos += dir * free;
            if (dy > 0f)
            {
                headCollision = true;
                headContact = new Contact(hit.point, hit.normal, VelocityOf(hit.collider, 0f) - velocity, hit.collider);
                velocity.y = 0f;
            }
            return pos;
        }

        void ProbeGround(Vector2 pos, bool groundedBefore)
        {
            bool ascending = velocity.y > 1e-3f;
            if (alwaysNotGrounded || forceNotGroundedFrames > 0 || ascending)
            {
                ClearGround();
                return;
            }
            float reach = groundedBefore ? StepDownDistance : GroundCheckDistance;
            if (!CastBody(pos, Vector2.down, reach, out var hit, out float d) || hit.normal.y <= 0f)
            {
                ClearGround();
                return;
            }
            if (!isKinematic && d > 1e-5f)
            {
                pos.y -= d;
                Position = pos;
            }
            SetGround(hit, pos);
            if (isStable && velocity.y < 0f && !isKinematic) velocity.y = 0f;
        }

        void SetGround(RaycastHit2D hit, Vector2 pos)
        {
            bool sameGround = isGrounded && groundCollider == hit.collider;
            isGrounded = true;
            groundCollider = hit.collider;
            if (!sameGround) lastGroundColliderPosition = groundCollider.transform.position;
            lastGroundObject = groundCollider.gameObject;
            groundPoint = hit.point;
            groundNormal = hit.normal;
            isStable = Vector3.Angle(Up, groundNormal) <= SlopeLimit;

            // The feet's center over nothing: the actor stands on an edge.
            var below = Physics2D.RaycastAll(pos + Vector2.up * Skin, Vector2.down, StepDownDistance + 2f * Skin, CollisionMask());
            isOnEdge = true;
            foreach (var h in below)
                if (Blocks(h.collider)) { isOnEdge = false; break; }
            edgeAngle = isOnEdge ? 90f : 0f;
        }

        void ClearGround()
        {
            isGrounded = false;
            isStable = false;
            isOnEdge = false;
            groundCollider = null;
            groundNormal = Up;
        }

        /// <summary>Something right above the head: the ceiling contact, with the ceiling's velocity relative to the actor.</summary>
        void ProbeHead(float dt)
        {
            if (headCollision)
            {
                RememberHead(headContact.collider2D);
                return;
            }
            if (CastBody(Position, Vector2.up, 2f * Skin, out var hit, out _))
            {
                headCollision = true;
                float wasDt = lastHeadCollider == hit.collider ? dt : 0f;
                headContact = new Contact(hit.point, hit.normal, VelocityOf(hit.collider, wasDt) - velocity, hit.collider);
                RememberHead(hit.collider);
            }
            else RememberHead(null);
        }

        void RememberHead(Collider2D c)
        {
            lastHeadCollider = c;
            if (c != null) lastHeadColliderPosition = c.transform.position;
        }

        /// <summary>
        /// A collider's velocity: its body's last step, or (for the head collider seen last step) its
        /// transform's motion since then.
        /// </summary>
        Vector3 VelocityOf(Collider2D c, float dt)
        {
            if (c == null) return Vector3.zero;
            var rb = c.attachedRigidbody;
            if (rb != null && rb.bodyType != RigidbodyType2D.Static)
            {
                Vector2 v = rb.bodyType == RigidbodyType2D.Dynamic ? rb.velocity : rb.stepVelocity;
                if (v != Vector2.zero) return v;
            }
            if (dt > 0f && c == lastHeadCollider) return (c.transform.position - lastHeadColliderPosition) / dt;
            return Vector3.zero;
        }

        /// <summary>Pushes the body out of solid colliders it overlaps; squeezed under a ceiling while on the ground, it gets shorter.</summary>
        Vector2 Depenetrate(Vector2 pos, bool grounded)
        {
            for (int iteration = 0; iteration < 4; iteration++)
            {
                var center = pos + Vector2.up * (bodySize.y * 0.5f);
                var overlaps = Physics2D.OverlapBoxAll(center, bodySize, 0f, CollisionMask());
                bool pushed = false;
                foreach (var c in overlaps)
                {
                    if (!Blocks(c)) continue;
                    var b = c.bounds;
                    float left = (center.x + bodySize.x * 0.5f) - b.min.x;
                    float right = b.max.x - (center.x - bodySize.x * 0.5f);
                    float down = (center.y + bodySize.y * 0.5f) - b.min.y;
                    float up = b.max.y - (center.y - bodySize.y * 0.5f);
                    float best = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
                    if (best <= 1e-4f || best > Mathf.Max(bodySize.x, bodySize.y) * 0.5f) continue;
                    if (best == up) pos.y += up;
                    else if (best == down)
                    {
                        if (grounded && CastBody(pos, Vector2.down, Skin, out _, out _))
                        {
                            // Squeezed between ground and ceiling.
                            float h = Mathf.Max(bodySize.y - down, bodySize.x * 0.25f);
                            bodySize = new Vector2(bodySize.x, h);
                            ApplyColliderSize();
                        }
                        else pos.y -= down;
                    }
                    else if (best == left) pos.x -= left;
                    else pos.x += right;
                    pushed = true;
                    break;
                }
                if (!pushed) break;
            }
            return pos;
        }

        // ---------------------------------------------------------------- queries

        /// <summary>The layers the actor's layer collides with (the 2D layer collision matrix).</summary>
        internal int CollisionMask()
        {
            int layer = gameObject.layer;
            int mask = 0;
            for (int i = 0; i < 32; i++)
                if (!Physics2D.GetIgnoreLayerCollision(layer, i)) mask |= 1 << i;
            return mask;
        }

        /// <summary>A solid collider of another object that the body collides with.</summary>
        internal bool Blocks(Collider2D c)
        {
            if (c == null || !c.enabled || c.isTrigger) return false;
            if (IsOwn(c)) return false;
            if (bodyCollider != null && Physics2D.GetIgnoreCollision(bodyCollider, c)) return false;
            return true;
        }

        internal bool IsOwn(Collider2D c)
        {
            if (ownColliders.Contains(c)) return true;
            return body2D != null && c.attachedRigidbody == body2D;
        }

        /// <summary>
        /// Casts the body box (a little smaller than the body) from the feet at `pos`. On a hit, `free`
        /// is how far the body can go before touching. Colliders the body is already inside are skipped.
        /// </summary>
        internal bool CastBody(Vector2 pos, Vector2 dir, float distance, out RaycastHit2D hit, out float free)
            => CastBox(pos, bodySize, dir, distance, CollisionMask(), out hit, out free);

        internal bool CastBox(Vector2 feet, Vector2 size, Vector2 dir, float distance, int mask, out RaycastHit2D hit, out float free)
        {
            hit = default;
            free = distance;
            var center = feet + Vector2.up * (size.y * 0.5f);
            var cast = new Vector2(Mathf.Max(size.x - 2f * Skin, 0.001f), Mathf.Max(size.y - 2f * Skin, 0.001f));
            foreach (var h in Physics2D.BoxCastAll(center, cast, 0f, dir, distance + Skin, mask))
            {
                if (!Blocks(h.collider)) continue;
                if (h.distance <= 0f && Inside(center, cast, h.collider)) continue;
                hit = h;
                free = Mathf.Clamp(h.distance - Skin, 0f, distance);
                return true;
            }
            return false;
        }

        static bool Inside(Vector2 center, Vector2 size, Collider2D c)
        {
            var b = c.bounds;
            return center.x + size.x * 0.5f > b.min.x + 1e-4f && center.x - size.x * 0.5f < b.max.x - 1e-4f
                && center.y + size.y * 0.5f > b.min.y + 1e-4f && center.y - size.y * 0.5f < b.max.y - 1e-4f;
        }

        bool FitsAt(Vector2 feet, Vector2 size)
        {
            var center = feet + Vector2.up * (size.y * 0.5f);
            var box = new Vector2(Mathf.Max(size.x - 2f * Skin, 0.001f), Mathf.Max(size.y - 2f * Skin, 0.001f));
            foreach (var c in Physics2D.OverlapBoxAll(center, box, 0f, CollisionMask()))
                if (Blocks(c)) return false;
            return true;
        }

        // ---------------------------------------------------------------- triggers

        void OnTriggerEnter2D(Collider2D other) => TouchTrigger(other);

        void OnTriggerStay2D(Collider2D other) => TouchTrigger(other);

        void OnTriggerExit2D(Collider2D other) => RemoveTrigger(other);

        /// <summary>Only triggers around the body collider count (a child collider's messages come here too).</summary>
        void TouchTrigger(Collider2D other)
        {
            if (other == null || !other.isTrigger || IsOwn(other)) return;
            bool touching = bodyCollider != null && bodyCollider.enabled && Touches(bodyCollider.bounds, other.bounds);
            int index = IndexOf(other);
            if (touching && index < 0) triggers.Add(new Trigger(other));
            else if (!touching && index >= 0) triggers.RemoveAt(index);
        }

        void RemoveTrigger(Collider2D other)
        {
            int index = IndexOf(other);
            if (index >= 0) triggers.RemoveAt(index);
        }

        int IndexOf(Collider2D c)
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].collider2D == c) return i;
            return -1;
        }

        static bool Touches(Bounds a, Bounds b)
        {
            const float tolerance = 0.02f;
            return a.min.x <= b.max.x + tolerance && b.min.x <= a.max.x + tolerance
                && a.min.y <= b.max.y + tolerance && b.min.y <= a.max.y + tolerance;
        }

        /// <summary>Drops triggers that were destroyed, disabled or deactivated.</summary>
        void RefreshTriggers()
        {
            for (int i = triggers.Count - 1; i >= 0; i--)
            {
                var c = triggers[i].collider2D;
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) triggers.RemoveAt(i);
            }
        }
    }
}
