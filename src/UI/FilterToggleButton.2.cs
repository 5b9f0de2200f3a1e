/*
 * Turns a UI Button into a two-state toggle. It either reattaches to a child of the parent with
 * the given name or clones a template button there, strips the clone down to its text and places
 * it outside the parent's layout. A per-button wrapper remembers the button's original colors, so
 * SetState can switch between a highlighted active look and the original look. It also skips work
 * when the text or state has not changed. Click handlers are replaced on every attach, so a button
 * never fires handlers left over from an earlier attach.
 */
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementHelper.UI;

internal sealed class FilterToggleButton
{
    private static readonly Color ActiveTextColor = new(1f, 0.88f, 0.42f, 1f);
    private static readonly Color InactiveTextColor = new(0.9f, 0.9f, 0.9f, 1f);
    private static readonly Color ActiveButtonColor = new(1f, 0.78f, 0.32f, 1f);
    private static readonly Color ActiveButtonHoverColor = new(1f, 0.86f, 0.46f, 1f);

    /// <summary>
    /// The wrapper of each button, so a reused button keeps the default look snapshotted when it
    /// was first wrapped, not the active look an earlier SetState left on it.
    /// </summary>
    private static readonly ConditionalWeakTable<Button, FilterToggleButton> Wrappers = new();

    /// <summary>
    /// The colors are captured once, when the button is first wrapped, and ApplyVisualState
    /// restores them when the toggle goes inactive. _lastText and _lastActive start null, so the
    /// first SetState always writes both.
    /// </summary>
    private readonly Button _button;
    private readonly TMP_Text? _label;
    private readonly ColorBlock _defaultColors;
    private readonly Color _defaultGraphicColor;
    private string? _lastText;
    private bool? _lastActive;

    private FilterToggleButton(Button button)
    {
        _button = button;
        _label = button.GetComponentInChildren<TMP_Text>(true);
        _defaultColors = button.colors;
        _defaultGraphicColor = button.targetGraphic != null ? button.targetGraphic.color : Color.white;
    }

    /// <summary>
    /// This becomes false once Unity has destroyed the button, because Unity's overloaded
    /// comparison treats destroyed objects as null.
    /// </summary>
    public bool IsAlive => _button != null;

    public static FilterToggleButton? CreateOrAttach(
        Transform parent,
        string name,
        Button? template,
        Vector2 anchor,
        Vector2 pivot,
        Vector2 anchoredPosition,
        Vector2 size,
        Action onClick)
    {
        // A child with this name but no Button is ignored, and a new clone with the same name is
        // added next to it.
        Transform? existing = parent.Find(name);
        if (existing != null)
        {
            Button? existingButton = existing.GetComponent<Button>();
            if (existingButton != null)
            {
                WireClick(existingButton, onClick);
                return Wrappers.GetValue(existingButton, b => new FilterToggleButton(b));
            }
        }

        if (template == null)
            return null;

        GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, parent);
        clone.name = name;
        clone.SetActive(true);
        clone.transform.SetAsLastSibling();

        // Iterates backwards because DestroyImmediate removes a child at once and shifts the later
        // indices. Only direct children that carry a TMP_Text themselves survive, so text nested
        // deeper under another child is removed along with that child.
        for (int i = clone.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = clone.transform.GetChild(i);
            if (child.GetComponent<TMP_Text>() == null)
                UnityEngine.Object.DestroyImmediate(child.gameObject);
        }

        LayoutElement? layout = clone.GetComponent<LayoutElement>();
        if (layout == null)
            layout = clone.AddComponent<LayoutElement>();
        // ignoreLayout stops a parent layout group from moving or resizing the button, so the
        // anchors set below decide where it sits.
        layout.ignoreLayout = true;

        if (clone.transform is RectTransform rt)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = anchoredPosition;
        }

        Button button = clone.GetComponent<Button>();
        button.interactable = true;
        WireClick(button, onClick);

        TMP_Text? label = clone.GetComponentInChildren<TMP_Text>(true);
        if (label != null)
        {
            if (label.transform is RectTransform labelRt)
            {
                labelRt.anchorMin = Vector2.zero;
                labelRt.anchorMax = Vector2.one;
                // The label stretches over the button with 6 px of horizontal and 2 px of vertical
                // padding. With wrapping off and overflow on, long text runs past the edges
                // instead of shrinking.
                labelRt.offsetMin = new Vector2(6f, 2f);
                labelRt.offsetMax = new Vector2(-6f, -2f);
            }

            label.enableAutoSizing = false;
            label.fontSize = 15f;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Overflow;
        }

        return Wrappers.GetValue(button, b => new FilterToggleButton(b));
    }

    public void SetVisible(bool visible)
    {
        if (_button == null)
            return;

        if (_button.gameObject.activeSelf != visible)
            _button.gameObject.SetActive(visible);

        // Moving the button to the last sibling draws it above its siblings each time it is shown.
        if (visible)
            _button.transform.SetAsLastSibling();
    }

    public void SetState(string text, bool active)
    {
        if (_button == null)
            return;

        if (_lastText != text)
        {
            _lastText = text;
            if (_label != null)
                _label.text = text;
        }

        if (_lastActive != active)
        {
            _lastActive = active;
            ApplyVisualState(active);
        }
    }

    private void ApplyVisualState(bool active)
    {
        if (_label != null)
            _label.color = active ? ActiveTextColor : InactiveTextColor;

        if (active)
        {
            // ColorBlock is a struct, so this edits a copy and _defaultColors keeps the original
            // look.
            var colors = _defaultColors;
            colors.normalColor = ActiveButtonColor;
            colors.highlightedColor = ActiveButtonHoverColor;
            colors.selectedColor = ActiveButtonColor;
            _button.colors = colors;

            // Without ColorTint the ColorBlock has no effect on the graphic, so the graphic's
            // color is set directly.
            if (_button.targetGraphic != null && _button.transition != Selectable.Transition.ColorTint)
                _button.targetGraphic.color = ActiveButtonColor;
        }
        else
        {
            _button.colors = _defaultColors;
            if (_button.targetGraphic != null && _button.transition != Selectable.Transition.ColorTint)
                _button.targetGraphic.color = _defaultGraphicColor;
        }
    }

    private static void WireClick(Button button, Action onClick)
    {
        // Assigning a new event drops every earlier listener, including any copied from the
        // template, so repeated attaches never stack handlers.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => onClick());
    }
}
