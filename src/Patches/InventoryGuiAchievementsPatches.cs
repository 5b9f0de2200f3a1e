/*
 * Draws the mod's part of the achievements tab each time the game rebuilds its list
 * (InventoryGui.UpdateAchievementsList): concealed or revealed names on the tiles, the completion
 * percentage on locked tiles, the 'Hide Completed' toggle that leaves unlocked achievements out,
 * and the 'Reveal All / Hide All' button that flips every spoiler at once.
 */
using AchievementHelper.Services;
using AchievementHelper.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace AchievementHelper.Patches
{
    /// <summary>
    /// Holds state that outlives each rebuild of the list: the two cached buttons and the Hide
    /// Completed flag. Every UpdateAchievementsList call reruns the postfix, which reapplies this
    /// state to the fresh tiles.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class InventoryGuiAchievementsPatches
    {
        /// <summary>
        /// The button names are passed to CreateOrAttach, so a button already under the panel with
        /// this name can be found again and attached to.
        /// </summary>
        private const string HideCompletedButtonName = "AchievementHelper_TabHideCompletedButton";
        private const string RevealAllButtonName = "AchievementHelper_RevealAllButton";
        /// <summary>
        /// Each tile is searched for a child with exactly this name, so a label made earlier on the
        /// same tile is reused rather than added twice.
        /// </summary>
        private const string PercentLabelName = "AchievementHelper_Percent";
        /// <summary>
        /// The button is recreated when this is null or IsAlive reports false, for example after
        /// its GameObject is destroyed.
        /// </summary>
        private static FilterToggleButton _hideCompletedButton;
        private static FilterToggleButton _revealAllButton;
        /// <summary>
        /// Static, so the filter survives redraws and closing the tab. Only the button's click,
        /// ResetHideCompletedFilter, or turning ShowHideCompletedFilter off changes it.
        /// </summary>
        private static bool _hideCompletedActive;

        internal static void ResetHideCompletedFilter() => _hideCompletedActive = false;

        [HarmonyPostfix]
        [HarmonyPatch("UpdateAchievementsList")]
        private static void UpdateAchievementsList_Postfix(InventoryGui __instance)
        {
            bool enabled = Plugin.ModEnabled.Value;
            // Turning the setting off also clears the flag, so completed tiles are not left hidden
            // with no button to bring them back.
            if (!Plugin.ShowHideCompletedFilter.Value) _hideCompletedActive = false;

            foreach (AchievementListElement tile in __instance.m_achievementListElements)
            {
                Achievement achievement = tile.m_achievement;
                // An earlier label is hidden first. Any tile that skips the percentage below (mod
                // off, unlocked, concealed or Simple mode) then shows none.
                Transform percentT = tile.transform.Find(PercentLabelName);
                if (percentT != null) percentT.gameObject.SetActive(false);
                // With the mod off, the tile keeps the text and visibility the game gave it.
                if (!enabled) continue;

                // Only an unlocked tile is hidden, and only while the filter is on. A locked tile
                // is reactivated on every pass.
                tile.gameObject.SetActive(!(_hideCompletedActive && achievement.m_unlocked));

                // Concealed tiles keep the game's hidden look; every other tile shows its name.
                bool concealed = AchievementService.IsConcealed(achievement);
                // Falls back to the raw m_name token when no Localization instance exists, rather
                // than failing.
                tile.m_name.text = concealed ? "???"
                    : Localization.instance != null ? Localization.instance.Localize(achievement.m_name) : achievement.m_name;

                if (!Plugin.ShowCompletionPercentages.Value || achievement.m_unlocked || concealed ||
                    AchievementService.GetDisplayMode(achievement) == AchievementDisplayMode.Simple) continue;

                // Reuses the label found above or builds a new one.
                TMP_Text percent = percentT != null ? percentT.GetComponent<TMP_Text>() : CreatePercentLabel(tile);
                // Rounded down, so 99.7 shows "99%". A locked tile never reads 100% before it
                // unlocks.
                percent.text = $"{Mathf.FloorToInt(AchievementService.GetCompletionPercentage(achievement))}%";
                percent.gameObject.SetActive(true);
            }

            // Runs after the loop, and also when the mod is off, so the buttons can be hidden in
            // that case.
            UpdateButtons(__instance, enabled);
        }

        private static TMP_Text CreatePercentLabel(AchievementListElement tile)
        {
            // Stretched over the whole tile with zero offsets, so the centred text sits in the
            // middle of the tile.
            GameObject go = new GameObject(PercentLabelName, typeof(RectTransform));
            go.transform.SetParent(tile.transform, false);
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.font = tile.m_name.font;
            text.fontSize = 18;
            text.fontStyle = FontStyles.Bold;
            text.alignment = TextAlignmentOptions.Center;
            // Lets clicks pass through the label to the tile beneath it.
            text.raycastTarget = false;
            return text;
        }

        private static void UpdateButtons(InventoryGui gui, bool enabled)
        {
            Transform parent = gui.m_achievementsPanel;
            // Hide Completed is pinned at the panel's bottom-left corner, 14 units in and 18 units
            // up. Reveal All mirrors it at the bottom-right.
            if (_hideCompletedButton == null || !_hideCompletedButton.IsAlive)
                _hideCompletedButton = FilterToggleButton.CreateOrAttach(parent, HideCompletedButtonName, gui.m_craftButton,
                    new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(14f, 18f), new Vector2(196f, 34f),
                    () =>
                    {
                        _hideCompletedActive = !_hideCompletedActive;
                        // Rebuilding the list reruns this postfix, which applies the new flag to
                        // the tiles and the button.
                        gui.UpdateAchievementsList();
                    }, 15f);
            if (_revealAllButton == null || !_revealAllButton.IsAlive)
                _revealAllButton = FilterToggleButton.CreateOrAttach(parent, RevealAllButtonName, gui.m_craftButton,
                    new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-14f, 18f), new Vector2(196f, 34f),
                    () =>
                    {
                        // Acts on the current master state: if everything is revealed it hides
                        // all, otherwise it reveals all.
                        if (Plugin.MasterRevealAll.Value) AchievementService.HideAllSpoilers();
                        else AchievementService.RevealAllSpoilers();
                        gui.UpdateAchievementsList();
                    }, 15f);

            bool showFilter = enabled && Plugin.ShowHideCompletedFilter.Value;
            _hideCompletedButton?.SetVisible(showFilter);
            // The label is set only while the button is shown. The second argument reflects
            // whether the filter is on.
            if (showFilter) _hideCompletedButton?.SetState("Hide Completed", _hideCompletedActive);

            _revealAllButton?.SetVisible(enabled);
            if (enabled)
                _revealAllButton?.SetState(Plugin.MasterRevealAll.Value ? "Hide All" : "Reveal All", Plugin.MasterRevealAll.Value);
        }
    }
}
