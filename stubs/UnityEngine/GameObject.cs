// Stand-in for UnityEngine.GameObject: components, activation with its messages, SendMessage and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true, m_keep, m_asset, m_dying;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Player.s_roots.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; ; t = t.m_parent)
                {
                    var g = t.m_gameObject;
                    if (!g.m_active || g.m_dying || g.m_destroyed) return false;
                    if (t.m_parent == null) return !g.m_asset;
                }
            }
        }
        // active for GetComponent(s)InChildren: every activeSelf up the chain (prefab assets count)
        internal bool activeForSearch
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Refresh();
        }

        // Runs Awake / OnEnable / OnDisable as this hierarchy's activity requires.
        internal void Refresh()
        {
            var all = new List<GameObject>();
            Collect(all, true);
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                    if (!c.m_destroyed && ReferenceEquals(c.m_gameObject, g)) c.Refresh();
        }

        internal void Collect(List<GameObject> list, bool includeInactive)
        {
            if (!includeInactive && !m_active) return;
            list.Add(this);
            foreach (var child in m_transform.m_children.ToArray()) child.m_gameObject.Collect(list, includeInactive);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Transform t) m_transform = t;
            else Player.s_components.Add(c);
        }

        // Replaces the Transform by a RectTransform, keeping parent, children, sibling place and local values.
        internal RectTransform MakeRect()
        {
            if (m_transform is RectTransform rt) return rt;
            var old = m_transform;
            var r = new RectTransform();
            r.CopyFrom(old);
            r.m_gameObject = this;
            r.m_parent = old.m_parent;
            r.m_children = old.m_children;
            foreach (var c in r.m_children) c.m_parent = r;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = r;
            m_components[m_components.IndexOf(old)] = r;
            m_transform = r;
            old.m_destroyed = true;
            return r;
        }

        internal void MakeAsset()
        {
            var root = m_transform.root.gameObject;
            Player.s_roots.Remove(root);
            root.m_asset = true;
            root.m_active = true;
            root.Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? MakeRect() : m_transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(c);
            Attach(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (!includeInactive && !activeForSearch) return list.ToArray();
            var all = new List<GameObject>();
            Collect(all, includeInactive);
            foreach (var g in all) list.AddRange(g.GetComponents<T>());
            return list.ToArray();
        }

        // Calls the method on every component of an active object; Unity logs an error when none has it.
        public void SendMessage(string methodName) => Send(methodName, null, false);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true);
        void Send(string methodName, object value, bool hasValue)
        {
            if (!activeInHierarchy) return;
            if (Messages.SendAll(this, methodName, value, hasValue) == 0)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // By name, or "/root/child" from a scene root, or "a/b" below any object named a; active objects only.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            var parts = (rooted ? name.Substring(1) : name).Split(new[] { '/' }, 2);
            var all = new List<GameObject>();
            foreach (var r in Player.s_roots.ToArray())
                if (rooted) { if (r.m_active) all.Add(r); }
                else r.Collect(all, false);
            foreach (var g in all)
            {
                if (g.name != parts[0] || !g.activeInHierarchy) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}
