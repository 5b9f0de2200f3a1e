/*
 * Registers the mod with BepInEx, binds every user setting to the config file and applies all
 * Harmony patches in this assembly when Unity calls Awake. The settings live in static ConfigEntry
 * fields that other classes read directly, so they are only usable after Awake has run. Each
 * setting's SettingChanged handler pushes the change straight to whatever UI is open. Progress
 * settings re-run the progress scope refresh, and display settings redraw the achievements panel,
 * details window, crafting panel, inventory grids or build menu. Turning a filter off also clears
 * its state before the redraw. OnDestroy removes the patches again.
 */
using System.Reflection;
using AchievementHelper.Services;
using AchievementHelper.Patches;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace AchievementHelper;

/// <summary>
/// The GUID doubles as the Harmony instance id, so UnpatchSelf in OnDestroy removes exactly the
/// patches that Awake applied.
/// </summary>
[BepInPlugin(ModGuid, ModName, ModVersion)]
public class Plugin : BaseUnityPlugin
{
    public const string ModGuid = "com.lorledor.achievementhelper";
    public const string ModName = "AchievementHelper";
    public const string ModVersion = "1.0.0";

    /// <summary>
    /// The shared logger and singleton are assigned at the very start of Awake. Other classes, such
    /// as IconLoader, write through Log, so they must not run before Awake.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static Plugin Instance = null!;

    /// <summary>
    /// Each handle starts as null! and is set in Awake, so reading Value before Awake throws a
    /// NullReferenceException. Value always returns the setting as it stands at the moment of the
    /// call.
    /// </summary>
    internal static ConfigEntry<bool> ModEnabled = null!;
    internal static ConfigEntry<ProgressScope> ProgressScopeConfig = null!;
    internal static ConfigEntry<bool> CountCheatedCharacters = null!;
    internal static ConfigEntry<bool> SyncSteamUnlocks = null!;
    internal static ConfigEntry<bool> OnlyHideSpoilerAchievements = null!;
    internal static ConfigEntry<bool> ShowCompletionPercentages = null!;
    internal static ConfigEntry<bool> GroupDetailsByBiome = null!;
    internal static ConfigEntry<bool> ShowHideCompletedFilter = null!;
    internal static ConfigEntry<bool> ShowNotCraftedTooltip = null!;
    internal static ConfigEntry<bool> ShowNotCookedTooltip = null!;
    internal static ConfigEntry<bool> ShowNotEatenTooltip = null!;
    internal static ConfigEntry<bool> ShowRawRoastedCookedTooltip = null!;
    internal static ConfigEntry<bool> ShowRawRoastedEatenTooltip = null!;
    internal static ConfigEntry<bool> ShowMissingTrophyTooltip = null!;
    internal static ConfigEntry<bool> ShowUncaughtFishTooltip = null!;
    internal static ConfigEntry<bool> ShowInventoryItemBadges = null!;
    internal static ConfigEntry<BadgeCorner> InventoryBadgeCorner = null!;
    internal static ConfigEntry<bool> ShowNotCraftedBadges = null!;
    internal static ConfigEntry<bool> ShowNotCookedBadges = null!;
    internal static ConfigEntry<bool> ShowUnbuiltPieceBadges = null!;
    internal static ConfigEntry<bool> EnableNotCraftedFilter = null!;
    internal static ConfigEntry<bool> EnableNotCookedFilter = null!;
    internal static ConfigEntry<bool> ResetCraftingFilterOnClose = null!;
    internal static ConfigEntry<bool> ShowUnbuiltPieceDescription = null!;
    internal static ConfigEntry<bool> EnableNotBuiltFilter = null!;
    internal static ConfigEntry<bool> ResetBuildFilterOnClose = null!;
    internal static ConfigEntry<bool> ShowUndefeatedEnemyIcon = null!;
    internal static ConfigEntry<bool> ShowMissingTrophyIcon = null!;
    /// <summary>
    /// These two entries are hidden from configuration managers below and have no SettingChanged
    /// handler, so a hand edit to them is not pushed to any open UI.
    /// </summary>
    internal static ConfigEntry<bool> MasterRevealAll = null!;
    internal static ConfigEntry<string> RevealedAchievementIds = null!;

    /// <summary>
    /// Kept so OnDestroy can unpatch. It stays null if Awake throws before it reaches patching.
    /// </summary>
    private Harmony? _harmony;

    /// <summary>
    /// Binds all settings first, then subscribes the change handlers, then patches, so no patched
    /// method can run against a still-null ConfigEntry field. Config.Bind takes the stored value
    /// when the key already exists in the file, so the defaults given here only apply to new
    /// entries.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Log = Logger;

        ModEnabled = Config.Bind(
            "1 - General",
            "Enabled",
            true,
            "Enable or disable the entire mod.");

        ProgressScopeConfig = Config.Bind(
            "2 - Progression",
            "Progress Mode",
            ProgressScope.Character,
            "Character: track progress for the current character only. Global: aggregate progress across all characters in memory (read-only; never modifies save files).");

        CountCheatedCharacters = Config.Bind(
            "2 - Progression",
            "Include Cheated Characters In Global Mode",
            false,
            "Include characters that have used cheats when calculating Global progress.");

        SyncSteamUnlocks = Config.Bind(
            "2 - Progression",
            "Import Steam Unlocks",
            false,
            "Also show achievements already unlocked on your Steam account as completed, even if the current character has not earned them yet. When off, only in-game progress is used.");

        OnlyHideSpoilerAchievements = Config.Bind(
            "3 - Achievements Tab",
            "Reveal Non-Spoiler Achievements",
            true,
            "Show non-spoiler concealed achievements while keeping bosses and story secrets hidden. When off, uses default game hiding for all concealed achievements.");

        ShowCompletionPercentages = Config.Bind(
            "3 - Achievements Tab",
            "Show Progress Percentage",
            true,
            "Show completion percentage (%) centered on locked achievement tiles.");

        GroupDetailsByBiome = Config.Bind(
            "3 - Achievements Tab",
            "Group Details By Biome",
            true,
            "Group supported achievement detail lists (such as enemies and craftable items) by biome progression.");

        ShowHideCompletedFilter = Config.Bind(
            "3 - Achievements Tab",
            "Show Hide Completed Button",
            true,
            "Show the 'Hide Completed' toggle button in multi-entry achievement detail windows.");

        ShowNotCraftedTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Not Crafted",
            true,
            "Show 'Not crafted for achievement' on craftable items.");

        ShowNotCookedTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Not Cooked",
            true,
            "Show 'Not cooked for achievement' on cookable dishes.");

        ShowNotEatenTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Not Eaten",
            true,
            "Show 'Not eaten for achievement' on edible food.");

        ShowRawRoastedCookedTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Raw Item Not Cooked",
            true,
            "Show 'Not cooked for achievement' on raw cookable items.");

        ShowRawRoastedEatenTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Raw Item Not Eaten",
            true,
            "Show 'Cooked variant not eaten for achievement' on raw cookable items.");

        ShowMissingTrophyTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Missing Trophy",
            true,
            "Show 'Not collected for achievement' on uncollected trophies. Achievement is counted when a trophy is added to your inventory.");

        ShowUncaughtFishTooltip = Config.Bind(
            "4 - Item Tooltips",
            "Show Uncaught Fish",
            true,
            "Show 'Not caught for achievement' on uncaught fish. Achievement is counted only when caught with a fishing rod (not from chests or ground pickups).");

        // From here on each description is a ConfigDescription that carries
        // ConfigurationManagerAttributes. Its Order values, 50 down to 10, set the listing order
        // of the five badge settings inside their section, with the inventory badge first.
        ShowInventoryItemBadges = Config.Bind(
            "5 - Badges",
            "Show Inventory Badge",
            true,
            new ConfigDescription(
                "Show the corner '!' badge on items in your inventory and chests that are missing for achievements (crafting, cooking, eating, trophies, or fish).",
                null,
                new ConfigurationManagerAttributes { Order = 50 }));

        InventoryBadgeCorner = Config.Bind(
            "5 - Badges",
            "Inventory Badge Position",
            BadgeCorner.TopLeft,
            new ConfigDescription(
                "Corner of the inventory slot where the '!' badge is displayed.",
                null,
                new ConfigurationManagerAttributes { Order = 40 }));

        ShowNotCraftedBadges = Config.Bind(
            "5 - Badges",
            "Show Crafting Recipe Badge",
            true,
            new ConfigDescription(
                "Show the '!' badge on uncrafted achievement recipes at crafting stations.",
                null,
                new ConfigurationManagerAttributes { Order = 30 }));

        ShowNotCookedBadges = Config.Bind(
            "5 - Badges",
            "Show Cooking Recipe Badge",
            true,
            new ConfigDescription(
                "Show the '!' badge on uncooked achievement recipes at cooking stations.",
                null,
                new ConfigurationManagerAttributes { Order = 20 }));

        ShowUnbuiltPieceBadges = Config.Bind(
            "5 - Badges",
            "Show Building Piece Badge",
            true,
            new ConfigDescription(
                "Show the corner '!' badge on unbuilt achievement pieces in the build menu.",
                null,
                new ConfigurationManagerAttributes { Order = 10 }));

        EnableNotCraftedFilter = Config.Bind(
            "6 - Crafting & Cooking",
            "Show Not Crafted Filter",
            true,
            "Show the 'Not Crafted (N)' toggle button at crafting stations.");

        EnableNotCookedFilter = Config.Bind(
            "6 - Crafting & Cooking",
            "Show Not Cooked Filter",
            true,
            "Show the 'Not Cooked (N)' toggle button at cooking stations.");

        ResetCraftingFilterOnClose = Config.Bind(
            "6 - Crafting & Cooking",
            "Reset Filter On Inventory Close",
            true,
            "Turn off the crafting/cooking filter automatically when closing the inventory.");

        ShowUnbuiltPieceDescription = Config.Bind(
            "7 - Building",
            "Show Unbuilt Description",
            true,
            "Show 'Not built for achievement' under the selected piece description.");

        EnableNotBuiltFilter = Config.Bind(
            "7 - Building",
            "Show Not Built Filter",
            true,
            "Show the 'Not Built (N)' toggle button in the build menu.");

        // This is the only filter-reset option that defaults to false; ResetCraftingFilterOnClose
        // defaults to true.
        ResetBuildFilterOnClose = Config.Bind(
            "7 - Building",
            "Reset Filter On Menu Close",
            false,
            "Turn off the Not Built filter every time the build menu closes. When off, it stays active until you unequip the tool.");

        ShowUndefeatedEnemyIcon = Config.Bind(
            "8 - Enemies",
            "Show Undefeated Icon",
            true,
            "Show crossed-swords icon next to the health bar of undefeated achievement enemies.");

        ShowMissingTrophyIcon = Config.Bind(
            "8 - Enemies",
            "Show Missing Trophy Icon",
            true,
            "Show trophy cup icon next to the health bar of enemies whose trophy has not been collected.");

        // One attributes object is shared by both saved-state entries. Browsable = false keeps
        // them off configuration manager screens, while they are still written to the config file.
        var hideFromConfigManager = new ConfigurationManagerAttributes { Browsable = false };

        MasterRevealAll = Config.Bind(
            "9 - Saved State",
            "Reveal All Active",
            false,
            new ConfigDescription(
                "Managed automatically by the in-game 'Reveal All / Hide All' button.",
                null,
                hideFromConfigManager));

        RevealedAchievementIds = Config.Bind(
            "9 - Saved State",
            "Revealed Achievement IDs",
            "",
            new ConfigDescription(
                "Managed automatically by in-game 'Reveal / Hide' buttons and clicking '???' rows.",
                null,
                hideFromConfigManager));

        // Turning the mod off clears the crafting filter and the build filter before any refresh,
        // so the redrawn views are not left filtered. Turning it on clears nothing. Either way,
        // all five views are asked to refresh.
        ModEnabled.SettingChanged += (_, _) =>
        {
            if (!ModEnabled.Value)
            {
                InventoryGuiCraftingFilterPatches.ResetFilter();
                BuildingFilterState.ResetFilterPreservingSelection();
            }

            RefreshOpenAchievementsPanel();
            AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
            InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
            InventoryGridBadgePatches.RefreshOpenInventoryGrids();
            BuildUiFilterPatches.RefreshOpenBuildUi();
        };

        // All three progress settings make the same AchievementService call with true as soon as
        // their value changes.
        ProgressScopeConfig.SettingChanged += (_, _) => AchievementService.RefreshProgressScope(true);
        CountCheatedCharacters.SettingChanged += (_, _) => AchievementService.RefreshProgressScope(true);
        SyncSteamUnlocks.SettingChanged += (_, _) => AchievementService.RefreshProgressScope(true);

        // These display-only settings just redraw the view they affect; no progress is recomputed.
        OnlyHideSpoilerAchievements.SettingChanged += (_, _) => RefreshOpenAchievementsPanel();
        ShowCompletionPercentages.SettingChanged += (_, _) => RefreshOpenAchievementsPanel();
        GroupDetailsByBiome.SettingChanged += (_, _) => AchievementsGuiPatches.RefreshOpenDetailsIfVisible();
        ShowHideCompletedFilter.SettingChanged += (_, _) => AchievementsGuiPatches.RefreshOpenDetailsIfVisible();

        // Badge settings redraw the open inventory grids, crafting panel or build menu that shows
        // that badge.
        ShowInventoryItemBadges.SettingChanged += (_, _) => InventoryGridBadgePatches.RefreshOpenInventoryGrids();
        InventoryBadgeCorner.SettingChanged += (_, _) => InventoryGridBadgePatches.RefreshOpenInventoryGrids();
        ShowNotCraftedBadges.SettingChanged += (_, _) => InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
        ShowNotCookedBadges.SettingChanged += (_, _) => InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
        ShowUnbuiltPieceBadges.SettingChanged += (_, _) => BuildUiFilterPatches.RefreshOpenBuildUi();

        // The Not Crafted and Not Cooked toggles both call the same ResetFilter when switched off,
        // so disabling either one clears whatever filter state that method holds. The crafting
        // panel then redraws.
        EnableNotCraftedFilter.SettingChanged += (_, _) =>
        {
            if (!EnableNotCraftedFilter.Value)
                InventoryGuiCraftingFilterPatches.ResetFilter();
            InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
        };

        EnableNotCookedFilter.SettingChanged += (_, _) =>
        {
            if (!EnableNotCookedFilter.Value)
                InventoryGuiCraftingFilterPatches.ResetFilter();
            InventoryGuiCraftingFilterPatches.RefreshCraftingPanelIfOpen();
        };

        ShowUnbuiltPieceDescription.SettingChanged += (_, _) => BuildUiFilterPatches.RefreshOpenBuildUi();
        // Disabling this button clears the build filter through the same call the ModEnabled
        // handler uses, then the build menu redraws. Enabling it changes no state.
        EnableNotBuiltFilter.SettingChanged += (_, _) =>
        {
            if (!EnableNotBuiltFilter.Value)
                BuildingFilterState.ResetFilterPreservingSelection();
            BuildUiFilterPatches.RefreshOpenBuildUi();
        };

        // Applies every Harmony patch class in this assembly under the mod GUID. It runs last so
        // that all static setting fields are set before any patched method can run.
        _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), ModGuid);
        Log.LogInfo($"{ModName} v{ModVersion} loaded.");
    }

    /// <summary>
    /// Rebuilds the achievements list only when the inventory GUI exists and its achievements panel
    /// is active in the hierarchy; otherwise it does nothing. Unity's overloaded != treats
    /// destroyed objects as null, so a torn-down GUI is skipped too.
    /// </summary>
    private static void RefreshOpenAchievementsPanel()
    {
        if (InventoryGui.instance != null && InventoryGui.instance.m_achievementsPanel != null &&
            InventoryGui.instance.m_achievementsPanel.gameObject.activeInHierarchy)
        {
            InventoryGui.instance.UpdateAchievementsList();
        }
    }

    /// <summary>
    /// Removes only the patches registered under this mod's Harmony id. The null check covers an
    /// Awake that threw before patching.
    /// </summary>
    private void OnDestroy()
    {
        _harmony?.UnpatchSelf();
    }

    /// <summary>
    /// A minimal local copy of the attribute class that configuration manager plugins look up by
    /// name in ConfigDescription tags. Only Browsable and Order are declared, so only those two
    /// options can be set, and null leaves an option at its default.
    /// </summary>
    private sealed class ConfigurationManagerAttributes
    {
        public bool? Browsable;
        public int? Order;
    }
}
