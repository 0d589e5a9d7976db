// Stand-in for DOTween (DG.Tweening), not available here: the chained settings, callbacks and
// Play/Pause. Each returns the tween with its own type, so chains keep Tweener or Sequence.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        /// <summary>Eases by a curve over its key range (time and value from 0 to 1 in practice).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve;
            return t;
        }

        /// <summary>Waits `delay` seconds before the first start (inside a Sequence it shifts the tween).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t.startupDone || t.sequenceParent != null) return t;
            t.delay = delay;
            t.elapsedDelay = 0f;
            t.delayComplete = delay <= 0f;
            return t;
        }

        /// <summary>true: moves by unscaled time, so it runs while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.ignoreTimeScale = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            t.updateType = updateType;
            return t;
        }

        /// <summary>The end value is added to the start value read when the tween starts.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (!t.startupDone) t.isRelative = isRelative;
            return t;
        }

        /// <summary>The duration given at creation is a speed in units per second.</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (!t.startupDone && t.sequenceParent == null && !(t is Sequence)) t.isSpeedBased = isSpeedBased;
            return t;
        }

        /// <summary>Number of loops (-1: infinite; 0 counts as 1) and how each starts.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.startupDone || t.sequenceParent != null) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>false: the tween stays alive when complete, to be played again, rewound or played backwards.</summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>The object DOTween.Kill and DOKill find the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        /// <summary>Called once, when the tween first starts moving (after its delay).</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        /// <summary>Called each time a loop ends, and when playing backwards reaches the start.</summary>
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        /// <summary>Called when the tween reaches its end.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Plays (resumes) the tween in its current direction.</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.DoPause();
            return t;
        }
    }
}
