// Stand-in for Unity: uGUI (Graphic, Image, Text, Selectable, Button, Slider, CanvasScaler, GraphicRaycaster), Canvas, CanvasGroup, CanvasRenderer, Sprite.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// The host makes sprites with new Sprite { name = "..." }, as an imported asset would be.
    public class Sprite : Object
    {
    }

    /// Nothing is drawn: the values are kept for the scripts and tests to read.
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// Keeps the alpha a Graphic is drawn with; nothing is drawn.
    public class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public void SetAlpha(float value)
        {
            alpha = value;
        }

        public float GetAlpha()
        {
            return alpha;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum OriginHorizontal
        {
            Left,
            Right
        }

        private float fill = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    /// The legacy uGUI text.
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// A click is the host invoking this, as the EventSystem would on an interactable button.
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float min;
        private float max = 1f;
        private float current;
        private bool whole;
        private RectTransform fill;

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            get => whole;
            set
            {
                whole = value;
                Set(current);
            }
        }

        public float value
        {
            get => current;
            set => Set(value);
        }

        public float normalizedValue => Mathf.Approximately(min, max) ? 0f : Mathf.Clamp01((current - min) / (max - min));

        public RectTransform fillRect
        {
            get => fill;
            set
            {
                fill = value;
                UpdateVisuals();
            }
        }

        private void Set(float input)
        {
            current = Mathf.Clamp(input, min, max);
            if (whole)
            {
                current = (float)System.Math.Round(current);
            }

            UpdateVisuals();
        }

        /// As uGUI does: a Filled fill image shows the value by fillAmount, any other by the fill's right anchor.
        private void UpdateVisuals()
        {
            if (fill == null)
            {
                return;
            }

            Image fillImage = fill.GetComponent<Image>();
            bool filled = fillImage != null && fillImage.type == Image.Type.Filled;
            if (filled)
            {
                fillImage.fillAmount = normalizedValue;
            }

            fill.anchorMin = Vector2.zero;
            // The fill always grows to the right along x. Unity's Slider also honours its
            // direction, which can fill right to left or along y.
            fill.anchorMax = filled ? Vector2.one : new Vector2(normalizedValue, 1f);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
