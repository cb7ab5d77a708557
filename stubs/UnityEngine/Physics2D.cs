// Stand-in for Unity's 2D colliders (circle, box; axis-aligned, scaled by lossyScale), trigger contacts, and Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        internal Vector2 center => transform.position;
        // half extents of a box, or the radius (x) of a circle
        internal virtual Vector2 extents => Vector2.zero;
        internal virtual bool circle => false;

        public bool OverlapPoint(Vector2 point)
        {
            Vector2 d = point - center, e = extents;
            return circle ? d.magnitude <= e.x : Math.Abs(d.x) <= e.x && Math.Abs(d.y) <= e.y;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        /// <summary>
        /// The radius here is fixed at 0.5 and has no setter. In Unity it can be set.
        /// </summary>
        public float radius { get; } = .5f;
        internal override bool circle => true;
        internal override Vector2 extents
        {
            get { var s = transform.lossyScale; var r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); return new Vector2(r, r); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; } = new Vector2(1, 1);
        internal override Vector2 extents
        {
            get { var s = transform.lossyScale; return new Vector2(size.x * Math.Abs(s.x) / 2, size.y * Math.Abs(s.y) / 2); }
        }
    }

    static class Physics2D
    {
        internal static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> s_contacts = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        static List<Collider2D> Live()
        {
            var list = new List<Collider2D>();
            foreach (var c in Player.s_components) if (c is Collider2D col && col.m_on) list.Add(col);
            return list;
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (!a.circle && b.circle) { var t = a; a = b; b = t; }
            Vector2 d = b.center - a.center, ea = a.extents, eb = b.extents;
            if (!a.circle) return Math.Abs(d.x) < ea.x + eb.x && Math.Abs(d.y) < ea.y + eb.y;
            if (b.circle) return d.magnitude < ea.x + eb.x;
            var near = new Vector2(Mathf.Clamp(a.center.x, b.center.x - eb.x, b.center.x + eb.x), Mathf.Clamp(a.center.y, b.center.y - eb.y, b.center.y + eb.y));
            return (near - a.center).magnitude < ea.x;
        }

        // The object under a screen point: the enabled collider containing it, nearest (lowest z) first, later ones on ties.
        internal static GameObject ObjectAt(Vector3 screen)
        {
            var cam = Camera.main;
            Vector2 p = cam ? cam.ScreenToWorldPoint(screen) : screen;
            Collider2D best = null;
            foreach (var c in Live())
                if (c.OverlapPoint(p) && (best == null || c.transform.position.z <= best.transform.position.z)) best = c;
            return best ? best.gameObject : null;
        }

        // OnTriggerEnter2D / OnTriggerExit2D to both objects when two colliders (one a trigger) start / stop overlapping.
        internal static void Contacts()
        {
            var cols = Live();
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    // No Rigidbody2D is needed here for trigger messages. In Unity, one of the two
                    // objects must have one.
                    if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject) && Overlap(a, b))
                        now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                }
            var old = new List<KeyValuePair<Collider2D, Collider2D>>(s_contacts);
            s_contacts.Clear();
            foreach (var p in now) s_contacts.Add(p);
            foreach (var p in old) if (!now.Contains(p)) Raise(p, "OnTriggerExit2D");
            foreach (var p in now) if (!old.Contains(p)) Raise(p, "OnTriggerEnter2D");
        }

        static void Raise(KeyValuePair<Collider2D, Collider2D> p, string message)
        {
            if (!p.Key.m_gameObject.m_destroyed) Messages.SendAll(p.Key.gameObject, message, p.Value, true);
            if (!p.Value.m_gameObject.m_destroyed) Messages.SendAll(p.Value.gameObject, message, p.Key, true);
        }
    }

    // Screen units are world units here: ScreenToWorldPoint drops z and changes nothing else.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // This returns the first enabled camera, whatever its tag. Unity's Camera.main
                // returns the first enabled camera tagged "MainCamera".
                foreach (var c in Player.s_components) if (c is Camera cam && cam.m_on) return cam;
                return null;
            }
        }
        public Color backgroundColor { get; } = new Color(.192f, .302f, .475f, 0);
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, 0);
    }
}
