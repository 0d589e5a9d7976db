// Stand-in for DOTween (DG.Tweening), not available here: the DOTween static class (To, Sequence,
// Kill) and the tween manager, hooked into the frame loop of the engine stand-in. Normal tweens move
// once per frame after the components' Update by Time.deltaTime (Time.unscaledDeltaTime after
// SetUpdate(true)); UpdateType.Fixed tweens move at each fixed step. A tween starts on the frame
// after the one that created it. Safe mode: a playing tween whose Unity target was destroyed is
// killed with a warning.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        /// <summary>Tweens a float read by `getter` and written by `setter`.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new ValueTweener<float>(getter, setter, endValue, ValueOps.Float), duration);

        /// <summary>Tweens a Vector2 read by `getter` and written by `setter`.</summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Add(new ValueTweener<Vector2>(getter, setter, endValue, ValueOps.Vector2), duration);

        /// <summary>Tweens a Vector3 read by `getter` and written by `setter`.</summary>
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Add(new ValueTweener<Vector3>(getter, setter, endValue, ValueOps.Vector3), duration);

        /// <summary>A new, empty sequence (it plays once filled, from the next frame).</summary>
        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s);
            return s;
        }

        /// <summary>Kills the tweens whose target is `targetOrId`; with `complete` they first jump to their end. Returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, targetOrId)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }

        // ---------------------------------------------------------------- the manager

        internal static T Add<T>(T tween, float duration) where T : Tween
        {
            tween.duration = duration;
            Register(tween);
            return tween;
        }

        static void Register(Tween tween)
        {
            Hook();
            tweens.Add(tween);
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineStandIn.FrameBegun += () =>
            {
                foreach (var t in tweens) t.fresh = false;
            };
            EngineStandIn.FixedStepped += () => UpdateAll(UpdateType.Fixed);
            EngineStandIn.Updated += () => UpdateAll(UpdateType.Normal);
            EngineStandIn.ResetHooks += () =>
            {
                foreach (var t in tweens.ToArray()) t.Deactivate();
                tweens.Clear();
            };
        }

        static void UpdateAll(UpdateType type)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.fresh || t.updateType != type) continue;
                if (t.TargetGone)
                {
                    if (t.isPlaying)
                        Debug.LogWarning("DOTween: the target of a playing tween was destroyed; the tween is killed.");
                    t.Deactivate();
                    continue;
                }
                if (!t.isPlaying) continue;
                t.Tick(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }
}
