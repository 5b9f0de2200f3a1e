/*
 * Wraps a Unity UI Button used as an ON/OFF filter toggle. CreateOrAttach either reuses a
 * same-named child button or clones a template, strips the clone down to its text children and
 * pins it with explicit anchors outside any layout group. SetState then appends the state to the
 * label and swaps colors, caching the last text and flag so repeated calls touch the UI only when
 * something changes. Each public method returns early once the underlying button has been
 * destroyed.
 */
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementHelper.UI;

/// <summary>
/// Small toggle button surfaced by crafting/building filter patches. Clones a
/// template button and wires state-aware text ("Label [ON] / [OFF]") plus a
/// bright visual state when active, so players can tell at a glance whether
/// the achievement filter is enabled.
/// </summary>
internal sealed class FilterToggleButton
{
    private static readonly Color ActiveTextColor = new(1f, 0.92f, 0.55f, 1f);
    private static readonly Color FallbackVanillaTextColor = new(1f, 0.72f, 0.25f, 1f);
    private static readonly Color ActiveButtonColor = new(1f, 0.78f, 0.32f, 1f);
    private static readonly Color ActiveButtonHoverColor = new(1f, 0.86f, 0.46f, 1f);

    /// <summary>
    /// The wrapper of each button, so a reused button keeps the default look snapshotted when it
    /// was first wrapped, not the active look an earlier SetState left on it.
    /// </summary>
    private static readonly ConditionalWeakTable<Button, FilterToggleButton> Wrappers = new();

    private readonly Button _button;
    private readonly TMP_Text _label;
    /// <summary>
    /// These are snapshots of the button's look taken when the wrapper is constructed.
    /// ApplyVisualState(false) restores exactly these values.
    /// </summary>
    private readonly ColorBlock _defaultColors;
    private readonly Color _defaultGraphicColor;
    private readonly Color _defaultTextColor;
    private string _lastText;
    /// <summary>
    /// Starts as null, so the first SetState always applies colors, even when active is false.
    /// </summary>
    private bool? _lastActive;

    private FilterToggleButton(Button button)
    {
        _button = button;
        _label = button.GetComponentInChildren<TMP_Text>(true);
        _defaultColors = button.colors;
        _defaultGraphicColor = button.targetGraphic != null ? button.targetGraphic.color : Color.white;
        _defaultTextColor = _label != null ? _label.color : FallbackVanillaTextColor;
    }

    /// <summary>
    /// Unity's overloaded == makes a destroyed Button compare equal to null, so this becomes false
    /// once the GameObject is destroyed.
    /// </summary>
    public bool IsAlive => _button != null;

    public static FilterToggleButton CreateOrAttach(Transform parent, string name, Button template, Vector2 anchor, Vector2 pivot, Vector2 anchoredPosition, Vector2 size, Action onClick, float fontSize = 15f)
    {
        // Reusing a child with the same name keeps repeated calls from stacking duplicate buttons.
        // On that path only the click handler is rewired, and layout, size and label settings are
        // left as they were.
        var existing = parent.Find(name);
        if (existing != null)
        {
            var existingButton = existing.GetComponent<Button>();
            if (existingButton != null)
            {
                WireClick(existingButton, onClick);
                return Wrappers.GetValue(existingButton, b => new FilterToggleButton(b));
            }
        }

        // With no reusable child and no template, the method returns null, so callers must handle
        // a null wrapper.
        if (template == null) return null;

        var go = UnityEngine.Object.Instantiate(template.gameObject, parent);
        go.name = name;
        go.SetActive(true);
        go.transform.SetAsLastSibling();

        // Iterates backwards because DestroyImmediate removes each child at once, shifting the
        // later indices. Only children that carry a TMP_Text survive, so the clone keeps just its
        // text.
        for (int i = go.transform.childCount - 1; i >= 0; i--)
        {
            var child = go.transform.GetChild(i);
            if (child.GetComponent<TMP_Text>() == null)
                UnityEngine.Object.DestroyImmediate(child.gameObject);
        }

        // ignoreLayout stops a parent layout group from repositioning the button, so the anchors
        // and position set below take effect.
        var layoutElement = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;

        if (go.transform is RectTransform rt)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = anchoredPosition;
        }

        var button = go.GetComponent<Button>();
        // Forced on so the clone is clickable regardless of the template's interactable state.
        button.interactable = true;
        WireClick(button, onClick);

        var label = go.GetComponentInChildren<TMP_Text>(true);
        if (label != null)
        {
            // The label is stretched over the whole button with 6-pixel side and 2-pixel top and
            // bottom insets.
            if (label.transform is RectTransform lrt)
            {
                lrt.anchorMin = Vector2.zero;
                lrt.anchorMax = Vector2.one;
                lrt.offsetMin = new Vector2(6f, 2f);
                lrt.offsetMax = new Vector2(-6f, -2f);
            }

            // With auto-sizing off and no wrapping, the given font size stays fixed, and long text
            // spills past the button edges instead of shrinking or wrapping.
            label.enableAutoSizing = false;
            label.fontSize = fontSize;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Overflow;
        }

        return Wrappers.GetValue(button, b => new FilterToggleButton(b));
    }

    /// <summary>Replaces the click handler.</summary>
    public void SetOnClick(Action onClick)
    {
        if (_button != null) WireClick(_button, onClick);
    }

    /// <summary>Positions and sizes the button.</summary>
    public void SetLayout(Vector2 anchoredPosition, Vector2 size)
    {
        if (_button == null) return;
        if (_button.transform is RectTransform rt)
        {
            rt.anchoredPosition = anchoredPosition;
            rt.sizeDelta = size;
        }
    }

    public void SetVisible(bool visible)
    {
        if (_button == null) return;
        if (_button.gameObject.activeSelf != visible) _button.gameObject.SetActive(visible);
        // Showing the button moves it to the last sibling, so it draws above the other children of
        // its parent.
        if (visible) _button.transform.SetAsLastSibling();
    }

    public void SetState(string baseText, bool active)
    {
        if (_button == null) return;

        // For example, SetState("Not Built (3)", true) produces "Not Built (3) [ON]". A changed
        // count changes the text, and only then is the label rewritten.
        var text = baseText + " [" + (active ? "ON" : "OFF") + "]";
        if (_lastText != text)
        {
            _lastText = text;
            if (_label != null) _label.text = text;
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
            _label.color = active ? ActiveTextColor : _defaultTextColor;

        if (active)
        {
            var colors = _defaultColors;
            colors.normalColor = ActiveButtonColor;
            colors.highlightedColor = ActiveButtonHoverColor;
            colors.selectedColor = ActiveButtonColor;
            _button.colors = colors;

            // With ColorTint, the ColorBlock above already tints the graphic. For any other
            // transition the graphic's color is set directly so the active look still shows.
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
        // Assigning a new event drops every earlier listener, including persistent ones copied
        // from the template, so a click runs only the latest onClick.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => onClick());
    }
}
