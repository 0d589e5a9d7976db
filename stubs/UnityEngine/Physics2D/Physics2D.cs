// Stand-in for UnityEngine.Physics2D (the engine is not available here): the settings (gravity,
// simulation mode, the layer collision matrix; layer-mask queries see triggers) and the queries the game makes
// (ray, box and circle casts; box overlaps). Every shape is its axis-aligned box (box angles are taken
// to the nearest quarter turn). Cast results are sorted by distance; a cast starting inside a collider
// does not report it, as the project's settings have it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode2D { FixedUpdate = 0, Update = 1, Script = 2 }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        static Physics2D() => PhysicsWorld2D.Init();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>FixedUpdate: a step after each FixedUpdate; Update: once a frame; Script: only Simulate.</summary>
        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;

        internal static void ResetSettings()
        {
            gravity = new Vector2(0f, -9.81f);
            simulationMode = SimulationMode2D.FixedUpdate;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => PhysicsWorld2D.IgnoreLayerCollision(layer1, layer2, ignore);

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => PhysicsWorld2D.GetIgnoreLayerCollision(layer1, layer2);

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => PhysicsWorld2D.GetIgnoreCollision(collider1, collider2);

        // ---------------------------------------------------------------- filters

        /// <summary>What a query keeps, from a layer mask or a ContactFilter2D.</summary>
        struct Filter
        {
            public int mask;
            public bool triggers, useDepth, outsideDepth, useNormal, outsideNormal;
            public float minDepth, maxDepth, minNormal, maxNormal;

            /// <summary>
            /// Layer-mask queries keep triggers whatever the settings, whereas Unity keeps them
            /// only while Physics2D.queriesHitTriggers is true (its default).
            /// </summary>
            public static Filter Of(int layerMask, float minDepth, float maxDepth) => new Filter
            {
                mask = layerMask,
                triggers = true,
                useDepth = !float.IsNegativeInfinity(minDepth) || !float.IsPositiveInfinity(maxDepth),
                minDepth = minDepth,
                maxDepth = maxDepth,
            };

            public static Filter Of(ContactFilter2D f) => new Filter
            {
                mask = f.useLayerMask ? f.layerMask.value : AllLayers,
                triggers = f.useTriggers,
                useDepth = f.useDepth,
                outsideDepth = f.useOutsideDepth,
                minDepth = f.minDepth,
                maxDepth = f.maxDepth,
                useNormal = f.useNormalAngle,
                outsideNormal = f.useOutsideNormalAngle,
                minNormal = f.minNormalAngle,
                maxNormal = f.maxNormalAngle,
            };

            public bool Keeps(Collider2D c)
            {
                if ((mask & (1 << c.gameObject.layer)) == 0) return false;
                if (c.isTrigger && !triggers) return false;
                if (useDepth)
                {
                    float z = c.transform.position.z;
                    bool within = z >= minDepth && z <= maxDepth;
                    if (within == outsideDepth) return false;
                }
                return true;
            }

            public bool KeepsNormal(Vector2 normal)
            {
                if (!useNormal) return true;
                float angle = Mathf.Repeat(Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg, 360f);
                bool within = angle >= minNormal && angle <= maxNormal;
                return within != outsideNormal;
            }
        }

        // ---------------------------------------------------------------- the query core

        static Vector2 Turned(Vector2 size, float angle)
        {
            // The angle is rounded to whole quarter turns and the box stays axis-aligned, whereas
            // Unity uses the exact angle: 30° acts as 0° here (30/90 rounds to 0), and 60° swaps
            // width and height as 90° does (60/90 rounds to 1).
            size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));
            return Math.Abs(Mathf.RoundToInt(angle / 90f)) % 2 == 1 ? new Vector2(size.y, size.x) : size;
        }

        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, Filter filter)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            foreach (var (c, shapes) in PhysicsWorld2D.LiveShapes())
            {
                if (!filter.Keeps(c)) continue;
                bool found = false;
                float best = 0f;
                Vector2 bestNormal = default, bestPoint = default;
                foreach (var s in shapes)
                    if (PhysicsWorld2D.Sweep(origin, half, dir, distance, s, out float d, out Vector2 n, out Vector2 p) && (!found || d < best))
                    {
                        found = true;
                        best = d;
                        bestNormal = n;
                        bestPoint = p;
                    }
                if (!found || !filter.KeepsNormal(bestNormal)) continue;
                hits.Add(new RaycastHit2D(c, bestPoint, bestNormal, best));
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static List<Collider2D> Overlap(Shape2D query, Filter filter)
        {
            var found = new List<Collider2D>();
            foreach (var (c, shapes) in PhysicsWorld2D.LiveShapes())
            {
                if (!filter.Keeps(c)) continue;
                foreach (var s in shapes)
                    if (PhysicsWorld2D.Separation(query, s) < -PhysicsWorld2D.Eps)
                    {
                        found.Add(c);
                        break;
                    }
            }
            return found;
        }

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---------------------------------------------------------------- rays

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Cast(origin, Vector2.zero, direction, distance, Filter.Of(layerMask, minDepth, maxDepth)).FirstOrDefault();

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
            => Fill(Cast(origin, Vector2.zero, direction, distance, Filter.Of(contactFilter)), results);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Cast(origin, Vector2.zero, direction, distance, Filter.Of(layerMask, minDepth, maxDepth)).ToArray();

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Fill(Cast(origin, Vector2.zero, direction, distance, Filter.Of(layerMask, minDepth, maxDepth)), results);

        // ---------------------------------------------------------------- box and circle casts (as boxes)

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Cast(origin, Turned(size, angle) * 0.5f, direction, distance, Filter.Of(layerMask, minDepth, maxDepth)).ToArray();

        /// <summary>
        /// The circle is cast as a square of half size radius, so near the square's corners it hits
        /// colliders that Unity's round cast would miss.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Cast(origin, new Vector2(radius, radius), direction, distance, Filter.Of(layerMask, minDepth, maxDepth)).FirstOrDefault();

        // ---------------------------------------------------------------- box overlaps

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
            => Overlap(Shape2D.Box(point, Turned(size, angle) * 0.5f), Filter.Of(layerMask, minDepth, maxDepth)).ToArray();
    }
}
