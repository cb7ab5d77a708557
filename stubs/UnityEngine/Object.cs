// Stand-in for UnityEngine.Object: names, Unity's "fake null" once destroyed, Destroy, and Instantiate (deep copy with remapping).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && m_destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Components and GameObjects go at the end of the frame; DestroyImmediate at once.
        public static void Destroy(Object obj) { if (obj) Player.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { if (obj) Player.DestroyNow(obj, true); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A GameObject that is not a root here marks its whole hierarchy, through the root, to
            // be kept. Unity keeps only root GameObjects, or components on them, and warns for any
            // other object.
            if (go) go.transform.root.gameObject.m_keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);
    }

    // Deep copy for Instantiate. Stand-in types copy every field; game types copy what Unity serializes
    // (public or [SerializeField] fields of serializable types). Object references into the copied hierarchy
    // (and delegates bound to them or lambdas capturing them) point at the copies; other delegates are dropped.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly MethodInfo s_memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = Build(src, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = src.name + "(Clone)";
            root.transform.m_localPosition = src.transform.position;
            root.transform.m_localEuler = src.transform.eulerAngles;
            root.Refresh();
            return (Object)map[original];
        }

        static GameObject Build(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            go.m_active = src.m_active;
            map[src] = go;
            foreach (var c in src.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                Component d;
                if (c is Transform t)
                {
                    var dt = t is RectTransform ? go.MakeRect() : go.transform;
                    dt.CopyFrom(t);
                    d = dt;
                }
                else
                {
                    d = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(d);
                    pairs.Add(new KeyValuePair<Component, Component>(c, d));
                }
                map[c] = d;
            }
            foreach (var child in src.transform.m_children.ToArray())
                Build(child.gameObject, map, pairs).transform.SetParentRaw(go.transform);
            return go;
        }

        static void CopyFields(Object src, Object dst, Dictionary<object, object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool all = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                    if (all || Serialized(f)) f.SetValue(dst, CloneValue(f.GetValue(src), map));
            }
        }

        // As Unity's serializer does for a new component: unset serialized fields get empty arrays, lists, strings and events
        internal static void InitSerialized(Object c)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.DeclaringType != t || !Serialized(f) || f.GetValue(c) != null) continue;
                    var ft = f.FieldType;
                    if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft == typeof(string)) f.SetValue(c, "");
                    else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) return false;
            if (!f.IsPublic && !f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField")) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            for (var b = t; b != null; b = b.BaseType) if (b.Namespace == "UnityEngine.Events") return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsGenericType) return false;
            // Here any value type counts as serializable. Unity serializes a custom struct only
            // when it is marked [Serializable].
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object || v is string || v is MemberInfo || v.GetType().IsValueType) return v;
            if (v is Delegate d) return CloneDelegate(d, map);
            if (v is Array a)
            {
                var r = (Array)a.Clone();
                map[v] = r;
                if (!a.GetType().GetElementType().IsPrimitive)
                    for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map), i);
                return r;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(type);
                map[v] = r;
                foreach (var e in (IList)v)
                {
                    var c = CloneValue(e, map);
                    if (c != null || e == null) r.Add(c);
                }
                return r;
            }
            var copy = s_memberwise.Invoke(v, null);
            map[v] = copy;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.FieldType.IsPrimitive) f.SetValue(copy, CloneValue(f.GetValue(v), map));
            return copy;
        }

        static Delegate CloneDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var x in d.GetInvocationList())
            {
                if (x.Target == null) r = Delegate.Combine(r, x);
                else if (x.Target is Object o)
                    r = Delegate.Combine(r, Delegate.CreateDelegate(d.GetType(), map.TryGetValue(o, out var m) ? m : o, x.Method));
                else if (IsLambda(x.Target)) r = Delegate.Combine(r, Delegate.CreateDelegate(d.GetType(), CloneLambda(x.Target, map), x.Method));
            }
            return r;
        }

        // A lambda's captured variables (an inspector call with a static argument): copied, their Objects remapped.
        static bool IsLambda(object v) => v.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false);
        static object CloneLambda(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (!IsLambda(v)) return v;
            var copy = s_memberwise.Invoke(v, null);
            map[v] = copy;
            foreach (var f in v.GetType().GetFields(Fields)) f.SetValue(copy, CloneLambda(f.GetValue(v), map));
            return copy;
        }
    }
}
