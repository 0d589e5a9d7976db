// Part of the engine's 2D physics stand-in (the engine is not available here): the world of enabled
// colliders and bodies, the physics step (bodies moved with a plain box collision response), the
// contact pairs with their enter/stay/exit messages, and the shape tests the queries use. Everything is
// reduced to axis-aligned boxes (circles stay round for overlaps); pairs are tested all against all.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsWorld2D
    {
        /// <summary>Tolerance of the shape tests (world units).</summary>
        internal const float Eps = 1e-4f;

        /// <summary>Colliders this close count as touching for contacts and trigger messages.</summary>
        internal const float Skin = 0.01f;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly HashSet<Collider2D> colliderSet = new HashSet<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly HashSet<Rigidbody2D> bodySet = new HashSet<Rigidbody2D>();
        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();

        static Dictionary<(Collider2D, Collider2D), Pair> pairs = new Dictionary<(Collider2D, Collider2D), Pair>();
        static List<Pair> pairOrder = new List<Pair>();
        /// <summary>Pairs ended by a collider leaving the world; their exits go out at the next step.</summary>
        static readonly List<Pair> endedPairs = new List<Pair>();
        static bool stepping;

        /// <summary>Two touching colliders; the contact data is seen from `a` (normal points from b to a).</summary>
        sealed class Pair
        {
            public Collider2D a, b;
            public Rigidbody2D rbA, rbB;
            public bool trigger;
            /// <summary>Which sides got the enter message (and so are owed an exit).</summary>
            public bool enteredA, enteredB;
            public Vector2 point, normal, relativeVelocity;

            public (Collider2D, Collider2D) Key => (a, b);
        }

        /// <summary>A live collider with what the step needs of it.</summary>
        sealed class Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public int layer;
            public bool solid;
            public int order;
            public readonly List<Shape2D> shapes = new List<Shape2D>();
            /// <summary>The box around all the shapes.</summary>
            public Vector2 min, max;

            public void Refresh()
            {
                shapes.Clear();
                collider.AddShapes(shapes);
                Bound();
            }

            public void Bound()
            {
                if (shapes.Count == 0)
                {
                    min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                    max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
                    return;
                }
                min = shapes[0].min;
                max = shapes[0].max;
                foreach (var s in shapes)
                {
                    min = Vector2.Min(min, s.min);
                    max = Vector2.Max(max, s.max);
                }
            }

            /// <summary>The boxes around both entries are within `gap` of each other.</summary>
            public bool Near(Entry other, float gap)
                => min.x <= other.max.x + gap && other.min.x <= max.x + gap && min.y <= other.max.y + gap && other.min.y <= max.y + gap;
        }

        static PhysicsWorld2D()
        {
            EngineStandIn.PhysicsStepped += () =>
            {
                if (Physics2D.simulationMode == SimulationMode2D.FixedUpdate) Step(Time.fixedDeltaTime);
            };
            EngineStandIn.Updated += () =>
            {
                if (Physics2D.simulationMode == SimulationMode2D.Update) Step(Time.deltaTime);
            };
            EngineStandIn.ResetHooks += Reset;
        }

        /// <summary>Makes sure the world is hooked into the frame loop.</summary>
        internal static void Init() { }

        static void Reset()
        {
            colliders.Clear();
            colliderSet.Clear();
            bodies.Clear();
            bodySet.Clear();
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
            ignoredPairs.Clear();
            pairs = new Dictionary<(Collider2D, Collider2D), Pair>();
            pairOrder = new List<Pair>();
            endedPairs.Clear();
            stepping = false;
            Physics2D.ResetSettings();
        }

        // ---------------------------------------------------------------- registry

        internal static void Add(Collider2D c)
        {
            if (colliderSet.Add(c)) colliders.Add(c);
        }

        /// <summary>
        /// A collider leaves the world (disabled, deactivated, destroyed): the pairs it was in end now, and
        /// their exit messages go out at the next step to the sides still alive and active.
        /// </summary>
        internal static void Remove(Collider2D c)
        {
            if (colliderSet.Remove(c)) colliders.Remove(c);
            var gone = pairOrder.Where(p => p.a == (object)c || p.b == (object)c).ToList();
            foreach (var p in gone)
            {
                pairs.Remove(p.Key);
                pairOrder.Remove(p);
                endedPairs.Add(p);
            }
        }

        internal static void Add(Rigidbody2D rb)
        {
            if (bodySet.Add(rb)) bodies.Add(rb);
        }

        internal static void Remove(Rigidbody2D rb)
        {
            if (bodySet.Remove(rb)) bodies.Remove(rb);
        }

        /// <summary>The nearest Rigidbody2D on the collider's object or its parents.</summary>
        internal static Rigidbody2D BodyOf(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                foreach (var comp in t.gameObject.components)
                    if (comp is Rigidbody2D rb && !rb.destroyed) return rb;
            return null;
        }

        static CompositeCollider2D CompositeOf(Collider2D c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                foreach (var comp in t.gameObject.components)
                    if (comp is CompositeCollider2D cc && !cc.destroyed && cc != (object)c) return cc;
            return null;
        }

        /// <summary>The enabled colliders merged into the composite.</summary>
        internal static void CompositeMembers(CompositeCollider2D composite, List<Collider2D> members)
        {
            foreach (var c in colliders)
                if (c.usedByComposite && !(c is CompositeCollider2D) && !c.destroyed && c.gameObject.activeInHierarchy
                    && CompositeOf(c) == (object)composite)
                    members.Add(c);
        }

        /// <summary>In the world: enabled on an active object, its body simulated, not merged into a composite.</summary>
        internal static bool IsLive(Collider2D c)
        {
            if (!colliderSet.Contains(c) || c.destroyed || !c.enabled || !c.gameObject.activeInHierarchy) return false;
            var rb = BodyOf(c);
            if (rb != null && !rb.simulated) return false;
            return !c.usedByComposite || c is CompositeCollider2D || CompositeOf(c) == null;
        }

        static bool LayersCollide(int a, int b) => !ignoredLayers[a & 31, b & 31];

        internal static void IgnoreLayerCollision(int a, int b, bool ignore)
        {
            // Layer numbers are masked with & 31, so layer 33 acts as layer 1, whereas Unity
            // throws for layers outside 0 to 31.
            ignoredLayers[a & 31, b & 31] = ignore;
            ignoredLayers[b & 31, a & 31] = ignore;
        }

        internal static bool GetIgnoreLayerCollision(int a, int b) => ignoredLayers[a & 31, b & 31];

        static (Collider2D, Collider2D) Ordered(Collider2D a, Collider2D b)
            => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>
        /// Nothing adds to ignoredPairs, so this gives false for every pair, whereas in Unity
        /// Physics2D.IgnoreCollision sets such pairs.
        /// </summary>
        internal static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignoredPairs.Contains(Ordered(a, b));

        // ---------------------------------------------------------------- the step

        static List<Entry> Snapshot()
        {
            var list = new List<Entry>();
            foreach (var c in colliders.ToList())
            {
                if (!IsLive(c)) continue;
                var e = new Entry { collider = c, body = BodyOf(c), layer = c.gameObject.layer, solid = !c.isTrigger, order = list.Count };
                e.Refresh();
                list.Add(e);
            }
            return list;
        }

        /// <summary>Bodies joined by a joint (either way) that do not touch each other.</summary>
        static HashSet<(Rigidbody2D, Rigidbody2D)> JointLinks()
        {
            var links = new HashSet<(Rigidbody2D, Rigidbody2D)>();
            foreach (var rb in bodies)
                foreach (var j in rb.gameObject.GetComponents<Joint2D>())
                    if (j.enabled && j.connectedBody != null)
                    {
                        links.Add((rb, j.connectedBody));
                        links.Add((j.connectedBody, rb));
                    }
            return links;
        }

        static bool CanTouch(Entry a, Entry b, HashSet<(Rigidbody2D, Rigidbody2D)> links)
        {
            if (!LayersCollide(a.layer, b.layer)) return false;
            if (ignoredPairs.Count > 0 && ignoredPairs.Contains(Ordered(a.collider, b.collider))) return false;
            // Bodies joined by an enabled joint never touch here, whereas Unity lets them collide
            // when the joint's enableCollision is set.
            if (a.body != null && b.body != null && links.Contains((a.body, b.body))) return false;
            return true;
        }

        /// <summary>One physics step: moves the bodies, then finds the touching pairs and sends their messages.</summary>
        internal static void Step(float dt)
        {
            if (stepping) return;
            stepping = true;
            try
            {
                var ended = endedPairs.ToList();
                endedPairs.Clear();
                foreach (var p in ended) SendExit(p);
                var entries = Snapshot();
                var links = JointLinks();
                var jointed = JointSolver2D.Before();
                if (dt > 0f) MoveBodies(entries, links, dt);
                JointSolver2D.Solve(jointed, dt);
                UpdatePairs(Snapshot(), links);
            }
            finally
            {
                stepping = false;
            }
        }

        static int Kind(Rigidbody2D rb)
            => rb == null || rb.bodyType == RigidbodyType2D.Static ? 0 : rb.bodyType == RigidbodyType2D.Kinematic ? 1 : 2;

        static void MoveBodies(List<Entry> entries, HashSet<(Rigidbody2D, Rigidbody2D)> links, float dt)
        {
            var live = bodies.Where(rb => !rb.destroyed && rb.simulated && rb.gameObject.activeInHierarchy).ToList();
            foreach (var rb in live.Where(rb => rb.bodyType == RigidbodyType2D.Kinematic))
            {
                Vector2 from = rb.position;
                Vector2 to = rb.pendingPosition ?? from + rb.velocityValue * dt;
                rb.stepVelocity = (to - from) / dt;
                if (to != from) rb.position = to;
                Turn(rb, dt, false);
                ClearPending(rb);
            }
            foreach (var rb in live.Where(rb => rb.bodyType == RigidbodyType2D.Static))
            {
                if (rb.pendingPosition.HasValue) rb.position = rb.pendingPosition.Value;
                if (rb.pendingRotation.HasValue) rb.rotation = rb.pendingRotation.Value;
                rb.stepVelocity = Vector2.zero;
                ClearPending(rb);
            }
            // Kinematic and static bodies moved above: read their colliders again.
            foreach (var e in entries)
                if (e.body != null && e.body.bodyType != RigidbodyType2D.Dynamic)
                    e.Refresh();
            var byBody = entries.Where(e => e.body != null).ToLookup(e => e.body);
            foreach (var rb in live.Where(rb => rb.bodyType == RigidbodyType2D.Dynamic))
            {
                var own = byBody[rb].ToList();
                var constraints = rb.constraints;
                if (rb.pendingPosition.HasValue)
                {
                    Vector2 delta = rb.pendingPosition.Value - rb.position;
                    rb.stepVelocity = delta / dt;
                    MoveAxis(rb, own, entries, links, 0, delta.x, false);
                    MoveAxis(rb, own, entries, links, 1, delta.y, false);
                }
                else
                {
                    Vector2 v = rb.velocityValue;
                    v += (Physics2D.gravity * rb.gravityScale + rb.pendingForce / rb.mass) * dt;
                    v *= 1f / (1f + dt * rb.drag);
                    if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
                    if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
                    rb.velocityValue = v;
                    rb.stepVelocity = v;
                    Depenetrate(rb, own, entries, links);
                    MoveAxis(rb, own, entries, links, 0, rb.velocityValue.x * dt, true);
                    MoveAxis(rb, own, entries, links, 1, rb.velocityValue.y * dt, true);
                }
                Turn(rb, dt, true);
                ClearPending(rb);
                foreach (var e in own) e.Refresh();
            }
        }

        static void ClearPending(Rigidbody2D rb)
        {
            rb.pendingPosition = null;
            rb.pendingRotation = null;
            rb.pendingForce = Vector2.zero;
            rb.pendingTorque = 0f;
        }

        /// <summary>Rotation is only kept: MoveRotation, or angular velocity (from torques) turning the transform.</summary>
        static void Turn(Rigidbody2D rb, float dt, bool dynamic)
        {
            if (rb.pendingRotation.HasValue)
            {
                rb.rotation = rb.pendingRotation.Value;
                return;
            }
            if (rb.freezeRotation)
            {
                rb.angularVelocityValue = 0f;
                return;
            }
            float w = rb.angularVelocityValue;
            if (dynamic)
            {
                w += rb.pendingTorque / Inertia(rb) * Mathf.Rad2Deg * dt;
                w *= 1f / (1f + dt * rb.angularDrag);
                rb.angularVelocityValue = w;
            }
            if (w != 0f) rb.rotation = rb.rotation + w * dt;
        }

        /// <summary>Inertia of the box around the body's colliders.</summary>
        internal static float Inertia(Rigidbody2D rb)
        {
            var shapes = new List<Shape2D>();
            foreach (var c in colliders)
                if (!c.destroyed && BodyOf(c) == (object)rb) c.AddShapes(shapes);
            float w = 1f, h = 1f;
            if (shapes.Count > 0)
            {
                Vector2 lo = shapes[0].min, hi = shapes[0].max;
                foreach (var s in shapes)
                {
                    lo = Vector2.Min(lo, s.min);
                    hi = Vector2.Max(hi, s.max);
                }
                w = hi.x - lo.x;
                h = hi.y - lo.y;
            }
            // Inertia is taken from the box around the body's colliders as a solid rectangle, or
            // from a 1 by 1 box when the body has none, whereas Unity uses the colliders' real
            // shapes. For example, mass 2 on a 2 by 1 box gives 2·(4+1)/12 ≈ 0.83.
            return Mathf.Max(rb.mass * (w * w + h * h) / 12f, 0.0001f);
        }

        static bool Blocks(Entry self, Entry other, Rigidbody2D rb, HashSet<(Rigidbody2D, Rigidbody2D)> links)
            => self.solid && other.solid && other.body != (object)rb && CanTouch(self, other, links);

        static void Translate(Rigidbody2D rb, List<Entry> own, Vector2 delta)
        {
            if (delta == Vector2.zero) return;
            rb.position = rb.position + delta;
            foreach (var e in own)
                for (int i = 0; i < e.shapes.Count; i++)
                {
                    var s = e.shapes[i];
                    s.min += delta;
                    s.max += delta;
                    s.center += delta;
                    e.shapes[i] = s;
                }
            foreach (var e in own) e.Bound();
        }

        /// <summary>Pushes a dynamic body out of solid colliders it sank into (e.g. a kinematic platform moved into it).</summary>
        static void Depenetrate(Rigidbody2D rb, List<Entry> own, List<Entry> entries, HashSet<(Rigidbody2D, Rigidbody2D)> links)
        {
            foreach (var self in own)
                foreach (var other in entries)
                {
                    if (!self.Near(other, 0f) || !Blocks(self, other, rb, links)) continue;
                    foreach (var os in other.shapes)
                        for (int i = 0; i < self.shapes.Count; i++)
                        {
                            var s = self.shapes[i];
                            float ox = Math.Min(s.max.x, os.max.x) - Math.Max(s.min.x, os.min.x);
                            float oy = Math.Min(s.max.y, os.max.y) - Math.Max(s.min.y, os.min.y);
                            if (ox <= Eps || oy <= Eps) continue;
                            Vector2 v = rb.velocityValue;
                            if (oy <= ox)
                            {
                                float dir = s.center.y >= os.center.y ? 1f : -1f;
                                Translate(rb, own, new Vector2(0f, oy * dir));
                                if (v.y * dir < 0f) v.y = 0f;
                            }
                            else
                            {
                                float dir = s.center.x >= os.center.x ? 1f : -1f;
                                Translate(rb, own, new Vector2(ox * dir, 0f));
                                if (v.x * dir < 0f) v.x = 0f;
                            }
                            rb.velocityValue = v;
                        }
                }
        }

        /// <summary>Moves the body along one axis until its solid colliders meet another solid collider.</summary>
        static void MoveAxis(Rigidbody2D rb, List<Entry> own, List<Entry> entries, HashSet<(Rigidbody2D, Rigidbody2D)> links,
            int axis, float delta, bool respond)
        {
            if (delta == 0f) return;
            int other = 1 - axis;
            float allowed = delta;
            Entry hit = null, hitSelf = null;
            var sweep = Vector2.zero;
            sweep[axis] = delta;
            foreach (var self in own)
                foreach (var e in entries)
                {
                    if (!SweptNear(self, e, sweep) || !Blocks(self, e, rb, links)) continue;
                    foreach (var s in self.shapes)
                        foreach (var os in e.shapes)
                        {
                            float overlap = Math.Min(s.max[other], os.max[other]) - Math.Max(s.min[other], os.min[other]);
                            if (overlap <= Eps) continue;
                            if (delta > 0f)
                            {
                                if (s.max[axis] > os.min[axis] + Eps) continue;
                                float gap = os.min[axis] - s.max[axis];
                                if (gap < allowed) { allowed = gap; hit = e; hitSelf = self; }
                            }
                            else
                            {
                                if (s.min[axis] < os.max[axis] - Eps) continue;
                                float gap = os.max[axis] - s.min[axis];
                                if (gap > allowed) { allowed = gap; hit = e; hitSelf = self; }
                            }
                        }
                }
            var move = Vector2.zero;
            move[axis] = allowed;
            Translate(rb, own, move);
            if (hit == null || !respond) return;

            Vector2 v = rb.velocityValue;
            float vn = v[axis];
            if (vn == 0f || Math.Sign(vn) != Math.Sign(delta)) return;
            var mine = hitSelf.collider.sharedMaterial ?? rb.sharedMaterial;
            var theirs = hit.collider.sharedMaterial ?? hit.body?.sharedMaterial;
            float friction = Mathf.Sqrt((mine != null ? mine.friction : 0.4f) * (theirs != null ? theirs.friction : 0.4f));
            float bounce = Mathf.Max(mine != null ? mine.bounciness : 0f, theirs != null ? theirs.bounciness : 0f);
            v[axis] = bounce > 0f && Mathf.Abs(vn) > 1f ? -vn * bounce : 0f;
            float vt = v[other];
            v[other] = Mathf.Sign(vt) * Mathf.Max(0f, Mathf.Abs(vt) - friction * Mathf.Abs(vn));
            if (vt == 0f) v[other] = 0f;
            rb.velocityValue = v;
        }

        static bool SweptNear(Entry self, Entry other, Vector2 sweep)
        {
            Vector2 lo = Vector2.Min(self.min, self.min + sweep), hi = Vector2.Max(self.max, self.max + sweep);
            return lo.x <= other.max.x + Eps && other.min.x <= hi.x + Eps && lo.y <= other.max.y + Eps && other.min.y <= hi.y + Eps;
        }

        // ---------------------------------------------------------------- contacts and messages

        static void UpdatePairs(List<Entry> entries, HashSet<(Rigidbody2D, Rigidbody2D)> links)
        {
            var found = new List<(int, int, Pair)>();
            var sorted = entries.OrderBy(e => e.min.x).ThenBy(e => e.order).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                var first = sorted[i];
                for (int j = i + 1; j < sorted.Count && sorted[j].min.x <= first.max.x + Skin; j++)
                {
                    var second = sorted[j];
                    if (!first.Near(second, Skin)) continue;
                    var A = first.order < second.order ? first : second;
                    var B = first.order < second.order ? second : first;
                    if (A.body == (object)B.body) continue;
                    int ka = Kind(A.body), kb = Kind(B.body);
                    if (ka == 0 && kb == 0) continue;
                    bool trigger = A.collider.isTrigger || B.collider.isTrigger;
                    if (!trigger && !(ka == 2 || kb == 2 || (ka == 1 && A.body.useFullKinematicContacts) || (kb == 1 && B.body.useFullKinematicContacts)))
                        continue;
                    if (!CanTouch(A, B, links)) continue;
                    float best = float.PositiveInfinity;
                    Shape2D sa = default, sb = default;
                    foreach (var x in A.shapes)
                        foreach (var y in B.shapes)
                        {
                            float sep = Separation(x, y);
                            if (sep < best) { best = sep; sa = x; sb = y; }
                        }
                    if (best > Skin) continue;
                    var (a, b) = Ordered(A.collider, B.collider);
                    bool swap = a != (object)A.collider;
                    var p = new Pair { a = a, b = b, rbA = swap ? B.body : A.body, rbB = swap ? A.body : B.body, trigger = trigger };
                    if (!trigger)
                    {
                        if (swap) (sa, sb) = (sb, sa);
                        Contact(sa, sb, out p.point, out p.normal);
                        Vector2 va = p.rbA != null ? p.rbA.stepVelocity : Vector2.zero;
                        Vector2 vb = p.rbB != null ? p.rbB.stepVelocity : Vector2.zero;
                        p.relativeVelocity = vb - va;
                    }
                    found.Add((A.order, B.order, p));
                }
            }
            var inOrder = found.OrderBy(f => f.Item1).ThenBy(f => f.Item2).Select(f => f.Item3).ToList();

            var old = pairs;
            var oldOrder = pairOrder;
            pairs = new Dictionary<(Collider2D, Collider2D), Pair>();
            pairOrder = new List<Pair>();
            foreach (var p in inOrder)
            {
                pairs[p.Key] = p;
                pairOrder.Add(p);
                if (old.TryGetValue(p.Key, out var before) && before.trigger == p.trigger)
                {
                    p.enteredA = before.enteredA;
                    p.enteredB = before.enteredB;
                }
            }

            foreach (var p in oldOrder)
                if (!pairs.TryGetValue(p.Key, out var now) || now.trigger != p.trigger)
                    SendExit(p);
            foreach (var p in inOrder)
            {
                string enter = p.trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D";
                string stay = p.trigger ? "OnTriggerStay2D" : "OnCollisionStay2D";
                // A pair ended by an earlier message (a collider disabled or destroyed) is skipped; one ended
                // by its own first side's message still reaches the second side, and both get the exit later.
                if (!Current(p)) continue;
                SendSide(p.a, p.rbA, p.enteredA ? stay : enter, Argument(p, true));
                p.enteredA = true;
                SendSide(p.b, p.rbB, p.enteredB ? stay : enter, Argument(p, false));
                p.enteredB = true;
            }
        }

        static bool Current(Pair p) => pairs.TryGetValue(p.Key, out var current) && current == p;

        /// <summary>The exit message to each side that had the enter message.</summary>
        static void SendExit(Pair p)
        {
            string message = p.trigger ? "OnTriggerExit2D" : "OnCollisionExit2D";
            if (p.enteredA)
            {
                p.enteredA = false;
                SendSide(p.a, p.rbA, message, Argument(p, true));
            }
            if (p.enteredB)
            {
                p.enteredB = false;
                SendSide(p.b, p.rbB, message, Argument(p, false));
            }
        }

        /// <summary>The other collider for trigger messages, a Collision2D seen from this side for collisions.</summary>
        static object Argument(Pair p, bool fromA)
            => p.trigger ? (object)(fromA ? p.b : p.a) : MakeCollision(p, fromA);

        /// <summary>To every script on the collider's object, and on its body's object when that is another one.</summary>
        static void SendSide(Collider2D self, Rigidbody2D body, string message, object arg)
        {
            var go = self.gameObject;
            SendTo(go, message, arg);
            if (body != null && !body.destroyed && body.gameObject != go) SendTo(body.gameObject, message, arg);
        }

        static void SendTo(GameObject go, string message, object arg)
        {
            if (go == null || go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Messages.Send(mb, message, arg);
        }

        static ContactPoint2D Side(Pair p, bool fromA) => new ContactPoint2D
        {
            collider = fromA ? p.b : p.a,
            point = p.point,
            normal = fromA ? p.normal : Negated(p.normal),
            relativeVelocity = fromA ? p.relativeVelocity : Negated(p.relativeVelocity),
        };

        static Collision2D MakeCollision(Pair p, bool fromA) => new Collision2D
        {
            collider = fromA ? p.b : p.a,
            relativeVelocity = fromA ? p.relativeVelocity : Negated(p.relativeVelocity),
        };

        /// <summary>-v without negative zeros.</summary>
        static Vector2 Negated(Vector2 v) => new Vector2(0f - v.x, 0f - v.y);

        /// <summary>The collision contacts of the body's colliders from the last step, seen from the body.</summary>
        internal static void ContactsOf(Rigidbody2D rb, List<ContactPoint2D> results)
        {
            foreach (var p in pairOrder)
            {
                if (p.trigger) continue;
                if (p.rbA == (object)rb) results.Add(Side(p, true));
                else if (p.rbB == (object)rb) results.Add(Side(p, false));
            }
        }

        // ---------------------------------------------------------------- shape tests

        /// <summary>Gap between two shapes (negative when they overlap).</summary>
        internal static float Separation(Shape2D a, Shape2D b)
        {
            if (a.isCircle && b.isCircle) return (a.center - b.center).magnitude - a.radius - b.radius;
            if (a.isCircle || b.isCircle)
            {
                Shape2D c = a.isCircle ? a : b, box = a.isCircle ? b : a;
                bool outX = c.center.x < box.min.x || c.center.x > box.max.x;
                bool outY = c.center.y < box.min.y || c.center.y > box.max.y;
                if (outX && outY) return (c.center - box.Closest(c.center)).magnitude - c.radius;
            }
            // Any shape other than a circle is compared only by its min and max corners, so a
            // rotated box or a polygon counts as its bounding box, unlike Unity's exact shapes.
            float sx = Math.Max(a.min.x - b.max.x, b.min.x - a.max.x);
            float sy = Math.Max(a.min.y - b.max.y, b.min.y - a.max.y);
            return Math.Max(sx, sy);
        }

        /// <summary>Contact of two boxes on the axis of least overlap; the normal points from b to a.</summary>
        static void Contact(Shape2D a, Shape2D b, out Vector2 point, out Vector2 normal)
        {
            float loX = Math.Max(a.min.x, b.min.x), hiX = Math.Min(a.max.x, b.max.x);
            float loY = Math.Max(a.min.y, b.min.y), hiY = Math.Min(a.max.y, b.max.y);
            // Each pair gets one contact point, the middle of the overlap, whereas Unity can
            // report two points where box edges meet.
            point = new Vector2((loX + hiX) * 0.5f, (loY + hiY) * 0.5f);
            normal = hiX - loX < hiY - loY
                ? new Vector2(a.center.x >= b.center.x ? 1f : -1f, 0f)
                : new Vector2(0f, a.center.y >= b.center.y ? 1f : -1f);
        }

        /// <summary>The live colliders with their shapes, in the order they joined the world.</summary>
        internal static IEnumerable<(Collider2D collider, List<Shape2D> shapes)> LiveShapes()
        {
            foreach (var c in colliders.ToList())
            {
                if (!IsLive(c)) continue;
                var shapes = new List<Shape2D>();
                c.AddShapes(shapes);
                yield return (c, shapes);
            }
        }

        /// <summary>
        /// Sweeps a box of half size `half` (zero for a ray) from `origin` along the unit `dir` against a shape's
        /// box. A start inside misses (the project's 2D physics settings: queries do not start in colliders); a
        /// start touching and moving in gives distance 0 and the face normal.
        /// </summary>
        internal static bool Sweep(Vector2 origin, Vector2 half, Vector2 dir, float maxDistance, Shape2D shape,
            out float distance, out Vector2 normal, out Vector2 point)
        {
            distance = 0f;
            normal = Vector2.zero;
            point = origin;
            Vector2 min = shape.min - half, max = shape.max + half;
            bool inside = origin.x > min.x + Eps && origin.x < max.x - Eps && origin.y > min.y + Eps && origin.y < max.y - Eps;
            if (inside && shape.isCircle && half == Vector2.zero) inside = (origin - shape.center).magnitude < shape.radius - Eps;
            // A query that starts inside a collider misses it. Unity behaves this way only when
            // Physics2D.queriesStartInColliders is off, and that setting is on by default.
            if (inside) return false;
            if (dir == Vector2.zero) return false;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int a = 0; a < 2; a++)
            {
                if (Math.Abs(dir[a]) < 1e-9f)
                {
                    if (origin[a] <= min[a] + Eps || origin[a] >= max[a] - Eps) return false;
                    continue;
                }
                float t1 = (min[a] - origin[a]) / dir[a], t2 = (max[a] - origin[a]) / dir[a];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; enterAxis = a; }
                if (t2 < exit) exit = t2;
            }
            if (enter > exit + 1e-6f || exit <= Eps) return false;
            float t = Math.Max(enter, 0f);
            if (t > maxDistance) return false;
            distance = t;
            var n = Vector2.zero;
            n[enterAxis] = dir[enterAxis] > 0f ? -1f : 1f;
            normal = n;
            Vector2 c = origin + dir * t;
            int other = 1 - enterAxis;
            var p = Vector2.zero;
            p[enterAxis] = dir[enterAxis] > 0f ? shape.min[enterAxis] : shape.max[enterAxis];
            float lo = Math.Max(c[other] - half[other], shape.min[other]), hi = Math.Min(c[other] + half[other], shape.max[other]);
            p[other] = lo <= hi ? (lo + hi) * 0.5f : Mathf.Clamp(c[other], shape.min[other], shape.max[other]);
            point = p;
            return true;
        }
    }
}
