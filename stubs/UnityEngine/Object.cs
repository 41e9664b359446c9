// Stand-in for the Unity engine: Object, Component, Behaviour, GameObject, Transform and RectTransform.
// The hierarchy and active state live here; the messages they trigger are run by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity's object model: every GameObject adds itself to EngineHost.all when built, and
    /// its components list always begins with its Transform. Transforms hold the parent and child
    /// links, and world position, rotation and scale are worked out up that chain. An object is
    /// live only when it is not destroyed, is active up to its root, and that root is not a prefab
    /// asset. SetActive, SetParent and Behaviour.enabled only record the change and tell
    /// EngineHost, which sends the resulting messages.
    /// </summary>
    public class Object
    {
        string _name;
        internal bool destroyed;
        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : _name ?? "";
            set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; }
        }
        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        /// <summary>As in Unity, a destroyed object compares equal to null and tests false.</summary>
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>Destroyed at the end of the frame (or t seconds of game time later).</summary>
        public static void Destroy(Object obj, float t = 0f) => EngineHost.Destroy(obj, t);
        /// <summary>Only one scene is ever loaded here, so nothing else is needed.</summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static Object Instantiate(Object original) => EngineHost.Instantiate(original);
        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Instantiate(original);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        /// <summary>Turning a MonoBehaviour on or off sends OnEnable/OnDisable while its object is active.</summary>
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb) EngineHost.EnabledChanged(mb); }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;     // a prefab made by EngineHost.CreatePrefab: not in the scene
        bool _activeSelf = true;
        /// <summary>Camera.main looks for "MainCamera".</summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, false) { }
        internal GameObject(string name, Transform parent, bool asset)
        {
            this.name = name; isAsset = asset;
            transform = new Transform { go = this };
            components.Add(transform);
            if (parent != null) { transform.parentT = parent; parent.children.Add(transform); }
            EngineHost.all.Add(this);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parentT == null || transform.parentT.go.activeInHierarchy);
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        internal GameObject Root { get { Transform t = transform; while (t.parentT != null) t = t.parentT; return t.go; } }
        /// <summary>In the scene and active: gets messages.</summary>
        internal bool Live => !destroyed && activeInHierarchy && !Root.isAsset;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = Live;
            _activeSelf = value;
            EngineHost.ActivityChanged(this, was);
        }
        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : ToRectTransform();
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type.Namespace == "UnityEngine.UI" && !(transform is RectTransform)) ToRectTransform();
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            EngineHost.Added(c);
            return c;
        }

        RectTransform ToRectTransform()
        {
            Transform old = transform;
            var r = new RectTransform { go = this, parentT = old.parentT, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            r.children.AddRange(old.children);
            foreach (Transform ch in r.children) ch.parentT = r;
            if (r.parentT != null) r.parentT.children[r.parentT.children.IndexOf(old)] = r;
            components[components.IndexOf(old)] = r;
            transform = r; old.destroyed = true;
            return r;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        /// <summary>Depth first, this object first; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                foreach (Component c in g.components) if (c is T t && !c.destroyed) list.Add(t);
                foreach (Transform ch in g.transform.children.ToArray()) Walk(ch.go);
            }
            Walk(this);
            return list.ToArray();
        }

        /// <summary>The first active object in the scene with this name ("a/b" names a path from a root).</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject g in EngineHost.all)
                    if (g.transform.parentT == null && g.name == parts[0] && g.Live)
                    { Transform t = g.transform.Find(parts[1]); if (t != null && t.go.activeInHierarchy) return t.go; }
                return null;
            }
            foreach (GameObject g in EngineHost.all) if (g.name == name && g.Live) return g;
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; } = Vector3.zero;
        internal Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool was = go.Live;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            EngineHost.ActivityChanged(go, was);
        }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : Mul(parentT.rotation, localRotation);
            set => localRotation = parentT == null ? value : Mul(Inv(parentT.rotation), value);
        }
        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                for (Transform t = parentT; t != null; t = t.parentT) s = new Vector3(s.x * t.localScale.x, s.y * t.localScale.y, s.z * t.localScale.z);
                return s;
            }
        }
        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = localScale;
            Vector3 q = localPosition + Rot(localRotation, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z));
            return parentT == null ? q : parentT.TransformPoint(q);
        }
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = Rot(Inv(localRotation), (parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }
        /// <summary>Moves along the object's own axes (Space.Self, as Unity's default).</summary>
        public void Translate(Vector3 translation) => position += Rot(rotation, translation);

        /// <summary>A direct child by name, or a path "a/b" of child names; inactive children included.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform ch in t.children) if (ch.go.name == part && !ch.destroyed) { next = ch; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        [Obsolete] public Transform FindChild(string n) => Find(n);

        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        static Quaternion Inv(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        static Vector3 Rot(Quaternion q, Vector3 v)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f) return v;
            Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inv(q));
            return new Vector3(r.x, r.y, r.z);
        }
    }

    /// <summary>A UI object's transform. Its rect is centred (by pivot) on its position, which for the screen-space
    /// canvas this stand-in assumes is in screen pixels; a new one has size zero.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        internal Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        internal bool HoldsScreenPoint(Vector2 p)
        {
            Vector3 c = position, s = lossyScale;
            float w = sizeDelta.x * Math.Abs(s.x), h = sizeDelta.y * Math.Abs(s.y);
            float x0 = c.x - pivot.x * w, y0 = c.y - pivot.y * h;
            return w > 0f && h > 0f && p.x >= x0 && p.x <= x0 + w && p.y >= y0 && p.y <= y0 + h;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        /// <summary>
        /// Unlike Unity, which also has a constructor taking three types, this stub has no such
        /// constructor, so m_Type2 is never set here and AddComponent adds at most two required
        /// components from each attribute.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}
