// Stand-in for the render pipeline types of UnityEngine.Rendering and UnityEngine.Rendering.Universal
// (URP; not available here): nothing is drawn. Volumes hold profiles whose components keep their
// parameter values; RenderPipelineManager.beginCameraRendering is raised for each enabled camera
// every frame (see RenderLoop); Light2D keeps its intensity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A value of a volume component, used when its override is on.</summary>
    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;

        protected VolumeParameter() { }

        public VolumeParameter(T value, bool overrideState = false) => m_Value = value;

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        FloatParameter() { }

        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A set of parameters held by a profile.</summary>
    public class VolumeComponent : ScriptableObject
    {
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The component of exactly type T, if the profile holds one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
            {
                if (c != null && c.GetType() == typeof(T))
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : Behaviour
    {
        [SerializeField] VolumeProfile m_SharedProfile;
        [NonSerialized] VolumeProfile instanceProfile;

        /// <summary>The profile asset, shared with other volumes.</summary>
        public VolumeProfile sharedProfile
        {
            get => m_SharedProfile;
            set
            {
                m_SharedProfile = value;
                instanceProfile = null;
            }
        }

        /// <summary>This volume's own copy of its shared profile (with copies of its components; empty without one), made on first read.</summary>
        public VolumeProfile profile
        {
            get
            {
                if (instanceProfile == null)
                {
                    var copy = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (m_SharedProfile != null)
                    {
                        copy.name = m_SharedProfile.name + " (Instance)";
                        foreach (var c in m_SharedProfile.components)
                            copy.components.Add(c == null ? null : Object.Instantiate(c));
                    }
                    instanceProfile = copy;
                }
                return instanceProfile;
            }
            set => instanceProfile = value;
        }
    }

    public sealed class DebugManager
    {
        public static DebugManager instance { get; } = new DebugManager();

        DebugManager() { }

        /// <summary>Whether the runtime debug panel can be opened.</summary>
        public bool enableRuntimeUI { get; set; } = true;
    }

    public enum VertexAttribute { Position = 0, TexCoord0 = 4 }

    /// <summary>What a camera's rendering is recorded into; nothing here.</summary>
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        /// <summary>Raised for each enabled camera before it renders, once per frame.</summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        internal static void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
        {
            var handlers = beginCameraRendering;
            if (handlers == null) return;
            foreach (Action<ScriptableRenderContext, Camera> h in handlers.GetInvocationList())
            {
                try { h(context, camera); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;

        public float intensity
        {
            get => m_Intensity;
            set => m_Intensity = value;
        }
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        /// <summary>Exposure in EV.</summary>
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
