// Stand-in for the Unity engine (headless): UnityEngine.UI graphics, buttons, sliders, scroll rects and layout
// groups as data holders.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
        };
    }

    public class Selectable : UIBehaviour
    {
        private Graphic m_targetGraphic;
        private Image m_image;

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        // Unset, it is the Graphic on the same object (what the editor assigns when the component is added).
        public Graphic targetGraphic
        {
            get => m_targetGraphic != null ? m_targetGraphic : GetComponent<Graphic>();
            set => m_targetGraphic = value;
        }

        /// <summary>
        /// Setting image here leaves targetGraphic as it was, unlike Unity, where image is
        /// targetGraphic cast to Image and its setter sets targetGraphic.
        /// </summary>
        public Image image
        {
            get => m_image != null ? m_image : targetGraphic as Image;
            set => m_image = value;
        }
    }

    /// <summary>
    /// This Button has no OnPointerClick, so no click reaches onClick; Unity's Button handles
    /// pointer clicks and invokes onClick when it is active and interactable.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float m_value;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => m_value;
            set => m_value = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
