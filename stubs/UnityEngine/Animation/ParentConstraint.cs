// Stand-in for UnityEngine.Animations.ParentConstraint and ConstraintSource (the engine is not
// available here): while enabled and active, the constraint moves its object each frame after
// LateUpdate to follow its sources as if parented (weighted position, rotation of the heaviest
// source), with the per-source offsets.
using System;
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    [Serializable]
    public struct ConstraintSource
    {
        [SerializeField] Transform m_SourceTransform;
        [SerializeField] float m_Weight;

        public Transform sourceTransform
        {
            get => m_SourceTransform;
            set => m_SourceTransform = value;
        }

        public float weight
        {
            get => m_Weight;
            set => m_Weight = value;
        }
    }

    public sealed class ParentConstraint : Behaviour
    {
        static readonly List<ParentConstraint> live = new List<ParentConstraint>();
        static bool hooked;

        [SerializeField] List<ConstraintSource> m_Sources = new List<ConstraintSource>();
        [SerializeField] List<Vector3> m_TranslationOffsets = new List<Vector3>();
        [SerializeField] List<Vector3> m_RotationOffsets = new List<Vector3>();
        [SerializeField] bool m_Active;

        public int sourceCount => m_Sources.Count;

        public bool constraintActive
        {
            get => m_Active;
            set => m_Active = value;
        }

        /// <summary>Adds a source with zero offsets; returns its index.</summary>
        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            m_TranslationOffsets.Add(Vector3.zero);
            m_RotationOffsets.Add(Vector3.zero);
            return m_Sources.Count - 1;
        }

        public void RemoveSource(int index)
        {
            if (index < 0 || index >= m_Sources.Count) throw new ArgumentOutOfRangeException(nameof(index), "Cannot remove source: index out of range.");
            m_Sources.RemoveAt(index);
            m_TranslationOffsets.RemoveAt(index);
            m_RotationOffsets.RemoveAt(index);
        }

        void OnEnable()
        {
            if (!hooked)
            {
                hooked = true;
                EngineStandIn.LateUpdated += ApplyAll;
                EngineStandIn.ResetHooks += live.Clear;
            }
            if (!live.Contains(this)) live.Add(this);
        }

        void OnDisable() => live.Remove(this);

        static void ApplyAll()
        {
            foreach (var c in live.ToArray())
                if (c && c.isActiveAndEnabled) c.Apply();
        }

        void Apply()
        {
            if (!m_Active) return;
            float total = 0f, heaviest = 0f;
            Vector3 position = Vector3.zero;
            Quaternion? rotation = null;
            for (int i = 0; i < m_Sources.Count; i++)
            {
                var s = m_Sources[i];
                if (s.sourceTransform == null || s.weight <= 0f) continue;
                Transform t = s.sourceTransform;
                position += (t.position + t.rotation * m_TranslationOffsets[i]) * s.weight;
                total += s.weight;
                // Rotation is copied from the single heaviest source (on a tie, the first one
                // listed), unlike Unity, which blends the rotations of all sources by their
                // weights. Two sources weighted 0.6 and 0.4 give exactly the first source's
                // rotation here.
                if (s.weight > heaviest)
                {
                    heaviest = s.weight;
                    rotation = t.rotation * Quaternion.Euler(m_RotationOffsets[i]);
                }
            }
            if (total <= 0f) return;
            transform.position = position / total;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }
    }
}
