// Stand-in for Unity's Transform and RectTransform: hierarchy, sibling order, positions and scales (rotation does not enter positions).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition, m_localScale = Vector3.one, m_localEuler;

        internal virtual void CopyFrom(Transform t)
        {
            m_localPosition = t.m_localPosition;
            m_localScale = t.m_localScale;
            m_localEuler = t.m_localEuler;
        }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent)) return;
            for (var a = p; a != null; a = a.m_parent)
                if (ReferenceEquals(a, this)) { Debug.LogError("Cannot parent " + name + " under its own child"); return; }
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = euler;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            gameObject.Refresh();
        }

        // Moves in the hierarchy without messages or position changes.
        internal void SetParentRaw(Transform p)
        {
            var go = gameObject;
            var oldRoot = root.gameObject;
            if (m_parent != null) m_parent.m_children.Remove(this); else Player.s_roots.Remove(go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else
            {
                go.m_keep = oldRoot.m_keep;
                go.m_asset = oldRoot.m_asset;
                if (!go.m_asset) Player.s_roots.Add(go);
            }
        }

        public void SetAsLastSibling()
        {
            if (m_parent == null) { Player.s_roots.Remove(gameObject); Player.s_roots.Add(gameObject); }
            else { m_parent.m_children.Remove(this); m_parent.m_children.Add(this); }
        }

        // "a/b/c" below this transform, inactive children included.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.m_children) if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return Norm(m_localEuler); } set { m_localEuler = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition); }
            set
            {
                if (m_parent == null) { m_localPosition = value; return; }
                Vector3 d = value - m_parent.position, s = m_parent.lossyScale;
                m_localPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 eulerAngles
        {
            // World angles are the parent's angles plus the local ones, added axis by axis. Unity
            // composes rotations as quaternions, which gives different results once rotations
            // about several axes combine.
            get { return Norm(m_parent == null ? m_localEuler : m_parent.eulerAngles + m_localEuler); }
            set { m_localEuler = m_parent == null ? value : value - m_parent.eulerAngles; }
        }

        // Points the forward (z) axis at the target with world up, as Unity's LookAt does.
        public void LookAt(Transform target)
        {
            var d = target.position - position;
            if (d.sqrMagnitude < 1e-12f) return;
            float yaw = (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI);
            float pitch = (float)(-Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI);
            eulerAngles = new Vector3(pitch, yaw, 0);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        static float Norm1(float a) { a %= 360f; if (a < 0) a += 360f; return a >= 360f ? 0 : a; }
        static Vector3 Norm(Vector3 v) => new Vector3(Norm1(v.x), Norm1(v.y), Norm1(v.z));
    }

    // anchoredPosition is the local x, y; offsets follow from anchoredPosition and sizeDelta (as if pivot and anchors were at the centre).
    public sealed class RectTransform : Transform
    {
        Vector2 m_sizeDelta = new Vector2(100, 100);

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r) m_sizeDelta = r.m_sizeDelta;
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return m_localPosition; } set { m_localPosition = value; } }
        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
        /// <summary>
        /// In this stub, pivot, anchorMin and anchorMax are only stored: anchoredPosition and the
        /// offsets still treat them as centred. In Unity, changing them changes where the rect
        /// sits.
        /// </summary>
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_sizeDelta.x / 2, m_sizeDelta.y / 2); }
            set
            {
                var d = value - offsetMin;
                m_sizeDelta -= d;
                anchoredPosition += new Vector2(d.x / 2, d.y / 2);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_sizeDelta.x / 2, m_sizeDelta.y / 2); }
            set
            {
                var d = value - offsetMax;
                m_sizeDelta += d;
                anchoredPosition += new Vector2(d.x / 2, d.y / 2);
            }
        }
    }
}
