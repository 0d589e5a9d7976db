using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// A screen post-processing effect played on demand (the flashback's flash, src/Flashback.cs):
    /// Trigger puts its weight at full, it holds for holdTime, then falls back to zero over fadeTime
    /// seconds of game time. It can also be played by an event. The weight is what a volume or
    /// material would read; nothing is drawn here.
    /// </summary>
    public class EventDrivenPostProcessing : MonoBehaviour
    {
        public float holdTime = 0.2f;
        public float fadeTime = 1f;

        /// <summary>
        /// Optional event that plays the effect each time it is raised.
        /// </summary>
        public VoidGameEvent triggerEvent;

        /// <summary>
        /// Strength of the effect, 0 (off) to 1 (full).
        /// </summary>
        public float weight { get; private set; }

        private float sinceTrigger = float.PositiveInfinity;

        private void Awake()
        {
            if (triggerEvent != null)
            {
                triggerEvent.AddListener(this, (ctx, v) =>
                {
                    Trigger();
                    return false;
                });
            }
        }

        /// <summary>
        /// Plays the effect from the start, also when it is already playing.
        /// </summary>
        public void Trigger()
        {
            sinceTrigger = 0f;
            weight = 1f;
        }

        private void Update()
        {
            if (float.IsPositiveInfinity(sinceTrigger))
            {
                return;
            }
            sinceTrigger += Time.deltaTime;
            float fading = sinceTrigger - holdTime;
            if (fading <= 0f)
            {
                weight = 1f;
            }
            else if (fadeTime <= 0f || fading >= fadeTime)
            {
                weight = 0f;
                sinceTrigger = float.PositiveInfinity;
            }
            else
            {
                weight = 1f - fading / fadeTime;
            }
        }
    }
}
