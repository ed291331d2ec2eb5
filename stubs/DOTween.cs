// Stand-in for DOTween (DG.Tweening): tweens advanced by the stand-in engine's frame loop by
// Time.deltaTime, the shortcuts the scripts use, and DOTweenAnimation and DOTweenPath, which move
// their object back and forth for as long as they live.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween has many more easing types. This stub has these four, and Linear is handled by its
    /// default case.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        OutSine,
        InExpo
    }

    public class Tween
    {
        internal static List<Tween> running = new List<Tween>();

        private Action          begin;
        private Action<float>   step;
        private Func<float>     distance;
        private Action          onUpdate;
        private Action          onComplete;
        private Ease            ease = Ease.OutQuad;
        private float           duration;
        private float           delay;
        private float           elapsed;
        private bool            speedBased;
        private bool            begun;

        internal Tween(float duration, Action begin, Action<float> step, Func<float> distance = null)
        {
            this.duration = duration;
            this.begin = begin;
            this.step = step;
            this.distance = distance;
            running.Add(this);
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // The duration argument becomes a rate in units per second.
        public Tween SetSpeedBased()
        {
            speedBased = true;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tween OnUpdate(Action action)
        {
            onUpdate = action;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        // A finished tween is always removed here, so these only keep the chain.
        public Tween SetAutoKill(bool autoKill) => this;
        public Tween SetRecyclable() => this;

        public void Kill() => running.Remove(this);

        public void Complete()
        {
            if (running.Remove(this))
            {
                Begin();
                Finish();
            }
        }

        private void Begin()
        {
            if (!begun)
            {
                begun = true;
                begin();
                duration = speedBased ? distance() / duration : duration;
            }
        }

        private void Finish()
        {
            step(1);
            onUpdate?.Invoke();
            onComplete?.Invoke();
        }

        internal static void Tick()
        {
            foreach (var tween in running.ToList().Where(t => running.Contains(t)))
            {
                Engine.Guard(() => tween.Advance(Time.deltaTime));
            }
        }

        private void Advance(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return;
            }

            Begin();
            float ratio = duration > 0 ? Math.Min(1, (elapsed - delay) / duration) : 1;
            if (ratio >= 1)
            {
                running.Remove(this);
                Finish();
                return;
            }
            step(Evaluate(ratio));
            onUpdate?.Invoke();
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:  return t * (2 - t);
                case Ease.OutSine:  return MathF.Sin(t * MathF.PI / 2);
                case Ease.InExpo:   return t == 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                default:            return t;
            }
        }
    }

    public static class DOTween
    {
        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float start = 0;
            return new Tween(duration, () => start = getter(), t => setter(start + (endValue - start) * t), () => Math.Abs(endValue - start));
        }

        public static Tween To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
        {
            Color start = default;
            return new Tween(duration, () => start = getter(), t => setter(Color.Lerp(start, endValue, t)));
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return new Tween(duration, () => start = target.localScale, t => target.localScale = start + (endValue - start) * t);
        }

        // Adds only its own share of the move each step, so other moves still apply.
        public static Tween DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            float done = 0;
            return new Tween(duration, () => { }, t =>
            {
                target.position = target.position + byValue * (t - done);
                done = t;
            });
        }

        public static Tween DOColor(this TextMeshProUGUI target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration);
        }

        public static Tween DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, f => target.fillAmount = f, endValue, duration);
        }
    }

    // Moves its object from where it starts through the offsets and back again, over duration
    // seconds each way.
    public abstract class BackAndForth : MonoBehaviour
    {
        public Vector3[]    offsets = new Vector3[0];
        public float        duration = 1;
        private Vector3     start;
        private float       time;

        protected void Awake() => start = transform.localPosition;

        protected void Update()
        {
            time += Time.deltaTime;
            float along = time / duration % 2;
            float leg = (along > 1 ? 2 - along : along) * offsets.Length;
            int i = Math.Min((int)leg, offsets.Length - 1);
            Vector3 from = i > 0 ? offsets[i - 1] : Vector3.zero;
            transform.localPosition = start + from + (offsets[i] - from) * (leg - i);
        }
    }

    /// <summary>
    /// Unlike the DOTween Pro component, which plays the tween chosen by its inspector settings,
    /// this one only runs the inherited endless back-and-forth move.
    /// </summary>
    public class DOTweenAnimation : BackAndForth
    {
    }

    /// <summary>
    /// DOTween Pro's path component follows its waypoints with the loop settings it is given; this
    /// stub moves straight between offsets and always loops back and forth.
    /// </summary>
    public class DOTweenPath : BackAndForth
    {
    }
}
