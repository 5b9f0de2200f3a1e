using AchievementHelper.Services;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(Achievement))]
    internal static class AchievementCheckUnlockedPatch
    {
        // Run BEFORE the game's CheckUnlocked. With global progress we decide the
        // result ourselves and skip the original (return false); otherwise we fall
        // through to the original (return true) so vanilla logic still applies.
        //
        // When our evaluator says yes we also set m_unlocked on the achievement.
        [HarmonyPrefix]
        [HarmonyPatch("CheckUnlocked")]
        private static bool CheckUnlocked_Prefix(Achievement __instance, ref bool __result)
        {
            // The mod must be on and the scope Global; if either is off, vanilla handles the
            // achievement.
            if (!Plugin.ModEnabled.Value || Plugin.ProgressScopeConfig.Value != ProgressScope.Global)
            {
                return true; // run vanilla CheckUnlocked unchanged
            }

            // Already unlocked on this character -> mirror vanilla and return true.
            if (__instance.m_unlocked)
            {
                __result = true;
                return false;
            }

            // Reached only for achievements not yet unlocked.
            bool unlocked = AchievementService.EvaluateAchievementUnlocked(__instance);
            if (unlocked)
            {
                // Once set, later calls return through the early branch above; a false result
                // never clears the flag.
                __instance.m_unlocked = true;
            }

            __result = unlocked;
            return false; // skip vanilla CheckUnlocked
        }
    }
}
