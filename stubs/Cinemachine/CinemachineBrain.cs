// Stand-in for Cinemachine 2.x CinemachineBrain and blend definitions (namespace Cinemachine), not
// available here. The brain sits on the main camera; its live camera is the highest-priority enabled
// virtual camera. In LateUpdate it updates the virtual cameras and moves its own transform onto the
// live camera, cutting or easing over m_DefaultBlend's time when the live camera changes.
using System;
using UnityEngine;

namespace Cinemachine
{
    [DefaultExecutionOrder(10000)]
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        CinemachineVirtualCameraBase current;
        CinemachineVirtualCameraBase blendFrom;
        Vector3 blendFromPosition;
        CinemachineBlendDefinition blend;
        float blendElapsed;

        /// <summary>The camera shown now: the highest-priority enabled virtual camera.</summary>
        public ICinemachineCamera ActiveVirtualCamera => CinemachineCore.Instance.TopCamera();

        /// <summary>True while the brain eases from the previous live camera to the current one.</summary>
        bool IsBlending => blendFrom != null && blendElapsed < blend.BlendTime;

        /// <summary>True when the camera is the live one or the one being blended away from.</summary>
        public bool IsLive(ICinemachineCamera vcam)
        {
            if (vcam == null) return false;
            if (ReferenceEquals(vcam, ActiveVirtualCamera)) return true;
            return IsBlending && ReferenceEquals(vcam, blendFrom) && blendFrom;
        }

        void OnEnable() => CinemachineCore.Instance.AddBrain(this);

        void OnDisable() => CinemachineCore.Instance.RemoveBrain(this);

        void LateUpdate()
        {
            foreach (var vcam in CinemachineCore.Instance.ActiveCameras()) vcam.UpdateCameraState();

            var live = CinemachineCore.Instance.TopCamera();
            if (!ReferenceEquals(live, current))
            {
                // The first camera, and a cut, take over at once; otherwise blend from where the brain is now.
                if (current && live && m_DefaultBlend.BlendTime > 0f)
                {
                    blendFrom = current;
                    blendFromPosition = transform.position;
                    blend = m_DefaultBlend;
                    blendElapsed = 0f;
                }
                else
                {
                    blendFrom = null;
                }
                current = live;
            }
            if (!live) return;

            Vector3 target = live.StatePosition;
            if (blendFrom != null)
            {
                blendElapsed += Time.deltaTime;
                if (blendElapsed >= blend.BlendTime) blendFrom = null;
                else target = Vector3.Lerp(blendFromPosition, target, blend.Evaluate(blendElapsed / blend.BlendTime));
            }
            transform.position = target;
            transform.rotation = live.transform.rotation;
        }
    }

    /// <summary>How the brain goes from one camera to the next: a style and a time.</summary>
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
        }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }

        /// <summary>The blend's duration; zero for a cut.</summary>
        public float BlendTime => m_Style == Style.Cut ? 0f : m_Time;

        /// <summary>The eased fraction at t in [0, 1].</summary>
        internal float Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            return m_Style == Style.EaseInOut ? t * t * (3f - 2f * t) : 1f;
        }
    }

    /// <summary>Inspector drawer marker for blend definitions.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CinemachineBlendDefinitionPropertyAttribute : PropertyAttribute
    {
    }
}
