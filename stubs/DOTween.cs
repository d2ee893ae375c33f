// Stand-in for DOTween (DG.Tweening): a small working replacement. Tweens are linear, advance with
// Engine.Frame, start from the value at their first step after the delay, end on the exact target,
// then call OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear
    }

    public class Tween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        private readonly float duration;
        private readonly Func<Action<float>> begin;
        private Action<float> apply;
        private Action onComplete;
        private float delay;
        private float elapsed;

        /// <summary>
        /// begin reads the start value and returns what sets the value at a fraction of the way.
        /// </summary>
        internal Tween(float duration, Func<Action<float>> begin)
        {
            this.duration = duration;
            this.begin = begin;
            running.Add(this);
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        /// <summary>
        /// The argument is ignored, so a tween that never calls SetEase is linear here, whereas
        /// DOTween's default ease is OutQuad.
        /// </summary>
        public Tween SetEase(Ease ease) => this;

        public Tween OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        internal static void Step(float deltaTime)
        {
            foreach (Tween tween in running.ToArray())
            {
                tween.elapsed += deltaTime;
                if (tween.elapsed < tween.delay)
                {
                    continue;
                }
                tween.apply ??= tween.begin();
                float t = tween.duration > 0 ? Math.Min((tween.elapsed - tween.delay) / tween.duration, 1) : 1;
                tween.apply(t);
                if (t >= 1)
                {
                    running.Remove(tween);
                    tween.onComplete?.Invoke();
                }
            }
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, Action callback) => new Tween(delay, () => t => { }).OnComplete(callback);
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this Image target, float to, float duration)
        {
            return Fade(() => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), to, duration);
        }

        public static Tween DOFade(this CanvasGroup target, float to, float duration) => Fade(() => target.alpha, a => target.alpha = a, to, duration);
        public static Tween DOFade(this AudioSource target, float to, float duration) => Fade(() => target.volume, v => target.volume = v, to, duration);

        public static Tween DOMove(this Transform target, Vector3 to, float duration)
        {
            return new Tween(duration, () =>
            {
                Vector3 from = target.position;
                return t => target.position = t < 1 ? from + (to - from) * t : to;
            });
        }

        private static Tween Fade(Func<float> get, Action<float> set, float to, float duration)
        {
            return new Tween(duration, () =>
            {
                float from = get();
                return t => set(t < 1 ? from + (to - from) * t : to);
            });
        }
    }
}
