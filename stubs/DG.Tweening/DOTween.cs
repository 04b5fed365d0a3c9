// Stand-in for DOTween (DG.Tweening), a small working replacement: tweens advance with the engine
// stand-in's frame loop, really interpolate, and call back when a forward play ends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        InExpo,
    }

    public abstract class Tween
    {
        internal float duration, delay, position;
        internal bool backwards, playing = true, autoKill = true, unscaled, relative, from, started, killed;
        internal Action onComplete;

        internal Tween() { DOTween.Tweens.Add(this); }

        internal virtual void Startup() { }

        internal abstract void Goto(float at);

        internal void Update(float dt)
        {
            if (!playing) return;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return;
                dt = -delay;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            Goto(Mathf.Clamp(position + (backwards ? -dt : dt), 0, duration));
            if (backwards ? position > 0 : position < duration) return;
            playing = false;
            if (backwards) return;
            if (autoKill) DOTween.Kill(this);
            onComplete?.Invoke();
        }
    }

    public sealed class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal Func<Action<float>> setup;
        private Action<float> apply;

        /// <summary>Start values are read when the tween first plays, as in DOTween.</summary>
        internal override void Startup() => apply = setup();

        internal override void Goto(float at)
        {
            position = at;
            var k = duration > 0 ? at / duration : 1;
            apply(ease == Ease.InExpo ? (k == 0 ? 0 : Mathf.Pow(2, 10 * (k - 1))) : k * (2 - k));
        }
    }

    /// <summary>Plays its tweens one after another.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();

        internal void Add(Tween tween)
        {
            DOTween.Kill(tween);
            items.Add(tween);
            duration += tween.duration;
        }

        /// <summary>
        /// A tween placed in this stub's Sequence is killed when added and then driven only through
        /// Goto, never Update, so its OnComplete never runs. In DOTween, the callbacks of nested
        /// tweens do fire.
        /// </summary>
        internal override void Goto(float at)
        {
            position = at;
            var offset = 0f;
            foreach (var item in items)
            {
                if (at < offset) break;
                var local = Math.Min(at - offset, item.duration);
                offset += item.duration;
                if (item.started && local == item.position) continue;
                if (!item.started)
                {
                    item.started = true;
                    item.Startup();
                }
                item.Goto(local);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        internal static void Clear() => Tweens.Clear();

        internal static void Kill(Tween tween)
        {
            tween.killed = true;
            Tweens.Remove(tween);
        }

        /// <summary>Called by the engine stand-in once a frame; SetUpdate(true) tweens take unscaled time.</summary>
        internal static void Update(float scaled, float unscaled)
        {
            foreach (var tween in Tweens.ToList())
            {
                if (!tween.killed) tween.Update(tween.unscaled ? unscaled : scaled);
            }
        }

        internal static Tweener Create<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add = null)
        {
            var tweener = new Tweener { duration = duration };
            tweener.setup = () =>
            {
                T start = getter(), end = tweener.relative ? add(start, endValue) : endValue;
                if (tweener.from) (start, end) = (end, start);
                return k => setter(lerp(start, end, k));
            };
            return tweener;
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Create(getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration) =>
            Create(getter, setter, endValue, duration, (a, b, k) => Mathf.RoundToInt(a + (b - a) * k), (a, b) => a + b);

        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            Create(getter, setter, endValue, duration, (a, b, k) =>
                new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k));

        public static Tweener ToAlpha(Func<Color> getter, Action<Color> setter, float endValue, float duration) =>
            To(() => getter().a, a =>
            {
                var color = getter();
                color.a = a;
                setter(color);
            }, endValue, duration);

        public static Sequence Sequence() => new Sequence();
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(() => target.position, v => target.position = v, endValue, duration, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
    }

    public static class TweenExtensions
    {
        public static Tweener SetEase(this Tweener tweener, Ease ease)
        {
            tweener.ease = ease;
            return tweener;
        }

        /// <summary>Plays from the given value to the current one.</summary>
        public static Tweener From(this Tweener tweener)
        {
            tweener.from = true;
            return tweener;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T SetRelative<T>(this T tween) where T : Tween
        {
            tween.relative = true;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        /// <summary>true: the tween runs on unscaled time, on while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.unscaled = isIndependentUpdate;
            return tween;
        }

        public static T SetAutoKill<T>(this T tween, bool autoKillOnCompletion) where T : Tween
        {
            tween.autoKill = autoKillOnCompletion;
            return tween;
        }

        public static Sequence Append(this Sequence sequence, Tween tween)
        {
            sequence.Add(tween);
            return sequence;
        }

        public static T Pause<T>(this T tween) where T : Tween
        {
            tween.playing = false;
            return tween;
        }

        public static T Play<T>(this T tween) where T : Tween
        {
            tween.playing = true;
            return tween;
        }

        public static void PlayForward(this Tween tween)
        {
            tween.backwards = false;
            tween.playing = !tween.started || tween.position < tween.duration;
        }

        public static void PlayBackwards(this Tween tween)
        {
            tween.backwards = true;
            tween.playing = tween.position > 0;
        }
    }
}
