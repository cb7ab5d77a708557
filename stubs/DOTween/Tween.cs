// Stand-in for DOTween (tweening library): tweens, sequences, eases and loops, advanced once per frame by the player.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only these ten eases exist in this stub; DOTween's Ease has many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutSine, InOutSine, InQuart, OutQuart, InCirc, OutCirc, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }
    public delegate void TweenCallback();

    public class Tween
    {
        const float Eps = 1e-5f;
        internal float delay, duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal AnimationCurve curve;
        internal bool relative, started, completed, killed;
        internal TweenCallback onComplete, onStart;
        internal Sequence owner;
        internal float m_LastT = -1f;

        internal Tween(float duration, Ease ease) { this.duration = duration; this.ease = ease; TweenManager.Add(this); }

        // what DOKill finds the tween by: the tweened object, or what SetTarget gives
        internal object target;
        internal virtual bool Alive => true;
        internal bool Infinite => loops < 0;
        internal int LoopCount => loops == 0 ? 1 : loops;
        // length on a parent's timeline (an infinite tween counts one pass)
        internal float Span => delay + duration * (Infinite ? 1 : LoopCount);

        internal virtual void Begin() { }
        internal virtual void Render(float frac, int loop) { }

        // Shows the state at time t of this tween's own timeline (delay included).
        internal void Goto(float t)
        {
            if (killed) return;
            if (!Alive) { killed = true; return; }
            if (t < delay)
            {
                if (started && m_LastT >= delay) Render(0f, 0);
                m_LastT = t;
                return;
            }
            m_LastT = t;
            if (!started)
            {
                started = true;
                Begin();
                onStart?.Invoke();
                if (killed) return;
            }
            float local = t - delay;
            int loop; float frac; bool end = false;
            if (!Infinite && local >= duration * LoopCount - Eps) { loop = LoopCount - 1; frac = 1f; end = true; }
            else if (duration <= 0f) { loop = 0; frac = 1f; }
            else
            {
                loop = (int)(local / duration);
                frac = Math.Min(1f, (local - loop * duration) / duration);
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) frac = 1f - frac;
            Render(frac, loop);
            if (end && !completed && !killed) { completed = true; onComplete?.Invoke(); }
        }

        internal virtual void Rewind()
        {
            if (!started || killed) return;
            completed = false;
            m_LastT = -1f;
            Render(0f, 0);
        }

        internal void Advance(float dt) { elapsed += dt; Goto(elapsed); }

        internal void DoKill(bool complete)
        {
            if (killed) return;
            if (complete && !completed && !Infinite) Goto(Span + 1f);
            killed = true;
            (this as Sequence)?.KillChildren();
        }

        internal float Eval(float x)
        {
            if (curve != null && curve.m_keys.Length > 0) return curve.Evaluate(x);
            const float c1 = 1.70158f, c3 = c1 + 1f, hp = MathF.PI / 2f;
            switch (ease)
            {
                case Ease.OutQuad: return x * (2f - x);
                case Ease.OutSine: return MathF.Sin(x * hp);
                case Ease.InOutSine: return (1f - MathF.Cos(MathF.PI * x)) / 2f;
                case Ease.InQuart: return x * x * x * x;
                case Ease.OutQuart: { float y = 1f - x; return 1f - y * y * y * y; }
                case Ease.InCirc: return 1f - MathF.Sqrt(Math.Max(0f, 1f - x * x));
                case Ease.OutCirc: return MathF.Sqrt(Math.Max(0f, 1f - (x - 1f) * (x - 1f)));
                case Ease.InBack: return c3 * x * x * x - c1 * x * x;
                case Ease.OutBack: { float y = x - 1f; return 1f + c3 * y * y * y + c1 * y * y; }
                default: return x;
            }
        }
    }

    // A tween of one value: begin captures the start (and end, for relative tweens), apply shows the eased progress p.
    public class Tweener : Tween
    {
        readonly UnityEngine.Object m_Target;
        internal Action begin;
        internal Action<float> apply;
        internal float frac;

        internal Tweener(UnityEngine.Object target, float duration) : base(duration, Ease.OutQuad) { m_Target = target; this.target = target; }

        internal override bool Alive => m_Target != null;
        internal override void Begin() => begin?.Invoke();

        internal override void Render(float frac, int loop)
        {
            if (!Alive) { killed = true; return; }
            this.frac = frac;
            apply?.Invoke(Eval(frac));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> m_Items = new List<KeyValuePair<float, Tween>>();
        int m_Loop = -1;

        internal Sequence() : base(0f, Ease.Linear) { }

        internal void Add(Tween t)
        {
            if (t != null && t.owner == null && !t.killed && t != this)
            {
                TweenManager.Remove(t);
                t.owner = this;
                m_Items.Add(new KeyValuePair<float, Tween>(duration, t));
                duration += t.Span;
            }
        }

        internal void AddInterval(float interval) => duration += Math.Max(0f, interval);

        internal override void Render(float frac, int loop)
        {
            if (m_Loop >= 0 && loop != m_Loop && loopType != LoopType.Yoyo)
            {
                At(duration);
                for (int i = m_Items.Count - 1; i >= 0; i--) m_Items[i].Value.Rewind();
            }
            m_Loop = loop;
            At(Eval(frac) * duration);
        }

        void At(float time)
        {
            foreach (var it in m_Items) if (!killed) it.Value.Goto(time - it.Key);
        }

        internal override void Rewind()
        {
            if (!started || killed) return;
            for (int i = m_Items.Count - 1; i >= 0; i--) m_Items[i].Value.Rewind();
            completed = false;
            m_LastT = -1f;
            m_Loop = -1;
        }

        internal void KillChildren() { foreach (var it in m_Items) it.Value.killed = true; }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        // Kills the running tweens whose target is `target` (or a component of the GameObject `target`).
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                object tg = t.target;
                if (t.killed || tg == null) continue;
                // DOTween itself matches only the exact target or id; matching a component through
                // its GameObject is this stub's own.
                if (ReferenceEquals(tg, target) || (tg is Component c && c != null && ReferenceEquals(c.gameObject, target)))
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> s_Active = new List<Tween>();

        static TweenManager()
        {
            Player.Tick += Update;
            Player.Cleared += () => { foreach (var t in s_Active) t.killed = true; s_Active.Clear(); };
        }

        internal static void Add(Tween t) => s_Active.Add(t);
        internal static void Remove(Tween t) => s_Active.Remove(t);
        internal static Tween[] Snapshot() => s_Active.ToArray();

        static void Update(float dt)
        {
            foreach (var t in Snapshot())
            {
                if (!t.killed && !t.completed) t.Advance(dt);
                if (t.killed || t.completed) s_Active.Remove(t);
            }
        }
    }

    // Keeps a coroutine waiting until the tween completes or is killed.
    internal sealed class TweenWait : YieldInstruction
    {
        readonly Tween m_Tween;
        internal TweenWait(Tween t) { m_Tween = t; }
        internal override bool KeepWaiting => m_Tween != null && !m_Tween.completed && !m_Tween.killed;
    }
}
