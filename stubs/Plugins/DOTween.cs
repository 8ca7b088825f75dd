// Stand-in for DOTween (namespace DG.Tweening): shortcut tweens and sequences whose values move with
// the engine stand-in's frame loop over their duration, calling OnUpdate each step and OnComplete at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal TweenCallback onComplete, onUpdate;
        internal float duration, elapsed;
        internal bool playing = true, killed, nested;
        internal UnityEngine.Object target;

        public bool IsActive() => !killed;
        public bool IsPlaying() => playing && !killed;
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) { Apply(duration); onComplete?.Invoke(); }
            killed = true;
        }

        /// <summary>Moves to time t (seconds from the start) and applies the value there.</summary>
        internal abstract void Apply(float t);

        /// <summary>Advances by dt; true once finished.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            if (!ReferenceEquals(target, null) && target == null) { killed = true; return true; }
            elapsed = Math.Min(duration, elapsed + dt);
            Apply(elapsed);
            onUpdate?.Invoke();
            if (elapsed < duration) return false;
            killed = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
        private readonly Action<float> setter;

        internal Tweener(UnityEngine.Object target, float duration, Action<float> setter)
        {
            this.target = target;
            this.duration = Math.Max(0, duration);
            this.setter = setter;
        }

        /// <summary>
        /// Progress maps linearly onto the value here, so a tween halfway through its duration sits
        /// exactly halfway between its start and end. DOTween instead eases shortcut tweens with
        /// its default ease, OutQuad, unless another ease is set.
        /// </summary>
        internal override void Apply(float t) => setter(duration <= 0 ? 1 : t / duration);
    }

    public class Sequence : Tween
    {
        internal readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        private float lastStart;

        internal Sequence Add(Tween t, float start)
        {
            t.nested = true;
            t.playing = false;
            DOTween.active.Remove(t);
            items.Add(new KeyValuePair<float, Tween>(start, t));
            lastStart = start;
            duration = Math.Max(duration, start + t.duration);
            return this;
        }

        internal Sequence Append(Tween t) => Add(t, duration);
        internal Sequence Join(Tween t) => Add(t, lastStart);
        internal Sequence Interval(float seconds) { duration += seconds; return this; }

        internal override void Apply(float t)
        {
            foreach (var item in items)
                if (!item.Value.killed && t >= item.Key)
                {
                    var local = Math.Min(item.Value.duration, t - item.Key);
                    item.Value.Advance(local - item.Value.elapsed);
                }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        private static IDisposable loop;

        static DOTween() => EngineLoop.Resetting += () => { active.Clear(); loop = null; };

        internal static T Track<T>(T tween) where T : Tween
        {
            active.Add(tween);
            if (loop == null) loop = EngineLoop.EveryFrame(Update);
            return tween;
        }

        private static void Update()
        {
            foreach (var t in active.ToArray())
                if (t.playing && t.Advance(Time.deltaTime)) active.Remove(t);
            active.RemoveAll(t => t.killed);
        }

        public static Sequence Sequence() => Track(new Sequence());
        public static int KillAll(bool complete = false) { var n = active.Count; foreach (var t in active.ToArray()) t.Kill(complete); active.Clear(); return n; }
        public static int PauseAll() { foreach (var t in active) t.playing = false; return active.Count; }
        public static int PlayAll() { foreach (var t in active) t.playing = true; return active.Count; }

        internal static Tweener To(UnityEngine.Object target, float duration, Action<float> setter) =>
            Track(new Tweener(target, duration, setter));

        internal static Tweener To(UnityEngine.Object target, Vector2 from, Vector2 to, float duration, Action<Vector2> setter) =>
            To(target, duration, k => setter(Vector2.Lerp(from, to, k)));

        internal static Tweener To(UnityEngine.Object target, float from, float to, float duration, Action<float> setter) =>
            To(target, duration, k => setter(from + (to - from) * k));
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.Interval(interval);
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Each shortcut here ignores snapping, whereas DOTween rounds the tweened values to whole
        /// numbers when snapping is true.
        /// </summary>
        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.anchorMin, endValue, duration, v => target.anchorMin = v);
        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.anchorMax, endValue, duration, v => target.anchorMax = v);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.anchoredPosition.y, endValue, duration, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y));
        public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.To(target, target.pivot, endValue, duration, v => target.pivot = v);
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.sizeDelta, endValue, duration, v => target.sizeDelta = v);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var from = target.localScale;
            return DOTween.To(target, duration, k => target.localScale = new Vector3(from.x + (endValue.x - from.x) * k, from.y + (endValue.y - from.y) * k, from.z + (endValue.z - from.z) * k));
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.verticalNormalizedPosition, endValue, duration, v => target.verticalNormalizedPosition = v);
        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.horizontalNormalizedPosition, endValue, duration, v => target.horizontalNormalizedPosition = v);
        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(target, target.value, endValue, duration, v => target.value = v);
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>The app imports this namespace but names nothing from it.</summary>
    public struct VectorOptions { }
}
