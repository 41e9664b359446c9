// Part of the stand-in for the Unity engine: the UI widgets (UnityEngine.UI) and UnityEvent. Nothing is
// drawn; each widget holds the values the game sets and reads.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>The Image drawn for it: the one on its own object, as a scene's widget carries.</summary>
        public Image image => GetComponent<Image>();
    }

    [RequireComponent(typeof(Image))]
    public class Button : Selectable
    {
        UnityEvent click;
        /// <summary>What a press runs (a press is <c>onClick.Invoke()</c>).</summary>
        public UnityEvent onClick => click ??= new UnityEvent();
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        /// <summary>Would raise the phone's keyboard; there is none here.</summary>
        public void ActivateInputField() { }
    }

    public class Slider : Selectable
    {
        float v;
        RectTransform fill;
        /// <summary>Clamped to the default range 0..1.</summary>
        public float value { get => v; set => v = Mathf.Clamp(value, 0f, 1f); }
        /// <summary>The bar that shows the value: a child "Fill" holding an Image, as the scene's slider has.</summary>
        public RectTransform fillRect
        {
            get
            {
                if (fill == null)
                {
                    GameObject go = new GameObject("Fill");
                    fill = go.AddComponent<RectTransform>();
                    go.AddComponent<Image>();
                    fill.SetParent(transform);
                }
                return fill;
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}
