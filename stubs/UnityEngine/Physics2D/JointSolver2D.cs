// Part of the engine's 2D physics stand-in (the engine is not available here): a small position-only
// solver for HingeJoint2D and SliderJoint2D, run in each physics step after the bodies moved. It moves
// the dynamic bodies (and turns them) until the joints hold, a few passes over all joints, then gives
// the bodies the velocity of what they really did in the step. A hinge keeps its anchor on the connected
// anchor and, with useLimits, the angle between the bodies within its limits; a slider keeps its anchor
// on its line (through the connected anchor, along the direction from there to the anchor when first
// solved), moving along it at the motor's speed while useMotor. Anchors given with
// autoConfigureConnectedAnchor are read from where the bodies are when first solved or reconnected.
// Distance joints and joint forces are not solved.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class JointSolver2D
    {
        const int Passes = 8;

        static readonly List<Joint2D> joints = new List<Joint2D>();

        static JointSolver2D() => EngineStandIn.ResetHooks += joints.Clear;

        internal static void Add(Joint2D joint)
        {
            if (!joints.Contains(joint)) joints.Add(joint);
        }

        internal static void Remove(Joint2D joint) => joints.Remove(joint);

        /// <summary>Where each body of a live joint is before the step moves it (position, rotation).</summary>
        internal static Dictionary<Rigidbody2D, (Vector2 position, float rotation)> Before()
        {
            var before = new Dictionary<Rigidbody2D, (Vector2, float)>();
            foreach (var j in Live())
            {
                var a = j.attachedRigidbody;
                if (!before.ContainsKey(a)) before[a] = (a.position, a.rotation);
                if (j is SliderJoint2D slider) Configure(slider);
            }
            return before;
        }

        /// <summary>Moves the bodies until the joints hold; their velocities become what they did this step.</summary>
        internal static void Solve(Dictionary<Rigidbody2D, (Vector2 position, float rotation)> before, float dt)
        {
            var live = Live();
            if (live.Count == 0 || dt <= 0f) return;
            foreach (var j in live)
                if (j is AnchoredJoint2D anchored) ConfigureAnchor(anchored);
            for (int pass = 0; pass < Passes; pass++)
                foreach (var j in live)
                {
                    if (j is HingeJoint2D hinge) SolveHinge(hinge);
                    else if (j is SliderJoint2D slider) SolveSlider(slider, before, dt);
                }
            foreach (var pair in before)
            {
                var rb = pair.Key;
                if (!Dynamic(rb)) continue;
                rb.velocityValue = (rb.position - pair.Value.position) / dt;
                rb.angularVelocityValue = Mathf.DeltaAngle(pair.Value.rotation, rb.rotation) / dt;
            }
        }

        /// <summary>Enabled joints on active objects whose own body is simulated and is not the connected one.</summary>
        static List<Joint2D> Live()
        {
            var live = new List<Joint2D>();
            joints.RemoveAll(j => j == null);
            foreach (var j in joints)
            {
                if (!j.isActiveAndEnabled) continue;
                var a = j.attachedRigidbody;
                if (a == null || !a.simulated || j.connectedBody == a) continue;
                live.Add(j);
            }
            return live;
        }

        static bool Dynamic(Rigidbody2D rb) => rb != null && rb.simulated && rb.bodyType == RigidbodyType2D.Dynamic;

        /// <summary>The connected anchor in world space.</summary>
        static Vector2 ConnectedPoint(AnchoredJoint2D j)
            => j.connectedBody != null ? (Vector2)j.connectedBody.transform.TransformPoint(j.connectedAnchor) : j.connectedAnchor;

        static Vector2 AnchorPoint(AnchoredJoint2D j) => j.attachedRigidbody.transform.TransformPoint(j.anchor);

        /// <summary>Auto-configured anchors: the connected anchor is where the anchor is, when first solved or reconnected.</summary>
        static void ConfigureAnchor(AnchoredJoint2D j)
        {
            if (j.solvedConnected == j.connectedBody && j.solvedOnce) return;
            j.solvedOnce = true;
            j.solvedConnected = j.connectedBody;
            if (j is HingeJoint2D hinge)
                hinge.referenceAngle = j.attachedRigidbody.rotation - (j.connectedBody != null ? j.connectedBody.rotation : 0f);
            if (!j.autoConfigureConnectedAnchor) return;
            Vector2 p = AnchorPoint(j);
            j.connectedAnchor = j.connectedBody != null ? (Vector2)j.connectedBody.transform.InverseTransformPoint(p) : p;
        }

        /// <summary>The slider's line direction, taken once.</summary>
        static void Configure(SliderJoint2D s)
        {
            if (s.axis != Vector2.zero) return;
            Vector2 d = AnchorPoint(s) - ConnectedPoint(s);
            s.axis = d.sqrMagnitude > 1e-8f ? d.normalized : Vector2.up;
        }

        static void SolveHinge(HingeJoint2D j)
        {
            var a = j.attachedRigidbody;
            var b = j.connectedBody;
            if (j.useLimits)
            {
                float angle = Mathf.DeltaAngle(0f, a.rotation - (b != null ? b.rotation : 0f) - j.referenceAngle);
                float fix = Mathf.Clamp(angle, j.limits.min, j.limits.max) - angle;
                float ia = InverseInertia(a), ib = InverseInertia(b);
                if (fix != 0f && ia + ib > 0f)
                {
                    if (ia > 0f) a.rotation += fix * ia / (ia + ib);
                    if (ib > 0f) b.rotation -= fix * ib / (ia + ib);
                }
            }
            Pull(a, AnchorPoint(j), b, ConnectedPoint(j));
        }

        static void SolveSlider(SliderJoint2D j, Dictionary<Rigidbody2D, (Vector2 position, float rotation)> before, float dt)
        {
            var a = j.attachedRigidbody;
            if (!Dynamic(a)) return;
            Vector2 c = ConnectedPoint(j), u = j.axis;
            Vector2 offset = AnchorPoint(j) - a.position;
            float t = Vector2.Dot(a.position + offset - c, u);
            if (j.useMotor && before.TryGetValue(a, out var from))
                t = Vector2.Dot(from.position + offset - c, u) + j.motor.motorSpeed * dt;
            a.position = c + u * t - offset;
        }

        /// <summary>Moves (and turns) the dynamic bodies so that point pa of a meets point pb of b (of the world when b is null).</summary>
        static void Pull(Rigidbody2D a, Vector2 pa, Rigidbody2D b, Vector2 pb)
        {
            Vector2 d = pb - pa;
            float c = d.magnitude;
            if (c < 1e-6f) return;
            Vector2 n = d / c;
            Vector2 ra = pa - a.position, rb = b != null ? pb - b.position : Vector2.zero;
            float w = Weight(a, ra, n) + Weight(b, rb, n);
            if (w <= 0f) return;
            Push(a, ra, n * (c / w));
            Push(b, rb, -n * (c / w));
        }

        static float Weight(Rigidbody2D rb, Vector2 arm, Vector2 n)
        {
            if (!Dynamic(rb)) return 0f;
            float turn = arm.x * n.y - arm.y * n.x;
            return 1f / rb.mass + turn * turn * InverseInertia(rb);
        }

        static void Push(Rigidbody2D rb, Vector2 arm, Vector2 p)
        {
            if (!Dynamic(rb)) return;
            rb.position = rb.position + p / rb.mass;
            float ii = InverseInertia(rb);
            if (ii > 0f) rb.rotation = rb.rotation + (arm.x * p.y - arm.y * p.x) * ii * Mathf.Rad2Deg;
        }

        static float InverseInertia(Rigidbody2D rb)
            => Dynamic(rb) && !rb.freezeRotation ? 1f / PhysicsWorld2D.Inertia(rb) : 0f;
    }
}
