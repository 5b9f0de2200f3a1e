// Stand-in for the engine's UI module (UnityEngine.UI) and for TextMeshPro (TMPro): plain
// components holding the values the plug-in sets. Buttons invoke their listeners on click.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        /// <summary>
        /// Starts as a default struct here, so every color and the multiplier are zero, while
        /// Unity's Selectable starts from ColorBlock.defaultColorBlock.
        /// </summary>
        public ColorBlock colors;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click as the event system delivers it: only an active, interactable button reacts.
        public void Press()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity recalculates the layout of the given root and
        /// its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left, Center, Right, TopLeft, Top, TopRight, MidlineLeft, Midline }

    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public FontStyles fontStyle;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
