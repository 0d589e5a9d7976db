// Stand-in for Cinemachine 2.x impulses (namespace Cinemachine), not available here. A source records
// each impulse it generates in CinemachineStandIn.Impulses (heard when an enabled listener exists);
// listeners are plain components the game enables or disables. Nothing shakes.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float m_ImpulseDuration = 0.2f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();

        public Vector3 m_DefaultVelocity = Vector3.down;

        /// <summary>Generates an impulse at this position with the default velocity.</summary>
        public void GenerateImpulse()
        {
            bool heard = false;
            foreach (var l in FindObjectsOfType<CinemachineImpulseListener>())
                if (l.isActiveAndEnabled) heard = true;
            CinemachineStandIn.Record(new ImpulseSignal
            {
                source = this,
                position = transform.position,
                velocity = m_DefaultVelocity,
                duration = m_ImpulseDefinition != null ? m_ImpulseDefinition.m_ImpulseDuration : 0f,
                time = Time.time,
                heard = heard,
            });
        }
    }

    /// <summary>Reacts to impulses while enabled (here: marks them heard).</summary>
    public class CinemachineImpulseListener : MonoBehaviour
    {
    }
}
