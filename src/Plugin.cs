/*
 * Registers the plugin with BepInEx, binds every user setting into numbered config sections, and
 * attaches change handlers so that open panels redraw or progress is recomputed when a setting
 * flips. Awake works in a fixed order. It stores the static Instance and Log first, then binds all
 * entries, then attaches the SettingChanged handlers, and applies the assembly's Harmony patches
 * last. Because the config fields are static, patch and service classes read them directly,
 * without a plugin reference. OnDestroy removes the patches under the same Harmony id that created
 * them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using AchievementHelper.Services;

namespace AchievementHelper
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// ModGuid also serves as the Harmony instance id in Awake, which ties UnpatchSelf in
        /// OnDestroy to the patches created here.
        /// </summary>
        public const string ModGuid = "com.lorledor.achievementhelper";
        public const string ModName = "AchievementHelper";
        public const string ModVersion = "1.1.0";

        /// <summary>
        /// Both fields stay null until Awake runs. They are static so that patches and services can
        /// log and reach the plugin without holding a reference to it.
        /// </summary>
        internal static ManualLogSource Log;
        internal static Plugin       Instance;

        // ── Config ──────────────────────────────────────────────────────────

        // General
        internal static ConfigEntry<bool> ModEnabled;

        // Progression
        internal static ConfigEntry<ProgressScope> ProgressScopeConfig;
        /// <summary>
        /// Only affects Global mode, going by its description. Changes to it, to
        /// ProgressScopeConfig and to SyncSteamUnlocks all trigger the same forced progress-scope
        /// refresh.
        /// </summary>
        internal static ConfigEntry<bool>          CountCheatedCharacters;
        internal static ConfigEntry<bool>          SyncSteamUnlocks;

        // UI – Achievements Tab
        internal static ConfigEntry<bool> OnlyHideSpoilerAchievements;
        /// <summary>
        /// Each achievements-tab setting is consumed by the patch classes. The handlers below only
        /// decide which open view must redraw when a value changes.
        /// </summary>
        internal static ConfigEntry<bool> ShowCompletionPercentages;
        internal static ConfigEntry<bool> GroupDetailsByBiome;
        internal static ConfigEntry<bool> ShowHideCompletedFilter;
        internal static ConfigEntry<bool> EnableWikiLinks;

        // Tooltips
        internal static ConfigEntry<bool> ShowNotCraftedTooltip;
        internal static ConfigEntry<bool> ShowNotCookedTooltip;
        internal static ConfigEntry<bool> ShowNotEatenTooltip;
        internal static ConfigEntry<bool> ShowRawRoastedCookedTooltip;
        internal static ConfigEntry<bool> ShowRawRoastedEatenTooltip;
        internal static ConfigEntry<bool> ShowMissingTrophyTooltip;
        internal static ConfigEntry<bool> ShowUncaughtFishTooltip;

        // Inventory / badge column
        internal static ConfigEntry<bool>         ShowInventoryItemBadges;
        /// <summary>
        /// Holds the BadgeCorner value chosen for the slot badge, TopLeft by default. Changing it
        /// redraws the open inventory grids.
        /// </summary>
        internal static ConfigEntry<BadgeCorner>  InventoryBadgeCorner;
        internal static ConfigEntry<bool>         ShowNotCraftedBadges;
        internal static ConfigEntry<bool>         ShowNotCookedBadges;
        internal static ConfigEntry<bool>         ShowUnbuiltPieceBadges;

        // Crafting tab
        internal static ConfigEntry<bool> EnableNotCraftedFilter;
        internal static ConfigEntry<bool> EnableNotCookedFilter;
        internal static ConfigEntry<bool> ResetCraftingFilterOnClose;

        // Building tab
        internal static ConfigEntry<bool> ShowUnbuiltPieceDescription;
        internal static ConfigEntry<bool> EnableNotBuiltFilter;
        internal static ConfigEntry<bool> ResetBuildFilterOnClose;

        // Enemy HUD
        internal static ConfigEntry<bool> ShowUndefeatedEnemyIcon;
        internal static ConfigEntry<bool> ShowMissingTrophyIcon;

        // Revealed achievement storage (written by code, hidden from config manager)
        internal static ConfigEntry<bool>   MasterRevealAll;
        /// <summary>
        /// Stores all revealed ids in one string, empty by default, so any list format lives in the
        /// code that reads and writes it.
        /// </summary>
        internal static ConfigEntry<string> RevealedAchievementIds;

        // ── Harmony ─────────────────────────────────────────────────────────

        private Harmony _harmony;

        // ── Lifecycle ───────────────────────────────────────────────────────

        private void Awake()
        {
            // Both are assigned before any binding, so code triggered later in Awake, including
            // the patching at the end, can already use Instance and Log.
            Instance = this;
            Log = Logger;

            // ── General ─────────────────────────────────────────────────────
            ModEnabled = Config.Bind("1 - General", "Enabled", true,
                "Enable or disable the entire mod.");

            // ── Progression ─────────────────────────────────────────────────
            ProgressScopeConfig = Config.Bind("2 - Progression", "Progress Mode", ProgressScope.Character,
                "Character: track progress for the current character only. " +
                "Global: aggregate progress across all characters in memory (read-only; never modifies save files).");
            // Defaults to false, so Global progress leaves out characters that have used cheats
            // unless the player opts in.
            CountCheatedCharacters = Config.Bind("2 - Progression", "Include Cheated Characters In Global Mode", false,
                "Include characters that have used cheats when calculating Global progress.");
            SyncSteamUnlocks = Config.Bind("2 - Progression", "Import Steam Unlocks", false,
                "Also show achievements already unlocked on your Steam account as completed, "
                + "even if the current character has not earned them yet. "
                + "When off, only in-game progress is used.");

            // ── Achievements Tab ─────────────────────────────────────────────
            OnlyHideSpoilerAchievements = Config.Bind("3 - Achievements Tab",
                "Reveal Non-Spoiler Achievements", true,
                "Show non-spoiler concealed achievements while keeping bosses and story secrets hidden. " +
                "When off, uses default game hiding for all concealed achievements.");
            ShowCompletionPercentages = Config.Bind("3 - Achievements Tab",
                "Show Progress Percentage", true,
                "Show completion percentage (%) centered on locked achievement tiles.");
            GroupDetailsByBiome = Config.Bind("3 - Achievements Tab",
                "Group Details By Biome", true,
                "Group supported achievement detail lists (such as enemies and craftable items) by biome progression.");
            ShowHideCompletedFilter = Config.Bind("3 - Achievements Tab",
                "Show Hide Completed Button", true,
                "Show the 'Hide Completed' toggle button on the achievements tab and in multi-entry achievement detail windows.");
            EnableWikiLinks = Config.Bind("3 - Achievements Tab",
                "Open Wiki On Checklist Click", true,
                "Click a revealed or completed entry in achievement checklists to open its Valheim Wiki page in your browser.");

            // ── Tooltips ─────────────────────────────────────────────────────
            ShowNotCraftedTooltip = Config.Bind("4 - Item Tooltips",
                "Show Not Crafted", true,
                "Show 'Not crafted for achievement' on craftable items.");
            ShowNotCookedTooltip = Config.Bind("4 - Item Tooltips",
                "Show Not Cooked", true,
                "Show 'Not cooked for achievement' on cookable dishes.");
            ShowNotEatenTooltip = Config.Bind("4 - Item Tooltips",
                "Show Not Eaten", true,
                "Show 'Not eaten for achievement' on edible food.");
            ShowRawRoastedCookedTooltip = Config.Bind("4 - Item Tooltips",
                "Show Raw Item Not Cooked", true,
                "Show 'Not cooked for achievement' on raw cookable items.");
            ShowRawRoastedEatenTooltip = Config.Bind("4 - Item Tooltips",
                "Show Raw Item Not Eaten", true,
                "Show 'Cooked variant not eaten for achievement' on raw cookable items.");
            ShowMissingTrophyTooltip = Config.Bind("4 - Item Tooltips",
                "Show Missing Trophy", true,
                "Show 'Not collected for achievement' on uncollected trophies. Achievement is counted when a trophy is added to your inventory.");
            ShowUncaughtFishTooltip = Config.Bind("4 - Item Tooltips",
                "Show Uncaught Fish", true,
                "Show 'Not caught for achievement' on uncaught fish. Achievement is counted only when caught with a fishing rod (not from chests or ground pickups).");

            // ── Inventory / Badge Column ─────────────────────────────────────
            ShowInventoryItemBadges = Config.Bind("5 - Badges", "Show Inventory Badge", true,
                new ConfigDescription(
                    "Show the corner '!' badge on items in your inventory and chests that are missing for achievements (crafting, cooking, eating, trophies, or fish).",
                    null,
                    new ConfigurationManagerAttributes { Order = 50 }));
            InventoryBadgeCorner = Config.Bind("5 - Badges", "Inventory Badge Position", BadgeCorner.TopLeft,
                new ConfigDescription(
                    "Corner of the inventory slot where the '!' badge is displayed.",
                    null,
                    new ConfigurationManagerAttributes { Order = 40 }));
            ShowNotCraftedBadges = Config.Bind("5 - Badges", "Show Crafting Recipe Badge", true,
                new ConfigDescription(
                    "Show the '!' badge on uncrafted achievement recipes at crafting stations.",
                    null,
                    new ConfigurationManagerAttributes { Order = 30 }));
            ShowNotCookedBadges = Config.Bind("5 - Badges", "Show Cooking Recipe Badge", true,
                new ConfigDescription(
                    "Show the '!' badge on uncooked achievement recipes at cooking stations.",
                    null,
                    new ConfigurationManagerAttributes { Order = 20 }));
            ShowUnbuiltPieceBadges = Config.Bind("5 - Badges", "Show Building Piece Badge", true,
                new ConfigDescription(
                    "Show the corner '!' badge on unbuilt achievement pieces in the build menu.",
                    null,
                    new ConfigurationManagerAttributes { Order = 10 }));

            // ── Crafting & Cooking ───────────────────────────────────────────
            EnableNotCraftedFilter = Config.Bind("6 - Crafting & Cooking", "Show Not Crafted Filter", true,
                "Show the 'Not Crafted (N)' toggle button at crafting stations.");
            EnableNotCookedFilter = Config.Bind("6 - Crafting & Cooking", "Show Not Cooked Filter", true,
                "Show the 'Not Cooked (N)' toggle button at cooking stations.");
            ResetCraftingFilterOnClose = Config.Bind("6 - Crafting & Cooking",
                "Reset Filter On Inventory Close", true,
                "Turn off the crafting/cooking filter automatically when closing the inventory.");

            // ── Building ─────────────────────────────────────────────────────
            ShowUnbuiltPieceDescription = Config.Bind("7 - Building", "Show Unbuilt Description", true,
                "Show 'Not built for achievement' under the selected piece description.");
            EnableNotBuiltFilter = Config.Bind("7 - Building", "Show Not Built Filter", true,
                "Show the 'Not Built (N)' toggle button in the build menu.");
            ResetBuildFilterOnClose = Config.Bind("7 - Building", "Reset Filter On Menu Close", false,
                "Turn off the Not Built filter every time the build menu closes. " +
                "When off, it stays active until you unequip the tool.");

            // ── Enemy HUD ────────────────────────────────────────────────────
            ShowUndefeatedEnemyIcon = Config.Bind("8 - Enemies", "Show Undefeated Icon", true,
                "Show crossed-swords icon next to the health bar of undefeated achievement enemies.");
            ShowMissingTrophyIcon = Config.Bind("8 - Enemies", "Show Missing Trophy Icon", true,
                "Show trophy cup icon next to the health bar of enemies whose trophy has not been collected.");

            // ── Hidden config entries (written by code, not editable) ────────
            var hideAttr = new ConfigurationManagerAttributes { Browsable = false };
            MasterRevealAll = Config.Bind("9 - Saved State", "Reveal All Active", false,
                new ConfigDescription("Managed automatically by the in-game 'Reveal All / Hide All' button.", null, hideAttr));
            RevealedAchievementIds = Config.Bind("9 - Saved State", "Revealed Achievement IDs", "",
                new ConfigDescription("Managed automatically by in-game 'Reveal / Hide' buttons and clicking '???' rows.", null, hideAttr));

            // ── React to setting changes ─────────────────────────────────────
            ModEnabled.SettingChanged += (_, _) =>
            {
                if (!ModEnabled.Value)
                {
                    Patches.InventoryGuiCraftingFilterPatches.ResetFilter();
                    Patches.BuildingFilterState.ResetFilterPreservingSelection();
                    Patches.InventoryGuiAchievementsPatches.ResetHideCompletedFilter();
                }

                // Every view the mod draws into is redrawn on both enable and disable.
                // RefreshOpenAchievementsPanel does nothing when the achievements panel is closed.
                RefreshOpenAchievementsPanel();
                Patches.AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
                Patches.InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
                Patches.InventoryGridBadgePatches.RefreshOpenInventoryGrids();
                Patches.BuildUiFilterPatches.RefreshOpenBuildUi();
            };
            // These three settings feed the progress computation, not just its display. Each one
            // therefore calls RefreshProgressScope with recheckUnlocks: true instead of only
            // redrawing a panel.
            ProgressScopeConfig.SettingChanged += (_, _) =>
            {
                AchievementService.RefreshProgressScope(recheckUnlocks: true);
            };
            CountCheatedCharacters.SettingChanged += (_, _) =>
            {
                AchievementService.RefreshProgressScope(recheckUnlocks: true);
            };
            SyncSteamUnlocks.SettingChanged += (_, _) =>
            {
                AchievementService.RefreshProgressScope(recheckUnlocks: true);
            };
            // The spoiler and percentage settings only change how list tiles render, so rebuilding
            // the open achievements list is enough.
            OnlyHideSpoilerAchievements.SettingChanged += (_, _) =>
            {
                RefreshOpenAchievementsPanel();
            };
            ShowCompletionPercentages.SettingChanged += (_, _) =>
            {
                RefreshOpenAchievementsPanel();
            };
            // Biome grouping and wiki links only affect the detail window, so only that view is
            // refreshed.
            GroupDetailsByBiome.SettingChanged += (_, _) =>
            {
                Patches.AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
            };
            // The hide-completed button appears both on the tab and in detail windows, so both
            // views are refreshed.
            ShowHideCompletedFilter.SettingChanged += (_, _) =>
            {
                RefreshOpenAchievementsPanel();
                Patches.AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
            };
            EnableWikiLinks.SettingChanged += (_, _) =>
            {
                Patches.AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
            };

            // Badge settings redraw only the view that shows each badge: inventory grids, the
            // crafting panel or the build UI.
            ShowInventoryItemBadges.SettingChanged += (_, _) =>
                Patches.InventoryGridBadgePatches.RefreshOpenInventoryGrids();
            InventoryBadgeCorner.SettingChanged += (_, _) =>
                Patches.InventoryGridBadgePatches.RefreshOpenInventoryGrids();
            ShowNotCraftedBadges.SettingChanged += (_, _) =>
                Patches.InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
            ShowNotCookedBadges.SettingChanged += (_, _) =>
                Patches.InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
            ShowUnbuiltPieceBadges.SettingChanged += (_, _) =>
                Patches.BuildUiFilterPatches.RefreshOpenBuildUi();

            // Switching a filter off clears its active state before the redraw, so the list does
            // not stay filtered after its toggle is disabled. The crafting and cooking toggles
            // both call the same ResetFilter.
            EnableNotCraftedFilter.SettingChanged += (_, _) =>
            {
                if (!EnableNotCraftedFilter.Value) Patches.InventoryGuiCraftingFilterPatches.ResetFilter();
                Patches.InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
            };
            EnableNotCookedFilter.SettingChanged += (_, _) =>
            {
                if (!EnableNotCookedFilter.Value) Patches.InventoryGuiCraftingFilterPatches.ResetFilter();
                Patches.InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
            };
            ShowUnbuiltPieceDescription.SettingChanged += (_, _) =>
                Patches.BuildUiFilterPatches.RefreshOpenBuildUi();
            EnableNotBuiltFilter.SettingChanged += (_, _) =>
            {
                // Like the ModEnabled handler, this clears the build filter through
                // ResetFilterPreservingSelection before redrawing the build UI.
                if (!EnableNotBuiltFilter.Value) Patches.BuildingFilterState.ResetFilterPreservingSelection();
                Patches.BuildUiFilterPatches.RefreshOpenBuildUi();
            };

            // Patching comes last, once every config entry is bound, so no patched method runs
            // before the static settings it reads are set. Only the Harmony attribute classes in
            // this assembly are applied, under ModGuid as their id.
            _harmony = Harmony.CreateAndPatchAll(System.Reflection.Assembly.GetExecutingAssembly(), ModGuid);
            Log.LogInfo($"{ModName} v{ModVersion} loaded.");
        }

        /// <summary>
        /// Rebuilds the achievements list only when InventoryGui exists and its achievements panel
        /// is active in the hierarchy, which requires the panel and all its parents to be active.
        /// In any other case, such as with the inventory closed, the call does nothing.
        /// </summary>
        private static void RefreshOpenAchievementsPanel()
        {
            if (InventoryGui.instance != null &&
                InventoryGui.instance.m_achievementsPanel != null &&
                InventoryGui.instance.m_achievementsPanel.gameObject.activeInHierarchy)
            {
                InventoryGui.instance.UpdateAchievementsList();
            }
        }

        /// <summary>
        /// The null-conditional covers an Awake that threw before _harmony was assigned, in which
        /// case there is nothing to unpatch.
        /// </summary>
        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        // ── ConfigurationManager attribute helpers ───────────────────────────
        private sealed class ConfigurationManagerAttributes
        {
            /// <summary>
            /// Both fields are nullable so an unset value stays null rather than 0 or false.
            /// Instances are passed only as ConfigDescription tags, and nothing in this file reads
            /// them back.
            /// </summary>
            public bool? Browsable;
            public int?  Order;
        }
    }
}
