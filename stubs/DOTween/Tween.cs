// Stand-in for DOTween (DG.Tweening), not available here: Tween, Tweener and Sequence. They are
// updated for real by the frame loop of the engine stand-in (see DOTween.cs): delays, eases, loops,
// direction, callbacks, Kill/Complete/Rewind, and nested timing inside sequences.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>How a position is reached: by playing (all callbacks), by Complete (OnComplete only) or by Rewind (none).</summary>
    internal enum GotoMode { Update, Complete, Rewind }

    /// <summary>A tween or a sequence. Created playing; it starts moving on the frame after its creation.</summary>
    public abstract class Tween
    {
        internal const float Eps = 1e-4f;

        /// <summary>Called each time the tween reaches its end.</summary>
        public TweenCallback onComplete;

        /// <summary>Speed factor of this tween alone.</summary>
        public float timeScale = 1f;

        internal TweenCallback onStart, onStepComplete;
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal float delay, elapsedDelay;
        internal bool delayComplete = true;
        internal Ease ease = Ease.Unset;
        internal AnimationCurve easeCurve;
        internal bool isRelative, isSpeedBased, autoKill = true, ignoreTimeScale;
        internal UpdateType updateType;

        internal bool active = true, isPlaying = true, isBackwards, isComplete;
        internal bool startupDone, playedOnce;
        /// <summary>Created during the current frame: not updated before the next one.</summary>
        internal bool fresh = true;
        internal Sequence sequenceParent;
        /// <summary>Position over all loops, in seconds, delay excluded.</summary>
        internal float position;

        internal Tween() { }

        /// <summary>Length of all loops; infinite for infinite loops.</summary>
        internal float FullDuration
        {
            get
            {
                if (duration <= 0f) return 0f;
                return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1);
            }
        }

        internal int LoopCount => loops < 0 ? int.MaxValue : Math.Max(loops, 1);

        /// <summary>The Unity object this tween animates was destroyed.</summary>
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        // ---------------------------------------------------------------- what subclasses do

        /// <summary>Reads start values (first time the tween starts, rewinds or completes).</summary>
        internal abstract void Startup();

        /// <summary>Puts the animated values at `local` seconds in loop `loop` (yoyo already mirrored).</summary>
        internal abstract void ApplyAt(float local, int loop, GotoMode mode);

        // ---------------------------------------------------------------- control (the calls src makes)

        /// <summary>False once killed (or auto-killed on completion).</summary>
        public bool IsActive() => active;

        /// <summary>Kills the tween; with `complete` it first jumps to its end and fires OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active || sequenceParent != null) return;
            if (complete)
            {
                Complete();
                if (!active) return;
            }
            Deactivate();
        }

        /// <summary>Jumps to the end, fires OnComplete, and kills it if auto-kill is on. Does nothing to infinite loops.</summary>
        public void Complete()
        {
            if (!active || sequenceParent != null || loops < 0) return;
            isPlaying = false;
            isBackwards = false;
            Goto(FullDuration, GotoMode.Complete);
        }

        /// <summary>Goes back to the start without callbacks and pauses; with `includeDelay` the delay is waited again.</summary>
        public void Rewind(bool includeDelay = true)
        {
            if (!active || sequenceParent != null) return;
            isPlaying = false;
            isBackwards = false;
            playedOnce = false;
            if (includeDelay)
            {
                elapsedDelay = 0f;
                delayComplete = delay <= 0f;
            }
            if (startupDone) Goto(0f, GotoMode.Rewind);
            else isComplete = false;
        }

        /// <summary>Seconds played over all loops, delay excluded.</summary>
        public float Elapsed() => position;

        /// <summary>Plays towards the end (from wherever it is).</summary>
        public void PlayForward()
        {
            if (!active || sequenceParent != null) return;
            isBackwards = false;
            if (!isComplete) isPlaying = true;
        }

        /// <summary>Plays back towards the start; reaching it fires OnStepComplete and pauses.</summary>
        public void PlayBackwards()
        {
            if (!active || sequenceParent != null) return;
            isBackwards = true;
            if (startupDone && position > 0f) isPlaying = true;
        }

        /// <summary>Waits in a coroutine until the tween completes or is killed.</summary>
        public CustomYieldInstruction WaitForCompletion() => new TweenCompletion(this);

        internal void DoPlay()
        {
            if (!active || sequenceParent != null) return;
            if (isBackwards) PlayBackwards();
            else PlayForward();
        }

        internal void DoPause()
        {
            if (!active || sequenceParent != null) return;
            isPlaying = false;
        }

        internal virtual void Deactivate()
        {
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
        }

        // ---------------------------------------------------------------- moving

        /// <summary>One update of a top-level tween by `dt` seconds.</summary>
        internal void Tick(float dt)
        {
            dt *= timeScale;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay - Eps) return;
                dt = Math.Max(0f, elapsedDelay - delay);
                delayComplete = true;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                if (!EnsureStartup()) return;
                Invoke(onStart);
                if (!active || !isPlaying) return;
            }
            float full = FullDuration;
            float to = isBackwards ? position - dt : position + dt;
            if (!isBackwards && to >= full - Eps) to = full;
            if (isBackwards && to <= Eps) to = 0f;
            Goto(to, GotoMode.Update);
        }

        /// <summary>Moved by the sequence that holds this tween.</summary>
        internal void NestedGoto(float to, GotoMode mode, bool backwards)
        {
            isBackwards = backwards;
            if (mode != GotoMode.Rewind && !backwards && !playedOnce)
            {
                playedOnce = true;
                if (!EnsureStartup()) return;
                Invoke(onStart);
                if (!active) return;
            }
            Goto(to, mode);
        }

        bool EnsureStartup()
        {
            if (startupDone) return true;
            startupDone = true;
            try
            {
                Startup();
            }
            catch (Exception e)
            {
                SafeModeKill(e);
            }
            return active;
        }

        /// <summary>Goes to `to` (seconds over all loops), applies the values and fires the callbacks the mode allows.</summary>
        internal void Goto(float to, GotoMode mode)
        {
            if (!EnsureStartup()) return;
            float full = FullDuration;
            float from = position;
            to = Math.Max(0f, Math.Min(to, full));
            position = to;
            bool wasComplete = isComplete;
            bool atEnd = duration <= 0f
                ? mode == GotoMode.Complete || (mode == GotoMode.Update && !isBackwards)
                : !float.IsInfinity(full) && to >= full;
            isComplete = atEnd;

            int loop;
            float local;
            if (duration <= 0f)
            {
                loop = 0;
                local = 0f;
            }
            else if (atEnd)
            {
                loop = LoopCount - 1;
                local = duration;
            }
            else
            {
                loop = (int)Math.Floor(to / duration);
                local = to - loop * duration;
            }
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) local = duration - local;

            try
            {
                ApplyAt(local, loop, mode);
            }
            catch (Exception e)
            {
                SafeModeKill(e);
            }
            if (!active) return;

            if (mode == GotoMode.Update && sequenceParent == null)
            {
                if (atEnd && !isBackwards) isPlaying = false;
                else if (isBackwards && to <= 0f) isPlaying = false;
            }
            if (mode == GotoMode.Update)
            {
                int steps = duration <= 0f ? (atEnd && !wasComplete ? 1 : 0) : Steps(from, to);
                for (int i = 0; i < steps; i++)
                {
                    Invoke(onStepComplete);
                    if (!active) return;
                }
            }
            if (atEnd && !wasComplete && mode != GotoMode.Rewind)
            {
                Invoke(onComplete);
                if (active && autoKill && sequenceParent == null && isComplete && !isPlaying) Deactivate();
            }
        }

        /// <summary>How many loop ends were crossed between two positions: k·duration going forward (k ≥ 1), k·duration going back (k ≥ 0, so reaching the start counts).</summary>
        int Steps(float from, float to)
        {
            int count = LoopCount;
            if (to > from)
            {
                int Passed(float x) => !float.IsInfinity(FullDuration) && x >= FullDuration ? count : (int)Math.Min(Math.Floor(x / duration), count);
                return Passed(to) - Passed(from);
            }
            if (to < from)
            {
                int Below(float x) => x <= 0f ? 0 : (int)Math.Min(Math.Ceiling(x / duration), count);
                return Below(from) - Below(to);
            }
            return 0;
        }

        internal void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>DOTween's safe mode: a tween whose getter/setter fails is killed with a warning.</summary>
        void SafeModeKill(Exception e)
        {
            Debug.LogWarning($"DOTween: a tween's target or value is missing ({e.GetType().Name}: {e.Message}); the tween is killed.");
            if (sequenceParent == null) Deactivate();
            else active = false;
        }

        /// <summary>Eased ratio of `t` in [0, 1].</summary>
        internal float Eased(float t)
        {
            if (easeCurve != null && easeCurve.length > 0)
            {
                float last = easeCurve[easeCurve.length - 1].time;
                return easeCurve.Evaluate(t * (last > 0f ? last : 1f));
            }
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t;
                    t -= 1f;
                    return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InBack:
                    const float s = 1.70158f;
                    return t * t * ((s + 1f) * t - s);
                default:
                    return -t * (t - 2f);
            }
        }
    }

    /// <summary>A tween of one value from its current value to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal override void ApplyAt(float local, int loop, GotoMode mode)
        {
            float ratio = duration > 0f ? local / duration : (isComplete ? 1f : 0f);
            Evaluate(Eased(ratio), loop);
        }

        /// <summary>Sets the value at eased ratio `e` of loop `loop`.</summary>
        internal abstract void Evaluate(float e, int loop);
    }

    /// <summary>Arithmetic of the values DOTween.To and the shortcuts tween.</summary>
    internal sealed class ValueOps<T>
    {
        internal Func<T, T, T> add, sub;
        internal Func<T, float, T> scale;
        internal Func<T, float> length;
    }

    internal static class ValueOps
    {
        internal static readonly ValueOps<float> Float = new ValueOps<float>
        {
            add = (a, b) => a + b, sub = (a, b) => a - b, scale = (a, k) => a * k, length = a => Math.Abs(a),
        };

        internal static readonly ValueOps<Vector2> Vector2 = new ValueOps<Vector2>
        {
            add = (a, b) => a + b, sub = (a, b) => a - b, scale = (a, k) => a * k, length = a => a.magnitude,
        };

        internal static readonly ValueOps<Vector3> Vector3 = new ValueOps<Vector3>
        {
            add = (a, b) => a + b, sub = (a, b) => a - b, scale = (a, k) => a * k, length = a => a.magnitude,
        };

        internal static readonly ValueOps<Color> Color = new ValueOps<Color>
        {
            add = (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            sub = (a, b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a),
            scale = (a, k) => new Color(a.r * k, a.g * k, a.b * k, a.a * k),
            length = a => Mathf.Sqrt(a.r * a.r + a.g * a.g + a.b * a.b + a.a * a.a),
        };
    }

    /// <summary>Tweens a value read by a getter and written by a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly ValueOps<T> ops;
        readonly T endValue;
        T start, change;

        /// <summary>Adjusts the change of an absolute tween at startup (shortest way for rotations).</summary>
        internal Func<T, T> fixChange;

        /// <summary>Rounds the written value (snapping).</summary>
        internal Func<T, T> snap;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, ValueOps<T> ops)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.ops = ops;
        }

        internal override void Startup()
        {
            start = getter();
            T end = isRelative ? ops.add(start, endValue) : endValue;
            change = ops.sub(end, start);
            if (!isRelative && fixChange != null) change = fixChange(change);
            if (isSpeedBased)
            {
                float speed = duration;
                duration = speed > 0f ? ops.length(change) / speed : 0f;
            }
        }

        internal override void Evaluate(float e, int loop)
        {
            float k = loopType == LoopType.Incremental ? e + loop : e;
            T value = ops.add(start, ops.scale(change, k));
            setter(snap != null ? snap(value) : value);
        }
    }

    /// <summary>Tweens that compute their values themselves (jump, punch, shake).</summary>
    internal sealed class FuncTweener : Tweener
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal FuncTweener(Action startup, Action<float> apply)
        {
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() => startup();

        internal override void Evaluate(float e, int loop) => apply(e);
    }

    /// <summary>A timeline of tweens, intervals and callbacks, played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsert;
        /// <summary>Where the children were last put, in sequence time; -1 means before the start.</summary>
        float seqTime = -1f;
        int seqLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        /// <summary>Adds a tween at the end.</summary>
        public Sequence Append(Tween t)
        {
            Insert(duration, t, true);
            return this;
        }

        /// <summary>Adds a tween at the start time of the last appended or inserted one.</summary>
        public Sequence Join(Tween t)
        {
            Insert(lastInsert, t, false);
            return this;
        }

        /// <summary>Adds a pause at the end.</summary>
        public Sequence AppendInterval(float interval)
        {
            if (!CanAdd()) return this;
            lastInsert = duration;
            duration += Math.Max(0f, interval);
            return this;
        }

        /// <summary>Adds a callback at the end.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            if (!CanAdd() || callback == null) return this;
            Add(new Item { start = duration, callback = callback });
            return this;
        }

        bool CanAdd()
        {
            if (!active) return false;
            if (startupDone)
            {
                Debug.LogWarning("DOTween: a Sequence can't be changed after it started.");
                return false;
            }
            return true;
        }

        void Insert(float at, Tween t, bool moveInsertPoint)
        {
            if (t == null || !CanAdd() || !t.active || t.sequenceParent != null || t == this) return;
            DOTween.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            if (t.loops < 0) t.loops = 1;
            float start = at + Math.Max(0f, t.delay);
            t.delay = 0f;
            t.delayComplete = true;
            Add(new Item { start = start, tween = t });
            if (moveInsertPoint) lastInsert = at;
            duration = Math.Max(duration, start + t.FullDuration);
        }

        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].start > item.start) i--;
            items.Insert(i, item);
        }

        internal override void Startup() { }

        internal override void ApplyAt(float local, int loop, GotoMode mode)
        {
            float t = duration > 0f ? Eased(local / duration) * duration : (isComplete ? 0f : -1f);
            if (mode == GotoMode.Rewind && local <= 0f) t = -1f;
            if (loop != seqLoop && loopType != LoopType.Yoyo)
            {
                if (loop > seqLoop)
                {
                    Run(seqTime, duration, mode);
                    Run(duration, -1f, GotoMode.Rewind);
                }
                else
                {
                    Run(seqTime, -1f, mode);
                    Run(-1f, duration, GotoMode.Rewind);
                }
            }
            seqLoop = loop;
            Run(seqTime, t, mode);
        }

        /// <summary>Moves the children from sequence time `from` to `to`, in time order (reversed going back).</summary>
        void Run(float from, float to, GotoMode mode)
        {
            seqTime = to;
            if (to == from) return;
            bool forward = to > from;
            bool fire = mode != GotoMode.Rewind;
            for (int n = 0; n < items.Count; n++)
            {
                var item = items[forward ? n : items.Count - 1 - n];
                if (!active) return;
                if (item.callback != null)
                {
                    bool crossed = forward ? from < item.start && item.start <= to : to < item.start && item.start <= from;
                    if (fire && crossed) Invoke(item.callback);
                    continue;
                }
                var child = item.tween;
                if (!child.active || child.TargetGone) continue;
                float full = child.FullDuration;
                float childTo = Math.Max(0f, Math.Min(to - item.start, full));
                if (forward)
                {
                    if (to < item.start) continue;
                    if (child.startupDone && childTo == child.position && (child.isComplete || childTo < full)) continue;
                }
                else
                {
                    if (!child.startupDone) continue;
                    if (childTo == child.position && !(child.isComplete && to < item.start + full)) continue;
                }
                child.NestedGoto(childTo, mode, !forward);
                if (mode == GotoMode.Rewind && to < item.start) child.playedOnce = false;
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var item in items)
                if (item.tween != null) item.tween.active = false;
        }
    }

    /// <summary>What WaitForCompletion returns: waits while the tween is alive and not complete.</summary>
    internal sealed class TweenCompletion : CustomYieldInstruction
    {
        readonly Tween tween;

        internal TweenCompletion(Tween tween) => this.tween = tween;

        public override bool keepWaiting => tween.active && !tween.isComplete;
    }
}
