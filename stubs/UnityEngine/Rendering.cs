// Part of the stand-in for the Unity engine: textures, sprites, materials, renderers and the animator.
// Nothing is drawn; each holds the values the game sets and reads.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A readable texture: its pixels are kept in memory, row by row from the bottom.</summary>
    public class Texture2D : Object
    {
        Color[] pixels;
        public int width { get; }
        public int height { get; }
        internal Texture2D() { }   // blank placeholder: no pixels
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Color GetPixel(int x, int y) =>
            pixels == null || x < 0 || y < 0 || x >= width || y >= height ? default : pixels[y * width + x];
        /// <summary>Sets all pixels, row by row from the bottom (how the start builds the grass layout).</summary>
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; }
        /// <summary>Blank art: one grass tile (64 x 64 world units), pivot at the centre.</summary>
        internal Sprite() : this(new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 1f) { }
        Sprite(Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            bounds = new Bounds(new Vector3(size.x * (0.5f - pivot.x), size.y * (0.5f - pivot.y), 0), size);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite(rect, pivot, pixelsPerUnit);
    }

    public class Material : Object
    {
        // Replaced, never changed in place, so copies (Instantiate, a renderer's own instance) stay apart.
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer owner;
        public Color color { get; set; } = Color.white;
        public void SetColor(string name, Color value)
        {
            if (name == "_Color") color = value;
            else colors = new Dictionary<string, Color>(colors) { [name] = value };
        }
        public Color GetColor(string name) => name == "_Color" ? color : colors.TryGetValue(name, out Color c) ? c : default;
        internal Material CopyFor(Renderer r) { var m = (Material)ShallowCopy(); m.owner = r; return m; }
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>This renderer's own material: first use (also on a copy made by Instantiate) makes its own instance, as Unity does.</summary>
        public Material material
        {
            get { if (_material == null || _material.owner != this) _material = (_material ?? new Material { name = "Default" }).CopyFor(this); return _material; }
            set { _material = value; if (value != null) value.owner = this; }
        }
        /// <summary>The world box of what it draws: its sprite's box placed and scaled by the transform, else a point at its position.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = this is SpriteRenderer sr && sr.sprite != null ? sr.sprite.bounds : new Bounds();
                Vector3 s = transform.lossyScale;
                Vector3 c = local.center, e = local.extents;
                return new Bounds(transform.position + new Vector3(c.x * s.x, c.y * s.y, c.z * s.z),
                    new Vector3(System.Math.Abs(e.x * s.x), System.Math.Abs(e.y * s.y), System.Math.Abs(e.z * s.z)) * 2f);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class RuntimeAnimatorController : Object { }

    /// <summary>Plays nothing; keeps the parameters the game sets so they can be read back.</summary>
    public class Animator : Behaviour
    {
        // A list, not a dictionary, so Instantiate's field copy gives the copy its own values.
        readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        void Set(string name, object value)
        {
            int i = parameters.FindIndex(p => p.Key == name);
            if (i >= 0) parameters.RemoveAt(i);
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }
        object Get(string name) => parameters.Find(p => p.Key == name).Value;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) => Set(name, value);
        public void SetInteger(string name, int value) => Set(name, value);
        /// <summary>A trigger stays set: no state machine runs here to consume it.</summary>
        public void SetTrigger(string name) => Set(name, true);
        public bool GetBool(string name) => Get(name) is bool b && b;
        public int GetInteger(string name) => Get(name) is int i ? i : 0;
    }
}
