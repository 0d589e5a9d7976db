// Stand-in for PowerTools' SimpleSpriteAnimator (namespace PowerTools), not available here: plays one
// AnimationClip at a time, its time advancing each Update (scaled time) and wrapping at the clip's
// length, until Stop. Nothing is drawn: no sprite is changed.
using UnityEngine;

namespace PowerTools
{
    public class SimpleSpriteAnimator : MonoBehaviour
    {
        /// <summary>The clip PlayDefaultAnim plays.</summary>
        public AnimationClip defaultAnim;

        /// <summary>When set, a clip starts at a random time within its length.</summary>
        public bool randomStart;

        AnimationClip clip;
        float time;
        bool playing;
        float delayLeft = -1f;

        /// <summary>The clip last played.</summary>
        public AnimationClip Clip => clip;

        public bool IsPlaying => playing && clip != null;

        public void PlayDefaultAnim() => PlayClip(defaultAnim);

        /// <summary>Plays the default clip after the delay (scaled seconds, counted while enabled).</summary>
        public void PlayDefaultAnimDelayed(float delay)
        {
            if (delay <= 0f) PlayDefaultAnim();
            else delayLeft = delay;
        }

        public void PlayClip(AnimationClip anim)
        {
            delayLeft = -1f;
            clip = anim;
            time = randomStart && anim != null && anim.length > 0f ? Random.Range(0f, anim.length) : 0f;
            playing = anim != null;
        }

        public void SetNormalizedTime(float normalizedTime)
        {
            time = clip != null ? Mathf.Clamp01(normalizedTime) * clip.length : 0f;
        }

        public void Stop()
        {
            delayLeft = -1f;
            playing = false;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (delayLeft >= 0f)
            {
                delayLeft -= dt;
                if (delayLeft <= 0f)
                {
                    PlayDefaultAnim();
                    return;
                }
            }
            if (!playing || clip == null) return;
            time += dt;
            if (clip.length <= 0f) time = 0f;
            else if (time >= clip.length) time %= clip.length;
        }
    }
}
