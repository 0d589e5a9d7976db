// Stand-in for Cinemachine 2.x (namespace Cinemachine), not available here: the core registry of
// virtual cameras and brains. The live camera of a brain is the highest-priority enabled one (ties:
// the most recently enabled).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>What a brain can show: a virtual camera.</summary>
    public interface ICinemachineCamera
    {
        GameObject VirtualCameraGameObject { get; }
    }

    /// <summary>Keeps the enabled virtual cameras and the brains.</summary>
    public sealed class CinemachineCore
    {
        static CinemachineCore instance;

        public static CinemachineCore Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CinemachineCore();
                    EngineStandIn.ResetHooks += () =>
                    {
                        instance.cameras.Clear();
                        instance.brains.Clear();
                        instance.sequence = 0;
                    };
                }
                return instance;
            }
        }

        readonly List<CinemachineVirtualCameraBase> cameras = new List<CinemachineVirtualCameraBase>();
        readonly List<CinemachineBrain> brains = new List<CinemachineBrain>();
        int sequence;

        public int BrainCount
        {
            get
            {
                brains.RemoveAll(b => !b);
                return brains.Count;
            }
        }

        public CinemachineBrain GetActiveBrain(int index)
        {
            brains.RemoveAll(b => !b);
            return brains[index];
        }

        /// <summary>True when a brain shows the camera, or is blending away from it.</summary>
        public bool IsLive(ICinemachineCamera vcam)
        {
            if (vcam == null || (vcam is Object o && !o)) return false;
            return brains.Any(b => b && b.IsLive(vcam));
        }

        internal void AddActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            cameras.Remove(vcam);
            cameras.Add(vcam);
            vcam.activationSequence = ++sequence;
        }

        internal void RemoveActiveCamera(CinemachineVirtualCameraBase vcam) => cameras.Remove(vcam);

        internal void AddBrain(CinemachineBrain brain)
        {
            if (!brains.Contains(brain)) brains.Add(brain);
        }

        internal void RemoveBrain(CinemachineBrain brain) => brains.Remove(brain);

        /// <summary>The enabled camera of highest priority; ties go to the one enabled last.</summary>
        internal CinemachineVirtualCameraBase TopCamera()
        {
            cameras.RemoveAll(c => !c);
            CinemachineVirtualCameraBase top = null;
            foreach (var c in cameras)
            {
                if (!c.isActiveAndEnabled) continue;
                if (top == null || c.Priority > top.Priority
                    || (c.Priority == top.Priority && c.activationSequence > top.activationSequence))
                    top = c;
            }
            return top;
        }

        internal IEnumerable<CinemachineVirtualCameraBase> ActiveCameras()
        {
            cameras.RemoveAll(c => !c);
            return cameras.Where(c => c.isActiveAndEnabled).ToList();
        }
    }
}
