/*
 * Narrows the crafting panel's recipe list to recipes that AchievementService reports as still
 * missing, and marks those recipes in the list, as BuildingFilter.cs does for the build menu. The
 * UpdateRecipeList prefix counts the missing recipes of the open station and, while the filter is
 * on, hands the game a list with only those. Its postfix draws the toggle button and the badges.
 * A station with any food recipe is a cooking station: its label is 'Not Cooked (N)' and its
 * badges follow ShowNotCookedBadges; every other station uses 'Not Crafted (N)'.
 */
using System.Collections.Generic;
using AchievementHelper.UI;
using AchievementHelper.Services;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class InventoryGuiCraftingFilterPatches
    {
        private const string CraftFilterButtonName = "AchievementHelper_CraftingFilterButton";
        private static FilterToggleButton _filterButton;
        private static bool _filterActive;
        private static bool _isCookingStation;
        private static int _missingCount;

        /// <summary>Turns the filter off; the next redraw of the panel shows every recipe.</summary>
        internal static void ResetFilter() => _filterActive = false;

        /// <summary>Redraws the recipe list only while the inventory is open.</summary>
        internal static void RefreshCraftingPanelIfOpen()
        {
            if (InventoryGui.instance != null && InventoryGui.IsVisible())
                InventoryGui.instance.UpdateCraftingPanel();
        }

        private static bool FilterEnabled => Plugin.ModEnabled.Value &&
            (_isCookingStation ? Plugin.EnableNotCookedFilter.Value : Plugin.EnableNotCraftedFilter.Value);

        [HarmonyPrefix]
        [HarmonyPatch("UpdateRecipeList")]
        private static void UpdateRecipeList_Prefix(ref List<Recipe> recipes)
        {
            // Counting runs over the station's full list, so the label keeps the total while the
            // list itself is filtered.
            var missing = new List<Recipe>();
            bool cooking = false;
            foreach (Recipe recipe in recipes)
            {
                if (AchievementService.IsRecipeMissingForAchievement(recipe, out bool isFood)) missing.Add(recipe);
                cooking |= isFood;
            }

            _isCookingStation = cooking;
            _missingCount = missing.Count;
            if (_filterActive && FilterEnabled) recipes = missing;
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdateRecipeList")]
        private static void UpdateRecipeList_Postfix(InventoryGui __instance)
        {
            RefreshFilterButton(__instance);

            foreach (InventoryGui.RecipeDataPair pair in __instance.m_availableRecipes)
            {
                if (pair.InterfaceElement == null) continue;
                bool missing = AchievementService.IsRecipeMissingForAchievement(pair.Recipe, out bool isFood);
                bool show = Plugin.ModEnabled.Value && missing &&
                            (isFood ? Plugin.ShowNotCookedBadges.Value : Plugin.ShowNotCraftedBadges.Value);

                BuildUiPieceButtonPatches.SetBadge(pair.InterfaceElement.transform, show);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("Hide")]
        private static void Hide_Postfix()
        {
            if (Plugin.ResetCraftingFilterOnClose.Value) ResetFilter();
        }

        private static void RefreshFilterButton(InventoryGui gui)
        {
            // The button shows only at a station that has missing recipes to filter to.
            if (!FilterEnabled || _missingCount == 0 && !_filterActive)
            {
                _filterButton?.SetVisible(false);
                return;
            }

            if (_filterButton == null || !_filterButton.IsAlive)
            {
                _filterButton = FilterToggleButton.CreateOrAttach(
                    gui.m_recipeListRoot.parent, CraftFilterButtonName, gui.m_craftButton,
                    new Vector2(1f, 1f), new Vector2(1f, 0f),
                    new Vector2(0f, 4f), new Vector2(235f, 34f),
                    () =>
                    {
                        _filterActive = !_filterActive;
                        InventoryGui.instance.UpdateCraftingPanel();
                    }, 15f);
            }

            _filterButton.SetVisible(true);
            _filterButton.SetState($"{(_isCookingStation ? "Not Cooked" : "Not Crafted")} ({_missingCount})", _filterActive);
        }
    }
}
