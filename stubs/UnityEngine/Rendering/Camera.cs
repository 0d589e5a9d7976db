// Stand-in for UnityEngine.Camera (the engine is not available here): nothing is drawn, but the
// camera keeps its projection settings and does the real orthographic and perspective maths between
// world, viewport and screen points from its transform, its viewport rect and the screen size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Enabled cameras of active objects, in the order they were enabled.</summary>
        internal static readonly List<Camera> enabledCameras = new List<Camera>();

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] float m_Depth;
        [NonSerialized] float aspectOverride = -1f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => !c);
                return enabledCameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        void OnEnable()
        {
            RenderLoop.Ensure();
            if (!enabledCameras.Contains(this)) enabledCameras.Add(this);
        }

        void OnDisable() => enabledCameras.Remove(this);

        void OnDestroy() => enabledCameras.Remove(this);

        public bool orthographic
        {
            get => m_Orthographic;
            set => m_Orthographic = value;
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get => m_FieldOfView;
            set => m_FieldOfView = value;
        }

        /// <summary>Normalized viewport rect on the screen.</summary>
        public Rect rect
        {
            get => m_Rect;
            set => m_Rect = value;
        }

        /// <summary>The viewport rect in screen pixels.</summary>
        public Rect pixelRect
        {
            get => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);
            set => m_Rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
        }

        /// <summary>Width over height of the viewport in pixels, unless set.</summary>
        public float aspect
        {
            get
            {
                if (aspectOverride > 0f) return aspectOverride;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set => aspectOverride = value;
        }

        public int cullingMask
        {
            get => m_CullingMask;
            set => m_CullingMask = value;
        }

        public float depth
        {
            get => m_Depth;
            set => m_Depth = value;
        }

        // ---------------------------------------------------------------- space conversions

        /// <summary>A world point in the camera's space: x right, y up, z the distance ahead (scale ignored).</summary>
        Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        /// <summary>Half the view's height and width at a distance ahead of the camera.</summary>
        void HalfExtents(float distance, out float halfWidth, out float halfHeight)
        {
            halfHeight = m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            halfWidth = halfHeight * aspect;
        }

        /// <summary>Whether any part of a world box lies inside the view between the clip planes.</summary>
        internal bool Sees(Bounds b)
        {
            Vector3 min = b.min, max = b.max;
            float vxMin = float.MaxValue, vxMax = float.MinValue, vyMin = float.MaxValue, vyMax = float.MinValue;
            float zMin = float.MaxValue, zMax = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 local = ToCameraSpace(corner);
                zMin = Mathf.Min(zMin, local.z);
                zMax = Mathf.Max(zMax, local.z);
                // A perspective camera projects only what is ahead; corners behind are clamped to the near plane.
                float depth = m_Orthographic ? local.z : Mathf.Max(local.z, m_NearClipPlane);
                HalfExtents(depth, out float hw, out float hh);
                float x = hw == 0f ? 0f : local.x / hw, y = hh == 0f ? 0f : local.y / hh;
                vxMin = Mathf.Min(vxMin, x);
                vxMax = Mathf.Max(vxMax, x);
                vyMin = Mathf.Min(vyMin, y);
                vyMax = Mathf.Max(vyMax, y);
            }
            if (zMax < m_NearClipPlane || zMin > m_FarClipPlane) return false;
            return vxMax >= -1f && vxMin <= 1f && vyMax >= -1f && vyMin <= 1f;
        }
    }
}
