/*
 * Appends the 'Not … for achievement' lines to an item's tooltip. Each line has its own setting in
 * section "4 - Item Tooltips" and shows only while that setting and ModEnabled are on.
 */
using System.Collections.Generic;
using AchievementHelper.Services;
using HarmonyLib;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(ItemDrop.ItemData))]
    internal static class ItemTooltipPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch("GetTooltip")]
        private static void GetTooltip_Postfix(ItemDrop.ItemData __instance, ref string __result)
        {
            // The null checks mean an item without shared data, or with an empty name, leaves the
            // tooltip untouched.
            string name = __instance?.m_shared?.m_name;
            if (!Plugin.ModEnabled.Value || string.IsNullOrEmpty(name)) return;

            // Lines are collected first, then appended in this order. With none, __result stays as
            // the game built it.
            var lines = new List<string>();
            if (Plugin.ShowNotCraftedTooltip.Value && AchievementService.IsItemCraftTarget(name) &&
                !AchievementService.HasCraftedItem(name))
                lines.Add("Not crafted for achievement");
            // Cooked dishes are tracked through HasCraftedItem, the same record used for crafting.
            if (Plugin.ShowNotCookedTooltip.Value && AchievementService.IsFoodCookTarget(name) &&
                !AchievementService.HasCraftedItem(name))
                lines.Add("Not cooked for achievement");
            if (Plugin.ShowNotEatenTooltip.Value && AchievementService.IsFoodEatenTarget(name) &&
                !AchievementService.HasEatenFood(name))
                lines.Add("Not eaten for achievement");

            // A raw item speaks for the dish it cooks into.
            if (AchievementService.TryGetCookedVariant(name, out string cooked))
            {
                // These checks use the cooked dish's name, not the raw item's. A raw item that is
                // itself a cook target can therefore get both "Not cooked" lines.
                if (Plugin.ShowRawRoastedCookedTooltip.Value && AchievementService.IsFoodCookTarget(cooked) &&
                    !AchievementService.HasCraftedItem(cooked))
                    lines.Add("Not cooked for achievement");
                if (Plugin.ShowRawRoastedEatenTooltip.Value && AchievementService.IsFoodEatenTarget(cooked) &&
                    !AchievementService.HasEatenFood(cooked))
                    lines.Add("Cooked variant not eaten for achievement");
            }

            // Trophies and fish are checked against their own records, collected and caught.
            if (Plugin.ShowMissingTrophyTooltip.Value && AchievementService.IsTrophyTarget(name) &&
                !AchievementService.HasPickedUpTrophy(name))
                lines.Add("Not collected for achievement");
            if (Plugin.ShowUncaughtFishTooltip.Value && AchievementService.IsFishTarget(name) &&
                !AchievementService.HasCaughtFish(name))
                lines.Add("Not caught for achievement");

            // Each line starts on a new line of the tooltip and is wrapped in a rich-text colour
            // tag.
            foreach (string line in lines)
                __result += "\n<color=#FFD166>" + line + "</color>";
        }
    }
}
