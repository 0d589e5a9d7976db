// Stand-in for Cinemachine 2.x CinemachineTargetGroup (namespace Cinemachine), not available here: a
// list of members with weights and radii; each frame its transform moves to the weighted average of
// the positions of its active members of positive weight.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = Array.Empty<Target>();

        public void AddMember(Transform t, float weight, float radius)
        {
            int n = m_Targets.Length;
            Array.Resize(ref m_Targets, n + 1);
            m_Targets[n] = new Target { target = t, weight = weight, radius = radius };
        }

        public void RemoveMember(Transform t)
        {
            int index = FindMember(t);
            if (index < 0) return;
            var list = new Target[m_Targets.Length - 1];
            Array.Copy(m_Targets, 0, list, 0, index);
            Array.Copy(m_Targets, index + 1, list, index, m_Targets.Length - index - 1);
            m_Targets = list;
        }

        /// <summary>Index of the member, or -1. The same reference is matched first, so a destroyed member is still found.</summary>
        public int FindMember(Transform t)
        {
            for (int i = 0; i < m_Targets.Length; i++)
                if (ReferenceEquals(m_Targets[i].target, t)) return i;
            for (int i = 0; i < m_Targets.Length; i++)
                if (m_Targets[i].target == t) return i;
            return -1;
        }

        void Update() => DoUpdate();

        void LateUpdate() => DoUpdate();

        /// <summary>Moves the group onto the weighted average of its members.</summary>
        public void DoUpdate()
        {
            Vector3 sum = Vector3.zero;
            float total = 0f;
            foreach (var t in m_Targets)
            {
                if (!t.target || t.weight <= 0f || !t.target.gameObject.activeInHierarchy) continue;
                sum += t.target.position * t.weight;
                total += t.weight;
            }
            if (total > 0f) transform.position = sum / total;
        }
    }
}
