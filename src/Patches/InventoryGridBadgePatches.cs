/*
 * Marks items in inventory grids (the player's and an open chest's) that AchievementService
 * reports as still missing: not yet crafted or cooked (a raw item: its dish), not eaten, a trophy not collected or a fish
 * not caught. The InventoryGrid.UpdateGui postfix puts the '!' badge of BuildingFilter.cs on each
 * such slot, in the corner that InventoryBadgeCorner holds, and hides it on every other slot.
 */
using AchievementHelper.Services;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(InventoryGrid))]
    internal static class InventoryGridBadgePatches
    {
        /// <summary>Redraws the open grids so a changed setting shows at once.</summary>
        internal static void RefreshOpenInventoryGrids()
        {
            if (InventoryGui.instance == null || !InventoryGui.IsVisible()) return;
            foreach (InventoryGrid grid in new[] { InventoryGui.instance.m_playerGrid, InventoryGui.instance.m_containerGrid })
            {
                if (grid != null && grid.gameObject.activeInHierarchy)
                    grid.UpdateGui(Player.m_localPlayer, null);
            }
        }

        /// <summary>True when any achievement still waits for this item in one of the five ways.</summary>
        internal static bool IsItemMissingForAchievement(string sharedName)
        {
            if (string.IsNullOrEmpty(sharedName)) return false;
            return (AchievementService.IsItemCraftTarget(sharedName) || AchievementService.IsFoodCookTarget(sharedName))
                       && !AchievementService.HasCraftedItem(sharedName)
                   || AchievementService.IsFoodEatenTarget(sharedName) && !AchievementService.HasEatenFood(sharedName)
                   || AchievementService.IsTrophyTarget(sharedName) && !AchievementService.HasPickedUpTrophy(sharedName)
                   || AchievementService.IsFishTarget(sharedName) && !AchievementService.HasCaughtFish(sharedName)
                   || AchievementService.TryGetCookedVariant(sharedName, out string cooked) &&
                      AchievementService.IsFoodCookTarget(cooked) && !AchievementService.HasCraftedItem(cooked);
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdateGui")]
        private static void UpdateGui_Postfix(InventoryGrid __instance)
        {
            bool showBadges = Plugin.ModEnabled.Value && Plugin.ShowInventoryItemBadges.Value;
            foreach (InventoryGrid.Element element in __instance.m_elements)
            {
                if (element?.m_go == null) continue;
                bool show = showBadges && IsItemMissingForAchievement(element.m_item?.m_shared?.m_name);

                Transform badgeT = BuildUiPieceButtonPatches.SetBadge(element.m_go.transform, show);
                if (badgeT != null) PlaceInCorner((RectTransform)badgeT, Plugin.InventoryBadgeCorner.Value);
            }
        }

        /// <summary>Pins the badge by the chosen corner, 2 units inside the slot's same corner.</summary>
        private static void PlaceInCorner(RectTransform badge, BadgeCorner corner)
        {
            float x = corner == BadgeCorner.TopLeft || corner == BadgeCorner.BottomLeft ? 0f : 1f;
            float y = corner == BadgeCorner.BottomLeft || corner == BadgeCorner.BottomRight ? 0f : 1f;
            badge.anchorMin = badge.anchorMax = badge.pivot = new Vector2(x, y);
            badge.anchoredPosition = new Vector2(x == 0f ? 2f : -2f, y == 0f ? 2f : -2f);
        }
    }
}
