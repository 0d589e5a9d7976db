// Stand-in for UnityEngine.Rect (the engine is not available here): the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    // Kept as the four public fields x, y, width, height so that a field serializer keeps them.
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 center
        {
            get => new Vector2(x + width / 2f, y + height / 2f);
            set
            {
                x = value.x - width / 2f;
                y = value.y - height / 2f;
            }
        }

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
        public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);

        public override bool Equals(object other) => other is Rect r && Equals(r);
        public bool Equals(Rect other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);

        public override string ToString()
        {
            var f = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + x.ToString("F2", f) + ", y:" + y.ToString("F2", f) + ", width:" + width.ToString("F2", f) + ", height:" + height.ToString("F2", f) + ")";
        }
    }
}
