// Stand-in for UnityEngine.Sprite (the engine is not available here): a rect of a texture with a
// pivot and a pixels-per-unit scale, from which its size in world units (bounds) is computed.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        /// <summary>A sprite over `rect` of `texture` (pixels); `pivot` is normalized within the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : "",
            };
        }

        public Texture2D texture => m_Texture;

        /// <summary>The sprite's box in its own space, in world units, the pivot at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit == 0f ? 1f : m_PixelsPerUnit;
                var size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
