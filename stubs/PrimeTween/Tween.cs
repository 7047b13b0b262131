// Stand-in for PrimeTween: the tweens, eases and cycle modes the game's scripts use, advanced by
// the stand-in loop after Update in scaled time; a tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PrimeTween
{
    /// <summary>
    /// PrimeTween's Ease has many more members, Linear and Default among them. This stub keeps
    /// four, and Evaluate's default branch is InOutSine.
    /// </summary>
    public enum Ease { OutCubic, InCubic, OutBack, InOutSine }

    /// <summary>
    /// PrimeTween also has Incremental and Rewind cycle modes. This stub has only these two.
    /// </summary>
    public enum CycleMode { Restart, Yoyo }

    public struct Tween
    {
        private static readonly List<Run> Running = new List<Run>();
        private Run _run;

        private sealed class Run
        {
            public UnityEngine.Object target;
            public Action<float> apply;
            public float duration, elapsed;
            public Ease ease;
            public int cycles;
            public CycleMode mode;
            public Action onComplete;
            public bool alive = true;
        }

        public bool isAlive => _run != null && _run.alive;

        public void Stop()
        {
            if (_run != null) _run.alive = false;
        }

        public Tween OnComplete(Action onComplete)
        {
            if (isAlive) _run.onComplete += onComplete;
            return this;
        }

        public static Tween Alpha(CanvasGroup target, float endValue, float duration, Ease ease)
        {
            var start = target.alpha;
            return Begin(target, k => target.alpha = start + (endValue - start) * k, duration, ease, 1, CycleMode.Restart);
        }

        public static Tween UIAnchoredPosition(RectTransform target, Vector2 endValue, float duration, Ease ease)
        {
            var start = target.anchoredPosition;
            return Begin(target, k => target.anchoredPosition = start + (endValue - start) * k, duration, ease, 1, CycleMode.Restart);
        }

        /// <summary>cycles -1 repeats for ever; Yoyo plays every second cycle backwards.</summary>
        public static Tween PositionY(Transform target, float endValue, float duration, Ease ease, int cycles, CycleMode cycleMode)
        {
            var start = target.position.y;
            return Begin(target, k =>
            {
                var p = target.position;
                target.position = new Vector3(p.x, start + (endValue - start) * k, p.z);
            }, duration, ease, cycles, cycleMode);
        }

        private static Tween Begin(UnityEngine.Object target, Action<float> apply, float duration, Ease ease, int cycles, CycleMode mode)
        {
            var run = new Run { target = target, apply = apply, duration = duration, ease = ease, cycles = cycles, mode = mode };
            Running.Add(run);
            return new Tween { _run = run };
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutBack:
                    const float c1 = 1.70158f, c3 = c1 + 1f;
                    return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                default: return (1f - (float)Math.Cos(Math.PI * t)) / 2f;
            }
        }

        private static void Step()
        {
            // Completion callbacks may start tweens, so only those running now are advanced.
            foreach (var run in Running.ToArray())
            {
                if (!run.alive) continue;
                if (run.target == null) { run.alive = false; continue; }
                run.elapsed += Time.deltaTime;
                var cycle = run.duration > 0f ? (int)(run.elapsed / run.duration) : int.MaxValue;
                var done = run.cycles >= 0 && cycle >= run.cycles;
                if (done) cycle = run.cycles - 1;
                var t = done ? 1f : run.elapsed / run.duration - cycle;
                if (run.mode == CycleMode.Yoyo && cycle % 2 == 1) t = 1f - t;
                run.apply(Evaluate(run.ease, t));
                if (!done) continue;
                run.alive = false;
                run.onComplete?.Invoke();
            }
            Running.RemoveAll(r => !r.alive);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Host.AfterUpdatePhase += Step;
            Host.ResetPhase += () => Running.Clear();
        }
    }
}
