// Stand-in for DOTween (DG.Tweening): tweens that run over the engine loop's scaled time, with the eases,
// loops, delays, ids, targets, From, sequences and completion callbacks the scripts use. Tweens whose
// target object was destroyed are killed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, OutCubic, InOutSine, OutBack }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// Something that plays over time (a tweener or a sequence): delay, loops, ease, id, target and callback.
    /// </summary>
    public abstract class Tween
    {
        internal object id, target;
        internal float delay, duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true, playing = true, started, finished, inSequence;

        protected Tween() { DOTween.Add(this); }

        /// <summary>Length of one play through, delay and every loop included (an endless tween counts one loop).</summary>
        internal float FullDuration => delay + duration * Math.Max(loops, 1);

        internal abstract void Startup();
        internal abstract void Apply(int loop, float position, bool callbacks);

        /// <summary>
        /// Moves the tween to the given time since it was started (delay included), or to its end, and applies
        /// its value; at the end it calls OnComplete and, unless it belongs to a sequence, dies.
        /// </summary>
        internal void Goto(float time, bool callbacks = true, bool toEnd = false)
        {
            elapsed = time;
            if (finished || time < delay) return;
            if (!started) { started = true; Startup(); }
            float t = time - delay;
            bool done = loops > 0 && (toEnd || t >= duration * loops);
            int loop = done ? loops - 1 : duration > 0f ? (int)(t / duration) : 0;
            Apply(loop, done ? duration : t - loop * duration, callbacks);
            if (!done) return;
            finished = true;
            if (callbacks || !inSequence) onComplete?.Invoke();
            if (!inSequence) Kill();
        }

        public bool IsActive() => active;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            active = false;
            DOTween.Remove(this);
            if (this is Sequence s) s.KillChildren();
        }

        /// <summary>Jumps to the end (endless loops cannot end), calling OnComplete.</summary>
        public void Complete(bool withCallbacks = true)
        {
            if (active && loops > 0) Goto(FullDuration, withCallbacks, true);
        }
    }

    /// <summary>
    /// A tween of a value: Set receives the eased progress of the current loop (a Yoyo loop runs backwards).
    /// </summary>
    public abstract class Tweener : Tween
    {
        const float Overshoot = 1.70158f;

        internal override void Apply(int loop, float position, bool callbacks)
        {
            float k = duration > 0f ? position / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) k = 1f - k;
            Set(Evaluate(ease, k));
        }

        internal abstract void Set(float k);

        static float Evaluate(Ease ease, float t)
        {
            float u = 1f - t;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - u * u;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.InOutSine: return 0.5f * (1f - Mathf.Cos(Mathf.PI * t));
                case Ease.OutBack: return 1f + u * u * (Overshoot - (Overshoot + 1f) * u);
                default: return t;
            }
        }
    }

    /// <summary>
    /// Tweens and callbacks laid one after another on a time line; it plays once.
    /// </summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        float _applied = -1f;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            t.inSequence = true;
            t.playing = true;
            DOTween.Remove(t);
            _items.Add((duration, t, null));
            duration += t.FullDuration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add((duration, null, callback));
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Startup() { }

        internal override void Apply(int loop, float position, bool callbacks)
        {
            float from = _applied;
            _applied = position;
            foreach (var (at, tween, callback) in _items.ToList())
            {
                if (!active) return;
                if (at > position) continue;
                if (tween != null) { if (tween.active) tween.Goto(position - at, callbacks, position >= at + tween.FullDuration); }
                else if (at > from && callbacks) callback?.Invoke();
            }
        }

        internal void KillChildren()
        {
            foreach (var item in _items) if (item.tween != null) item.tween.active = false;
        }
    }

    /// <summary>
    /// The tween engine: runs the live tweens once a frame, after LateUpdate, and finds them by id or target.
    /// </summary>
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.AddHook(HookPhase.Tweens, Update);
            EngineLoop.OnReset += () => _tweens.Clear();
        }

        internal static void Add(Tween t) => _tweens.Add(t);
        internal static void Remove(Tween t) => _tweens.Remove(t);

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped);

        /// <summary>Kills the tweens whose id or target is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
            => ForEach(t => Same(t.id, targetOrId) || Same(t.target, targetOrId), t => t.Kill(complete));

        public static int TotalActiveTweens() => _tweens.Count(t => t.active);

        static bool Same(object a, object b) => a != null && (ReferenceEquals(a, b) || a.Equals(b));

        internal static int ForEach(Func<Tween, bool> match, Action<Tween> action)
        {
            List<Tween> found = _tweens.Where(t => t.active && match(t)).ToList();
            foreach (Tween t in found) action(t);
            return found.Count;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            List<Exception> errors = null;
            foreach (Tween t in _tweens.ToList())
            {
                if (!t.active || !t.playing) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                try { t.Goto(t.elapsed + dt); }
                catch (Exception e)
                {
                    t.Kill();
                    (errors ??= new List<Exception>()).Add(e);
                }
            }
            if (errors == null) return;
            if (errors.Count == 1) ExceptionDispatchInfo.Capture(errors[0]).Throw();
            throw new AggregateException(errors);
        }
    }

    /// <summary>
    /// The chained settings of a tween or sequence.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = Mathf.Max(0f, delay); return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }

        /// <summary>Plays the tween the given number of times (-1: without end).</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A tween of one value from where it is when the tween starts (or the From value) to the end value.
    /// </summary>
    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly T _end;
        T _start;
        bool _fromSet;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _lerp = lerp;
            this.duration = Mathf.Max(0f, duration);
        }

        internal override void Startup() { if (!_fromSet) _start = _getter(); }

        internal override void Set(float k) => _setter(_lerp(_start, _end, k));

        /// <summary>Starts the tween from the given value, which is set at once, instead of the current one.</summary>
        public TweenerCore<T> From(T fromValue)
        {
            _start = fromValue;
            _fromSet = true;
            _setter(fromValue);
            return this;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Options of a vector tween: snapping rounds each component to a whole number.</summary>
    public struct VectorOptions
    {
        public bool snapping;
    }
}
