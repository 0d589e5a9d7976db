// Stand-in for Cinemachine 2.x virtual cameras (namespace Cinemachine), not available here. A virtual
// camera has a priority and a Follow target; while enabled it is known to CinemachineCore, and when the
// brain updates it the camera moves onto its Follow target (x and y, keeping its own z). Its output
// position adds the offset of a CinemachineCameraOffset on the same object.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;

        internal int activationSequence;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public virtual Transform Follow { get; set; }

        public GameObject VirtualCameraGameObject => this ? gameObject : null;

        protected virtual void OnEnable() => CinemachineCore.Instance.AddActiveCamera(this);

        protected virtual void OnDisable() => CinemachineCore.Instance.RemoveActiveCamera(this);

        /// <summary>Moves the camera onto its Follow target (no damping).</summary>
        internal virtual void UpdateCameraState()
        {
            var follow = Follow;
            if (follow)
            {
                var p = follow.position;
                transform.position = new Vector3(p.x, p.y, transform.position.z);
            }
        }

        /// <summary>Where the camera puts the lens: its position plus its extensions' offset.</summary>
        internal Vector3 StatePosition
        {
            get
            {
                var pos = transform.position;
                var offset = GetComponent<CinemachineCameraOffset>();
                if (offset && offset.enabled) pos += transform.rotation * offset.m_Offset;
                return pos;
            }
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] Transform m_Follow;

        public override Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }
    }

    /// <summary>An extension that shifts the camera's output by m_Offset.</summary>
    public class CinemachineCameraOffset : MonoBehaviour
    {
        public Vector3 m_Offset = Vector3.zero;
    }
}
