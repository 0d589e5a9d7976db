// Stand-in for UnityEngine.ParticleSystem (the engine is not available here): nothing is drawn and
// particles have no positions, but the system really runs: its play state (playing, paused,
// stopped), start delay, duration and looping, emission by rate over time (scaled time times the
// simulation speed), each particle living for the start lifetime, playOnAwake when enabled,
// and the Play/Stop/Pause/Clear calls on its child systems. The modules are structs that refer to
// their system, so `var m = ps.main; m.duration = 2;` changes the system, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        /// <summary>A value over the system's time; the game sets constants only.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] float m_Constant;

            public MinMaxCurve(float constant) => m_Constant = constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            /// <summary>The value at a normalized time of the system's cycle.</summary>
            internal float Evaluate(float normalizedTime) => m_Constant;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            /// <summary>Length of one cycle in seconds; cannot change while the system plays.</summary>
            public float duration
            {
                get => system.m_Duration;
                set
                {
                    if (system.isPlaying)
                    {
                        Debug.LogError("Setting the duration while system is still playing is not supported. Please wait until the system has stopped and all particles have expired or call Stop with ParticleSystemStopBehavior.StopEmittingAndClear to stop the system and clear all particles.");
                        return;
                    }
                    system.m_Duration = Mathf.Max(0.05f, value);
                }
            }

            public bool loop
            {
                get => system.m_Loop;
                set => system.m_Loop = value;
            }

            /// <summary>Starts a looping system as if it had already run one cycle.</summary>
            public bool prewarm
            {
                get => system.m_Prewarm;
                set => system.m_Prewarm = value;
            }

            public MinMaxCurve startDelay
            {
                get => system.m_StartDelay;
                set => system.m_StartDelay = value;
            }

            /// <summary>Seconds each particle lives.</summary>
            public MinMaxCurve startLifetime
            {
                get => system.m_StartLifetime;
                set => system.m_StartLifetime = value;
            }

            public bool playOnAwake
            {
                get => system.m_PlayOnAwake;
                set => system.m_PlayOnAwake = value;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            /// <summary>Particles emitted per second while the system emits.</summary>
            public MinMaxCurve rateOverTime
            {
                get => system.m_RateOverTime;
                set => system.m_RateOverTime = value;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) => this.system = system;

            public float radius
            {
                get => system.m_ShapeRadius;
                set => system.m_ShapeRadius = value;
            }

            public Vector3 position
            {
                get => system.m_ShapePosition;
                set => system.m_ShapePosition = value;
            }

            public Vector3 scale
            {
                get => system.m_ShapeScale;
                set => system.m_ShapeScale = value;
            }
        }

        enum State { Stopped, Playing, Paused }

        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Loop = true;
        [SerializeField] bool m_Prewarm;
        [SerializeField] MinMaxCurve m_StartDelay = new MinMaxCurve(0f);
        [SerializeField] MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] float m_ShapeRadius = 1f;
        [SerializeField] Vector3 m_ShapePosition;
        [SerializeField] Vector3 m_ShapeScale = Vector3.one;

        [NonSerialized] State state;
        [NonSerialized] bool emitting;
        [NonSerialized] float systemTime, emitCarry;
        /// <summary>Remaining life of each particle, in seconds.</summary>
        [NonSerialized] readonly List<float> particles = new List<float>();

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => state == State.Playing;

        public bool isEmitting => state == State.Playing && emitting;

        IEnumerable<ParticleSystem> Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // ---------------------------------------------------------------- control

        /// <summary>Starts (or resumes) the system, and its children.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.PlaySelf();
        }

        void PlaySelf()
        {
            if (state == State.Paused && emitting) { state = State.Playing; return; }
            if (state == State.Playing) return;
            state = State.Playing;
            emitting = true;
            systemTime = 0f;
            emitCarry = 0f;
            if (m_Prewarm && m_Loop)
            {
                float step = 1f / 30f;
                for (float t = 0f; t < m_Duration; t += step) Simulate(step);
                systemTime = 0f;
            }
        }

        /// <summary>Stops emitting; StopEmittingAndClear also removes the live particles.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.state = State.Stopped;
                ps.emitting = false;
                ps.systemTime = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        /// <summary>Freezes the system and its particles until Play.</summary>
        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.state = State.Paused;
        }

        /// <summary>Removes the live particles.</summary>
        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.particles.Clear();
        }

        void Emit(int count)
        {
            float life = m_StartLifetime.Evaluate(CycleTime());
            for (int i = 0; i < count && particles.Count < m_MaxParticles; i++) particles.Add(life);
        }

        float CycleTime() => m_Duration > 0f ? Mathf.Repeat(systemTime, m_Duration) / m_Duration : 0f;

        // ---------------------------------------------------------------- simulation

        void OnEnable()
        {
            if (m_PlayOnAwake) PlaySelf();
        }

        void OnDisable()
        {
            state = State.Stopped;
            emitting = false;
            particles.Clear();
        }

        void Update()
        {
            if (state == State.Paused) return;
            Simulate(Time.deltaTime);
        }

        void Simulate(float dt)
        {
            if (dt <= 0f) return;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                particles[i] -= dt;
                if (particles[i] <= 0f) particles.RemoveAt(i);
            }
            if (state != State.Playing) return;
            if (emitting)
            {
                float delay = m_StartDelay.Evaluate(0f);
                float before = systemTime - delay;
                systemTime += dt;
                float after = systemTime - delay;
                float from = Mathf.Max(0f, before), to = Mathf.Max(0f, after);
                if (!m_Loop)
                {
                    from = Mathf.Min(from, m_Duration);
                    to = Mathf.Min(to, m_Duration);
                }
                if (m_EmissionEnabled && to > from)
                {
                    emitCarry += Mathf.Max(0f, m_RateOverTime.Evaluate(CycleTime())) * (to - from);
                    int n = (int)emitCarry;
                    emitCarry -= n;
                    Emit(n);
                }
                if (!m_Loop && after >= m_Duration) emitting = false;
            }
            if (!emitting && particles.Count == 0) state = State.Stopped;
        }
    }
}
