// Stand-in for Cinemachine 2.x impulses (namespace Cinemachine), not available here. Nothing shakes and
// nothing reads an impulse back, so generating one does nothing; listeners are plain components the
// game enables or disables.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>Generates an impulse at this position with the default velocity (nothing shakes here).</summary>
        public void GenerateImpulse()
        {
        }
    }

    /// <summary>Reacts to impulses while enabled.</summary>
    public class CinemachineImpulseListener : MonoBehaviour
    {
    }
}
