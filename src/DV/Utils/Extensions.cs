using System.Text;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// Vector, geometry and hierarchy helpers.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Debug drawing of a vector as a line from <paramref name="origin"/> to origin + vector, with
        /// an arrow head when <paramref name="drawDirection"/> is set. Lines have no width in the
        /// debug view, so <paramref name="width"/> is kept only for the callers.
        /// </summary>
        public static void Draw(this Vector2 vector, Vector2 origin, Color color = default, float duration = 0f, float width = 1f, bool drawDirection = true)
        {
            Vector2 end = origin + vector;
            Debug.DrawLine(origin, end, color, duration);
            if (drawDirection && vector.sqrMagnitude > 0f)
            {
                Vector2 back = -vector.normalized * Mathf.Min(0.25f, vector.magnitude * 0.25f);
                Vector2 side = Vector2.Perpendicular(back) * 0.5f;
                Debug.DrawLine(end, end + back + side, color, duration);
                Debug.DrawLine(end, end + back - side, color, duration);
            }
        }

        /// <summary>
        /// The point where the line through <paramref name="a1"/> and <paramref name="a2"/> meets the
        /// line through <paramref name="b1"/> and <paramref name="b2"/> (lines, not segments).
        /// <paramref name="found"/> is false, and the result zero, when the lines are parallel.
        /// </summary>
        public static Vector2 GetIntersectionPointCoordinates(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, ref bool found)
        {
            Vector2 a = a2 - a1;
            Vector2 b = b2 - b1;
            float cross = a.x * b.y - a.y * b.x;
            if (Mathf.Abs(cross) < 1e-6f)
            {
                found = false;
                return Vector2.zero;
            }
            Vector2 d = b1 - a1;
            float t = (d.x * b.y - d.y * b.x) / cross;
            found = true;
            return a1 + a * t;
        }

        /// <summary>
        /// The GameObject's path in its hierarchy, e.g. "Level/Enemies/Spikes".
        /// </summary>
        public static string GetPath(this GameObject go)
        {
            var path = new StringBuilder(go.name);
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                path.Insert(0, '/');
                path.Insert(0, t.name);
            }
            return path.ToString();
        }

        /// <summary>
        /// Removes the part of <paramref name="v"/> that points along <paramref name="direction"/>; a
        /// vector pointing away from it, or across it, is returned unchanged. E.g. (3, 2) with
        /// direction (1, 0) gives (0, 2), and (-3, 2) stays (-3, 2).
        /// </summary>
        public static Vector2 killMagnitudeInOneDirection(this Vector2 v, Vector2 direction)
        {
            if (direction.sqrMagnitude <= 0f)
            {
                return v;
            }
            Vector2 n = direction.normalized;
            float along = Vector2.Dot(v, n);
            return along > 0f ? v - n * along : v;
        }

        /// <summary>
        /// The part of <paramref name="v"/> along the line of <paramref name="direction"/> (its
        /// projection, pointing either way). E.g. (3, 2) on (1, 0) gives (3, 0), and (-3, 2) gives (-3, 0).
        /// </summary>
        public static Vector2 getMagnitudeInOneDirection(this Vector2 v, Vector2 direction)
        {
            if (direction.sqrMagnitude <= 0f)
            {
                return Vector2.zero;
            }
            Vector2 n = direction.normalized;
            return n * Vector2.Dot(v, n);
        }

        /// <summary>
        /// The first component <typeparamref name="T"/> on the GameObject or, failing that, on its
        /// nearest ancestor that has one, active or not; null when none has it.
        /// </summary>
        public static T FindComponentInAncestors<T>(this GameObject go) where T : Component
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

    }
}
