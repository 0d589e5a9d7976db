// Stand-in for UnityEngine.Renderer, SpriteRenderer, LineRenderer, TrailRenderer, MeshRenderer and
// SpriteMask (the engine is not available here): nothing is drawn. Renderers keep their materials
// (an instance copy on the first read of `material`, as in the engine), property block, sorting and
// colours; their bounds are computed from what they hold and their transform, and `isVisible` is
// computed each frame against the enabled cameras (see RenderLoop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = Array.Empty<Material>();
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_SortingOrder;

        [NonSerialized] readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        [NonSerialized] bool hasBlock;
        [NonSerialized] Bounds? customBounds, customLocalBounds;
        [NonSerialized] internal bool visible;

        void OnEnable() => RenderLoop.Add(this);

        void OnDisable() => RenderLoop.Remove(this);

        void OnDestroy() => RenderLoop.Remove(this);

        /// <summary>The renderer's own switch (a Renderer is not a Behaviour, but has one).</summary>
        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        /// <summary>Whether some camera saw it at the last rendered frame.</summary>
        public bool isVisible => visible && m_Enabled && !destroyed && gameObject.activeInHierarchy;

        // ---------------------------------------------------------------- materials

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        // ---------------------------------------------------------------- property block

        /// <summary>Fills `properties` with the values this renderer lays over its material.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            AddOwnProperties(properties.values);
            if (hasBlock)
            {
                foreach (var p in block.values.floats) properties.values.floats[p.Key] = p.Value;
                foreach (var p in block.values.vectors) properties.values.vectors[p.Key] = p.Value;
                foreach (var p in block.values.colors) properties.values.colors[p.Key] = p.Value;
                foreach (var p in block.values.textures) properties.values.textures[p.Key] = p.Value;
            }
        }

        /// <summary>Keeps a copy of the block's values; null removes the block.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            hasBlock = properties != null;
            if (properties == null) block.Clear();
            else block.values.CopyFrom(properties.values);
        }

        /// <summary>Values the renderer itself supplies (a sprite's texture).</summary>
        internal virtual void AddOwnProperties(PropertyValues values) { }

        // ---------------------------------------------------------------- sorting

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(m_SortingLayerID);
            set => m_SortingLayerID = SortingLayer.NameToID(value);
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = Mathf.Clamp(value, -32768, 32767);
        }

        // ---------------------------------------------------------------- bounds

        /// <summary>What the renderer draws, in its own space; a point at its origin when it holds no geometry.</summary>
        internal virtual Bounds ContentBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>Whether it has anything to draw.</summary>
        internal virtual bool HasContent => true;

        internal virtual bool ContentInWorldSpace => false;

        public Bounds localBounds
        {
            get => customLocalBounds ?? ContentBounds;
            set => customLocalBounds = value;
        }

        /// <summary>The world box around what it draws (its local bounds through the transform), unless set.</summary>
        public Bounds bounds
        {
            get
            {
                if (customBounds.HasValue) return customBounds.Value;
                Bounds local = localBounds;
                if (ContentInWorldSpace && !customLocalBounds.HasValue) return local;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return world;
            }
            set => customBounds = value;
        }

        /// <summary>Goes back to computed world bounds.</summary>
        public void ResetBounds() => customBounds = null;
    }

    public enum SpriteDrawMode { Simple = 0 }

    public class SpriteRenderer : Renderer
    {
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        static readonly int MainTexTexelSizeId = Shader.PropertyToID("_MainTex_TexelSize");

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        [SerializeField] bool m_FlipY;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size = Vector2.one;

        /// <summary>Setting a sprite in simple mode also sets `size` to the sprite's size.</summary>
        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public bool flipX
        {
            get => m_FlipX;
            set => m_FlipX = value;
        }

        public bool flipY
        {
            get => m_FlipY;
            set => m_FlipY = value;
        }

        /// <summary>The drawn size in sliced and tiled modes.</summary>
        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override bool HasContent => m_Sprite != null;

        internal override Bounds ContentBounds
        {
            get
            {
                if (m_Sprite == null) return base.ContentBounds;
                Bounds b = m_Sprite.bounds;
                if (m_DrawMode != SpriteDrawMode.Simple)
                {
                    Vector3 spriteSize = b.size;
                    // The pivot keeps its place relative to the drawn rect.
                    float px = spriteSize.x == 0f ? 0.5f : 0.5f - b.center.x / spriteSize.x;
                    float py = spriteSize.y == 0f ? 0.5f : 0.5f - b.center.y / spriteSize.y;
                    b = new Bounds(new Vector3((0.5f - px) * m_Size.x, (0.5f - py) * m_Size.y, 0f), new Vector3(m_Size.x, m_Size.y, 0f));
                }
                Vector3 c = b.center;
                if (m_FlipX) c.x = -c.x;
                if (m_FlipY) c.y = -c.y;
                b.center = c;
                return b;
            }
        }

        internal override void AddOwnProperties(PropertyValues values)
        {
            Texture2D t = m_Sprite != null ? m_Sprite.texture : null;
            if (t == null) return;
            values.textures[MainTexId] = t;
            values.vectors[MainTexTexelSizeId] = new Vector4(t.width == 0 ? 0f : 1f / t.width, t.height == 0 ? 0f : 1f / t.height, t.width, t.height);
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = Array.Empty<Vector3>();
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] Gradient m_ColorGradient = new Gradient();

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var resized = new Vector3[Mathf.Max(0, value)];
                Array.Copy(m_Positions, resized, Mathf.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds! index {index}, positionCount {m_Positions.Length}");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;

        /// <summary>Sets the first positionCount points from the array (positionCount is not changed).</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Mathf.Min(positions.Length, m_Positions.Length));
        }

        public bool useWorldSpace
        {
            get => m_UseWorldSpace;
            set => m_UseWorldSpace = value;
        }

        /// <summary>A copy of the colour gradient along the line.</summary>
        public Gradient colorGradient
        {
            get => CopyOf(m_ColorGradient);
            set => m_ColorGradient = value == null ? new Gradient() : CopyOf(value);
        }

        public Color startColor
        {
            get => m_ColorGradient.Evaluate(0f);
            set => SetEnds(value, endColor);
        }

        public Color endColor
        {
            get => m_ColorGradient.Evaluate(1f);
            set => SetEnds(startColor, value);
        }

        void SetEnds(Color start, Color end)
        {
            m_ColorGradient.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
        }

        static Gradient CopyOf(Gradient g)
        {
            var copy = new Gradient { mode = g.mode };
            copy.SetKeys(g.colorKeys, g.alphaKeys);
            return copy;
        }

        internal override bool HasContent => m_Positions.Length > 0;

        internal override bool ContentInWorldSpace => m_UseWorldSpace;

        internal override Bounds ContentBounds
        {
            get
            {
                if (m_Positions.Length == 0) return base.ContentBounds;
                var b = new Bounds(m_Positions[0], Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(p);
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        internal override bool HasContent => m_Sprite != null;

        internal override Bounds ContentBounds => m_Sprite != null ? m_Sprite.bounds : base.ContentBounds;
    }

    /// <summary>The project's sorting layers: "Default" (id 0) and those the host adds.</summary>
    public struct SortingLayer
    {
        static readonly List<(string name, int id)> all = new List<(string, int)> { ("Default", 0) };

        int m_Id;

        public int id => m_Id;

        public static SortingLayer[] layers
        {
            get
            {
                var result = new SortingLayer[all.Count];
                for (int i = 0; i < all.Count; i++) result[i] = new SortingLayer { m_Id = all[i].id };
                return result;
            }
        }

        /// <summary>The id of the named layer; 0 (Default) when there is none.</summary>
        public static int NameToID(string name)
        {
            foreach (var l in all) if (l.name == name) return l.id;
            return 0;
        }

        internal static int Add(string name)
        {
            int id = NameToID(name);
            if (id != 0 || name == "Default") return id;
            all.Add((name, all.Count));
            return all.Count - 1;
        }

        public static string IDToName(int id)
        {
            foreach (var l in all) if (l.id == id) return l.name;
            return "<unknown layer>";
        }
    }
}
