// Stand-in for UnityEngine.Gradient and its keys (the engine is not available here): the members the game calls.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Colours and alphas are keyed separately. Blend interpolates linearly between neighbouring keys;
    // Fixed gives each key's value to the span from the previous key up to it. Outside the keys the
    // first or last key holds.
    [Serializable]
    public class Gradient
    {
        [SerializeField]
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        [SerializeField]
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        [SerializeField]
        GradientMode m_Mode = GradientMode.Blend;

        public GradientMode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        // The key arrays are copied in and out (and sorted by time on the way in), as in Unity.
        public GradientColorKey[] colorKeys
        {
            get => Copy(m_ColorKeys);
            set => m_ColorKeys = SortedCopy(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => Copy(m_AlphaKeys);
            set => m_AlphaKeys = SortedCopy(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                Locate(ck.Length, i => ck[i].time, time, out int i0, out int i1, out float t);
                c = Color.LerpUnclamped(ck[i0].color, ck[i1].color, t);
            }
            GradientAlphaKey[] ak = m_AlphaKeys;
            if (ak != null && ak.Length > 0)
            {
                Locate(ak.Length, i => ak[i].time, time, out int i0, out int i1, out float t);
                c.a = Mathf.LerpUnclamped(ak[i0].alpha, ak[i1].alpha, t);
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }

        static T[] Copy<T>(T[] keys) => keys == null ? new T[0] : (T[])keys.Clone();

        static T[] SortedCopy<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = Copy(keys);
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        // The two keys around 'time' and the blend between them (0 picks i0, 1 picks i1).
        void Locate(int count, Func<int, float> keyTime, float time, out int i0, out int i1, out float t)
        {
            if (time <= keyTime(0))
            {
                i0 = i1 = 0;
                t = 0f;
                return;
            }
            if (time > keyTime(count - 1))
            {
                i0 = i1 = count - 1;
                t = 0f;
                return;
            }
            i1 = 1;
            while (keyTime(i1) < time)
            {
                i1++;
            }
            i0 = i1 - 1;
            float span = keyTime(i1) - keyTime(i0);
            if (m_Mode == GradientMode.Fixed)
            {
                t = 1f;
            }
            else
            {
                t = span > 0f ? (time - keyTime(i0)) / span : 1f;
            }
        }
    }
}
