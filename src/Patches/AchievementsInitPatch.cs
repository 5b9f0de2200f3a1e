/*
 * Hooks the game's Achievements.Initialize with a Harmony postfix, so that
 * AchievementService.OnAchievementsInitialized runs once the game's achievement setup has
 * finished.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Splatform;
using UnityEngine;
using AchievementHelper.Services;
using AchievementHelper.UI;
using Steamworks;
using TMPro;
using UnityEngine.UI;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(Achievements))]
    internal static class AchievementsInitPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("Initialize")]
        private static void Initialize_Postfix() => AchievementService.OnAchievementsInitialized();
    }
}
