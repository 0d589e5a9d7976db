// Stand-in for UnityEngine.U2D (the 2D SpriteShape package and sprite mesh access; not available
// here): nothing is drawn or tessellated. A SpriteShapeRenderer keeps its colour and the channel
// buffers handed out by GetChannels; its bounds are its local bounds. Mesh data set on a sprite is
// not kept (nothing reads it back).
using System;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.U2D
{
    public class SpriteShapeRenderer : Renderer
    {
        [SerializeField] Color m_Color = Color.white;
        [NonSerialized] NativeArray<ushort> indices;
        [NonSerialized] NativeArray<Vector3> vertices;
        [NonSerialized] NativeArray<Vector2> texcoords;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        /// <summary>Buffers of `dataSize` entries for the shape's mesh, kept by the renderer.</summary>
        public void GetChannels(int dataSize, out NativeArray<ushort> indices, out NativeSlice<Vector3> vertices, out NativeSlice<Vector2> texcoords)
        {
            if (this.indices.Length != dataSize || !this.indices.IsCreated)
            {
                this.indices = new NativeArray<ushort>(dataSize, Allocator.Persistent);
                this.vertices = new NativeArray<Vector3>(dataSize, Allocator.Persistent);
                this.texcoords = new NativeArray<Vector2>(dataSize, Allocator.Persistent);
            }
            indices = this.indices;
            vertices = this.vertices;
            texcoords = this.texcoords;
        }

        /// <summary>The bounds of the shape in its own space (one entry).</summary>
        public NativeArray<Bounds> GetBounds() => new NativeArray<Bounds>(new[] { localBounds }, Allocator.Temp);
    }

    public class SpriteShapeController : MonoBehaviour
    {
        public SpriteShapeRenderer spriteShapeRenderer => GetComponent<SpriteShapeRenderer>();

        /// <summary>Rebuilds the shape's mesh; there is none to build here.</summary>
        public void RefreshSpriteShape()
        {
        }
    }

    public static class SpriteDataAccessExtensions
    {
        public static void SetVertexAttribute<T>(this Sprite sprite, VertexAttribute channel, NativeArray<T> src) where T : struct
        {
        }

        public static void SetIndices(this Sprite sprite, NativeArray<ushort> src)
        {
        }
    }
}
