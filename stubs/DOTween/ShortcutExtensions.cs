// Stand-in for DOTween (DG.Tweening), not available here: the shortcut tweens src calls on Transform
// and RectTransform, and Component.DOKill. A shortcut's target is the component it is called on.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Builds the Transform and RectTransform shortcut tweens. Each shortcut hands a getter and a
    /// setter for one property to a ValueTweener, registers it through DOTween.Add and sets the
    /// calling component as its target, which is what DOKill later passes to DOTween.Kill. With
    /// snapping on, each axis is rounded to a whole number. Rotations map the change through
    /// Mathf.DeltaAngle so that each axis takes the shorter way round. Jump, punch and shake use
    /// FuncTweener instead: a first callback records the start values and a second writes the
    /// position or angles for the fraction e, and DOJump wraps its tween in a Sequence.
    /// </summary>
    public static class ShortcutExtensions
    {
        // ---------------------------------------------------------------- helpers

        internal static Tweener Value(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration, bool snapping = false)
        {
            var t = new ValueTweener<float>(get, set, end, ValueOps.Float);
            if (snapping) t.snap = v => Mathf.Round(v);
            return DOTween.Add(t, duration).SetTarget(target);
        }

        internal static Tweener Value(object target, DOGetter<Vector2> get, DOSetter<Vector2> set, Vector2 end, float duration, bool snapping = false)
        {
            var t = new ValueTweener<Vector2>(get, set, end, ValueOps.Vector2);
            if (snapping) t.snap = v => new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
            return DOTween.Add(t, duration).SetTarget(target);
        }

        internal static Tweener Value(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, bool snapping = false)
        {
            var t = new ValueTweener<Vector3>(get, set, end, ValueOps.Vector3);
            if (snapping) t.snap = v => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
            return DOTween.Add(t, duration).SetTarget(target);
        }

        internal static Tweener Value(object target, DOGetter<Color> get, DOSetter<Color> set, Color end, float duration)
            => DOTween.Add(new ValueTweener<Color>(get, set, end, ValueOps.Color), duration).SetTarget(target);

        /// <summary>A rotation in Euler angles: an absolute end is reached the shortest way on each axis.</summary>
        static Tweener Rotation(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
        {
            var t = new ValueTweener<Vector3>(get, set, end, ValueOps.Vector3);
            t.fixChange = c => new Vector3(Mathf.DeltaAngle(0f, c.x), Mathf.DeltaAngle(0f, c.y), Mathf.DeltaAngle(0f, c.z));
            return DOTween.Add(t, duration).SetTarget(target);
        }

        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        // ---------------------------------------------------------------- Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Value(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Value(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Value(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Value(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Value(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Value(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => Value(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);

        /// <summary>Moves to `endValue` in `numJumps` arcs rising `jumpPower` above the straight path.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = default;
            int jumps = Math.Max(1, numJumps);
            var jump = new FuncTweener(
                () => start = target.position,
                e =>
                {
                    Vector3 p = Vector3.LerpUnclamped(start, endValue, e);
                    float f = e * jumps;
                    float local = e >= 1f ? 0f : f - (float)Math.Floor(f);
                    p.y += jumpPower * 4f * local * (1f - local);
                    target.position = Snap(p, snapping);
                });
            DOTween.Add(jump, duration).SetTarget(target).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(target);
        }

        /// <summary>Pushes the local position towards `punch` and springs back to the start, `vibrato` times a second (as DOShakePosition counts it), fading out.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            Vector3 start = default;
            var t = new FuncTweener(
                () => start = target.localPosition,
                e => target.localPosition = Snap(start + punch * PunchWave(e, vibrato * duration, elasticity), snapping));
            return DOTween.Add(t, duration).SetTarget(target);
        }

        /// <summary>Like DOPunchPosition, on the local Euler angles.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = default;
            var t = new FuncTweener(
                () => start = target.localEulerAngles,
                e => target.localEulerAngles = start + punch * PunchWave(e, vibrato * duration, elasticity));
            return DOTween.Add(t, duration).SetTarget(target);
        }

        /// <summary>Shakes the local position around the start through random points (UnityEngine.Random) that fade out.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10)
        {
            Vector3 start = default;
            Vector3[] points = null;
            var t = new FuncTweener(
                () =>
                {
                    start = target.localPosition;
                    int n = Math.Max(2, (int)Math.Round(vibrato * duration));
                    points = new Vector3[n + 1];
                    for (int i = 1; i < n; i++)
                    {
                        Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
                        if (dir == Vector2.zero) dir = Vector2.right;
                        points[i] = (Vector3)dir * (strength * (1f - (float)i / n));
                    }
                },
                e =>
                {
                    int n = points.Length - 1;
                    float f = Mathf.Clamp01(e) * n;
                    int i = Math.Min((int)f, n - 1);
                    target.localPosition = start + Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
                });
            return DOTween.Add(t, duration).SetTarget(target).SetEase(Ease.Linear);
        }

        /// <summary>0 at both ends; `halfWaves` half-waves (at least one) decaying linearly, the backward ones scaled by `elasticity`.</summary>
        static float PunchWave(float e, float halfWaves, float elasticity)
        {
            if (e <= 0f || e >= 1f) return 0f;
            float s = Mathf.Sin(e * Mathf.PI * Math.Max(1f, halfWaves));
            if (s < 0f) s *= Mathf.Clamp01(elasticity);
            return s * (1f - e);
        }

        // ---------------------------------------------------------------- RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Value(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Value(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, snapping);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Value(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);

        // ---------------------------------------------------------------- any Component

        /// <summary>Kills the tweens whose target is this component; with `complete` they first jump to their end.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
