// Stand-in for DOTween (DG.Tweening): tweens and sequences stepped each frame by the player loop in scaled
// game time; easing is accepted and interpolation is linear; callbacks fire when their time has passed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InBack, OutBack, InOutBack, OutQuart }

    public enum LoopType { Restart }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float position;
        internal int loops = 1;
        internal int completedLoops;
        internal TweenCallback onComplete;
        internal bool killed;
        internal bool nested;

        internal bool Infinite { get { return loops < 0; } }

        // Moves the tween to the given time of the current loop.
        internal abstract void Goto(float time);

        internal abstract void Rewind();

        // Advances by dt; returns true once the tween has completed.
        internal bool Advance(float dt)
        {
            position += dt;
            while (true)
            {
                if (position < duration)
                {
                    Goto(position);
                    return false;
                }
                Goto(duration);
                completedLoops++;
                if (!Infinite && completedLoops >= loops)
                    return true;
                position -= duration;
                Rewind();
                if (duration <= 0)
                    return false;
            }
        }

        internal void Complete()
        {
            if (onComplete == null)
                return;
            try
            {
                onComplete();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Action capture;
        readonly Action<float> apply;
        bool captured;

        internal Tweener(object target, float duration, Action capture, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.capture = capture;
            this.apply = apply;
        }

        internal override void Goto(float time)
        {
            if (!captured)
            {
                captured = true;
                capture();
            }
            apply(duration <= 0 ? 1f : Math.Min(1f, time / duration));
        }

        internal override void Rewind()
        {
            if (captured)
                apply(0f);
        }
    }

    public class Sequence : Tween
    {
        class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;

        internal Sequence Add(float start, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                tween.nested = true;
                DOTween.active.Remove(tween);
            }
            items.Add(new Item { start = start, tween = tween, callback = callback });
            lastStart = start;
            duration = Math.Max(duration, start + (tween != null ? tween.duration * Math.Max(1, tween.loops) : 0));
            return this;
        }

        internal Sequence AppendTween(Tween t) { return Add(duration, t, null); }
        internal Sequence JoinTween(Tween t) { return Add(lastStart, t, null); }

        internal Sequence Prepend(float interval)
        {
            foreach (Item i in items)
                i.start += interval;
            lastStart += interval;
            duration += interval;
            return this;
        }

        internal Sequence Interval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Goto(float time)
        {
            foreach (Item i in items.ToArray())
            {
                if (i.done || time < i.start || killed)
                    continue;
                if (i.callback != null)
                {
                    i.done = true;
                    try { i.callback(); } catch (Exception e) { Debug.LogException(e); }
                    continue;
                }
                if (i.tween.killed)
                {
                    i.done = true;
                    continue;
                }
                float local = time - i.start;
                if (i.tween.Advance(local - i.tween.position - i.tween.completedLoops * i.tween.duration))
                {
                    i.done = true;
                    i.tween.Complete();
                }
            }
        }

        internal override void Rewind()
        {
            for (int k = items.Count - 1; k >= 0; k--)
            {
                Item i = items[k];
                i.done = false;
                if (i.tween != null)
                {
                    i.tween.Rewind();
                    i.tween.position = 0;
                    i.tween.completedLoops = 0;
                }
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            PlayerLoop.FrameUpdate += Update;
            PlayerLoop.Resetting += () => active.Clear();
        }

        internal static T Start<T>(T t) where T : Tween
        {
            active.Add(t);
            return t;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in active.ToArray())
            {
                if (t.killed || t.nested)
                    continue;
                if (t.Advance(dt))
                {
                    active.Remove(t);
                    t.killed = true;
                    t.Complete();
                }
            }
            active.RemoveAll(t => t.killed || t.nested);
        }

        public static Sequence Sequence()
        {
            return Start(new Sequence());
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color from = default(Color);
            return Start(new Tweener(null, duration, () => from = getter(), t => setter(new Color(
                from.r + (endValue.r - from.r) * t, from.g + (endValue.g - from.g) * t,
                from.b + (endValue.b - from.b) * t, from.a + (endValue.a - from.a) * t))));
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            float from = 0;
            return Start(new Tweener(null, duration, () => from = getter().a, t =>
            {
                Color c = getter();
                c.a = from + (endValue - from) * t;
                setter(c);
            }));
        }

        /// <summary>
        /// The complete argument is ignored here, so matched tweens are only marked killed;
        /// DOTween, when complete is true, first moves them to their end values and fires their
        /// OnComplete callbacks.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in active.ToArray())
            {
                if (t.target != null && t.target.Equals(targetOrId))
                {
                    t.killed = true;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Does nothing in this stub; DOTween uses these numbers to size its pools of tweeners and
        /// sequences.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>
        /// With complete set, this stub only fires the OnComplete callback and leaves the target
        /// where it is; DOTween first moves the tween to its end values, then fires the callback.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed)
                return;
            t.killed = true;
            if (complete)
                t.Complete();
        }

        public static Sequence Append(this Sequence s, Tween t) { return s.AppendTween(t); }
        public static Sequence Join(this Sequence s, Tween t) { return s.JoinTween(t); }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s.Add(atPosition, t, null); }
        public static Sequence AppendInterval(this Sequence s, float interval) { return s.Interval(interval); }
        public static Sequence PrependInterval(this Sequence s, float interval) { return s.Prepend(interval); }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s.Add(s.duration, null, callback); }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s.Add(atPosition, null, callback); }
    }

    public static class ShortcutExtensions
    {
        static Tweener Move(Transform tr, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end, float duration)
        {
            Vector3 from = Vector3.zero, to = Vector3.zero;
            return DOTween.Start(new Tweener(tr, duration, () => { from = get(); to = end(from); }, t =>
            {
                if (tr != null)
                    set(Vector3.Lerp(from, to, t));
            }));
        }

        /// <summary>
        /// The snapping flag is ignored here and in DOLocalMove and DOLocalMoveX; DOTween rounds
        /// the tweened values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Move(target, () => target.position, v => target.position = v, _ => endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Move(target, () => target.localPosition, v => target.localPosition = v, _ => endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Move(target, () => target.localPosition, v => target.localPosition = v, from => new Vector3(endValue, from.y, from.z), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Move(target, () => target.localScale, v => target.localScale = v, _ => endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static int DOKill(this Transform target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
