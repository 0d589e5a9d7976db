// Stand-in for the engine's Rigidbody2D (the engine is not available here) with its enums, ForceMode2D,
// the 3D ForceMode enum and PhysicsMaterial2D. The body keeps its values; the physics stand-in
// (PhysicsWorld2D) moves it each physics step: dynamic bodies by forces, gravity and velocity with a
// simple box collision response, kinematic bodies by MovePosition or their velocity. Position and
// rotation are the transform's.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum RigidbodyInterpolation2D { Interpolate = 1 }

    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
    }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>Friction and bounciness of a collider or of every collider of a body.</summary>
    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }

        public PhysicsMaterial2D(string name) => this.name = name;

        public float friction { get; set; } = 0.4f;

        public float bounciness { get; set; }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_LinearDrag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] RigidbodyInterpolation2D m_Interpolate;
        [SerializeField] RigidbodySleepMode2D m_SleepingMode = RigidbodySleepMode2D.StartAwake;
        [SerializeField] RigidbodyConstraints2D m_Constraints;
        [SerializeField] bool m_UseFullKinematicContacts;
        [SerializeField] PhysicsMaterial2D m_Material;

        [NonSerialized] internal Vector2 velocityValue;
        [NonSerialized] internal float angularVelocityValue;
        [NonSerialized] internal Vector2 pendingForce;
        [NonSerialized] internal float pendingTorque;
        [NonSerialized] internal Vector2? pendingPosition;
        [NonSerialized] internal float? pendingRotation;
        /// <summary>Velocity over the last step before the collision response, for contacts.</summary>
        [NonSerialized] internal Vector2 stepVelocity;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static)
                {
                    velocityValue = Vector2.zero;
                    angularVelocityValue = 0f;
                }
            }
        }

        public bool isKinematic
        {
            get => m_BodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        /// <summary>When false the body and its colliders are out of the physics world (no moves, contacts or queries).</summary>
        public bool simulated
        {
            get => m_Simulated;
            set => m_Simulated = value;
        }

        public Vector2 velocity
        {
            get => velocityValue;
            set { if (m_BodyType != RigidbodyType2D.Static) velocityValue = value; }
        }

        /// <summary>Degrees per second.</summary>
        public float angularVelocity
        {
            get => angularVelocityValue;
            set { if (m_BodyType != RigidbodyType2D.Static) angularVelocityValue = value; }
        }

        public Vector2 position
        {
            get => transform.position;
            set
            {
                var t = transform;
                t.position = new Vector3(value.x, value.y, t.position.z);
            }
        }

        /// <summary>Degrees around z, from the transform, in (-180, 180].</summary>
        public float rotation
        {
            get => Mathf.DeltaAngle(0f, transform.eulerAngles.z);
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = Mathf.Max(value, 0.0001f);
        }

        public float drag
        {
            get => m_LinearDrag;
            set => m_LinearDrag = Mathf.Max(value, 0f);
        }

        public float angularDrag
        {
            get => m_AngularDrag;
            set => m_AngularDrag = Mathf.Max(value, 0f);
        }

        public float gravityScale
        {
            get => m_GravityScale;
            set => m_GravityScale = value;
        }

        public RigidbodyInterpolation2D interpolation
        {
            get => m_Interpolate;
            set => m_Interpolate = value;
        }

        public RigidbodySleepMode2D sleepMode
        {
            get => m_SleepingMode;
            set => m_SleepingMode = value;
        }

        public RigidbodyConstraints2D constraints
        {
            get => m_Constraints;
            set => m_Constraints = value;
        }

        public bool freezeRotation
        {
            get => (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => m_Constraints = value ? m_Constraints | RigidbodyConstraints2D.FreezeRotation : m_Constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        /// <summary>A kinematic body that also gets collision contacts with static and kinematic colliders.</summary>
        public bool useFullKinematicContacts
        {
            get => m_UseFullKinematicContacts;
            set => m_UseFullKinematicContacts = value;
        }

        /// <summary>The material of every attached collider that has none of its own.</summary>
        public PhysicsMaterial2D sharedMaterial
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>Moves the body there at the next physics step.</summary>
        public void MovePosition(Vector2 position) => pendingPosition = position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocityValue += force / m_Mass;
            else pendingForce += force;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            AddForce(force, mode);
            Vector2 arm = position - this.position;
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        /// <summary>Torque in the engine's units; turns into angular velocity through the body's box inertia.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocityValue += torque / PhysicsWorld2D.Inertia(this) * Mathf.Rad2Deg;
            else pendingTorque += torque;
        }

        /// <summary>The collision contacts of the attached colliders from the last physics step.</summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            var list = new List<ContactPoint2D>();
            PhysicsWorld2D.ContactsOf(this, list);
            int n = Math.Min(contacts.Length, list.Count);
            for (int i = 0; i < n; i++) contacts[i] = list[i];
            return n;
        }

        public int GetContacts(List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            PhysicsWorld2D.ContactsOf(this, contacts);
            return contacts.Count;
        }

        void OnEnable() => PhysicsWorld2D.Add(this);

        void OnDisable() => PhysicsWorld2D.Remove(this);
    }
}
