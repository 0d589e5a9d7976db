// Stand-in for UnityEngine.Video.VideoPlayer (the engine is not available here): nothing is decoded
// or shown. Prepare completes on a later frame (prepareCompleted); Play starts playback on the next
// frame (started), and the time then advances in unscaled time until the video's length (5 s unless
// the host sets it through MediaStandIn.SetVideoLength), where loopPointReached is raised and the
// player stops, or wraps when isLooping.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Raised when Prepare (or Play on an unprepared player) has finished.</summary>
        public event EventHandler prepareCompleted;

        /// <summary>Raised when playback starts.</summary>
        public new event EventHandler started;

        /// <summary>Raised when playback reaches the end of the video (each loop when looping).</summary>
        public event EventHandler loopPointReached;

        [SerializeField] bool m_Looping;
        [NonSerialized] internal double videoLength = 5.0;
        [NonSerialized] internal int width = 1920, height = 1080;

        [NonSerialized] bool preparing, prepared, playRequested, playing, paused;
        [NonSerialized] int requestFrame;
        [NonSerialized] double position;
        [NonSerialized] Texture frameTexture;

        public bool isPlaying => playing && !paused;

        /// <summary>Playback position in seconds.</summary>
        public double time
        {
            get => position;
            set => position = Math.Max(0.0, Math.Min(value, videoLength));
        }

        /// <summary>The frame being shown; null until the video is prepared.</summary>
        public Texture texture => prepared ? frameTexture : null;

        public void Prepare()
        {
            if (prepared || preparing) return;
            preparing = true;
            requestFrame = Time.frameCount;
        }

        /// <summary>Plays from the current time (preparing first if needed); started follows on the next frame.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled) return;
            if (paused && playing) { paused = false; return; }
            if (playing) return;
            Prepare();
            playRequested = true;
            requestFrame = Time.frameCount;
        }

        /// <summary>Stops playback, back to the start, and releases the prepared video.</summary>
        public void Stop()
        {
            playing = paused = playRequested = preparing = prepared = false;
            position = 0.0;
            frameTexture = null;
        }

        void OnDisable() => Stop();

        void Update()
        {
            if (preparing && Time.frameCount > requestFrame)
            {
                preparing = false;
                prepared = true;
                frameTexture = new Texture2D(width, height) { name = "VideoPlayer frame" };
                prepareCompleted?.Invoke(this);
                return;
            }
            if (playRequested && prepared && Time.frameCount > requestFrame)
            {
                playRequested = false;
                playing = true;
                paused = false;
                if (position >= videoLength) position = 0.0;
                started?.Invoke(this);
                return;
            }
            if (!playing || paused) return;
            position += Time.unscaledDeltaTime;
            if (position < videoLength) return;
            if (m_Looping)
            {
                position = videoLength > 0.0 ? position % videoLength : 0.0;
                loopPointReached?.Invoke(this);
            }
            else
            {
                position = videoLength;
                playing = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
