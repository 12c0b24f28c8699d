// Stand-in for DOTween (DG.Tweening): the DOTween entry, its player-loop driver, settings, eases and shortcuts.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    /// <summary>
    /// Only these ten eases exist in this stub, far fewer than DOTween has. Ease.Unset gives
    /// OutQuad, which is DOTween's default ease.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InQuad, OutQuad, InOutQuad, InOutSine, InExpo, OutExpo, OutBounce, Flash
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenDriver driver;

        /// <summary>
        /// Only the float overload of To is given in this stub. DOTween also tweens vectors,
        /// colours and other types this way.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(null, () => from = getter(), e => setter(from + (endValue - from) * e), duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Register(Tween t)
        {
            t.createdFrame = Time.frameCount;
            tweens.Add(t);
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenDriver>();
            }
        }

        internal static void Unregister(Tween t)
        {
            tweens.Remove(t);
        }

        // Advances every playing top-level tween; tweens made this frame wait for the next one.
        internal static void Step()
        {
            int frame = Time.frameCount;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.completed || !t.playing || t.createdFrame == frame)
                {
                    continue;
                }
                try
                {
                    t.Goto(t.position + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
                }
                catch (Exception e)
                {
                    Debug.LogError("DOTween: tween stopped by " + e);
                    t.killed = true;
                }
            }
            tweens.RemoveAll(t => t.killed || t.completed);
        }

        internal static void HostReset()
        {
            tweens.Clear();
            driver = null;
        }
    }

    internal sealed class DOTweenDriver : MonoBehaviour
    {
        void Update()
        {
            DOTween.Step();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }
    }

    /// <summary>
    /// Only these three shortcuts exist in this stub, a small part of the shortcuts DOTween offers.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(target, () => from = target.alpha, e => target.alpha = from + (endValue - from) * e, duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = default(Color);
            return new Tweener(target, () => from = target.color, e => target.color = new Color(
                from.r + (endValue.r - from.r) * e, from.g + (endValue.g - from.g) * e,
                from.b + (endValue.b - from.b) * e, from.a + (endValue.a - from.a) * e), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(target, () => from = target.localScale.y, e =>
            {
                Vector3 s = target.localScale;
                target.localScale = new Vector3(s.x, from + (endValue - from) * e, s.z);
            }, duration);
        }
    }

    internal static class EaseFunc
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.Unset:
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InOutSine:
                    return (1f - (float)Math.Cos(Math.PI * t)) / 2f;
                case Ease.InExpo:
                    return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutBounce:
                    return Bounce(t);
                case Ease.Flash:
                    // Flashes to the end value, back to the start, and ends on the end value.
                    return t >= 1f ? 1f : Math.Abs((float)Math.Sin(1.5 * Math.PI * t));
            }
            return t;
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
