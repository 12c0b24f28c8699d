// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences advanced on the player loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Loops, pausing, rewinding and DOTween's other playback controls are not given in this stub.
    /// A tween here plays forward once.
    /// </summary>
    public abstract class Tween
    {
        internal float duration, position;
        internal Ease ease;
        internal bool unscaled, started, completed, killed, playing = true;
        internal int createdFrame;
        internal object target;
        internal TweenCallback onComplete;

        // Moves the tween to a time and renders it; completes it at the end.
        internal void Goto(float pos)
        {
            if (completed || killed)
            {
                return;
            }
            position = pos;
            if (!started)
            {
                started = true;
                Startup();
            }
            float t = duration > 0f ? Math.Min(1f, pos / duration) : 1f;
            Render(t);
            if (!killed && pos >= duration)
            {
                completed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        internal abstract void Startup();

        internal abstract void Render(float t);

        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            if (complete)
            {
                Goto(duration);
            }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(object target, Action startup, Action<float> apply, float duration)
        {
            this.target = target;
            this.startup = startup;
            this.apply = apply;
            this.duration = duration;
            ease = Ease.OutQuad;
            DOTween.Register(this);
        }

        internal override void Startup()
        {
            if (TargetGone())
            {
                return;
            }
            startup();
        }

        internal override void Render(float t)
        {
            if (TargetGone())
            {
                return;
            }
            apply(EaseFunc.Evaluate(ease, t));
        }

        // As DOTween's safe mode: a tween whose target object was destroyed is killed.
        bool TargetGone()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            if (target != null && o == null)
            {
                killed = true;
            }
            return killed;
        }
    }

    /// <summary>
    /// Only Append and AppendInterval are given in this stub. DOTween's Sequence also has Insert,
    /// Join, Prepend and callback steps.
    /// </summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
        }

        readonly List<Item> items = new List<Item>();

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Register(this);
        }

        Sequence Add(float at, Tween tween)
        {
            if (tween != null)
            {
                DOTween.Unregister(tween);
                duration = Math.Max(duration, at + tween.duration);
            }
            items.Add(new Item { at = at, tween = tween });
            return this;
        }

        public Sequence Append(Tween t)
        {
            return Add(duration, t);
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Render(float t)
        {
            float local = EaseFunc.Evaluate(ease, t) * duration;
            if (t >= 1f)
            {
                local = duration;
            }
            for (int i = 0; i < items.Count && !killed; i++)
            {
                Item it = items[i];
                if (it.tween != null)
                {
                    if (local >= it.at)
                    {
                        it.tween.Goto(local - it.at);
                    }
                }
            }
        }
    }
}
