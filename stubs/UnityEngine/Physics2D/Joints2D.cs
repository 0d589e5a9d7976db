// Stand-in for the engine's 2D joints (the engine is not available here): HingeJoint2D,
// DistanceJoint2D and SliderJoint2D with their motor and limit structs. They hold their values; the
// physics stand-in's small position-only solver (JointSolver2D) holds hinges and sliders, not distance
// joints.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody2D))]
    public abstract class Joint2D : Behaviour
    {
        [SerializeField] Rigidbody2D m_ConnectedRigidBody;

        /// <summary>The body on this joint's GameObject.</summary>
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();

        public Rigidbody2D connectedBody
        {
            get => m_ConnectedRigidBody;
            set => m_ConnectedRigidBody = value;
        }

        /// <summary>The solver's record: solved once, against that connected body.</summary>
        [NonSerialized] internal bool solvedOnce;
        [NonSerialized] internal Rigidbody2D solvedConnected;

        void OnEnable() => JointSolver2D.Add(this);

        void OnDisable() => JointSolver2D.Remove(this);
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        [SerializeField] Vector2 m_Anchor;
        [SerializeField] Vector2 m_ConnectedAnchor;
        [SerializeField] bool m_AutoConfigureConnectedAnchor = true;

        /// <summary>In the attached body's local space.</summary>
        public Vector2 anchor
        {
            get => m_Anchor;
            set => m_Anchor = value;
        }

        /// <summary>In the connected body's local space, or world space without a connected body.</summary>
        public Vector2 connectedAnchor
        {
            get => m_ConnectedAnchor;
            set => m_ConnectedAnchor = value;
        }

        public bool autoConfigureConnectedAnchor
        {
            get => m_AutoConfigureConnectedAnchor;
            set => m_AutoConfigureConnectedAnchor = value;
        }
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        [SerializeField] JointAngleLimits2D m_AngleLimits = new JointAngleLimits2D { min = 0f, max = 359f };
        [SerializeField] bool m_UseLimits;
        /// <summary>The angle between the bodies when first solved (degrees), which the limits are measured from.</summary>
        [NonSerialized] internal float referenceAngle;

        public JointAngleLimits2D limits
        {
            get => m_AngleLimits;
            set => m_AngleLimits = value;
        }

        public bool useLimits
        {
            get => m_UseLimits;
            set => m_UseLimits = value;
        }
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        [SerializeField] float m_Distance = 1f;
        [SerializeField] bool m_AutoConfigureDistance = true;

        public float distance
        {
            get => m_Distance;
            set => m_Distance = value;
        }

        public bool autoConfigureDistance
        {
            get => m_AutoConfigureDistance;
            set => m_AutoConfigureDistance = value;
        }
    }

    public sealed class SliderJoint2D : AnchoredJoint2D
    {
        [SerializeField] JointMotor2D m_Motor;
        [SerializeField] bool m_UseMotor;
        /// <summary>The line's direction (world), from the connected anchor to the anchor when first solved.</summary>
        [NonSerialized] internal Vector2 axis;

        public JointMotor2D motor
        {
            get => m_Motor;
            set => m_Motor = value;
        }

        public bool useMotor
        {
            get => m_UseMotor;
            set => m_UseMotor = value;
        }
    }

    [Serializable]
    public struct JointMotor2D
    {
        [SerializeField] float m_MotorSpeed;
        [SerializeField] float m_MaximumMotorTorque;

        public float motorSpeed
        {
            get => m_MotorSpeed;
            set => m_MotorSpeed = value;
        }

        public float maxMotorTorque
        {
            get => m_MaximumMotorTorque;
            set => m_MaximumMotorTorque = value;
        }
    }

    [Serializable]
    public struct JointAngleLimits2D
    {
        [SerializeField] float m_LowerAngle;
        [SerializeField] float m_UpperAngle;

        public float min
        {
            get => m_LowerAngle;
            set => m_LowerAngle = value;
        }

        public float max
        {
            get => m_UpperAngle;
            set => m_UpperAngle = value;
        }
    }
}
