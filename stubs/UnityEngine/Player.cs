// Stand-in for the Unity player loop (frames, messages, Invoke timers, destruction) plus Time, Input and KeyCode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    // Host API: what the Unity player would do (run frames, press the mouse, clear everything between tests).
    public static class Player
    {
        internal static event Action<float> Tick;
        internal static event Action Cleared;

        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<Component> s_components = new List<Component>();
        internal static readonly List<Action> s_nextFrame = new List<Action>();
        internal static bool s_inFrame;
        static readonly List<Object> s_toDestroy = new List<Object>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static GameObject s_mouseTarget;

        sealed class Invocation { public MonoBehaviour target; public string method; public double at; }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            if (s_inFrame) throw new InvalidOperationException("Player.Frame called inside a frame");
            s_inFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                var next = s_nextFrame.ToArray();
                s_nextFrame.Clear();
                foreach (var a in next) a();
                foreach (var c in s_components.ToArray())
                    if (c is MonoBehaviour b && b.m_on && !b.m_started) { b.m_started = true; Messages.Send(b, "Start"); }
                foreach (var c in s_components.ToArray())
                    if (c is MonoBehaviour b && b.m_on && b.m_started) Messages.Send(b, "Update");
                RunInvokes();
                Coroutines.Step(false);
                Tick?.Invoke(deltaTime);
                // Trigger and mouse messages are sent after Update in this loop. In Unity,
                // OnTriggerEnter2D/Exit2D and the OnMouse messages come before Update within a
                // frame.
                Physics2D.Contacts();
                Mouse();
                Coroutines.Step(true);
                while (s_toDestroy.Count > 0)
                {
                    var o = s_toDestroy[0];
                    s_toDestroy.RemoveAt(0);
                    DestroyNow(o, true);
                }
                SceneManagement.SceneManager.Flush();
            }
            finally { s_inFrame = false; }
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds * 60f - 1e-3);
            for (int i = 0; i < n; i++) Frame();
        }

        // Presses / releases mouse button 0 at Input.mousePosition for the next frame (queued: one change per frame).
        public static void MouseDown() => Input.s_mouseQueue.Enqueue(true);
        public static void MouseUp() => Input.s_mouseQueue.Enqueue(false);

        // Destroys every object (OnDisable / OnDestroy run; their exceptions are only logged) and clears all engine state.
        public static void Reset()
        {
            s_inFrame = false;
            foreach (var r in s_roots.ToArray())
            {
                try { DestroyNow(r, true); }
                catch (Exception e) { Console.WriteLine("Player.Reset: " + e.GetType().Name + ": " + e.Message); }
            }
            foreach (var r in s_roots.ToArray()) DestroyNow(r, false);
            s_roots.Clear();
            s_components.Clear();
            s_nextFrame.Clear();
            s_toDestroy.Clear();
            s_invokes.Clear();
            s_mouseTarget = null;
            Coroutines.s_all.Clear();
            Physics2D.s_contacts.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Application.targetFrameRate = -1;
            SceneManagement.SceneManager.Reset();
            Cleared?.Invoke();
        }

        internal static void DestroyLater(Object o)
        {
            if (!s_toDestroy.Contains(o)) s_toDestroy.Add(o);
        }

        internal static void DestroyNow(Object o, bool messages)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                go.Collect(all, true);
                foreach (var g in all) g.m_dying = true;
                if (messages)
                {
                    foreach (var g in all) foreach (var c in g.m_components.ToArray()) c.Refresh();
                    foreach (var g in all) foreach (var c in g.m_components.ToArray()) if (c.m_awoken) Messages.Send(c, "OnDestroy");
                }
                var t = go.transform;
                if (t.m_parent != null) t.m_parent.m_children.Remove(t); else s_roots.Remove(go);
                foreach (var g in all)
                {
                    g.m_destroyed = true;
                    foreach (var c in g.m_components) Forget(c);
                }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                c.m_dying = true;
                if (messages) { c.Refresh(); if (c.m_awoken) Messages.Send(c, "OnDestroy"); }
                c.m_gameObject.m_components.Remove(c);
                Forget(c);
            }
            else o.m_destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is Behaviour b) b.m_on = false;
            if (c is Transform) return;
            s_components.Remove(c);
            if (c is MonoBehaviour m) { Coroutines.StopAll(m); CancelInvoke(m, null); }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            if (Messages.Find(target.GetType(), method) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_invokes.Add(new Invocation { target = target, method = method, at = Time.s_time + time });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            s_invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));

        static void RunInvokes()
        {
            var due = s_invokes.FindAll(i => Time.s_time + 1e-5 >= i.at);
            due.Sort((a, b) => a.at.CompareTo(b.at));
            foreach (var i in due)
                if (s_invokes.Remove(i) && !i.target.m_destroyed) Messages.Send(i.target, i.method);
        }

        // OnMouseDown on the press, OnMouseDrag while held, OnMouseUpAsButton (still over it) and OnMouseUp on release.
        static void Mouse()
        {
            if (Input.s_down)
            {
                s_mouseTarget = Physics2D.ObjectAt(Input.mousePosition);
                if (s_mouseTarget) Messages.SendAll(s_mouseTarget, "OnMouseDown", null, false);
            }
            else if (Input.s_up)
            {
                var t = s_mouseTarget;
                s_mouseTarget = null;
                if (!t) return;
                if (Physics2D.ObjectAt(Input.mousePosition) == t) Messages.SendAll(t, "OnMouseUpAsButton", null, false);
                Messages.SendAll(t, "OnMouseUp", null, false);
            }
            else if (Input.s_held && s_mouseTarget) Messages.SendAll(s_mouseTarget, "OnMouseDrag", null, false);
        }
    }

    // Finds message methods by reflection: the most derived type declaring the name wins (any access).
    static class Messages
    {
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (s_cache.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(Component); t = t.BaseType)
                foreach (var m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) { found = m; break; }
            return s_cache[key] = found;
        }

        // Calls the message if the component has it (an IEnumerator result runs as a coroutine); true if found.
        internal static bool Send(Component c, string name, object arg = null, bool hasArg = false)
        {
            var m = Find(c.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
                args = new[] { hasArg ? arg : ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
            var r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, CultureInfo.InvariantCulture);
            if (r is IEnumerator e && c is MonoBehaviour mb && mb.live) mb.StartCoroutine(e);
            return true;
        }

        internal static int SendAll(GameObject go, string name, object arg, bool hasArg)
        {
            int n = 0;
            foreach (var c in go.m_components.ToArray())
                if (!c.m_destroyed && Send(c, name, arg, hasArg)) n++;
            return n;
        }
    }

    public static class Time
    {
        internal static double s_time;
        static float s_delta;
        internal static int s_frame;
        public static float time => (float)s_time;
        public static float deltaTime => s_delta;
        internal static void Advance(float dt) { s_delta = dt; s_time += dt; s_frame++; }
        internal static void Reset() { s_time = 0; s_delta = 0; s_frame = 0; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static readonly Queue<bool> s_mouseQueue = new Queue<bool>();
        internal static bool s_held, s_down, s_up;
        static HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_pendingKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Any button other than 0 always reads false here. In Unity, buttons 1 and 2 are the right
        /// and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);

        // Host API: GetKeyDown(key) is true during the next frame.
        public static void SetKeyDown(KeyCode key) => s_pendingKeys.Add(key);

        internal static void BeginFrame()
        {
            s_down = s_up = false;
            if (s_mouseQueue.Count > 0)
            {
                bool press = s_mouseQueue.Dequeue();
                if (press != s_held) { s_held = press; s_down = press; s_up = !press; }
            }
            s_keys = s_pendingKeys;
            s_pendingKeys = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            s_mouseQueue.Clear();
            s_held = s_down = s_up = false;
            s_keys.Clear();
            s_pendingKeys.Clear();
            mousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }
    }
}
