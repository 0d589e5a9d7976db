// Stand-in for UnityEngine.Shader, Material, MaterialPropertyBlock, Texture and Texture2D (the engine
// is not available here): nothing is drawn; shaders are names, property ids are stable per name, and
// materials and property blocks keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        Shader(string name)
        {
            this.name = name;
        }

        /// <summary>A stable id for a property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            name ??= "";
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>The shader of that name (each name is one shader here).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!byName.TryGetValue(name, out var s) || !s) byName[name] = s = new Shader(name);
            return s;
        }
    }

    /// <summary>Values kept per property id; shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal void Clear()
        {
            floats.Clear();
            vectors.Clear();
            colors.Clear();
            textures.Clear();
        }

        internal void CopyFrom(PropertyValues other)
        {
            Clear();
            foreach (var p in other.floats) floats[p.Key] = p.Value;
            foreach (var p in other.vectors) vectors[p.Key] = p.Value;
            foreach (var p in other.colors) colors[p.Key] = p.Value;
            foreach (var p in other.textures) textures[p.Key] = p.Value;
        }

        internal Vector4 GetVector(int id)
        {
            if (vectors.TryGetValue(id, out var v)) return v;
            if (colors.TryGetValue(id, out var c)) return new Vector4(c.r, c.g, c.b, c.a);
            return Vector4.zero;
        }

        internal Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
    }

    public class Material : Object
    {
        [NonSerialized] internal readonly PropertyValues values = new PropertyValues();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        /// <summary>A copy of the material: its shader and every value set on it.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values.CopyFrom(source.values);
        }

        public Shader shader { get; set; }

        public void SetColor(int nameID, Color value) => values.colors[nameID] = value;
    }

    /// <summary>Per-renderer values laid over its material.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues values = new PropertyValues();

        public void Clear() => values.Clear();

        public void SetColor(int nameID, Color value) => values.colors[nameID] = value;

        public void SetVector(int nameID, Vector4 value) => values.vectors[nameID] = value;

        public Vector4 GetVector(int nameID) => values.GetVector(nameID);

        public void SetTexture(int nameID, Texture value) => values.textures[nameID] = value;

        public Texture GetTexture(int nameID) => values.GetTexture(nameID);
    }

    public class Texture : Object
    {
        [SerializeField] int m_Width;
        [SerializeField] int m_Height;

        protected Texture() { }

        internal Texture(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int width => m_Width;

        public int height => m_Height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
    }
}
