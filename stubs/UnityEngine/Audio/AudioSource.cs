// Stand-in for UnityEngine.AudioSource and AudioClip (the engine is not available here): nothing is
// heard. A clip is a length at a sample rate; a source keeps its settings and its playback position,
// which advances in unscaled time (times pitch) while it plays, wrapping when it loops and stopping
// at the clip's end otherwise. PlayOneShot is counted (MediaStandIn reads it).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] internal int m_Samples;
        [SerializeField] internal int m_Frequency = 44100;

        internal AudioClip() { }

        /// <summary>Length in samples (per channel).</summary>
        public int samples => m_Samples;

        public int frequency => m_Frequency;

        /// <summary>Length in seconds.</summary>
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] Audio.AudioMixerGroup m_OutputMixerGroup;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;

        [NonSerialized] bool playing, paused, seeked;
        [NonSerialized] float position;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get => m_OutputMixerGroup;
            set => m_OutputMixerGroup = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        /// <summary>Whether the source starts its clip when it is enabled.</summary>
        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        /// <summary>Playing (not paused, not stopped, not past the end).</summary>
        public bool isPlaying => playing && !paused && isActiveAndEnabled;

        /// <summary>Playback position in samples.</summary>
        public int timeSamples
        {
            get => m_Clip == null ? 0 : Mathf.Min((int)(position * m_Clip.frequency), Math.Max(0, m_Clip.samples - 1));
            set
            {
                position = m_Clip == null || m_Clip.frequency <= 0 ? 0f : Mathf.Clamp(value, 0, m_Clip.samples) / (float)m_Clip.frequency;
                seeked = true;
            }
        }

        /// <summary>
        /// Plays the clip from the start, or from the time set since the last play, or resumes after
        /// Pause.
        /// </summary>
        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            if (!(playing && paused) && !seeked) position = 0f;
            seeked = false;
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            seeked = false;
            position = 0f;
        }

        void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        void OnDisable() => Stop();

        void Update()
        {
            if (!playing || paused || m_Clip == null) return;
            float length = m_Clip.length;
            position += Time.unscaledDeltaTime * m_Pitch;
            if (position < length) return;
            if (m_Loop && length > 0f) position %= length;
            else Stop();
        }
    }
}
