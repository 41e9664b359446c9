// Stand-in for the Unity engine: Input and Touch as a phone gives them, Screen, Camera, the 2D colliders and
// Physics2D, the EventSystem's pointer-over-UI answer, and the SceneManagement namespace.
//
// Pointer-over-UI rule: the pointer is over a UI object when some GameObject that is active in the scene carries a
// RectTransform whose screen rect holds the point (the rect is sizeDelta x scale, placed by pivot on the transform's
// position read as screen pixels) and an enabled Graphic (Image, Text). A new RectTransform has size zero, so no UI
// blocks the pointer until the start gives a panel a size.
//
// Taps on the world: the topmost collider under a point is the one nearest the camera (lowest world z); among equals
// the one added last.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public TouchPhase phase;
    }

    /// <summary>Set by EngineHost.PointerDown/Move/Up (one finger, which is also the mouse) or SetTouches.
    /// A touch shows Began/Moved/Ended for the next Step; after it Began/Moved turn Stationary and Ended ones go.</summary>
    public static class Input
    {
        static Touch[] current = new Touch[0];
        static GameObject pressed;
        static bool held;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => current.Length;
        public static Touch[] touches => (Touch[])current.Clone();
        public static Touch GetTouch(int index) => current[index];

        internal static void Down(Vector3 p)
        {
            mousePosition = p; held = true;
            current = new[] { new Touch { position = p, phase = TouchPhase.Began, deltaTime = Time.deltaTime } };
            pressed = Physics2D.Under(p).FirstOrDefault()?.gameObject;
            Send(pressed, "OnMouseDown");
        }
        internal static void Move(Vector3 p)
        {
            Vector2 d = new Vector2(p.x - mousePosition.x, p.y - mousePosition.y);
            mousePosition = p;
            if (!held || current.Length == 0) return;
            Touch t = current[0];
            t.deltaPosition += d; t.position = p; t.deltaTime = Time.deltaTime;
            if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
            current = new[] { t };
        }
        internal static void Up(Vector3 p)
        {
            Move(p);
            if (current.Length > 0) { Touch t = current[0]; t.phase = TouchPhase.Ended; current = new[] { t }; }
            held = false;
            GameObject g = pressed; pressed = null;
            Send(g, "OnMouseUp");
        }
        internal static void Set(Touch[] touches)
        {
            current = (Touch[])touches.Clone();
            if (current.Length > 0) mousePosition = current[0].position;
        }
        /// <summary>While the finger is held, the object it went down on gets OnMouseDrag every frame, as in Unity.</summary>
        internal static void SendDrag() { if (held) Send(pressed, "OnMouseDrag"); }
        static void Send(GameObject g, string message)
        {
            if (g == null || !g.Live) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && mb.awoken && !mb.destroyed) EngineHost.Call(mb, message);
        }
        internal static void EndFrame()
        {
            current = current.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }
        internal static void Reset() { current = new Touch[0]; pressed = null; held = false; mousePosition = Vector3.zero; }
    }

    /// <summary>A fixed phone screen in landscape.</summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    /// <summary>An orthographic camera looking down +z, with no rotation.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        public Camera() { cameras.Add(this); }
        /// <summary>The first enabled camera in the scene tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                var live = cameras.Where(c => c.enabled && c.go != null && c.go.Live);
                return live.FirstOrDefault(c => c.go.tag == "MainCamera") ?? live.FirstOrDefault();
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane => 0.3f;
        float Unit => 2f * orthographicSize / Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * Unit, c.y + (p.y - Screen.height / 2f) * Unit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / Unit + Screen.width / 2f, (w.y - c.y) / Unit + Screen.height / 2f, w.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), new Vector3(0f, 0f, 1f));
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        public Collider2D() { all.Add(this); }
        public Vector2 offset { get; set; }
        internal virtual bool Holds(Vector2 world) => false;
    }

    /// <summary>A box of size around offset in the object's own space (so it turns and scales with the transform).
    /// Added to an object with a sprite, it fits the sprite, as Unity does.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        internal void Fit()
        {
            Sprite s = go.GetComponent<SpriteRenderer>()?.sprite;
            if (s != null) { size = new Vector2(s.bounds.size.x, s.bounds.size.y); offset = new Vector2(s.bounds.center.x, s.bounds.center.y); }
        }
        /// <summary>The world box around the turned, scaled box.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = default;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3(offset.x + size.x * (i % 2 - 0.5f), offset.y + size.y * (i / 2 - 0.5f), 0f));
                    if (i == 0) b = new Bounds(p, Vector3.zero); else b.Encapsulate(new Bounds(p, Vector3.zero));
                }
                return b;
            }
        }
        internal override bool Holds(Vector2 world)
        {
            Vector3 l = transform.InverseTransformPoint(new Vector3(world.x, world.y, transform.position.z));
            return Math.Abs(l.x - offset.x) <= size.x / 2f && Math.Abs(l.y - offset.y) <= size.y / 2f;
        }
    }

    public class Collision2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics2D
    {
        /// <summary>Every enabled collider in the scene under the ray's point, topmost first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray) =>
            At(new Vector2(ray.origin.x, ray.origin.y)).Select(c => new RaycastHit2D { collider = c }).ToArray();

        internal static IEnumerable<Collider2D> Under(Vector3 screenPos)
        {
            Camera cam = Camera.main;
            if (cam == null) return Enumerable.Empty<Collider2D>();
            Vector3 w = cam.ScreenToWorldPoint(screenPos);
            return At(new Vector2(w.x, w.y));
        }

        static IEnumerable<Collider2D> At(Vector2 p)
        {
            Collider2D.all.RemoveAll(c => c.destroyed);
            return Collider2D.all.Select((c, i) => (c, i)).Where(x => x.c.enabled && x.c.go != null && x.c.go.Live && x.c.Holds(p))
                .OrderBy(x => x.c.transform.position.z).ThenByDescending(x => x.i).Select(x => x.c).ToArray();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The scene's event system (current: the one enabled last); see the pointer-over-UI rule at the top of this file.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
        public bool IsPointerOverGameObject() => UIAt(new Vector2(Input.mousePosition.x, Input.mousePosition.y)).Any();
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) =>
            raycastResults.AddRange(UIAt(eventData.position).Select(g => new RaycastResult { gameObject = g }));

        static IEnumerable<GameObject> UIAt(Vector2 p) =>
            EngineHost.all.Where(g => g.Live && g.transform is RectTransform r && r.HoldsScreenPoint(p)
                && g.components.Any(c => c is UI.Graphic gr && gr.enabled && !gr.destroyed)).ToArray();
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Only one scene is ever loaded here: nothing of this is called.</summary>
    public static class SceneManager { }
}
