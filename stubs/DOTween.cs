// Stand-in for DOTween (DG.Tweening), which NuGet does not serve: the shortcuts that Flicker calls,
// SetLoops and DOTween.Kill(target). Each tween's target is the component that it was started on;
// a hidden component in the active scene ticks every tween each frame by Time.deltaTime, and the
// tweens end with that scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tweener> tweens = new List<Tweener>();
        private static Ticker ticker;

        /// <summary>Kills the tweens started on that target; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) => tweens.RemoveAll(t => ReferenceEquals(t.target, targetOrId));

        internal static Tweener Add(Tweener tween)
        {
            if (ticker == null) ticker = new GameObject("[DOTween]").AddComponent<Ticker>();
            tweens.Add(tween);
            return tween;
        }

        private sealed class Ticker : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tweener t in tweens.ToArray()) t.Tick(Time.deltaTime);
            }

            private void OnDestroy()
            {
                tweens.Clear();
                ticker = null;
            }
        }
    }

    public sealed class Tweener
    {
        internal readonly object target;
        private readonly float duration;
        private readonly Action<float> apply;
        private int loops = 1, loopsDone;
        private float elapsed;

        internal Tweener(object target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
        }

        /// <summary>-1 repeats without end; each loop starts again from the start value.</summary>
        public Tweener SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        internal void Tick(float deltaTime)
        {
            elapsed += deltaTime;
            while (elapsed >= duration)
            {
                loopsDone++;
                if (loops >= 0 && loopsDone >= Math.Max(loops, 1))
                {
                    apply(1f);
                    DOTween.tweens.Remove(this);
                    return;
                }
                elapsed = duration > 0 ? elapsed - duration : 0;
                if (duration <= 0) break;
            }
            apply(duration > 0 ? elapsed / duration : 1f);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Moves the transform to a random offset within strength each tick, back to its start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = target.position;
            return DOTween.Add(new Tweener(target, duration, p =>
            {
                float fade = fadeOut ? 1f - p : p < 1f ? 1f : 0f;
                Vector3 offset = new Vector3(strength.x * UnityEngine.Random.Range(-1f, 1f), strength.y * UnityEngine.Random.Range(-1f, 1f),
                    strength.z * UnityEngine.Random.Range(-1f, 1f)) * fade;
                Vector3 position = start + offset;
                if (snapping) position = new Vector3((float)Math.Round(position.x), (float)Math.Round(position.y), (float)Math.Round(position.z));
                target.position = position;
            }));
        }

        /// <summary>Moves the intensity linearly from its value now to endValue.</summary>
        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            float start = target.intensity;
            return DOTween.Add(new Tweener(target, duration, p => target.intensity = start + (endValue - start) * p));
        }
    }
}
