// Stand-in for Unity's coroutines and yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation, ...).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Other stand-ins make their own yieldables by overriding KeepWaiting (true while the coroutine must wait).
    public class YieldInstruction
    {
        internal virtual bool KeepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal double m_resumeAt;
        internal int m_frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; m_stack.Push(routine); }
        internal override bool KeepWaiting => !m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // One frame here (no separate physics step).
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        public bool isDone => m_done;
        internal void Complete() => m_done = true;
        internal override bool KeepWaiting => !m_done;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }

    // Runs every coroutine once per frame (after Updates and Invoke timers), WaitForEndOfFrame ones at the end of the frame.
    static class Coroutines
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_all.Add(c);
            Resume(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_all) if (ReferenceEquals(c.m_owner, owner) && ReferenceEquals(c.m_routine, routine)) c.m_done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_all) if (ReferenceEquals(c.m_owner, owner)) c.m_done = true;
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested, at once.
        static void Resume(Coroutine c)
        {
            c.m_frame = Time.s_frame;
            c.m_wait = null;
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool more;
                // A throwing coroutine is ended and its exception goes on to whoever resumed it,
                // either the caller of StartCoroutine or Step, which then skips the rest of that
                // frame's coroutines and its RemoveAll; Unity instead logs the exception and
                // carries on with the others.
                try { more = top.MoveNext(); }
                catch { c.m_done = true; throw; }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) c.m_done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator e && !(y is YieldInstruction)) { c.m_stack.Push(e); continue; }
                c.m_wait = y;
                if (y is WaitForSeconds w) c.m_resumeAt = Time.s_time + w.m_seconds;
                return;
            }
        }

        static bool Waiting(Coroutine c)
        {
            if (c.m_wait is WaitForSeconds) return Time.s_time + 1e-5 < c.m_resumeAt;
            return c.m_wait is YieldInstruction y && y.KeepWaiting;
        }

        internal static void Step(bool endOfFrame)
        {
            foreach (var c in s_all.ToArray())
            {
                if (c.m_done) continue;
                bool eof = c.m_wait is WaitForEndOfFrame;
                if (eof != endOfFrame || !eof && c.m_frame == Time.s_frame || Waiting(c)) continue;
                Resume(c);
            }
            s_all.RemoveAll(c => c.m_done);
        }
    }
}
