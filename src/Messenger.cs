/*
 * Keeps a static table of handler lists by event name and, on dispatch, calls those whose delegate
 * type fits the dispatch's arguments. Dispatch walks a snapshot of the list, skips handlers
 * removed in the meantime, and drops those whose target Unity object has been destroyed.
 */
using System;
using System.Collections.Generic;

// Event bus between scripts, by event name
public static class Messenger
{
    /// <summary>
    /// Each list keeps handlers in the order added and allows duplicates; Remove takes out one
    /// matching entry per call.
    /// </summary>
    static readonly Dictionary<string, List<Delegate>> m_listeners = new Dictionary<string, List<Delegate>>();

    public static void AddListener(string evt, Action handler) { Add(evt, handler); }
    public static void AddListener<T>(string evt, Action<T> handler) { Add(evt, handler); }
    public static void AddListener<T, U>(string evt, Action<T, U> handler) { Add(evt, handler); }

    public static void RemoveListener(string evt, Action handler) { Remove(evt, handler); }
    public static void RemoveListener<T>(string evt, Action<T> handler) { Remove(evt, handler); }
    public static void RemoveListener<T, U>(string evt, Action<T, U> handler) { Remove(evt, handler); }

    public static void DispatchEvent(string evt)
    {
        // Handlers registered under the same name with another signature are skipped; for example,
        // an Action<int> is not called by a no-argument dispatch.
        foreach (var d in Listeners(evt))
            if (d is Action a) a();
    }

    public static void DispatchEvent<T>(string evt, T arg)
    {
        foreach (var d in Listeners(evt))
            if (d is Action<T> a) a(arg);
    }

    public static void DispatchEvent<T, U>(string evt, T arg1, U arg2)
    {
        foreach (var d in Listeners(evt))
            if (d is Action<T, U> a) a(arg1, arg2);
    }

    static void Add(string evt, Delegate handler)
    {
        if (handler == null) return;
        List<Delegate> list;
        if (!m_listeners.TryGetValue(evt, out list)) m_listeners[evt] = list = new List<Delegate>();
        list.Add(handler);
    }

    static void Remove(string evt, Delegate handler)
    {
        List<Delegate> list;
        if (m_listeners.TryGetValue(evt, out list)) list.Remove(handler);
    }

    // yields the handlers still registered at their turn, so a handler may remove itself (or another) while dispatching
    static IEnumerable<Delegate> Listeners(string evt)
    {
        List<Delegate> list;
        if (!m_listeners.TryGetValue(evt, out list)) yield break;
        // Iterates over a copy, so handlers added during a dispatch are not called until the next
        // dispatch.
        foreach (var d in list.ToArray())
        {
            if (!list.Contains(d)) continue;
            // listener of a destroyed object: drop it
            var owner = d.Target as UnityEngine.Object;
            // Handlers of static methods have no target and are kept.
            if (!ReferenceEquals(owner, null) && owner == null) { list.Remove(d); continue; }
            yield return d;
        }
    }
}
