using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System;
using System.Text.RegularExpressions;
using AchievementHelper.Services;
using AchievementHelper.UI;

namespace AchievementHelper.Patches;

/// <summary>
/// The class-level attribute gives every method-level HarmonyPatch below its target type, so each
/// one only needs to name the method it patches.
/// </summary>
[HarmonyPatch(typeof(AchievementsGui))]
internal static class AchievementsGuiPatches
{
    /// <summary>
    /// The corner buttons are found again by these names under the template button's parent, so a
    /// button made on an earlier open is reused rather than cloned a second time.
    /// </summary>
    private const string RevealButtonName = "AchievementHelper_RevealButton";
    private const string HideButtonName = "AchievementHelper_HideButton";
    private const string HideCompletedButtonName = "AchievementHelper_HideCompletedButton";
    /// <summary>
    /// The stock CreateStatRow signature carries no achievement, so the open prefix stores the
    /// achievement here and the row prefix reads it. The close prefix sets it back to null.
    /// </summary>
    private static Achievement? _currentAchievement;
    /// <summary>
    /// Looked up lazily on the first open and then kept for every later open.
    /// </summary>
    private static TMP_Text? _detailsHeaderText;
    private static Button? _revealButton;
    private static Button? _hideButton;
    /// <summary>
    /// Lives across opens and across achievements; it is created again only when it is missing or
    /// its IsAlive check fails.
    /// </summary>
    private static FilterToggleButton? _hideCompletedButton;
    /// <summary>
    /// The filter state is static, so it carries over from one achievement to the next until it is
    /// toggled or the config filter is turned off.
    /// </summary>
    private static bool _hideCompletedActive;

    /// <summary>
    /// Re-renders the currently open detail panel so its rows and hide-completed state stay in sync with the config toggles.
    /// </summary>
    internal static void RefreshOpenDetailsIfVisible()
    {
        // With the filter option off the button can never be shown, so the stored state is reset
        // here; otherwise it would come back on by itself when the option is enabled again.
        if (!Plugin.ShowHideCompletedFilter.Value)
        {
            _hideCompletedActive = false;
        }

        // Nothing is rebuilt unless an achievement is open and the stock inventory and
        // achievements panel objects exist.
        if (_currentAchievement == null || InventoryGui.instance == null || InventoryGui.instance.m_achievementsPanel == null)
        {
            return;
        }

        var gui = InventoryGui.instance.m_achievementsPanel.GetComponent<AchievementsGui>();
        if (gui == null || gui.m_achievementDetails == null || !gui.m_achievementDetails.activeInHierarchy)
        {
            return;
        }

        // Copied into a local first, because the close prefix sets _currentAchievement to null
        // before the reopen call.
        var current = _currentAchievement;
        // Closing comes first because the open prefix does nothing while the details object is
        // active; reopening with clickable true rebuilds every row under the current config.
        gui.CloseDetails();
        gui.OnOpenAchievementDetails(current!, true);
    }

    /// <summary>
    /// Replaces the stock details panel rendering so the mod can add masked rows, biome grouping, and reveal interactions.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(nameof(AchievementsGui.OnOpenAchievementDetails))]
    private static bool OnOpenAchievementDetails_Prefix(AchievementsGui __instance, Achievement achievement, bool clickable)
    {
        // Returning true lets Harmony run the stock method, so turning the mod off restores the
        // game's own panel.
        if (!Plugin.ModEnabled.Value)
        {
            return true;
        }

        // Returning false here skips the stock method as well. A second open request while the
        // panel is showing, a non-clickable open, or a null achievement leaves the panel
        // unchanged.
        if (__instance.m_achievementDetails.gameObject.activeSelf || !clickable || achievement == null)
        {
            return false;
        }

        // This halts any row batches still running from an earlier open, so their rows cannot land
        // in the new list after it is cleared.
        __instance.StopAllCoroutines();
        ClearDetailsRows(__instance);
        // Must be set before any row is created, because the CreateStatRow prefix reads it to
        // decide each row's styling and wiki behaviour.
        _currentAchievement = achievement;
        __instance.m_achievementDetails.SetActive(true);
        UpdateDetailsHeader(__instance, achievement);
        UpdateRevealButton(__instance, achievement);
        bool isConcealed = Services.AchievementService.IsConcealed(achievement);
        // This counts single conditions across all eleven trigger lists, not groups. An
        // achievement with only one stat trigger gives 1, so no Hide Completed button is offered
        // for it.
        bool hasMultipleConditions = GetTotalConditionCount(achievement) > 1;
        bool showHideCompletedVisual = Plugin.ShowHideCompletedFilter.Value && !isConcealed && hasMultipleConditions;
        UpdateHideCompletedButton(__instance, achievement, showHideCompletedVisual);

        // A concealed achievement gets one masked placeholder row and nothing else. The return
        // comes before any coroutine starts, so none of its real conditions are read.
        if (isConcealed)
        {
            var hiddenRow = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
            hiddenRow.gameObject.SetActive(true);
            hiddenRow.StatName.color = HiddenColor;
            hiddenRow.Progress.color = HiddenColor;
            hiddenRow.StatName.text = "???";
            hiddenRow.Progress.text = "??? / ???";
            return false;
        }

        // The difficulty requirement enum is cast to its integer value, and every effective-stat
        // lookup below uses that index.
        var diffIndex = (int)achievement.m_difficultyRequirement;
        // The toggle only counts while the button is actually shown. A filter left on from a
        // multi-condition achievement therefore cannot hide rows of one that shows no button.
        var effectiveHideCompleted = _hideCompletedActive && showHideCompletedVisual;

        // All conditions already met: show one summary row instead of dozens of redundant 100% rows.
        if (effectiveHideCompleted && !HasAnyIncompleteCondition(achievement, diffIndex))
        {
            var completedRow = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
            completedRow.gameObject.SetActive(true);
            completedRow.StatName.color = CompletedColor;
            completedRow.Progress.color = CompletedColor;
            completedRow.StatName.text = "All conditions completed";
            completedRow.Progress.text = "100%";
            return false;
        }

        // Biome grouping of tree stats applies to a single achievement id only; every other
        // achievement lists its stat triggers flat.
        var wantsGroupTreesDetail = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "DeathByTreeAll";

        if (wantsGroupTreesDetail)
        {
            // Each entry snapshots the current and target values at open time, so the grouped rows
            // do not follow later stat changes until the panel is rebuilt.
            IEnumerable<GroupedStatEntry> grouped = achievement.m_statTrigger
                .Select(req => new GroupedStatEntry(
                    req.m_stat.ToString(),
                    Services.AchievementService.GetEffectivePlayerStat(diffIndex, req.m_stat),
                    req.m_amountAboveEquals,
                    Services.AchievementService.FormatStatName(req.m_stat.ToString()),
                    Services.BiomeClassifier.GetTreeStatBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            // Plain stat triggers are created right away in this call, not in batches, so they are
            // in the list before any coroutine adds rows.
            foreach (var req in achievement.m_statTrigger)
            {
                var cur = Services.AchievementService.GetEffectivePlayerStat(diffIndex, req.m_stat);
                // A condition counts as complete when the current value reaches the target, so 10
                // of 10 is hidden while 9 of 10 stays visible.
                if (effectiveHideCompleted && cur >= req.m_amountAboveEquals)
                {
                    continue;
                }

                __instance.CreateStatRow(req.m_stat.ToString(), cur, req.m_amountAboveEquals);
            }
        }

        // Null entries are skipped here, in HasAnyIncompleteCondition and in no other check,
        // although GetTotalConditionCount still counts them.
        foreach (var other in achievement.m_otherAchievementTriggers)
        {
            if (other == null)
            {
                continue;
            }

            if (effectiveHideCompleted && other.m_unlocked)
            {
                continue;
            }

            // A linked achievement is shown as 1 of 1 or 0 of 1, and its name is passed as the
            // stat key, so it goes through the same name formatting and reveal lookup as a real
            // stat.
            __instance.CreateStatRow(other.m_name, other.m_unlocked ? 1f : 0f, 1f);
        }

        // Only these ids get enemy rows grouped by biome. Every other achievement uses the flat
        // enemy coroutine below, which yields nothing when the achievement has no enemy triggers.
        var useBiomeGroupingEnemies = Plugin.GroupDetailsByBiome.Value &&
                                      (achievement.m_id == "KillAllCreatures" ||
                                       achievement.m_id == "KillAllCreaturesHard" ||
                                       achievement.m_id == "AllMiniBosses" ||
                                       achievement.m_id == "AllBosses" ||
                                       achievement.m_id == "AllBossesNormal" ||
                                       achievement.m_id == "AllBossesHard");

        bool useBiomeGroupingFood = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "AllFoodEaten";
        bool useBiomeGroupingCraft = Plugin.GroupDetailsByBiome.Value &&
                                     (achievement.m_id == "AllItemCraft" ||
                                      achievement.m_id == "AllWeaponCraft" ||
                                      achievement.m_id == "AllFoodCooked");
        bool useBiomeGroupingTrophies = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "FindAllTrophies";
        bool useBiomeGroupingFishing = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "GrindFish";
        bool useBiomeGroupingBuildPieces = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "AllBuildPieces";

        if (useBiomeGroupingEnemies)
        {
            // Enemy keys the classifier cannot place are logged before grouping. The entries are
            // still built and grouped under whatever tier GetEnemyBiome returns for them.
            Services.BiomeClassifier.LogUncategorizedEnemies(achievement.m_id, achievement.m_enemyStatsTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_enemyStatsTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetEnemyBiome(req.m_stat)));

            // Each StartCoroutine runs its coroutine at once up to the first yield, so the
            // earliest rows of every list appear in this frame and the rest follow in later
            // frames.
            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateEnemyStatsEffective(__instance, achievement, diffIndex, effectiveHideCompleted));
        }

        if (useBiomeGroupingFood)
        {
            // Food, craft, trophy and fishing lists all use the item classifier for their logging
            // and biome lookup. Build pieces below use the piece classifier instead.
            Services.BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_foodEatenTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_foodEatenTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_foodEatenStats, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetItemBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_foodEatenTriggers, diffIndex, s => s.m_foodEatenStats, effectiveHideCompleted));
        }

        if (useBiomeGroupingCraft)
        {
            Services.BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_itemCraftTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_itemCraftTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_itemCraftStats, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetItemBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_itemCraftTriggers, diffIndex, s => s.m_itemCraftStats, effectiveHideCompleted));
        }

        if (useBiomeGroupingTrophies)
        {
            Services.BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_itemPickupTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_itemPickupTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_itemPickupStats, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetItemBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_itemPickupTriggers, diffIndex, s => s.m_itemPickupStats, effectiveHideCompleted));
        }

        // Commands, world keys and known worlds are never grouped by biome; they always go through
        // the flat dictionary coroutine.
        __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownCommandsTriggers, diffIndex, s => s.m_knownCommands, effectiveHideCompleted));
        __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownWorldKeysTriggers, diffIndex, s => s.m_knownWorldKeys, effectiveHideCompleted));
        __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownWorldTriggers, diffIndex, s => s.m_knownWorlds, effectiveHideCompleted));

        if (useBiomeGroupingFishing)
        {
            Services.BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_pickableTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_pickableTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_pickableStats, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetItemBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_pickableTriggers, diffIndex, s => s.m_pickableStats, effectiveHideCompleted));
        }

        if (useBiomeGroupingBuildPieces)
        {
            Services.BiomeClassifier.LogUncategorizedPieces(achievement.m_id, achievement.m_piecePlacedTriggers.Select(t => t.m_stat));
            IEnumerable<GroupedStatEntry> grouped = achievement.m_piecePlacedTriggers
                .Select(req => new GroupedStatEntry(
                    req.m_stat,
                    Services.AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_piecesPlacedStats, req.m_stat),
                    req.m_amount,
                    Services.AchievementService.FormatStatName(req.m_stat),
                    Services.BiomeClassifier.GetPieceBiome(req.m_stat)));

            __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, grouped, effectiveHideCompleted));
        }
        else
        {
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_piecePlacedTriggers, diffIndex, s => s.m_piecesPlacedStats, effectiveHideCompleted));
        }

        // Resets the scroll position so each open begins at the same end of the list rather than
        // where the previous achievement was left.
        if (__instance.m_detailsScrollbar != null)
        {
            __instance.m_detailsScrollbar.value = 1f;
        }

        // The stock method never runs while the mod is on; this prefix fully replaces it.
        return false;
    }

    /// <summary>
    /// Enumerates enemy requirements and renders them in chunks to avoid frame spikes on large lists.
    /// </summary>
    private static IEnumerator PopulateEnemyStatsEffective(AchievementsGui gui, Achievement achievement, int diffIndex, bool hideCompleted)
    {
        // Batching example: with m_detailStatsPerFrame at 20 and 50 visible rows, this adds 20, 20
        // and then 10 rows over three frames. Skipped rows do not count toward a batch. A limit of
        // 0 or less yields after every row.
        int rowsThisFrame = 0;
        foreach (var req in achievement.m_enemyStatsTriggers)
        {
            var cur = Services.AchievementService.GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat);
            if (hideCompleted && cur >= req.m_amount)
            {
                continue;
            }

            // This call is itself patched, so the row is styled by CreateStatRow_Prefix with the
            // current achievement's reveal rules.
            gui.CreateStatRow(req.m_stat, cur, req.m_amount);
            rowsThisFrame++;
            if (rowsThisFrame >= gui.m_detailStatsPerFrame)
            {
                yield return null;
                rowsThisFrame = 0;
            }
        }
    }

    /// <summary>
    /// Enumerates dictionary-backed requirements and renders rows in chunks.
    /// </summary>
    private static IEnumerator PopulateDetailPanelEffective(AchievementsGui gui, List<Achievement.DictStatRequirement> triggers, int diffIndex, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector, bool hideCompleted)
    {
        // Same batching as the enemy coroutine. The selector picks which dictionary in the player
        // stats is read for each requirement key.
        int rowsThisFrame = 0;
        foreach (var req in triggers)
        {
            var cur = Services.AchievementService.GetEffectiveDictStat(diffIndex, selector, req.m_stat);
            if (hideCompleted && cur >= req.m_amount)
            {
                continue;
            }

            gui.CreateStatRow(req.m_stat, cur, req.m_amount);
            rowsThisFrame++;
            if (rowsThisFrame >= gui.m_detailStatsPerFrame)
            {
                yield return null;
                rowsThisFrame = 0;
            }
        }
    }

    /// <summary>
    /// Groups requirement entries by biome tier, renders optional headers, and honors reveal/hide-completed semantics.
    /// </summary>
    private static IEnumerator PopulateGroupedEntriesEffective(AchievementsGui gui, Achievement achievement, IEnumerable<GroupedStatEntry> sourceEntries, bool hideCompleted)
    {
        // The display mode and the achievement-wide reveal are read once, so every header in this
        // pass uses the same values.
        var displayMode = Services.AchievementService.GetDisplayMode(achievement);
        bool allRevealed = displayMode == Services.AchievementDisplayMode.All ||
                           Services.AchievementService.IsRevealed(achievement);

        // Tiers are ordered by their enum value, and each group keeps at least one entry because
        // GroupBy never yields an empty group.
        var grouped = sourceEntries
            .GroupBy(entry => entry.Biome)
            .OrderBy(g => g.Key)
            .ToList();

        int rowsThisFrame = 0;
        foreach (var group in grouped)
        {
            var entries = group.ToList();
            int completed = 0;
            // A header is shown by name if the whole achievement is revealed, if any entry in the
            // tier is complete, if any incomplete entry was revealed by hand, or if the tier
            // header itself was revealed.
            bool anyRevealedHeader = allRevealed;
            foreach (var e in entries)
            {
                // Example: a tier with 5 entries where 2 are complete gives completed = 2 and a
                // header reading 2 / 5, already revealed because a completed entry is never
                // hidden.
                if (e.Current >= e.Target)
                {
                    completed++;
                    anyRevealedHeader = true;
                }
                else if (!anyRevealedHeader && Services.AchievementService.IsStatRevealed(achievement, e.StatKey))
                {
                    anyRevealedHeader = true;
                }
            }

            // With the filter on, a tier whose entries are all complete is dropped whole, header
            // included; its stats are then never added to StatToBiomeTier.
            if (hideCompleted && completed >= entries.Count)
            {
                continue;
            }

            // Entries are sorted case-insensitively by their display name with rich-text tags
            // stripped, so markup in a name does not change its place.
            entries.Sort((a, b) => string.Compare(SanitizeWikiName(a.DisplayName), SanitizeWikiName(b.DisplayName), StringComparison.OrdinalIgnoreCase));

            bool headerRevealed = anyRevealedHeader || Services.AchievementService.IsBiomeHeaderRevealed(achievement, group.Key);
            var displayedHeader = headerRevealed ? group.Key.GetDisplayName() : "???  (click to reveal)";
            var headerRow = CreateBiomeHeaderRow(gui, displayedHeader, completed, entries.Count);

            if (!headerRevealed)
            {
                // Kept by tier so that revealing any row of this tier can later restore the
                // header; one header per tier is stored in each open.
                HiddenBiomeHeaders[group.Key] = headerRow;
                MakeBiomeHeaderClickableToReveal(gui, headerRow, achievement, group.Key);
            }

            // The header row counts toward the same per-frame budget as ordinary rows.
            rowsThisFrame++;
            if (rowsThisFrame >= gui.m_detailStatsPerFrame)
            {
                yield return null;
                rowsThisFrame = 0;
            }

            foreach (var entry in entries)
            {
                // Recorded before the completed check, so the map also covers rows the filter
                // hides; a click on a visible row in this tier finds its header through it.
                StatToBiomeTier[entry.StatKey] = group.Key;

                if (hideCompleted && entry.Current >= entry.Target)
                {
                    continue;
                }

                gui.CreateStatRow(entry.StatKey, entry.Current, entry.Target);
                rowsThisFrame++;
                if (rowsThisFrame >= gui.m_detailStatsPerFrame)
                {
                    yield return null;
                    rowsThisFrame = 0;
                }
            }
        }
    }

    /// <summary>
    /// Creates a styled biome header row and returns the spawned row so callers can keep a reference for later reveal updates.
    /// </summary>
    private static AchievementDetailUnlockCondition CreateBiomeHeaderRow(AchievementsGui gui, string biomeName, int completed, int total)
    {
        // The header is an instance of the ordinary row prefab restyled, so it sits in the same
        // list and layout as the requirement rows.
        var row = UnityEngine.Object.Instantiate(gui.m_achievementDetailsElementPrefab, gui.m_achievementDetailsListRoot);
        row.gameObject.SetActive(true);
        // Image and Button are fetched before being added, so the same code works whether or not
        // the prefab already carries them.
        var rowImage = row.gameObject.GetComponent<Image>() ?? row.gameObject.AddComponent<Image>();
        rowImage.color = new Color(0f, 0f, 0f, 0.45f);
        // Headers ignore pointer hits unless MakeBiomeHeaderClickableToReveal turns raycasts back
        // on for a hidden one.
        rowImage.raycastTarget = false;
        // A header turns green only when every entry is complete and the tier has at least one
        // entry; 3 / 3 is green, while 0 / 0 or 2 / 3 stays gold.
        var headerColor = completed >= total && total > 0 ? CompletedColor : new Color(1f, 0.85f, 0.35f, 1f);
        row.StatName.fontStyle = FontStyles.Bold;
        row.Progress.fontStyle = FontStyles.Bold;
        row.StatName.color = headerColor;
        row.Progress.color = headerColor;
        row.StatName.text = $"— {biomeName} —";
        row.Progress.text = $"{completed} / {total}";
        return row;
    }

    /// <summary>
    /// Turns a hidden biome header row into a click target that reveals the whole biome and all matching requirement rows.
    /// </summary>
    private static void MakeBiomeHeaderClickableToReveal(AchievementsGui gui, AchievementDetailUnlockCondition headerRow, Achievement achievement, Services.BiomeTier tier)
    {
        // Raycasts must be on for the Button to receive clicks, and the Image is also the graphic
        // the button tints on hover and press.
        var bg = headerRow.gameObject.GetComponent<Image>() ?? headerRow.gameObject.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.45f);
        bg.raycastTarget = true;

        var btn = headerRow.gameObject.GetComponent<Button>() ?? headerRow.gameObject.AddComponent<Button>();
        var colors = btn.colors;
        colors.normalColor = new Color(0f, 0f, 0f, 0.45f);
        colors.highlightedColor = new Color(0.25f, 0.20f, 0.08f, 0.65f);
        colors.pressedColor = new Color(0.35f, 0.28f, 0.10f, 0.75f);
        colors.selectedColor = colors.highlightedColor;
        btn.colors = colors;
        btn.targetGraphic = bg;
        // A fresh event replaces any listeners already on the component, so a reused Button does
        // not fire an older handler as well.
        btn.onClick = new Button.ButtonClickedEvent();
        btn.onClick.AddListener(() =>
        {
            // The reveal is first stored through the service, then the header is changed in place
            // and its map entry removed. The corner buttons are refreshed last, since Reveal may
            // no longer have anything left to uncover.
            Services.AchievementService.RevealBiomeHeader(achievement, tier);
            RevealBiomeHeaderVisual(headerRow, tier);
            HiddenBiomeHeaders.Remove(tier);
            UpdateRevealButton(gui, achievement);
        });
    }

    /// <summary>
    /// Removes the header's clickable state and restores its ordinary biome heading once the tier has been revealed.
    /// </summary>
    private static void RevealBiomeHeaderVisual(AchievementDetailUnlockCondition headerRow, Services.BiomeTier tier)
    {
        // Unity reports destroyed objects as null, so a header removed by a rebuild is skipped
        // rather than touched.
        if (headerRow == null)
        {
            return;
        }

        // The progress text is left alone; only the name changes from the placeholder to the
        // tier's display name.
        headerRow.StatName.text = $"— {tier.GetDisplayName()} —";
        var btn = headerRow.gameObject.GetComponent<Button>();
        if (btn != null)
        {
            // Removing the Button and turning raycasts off stops further clicks on the header;
            // Destroy takes effect at the end of the frame.
            UnityEngine.Object.Destroy(btn);
        }

        var bg = headerRow.gameObject.GetComponent<Image>();
        if (bg != null)
        {
            bg.color = new Color(0f, 0f, 0f, 0.45f);
            bg.raycastTarget = false;
        }
    }

    /// <summary>
    /// Replaces stock row creation with the mod's reveal-aware styling and wiki affordances.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(nameof(AchievementsGui.CreateStatRow))]
    private static bool CreateStatRow_Prefix(AchievementsGui __instance, string statKey, float currentAmount, float totalAmount)
    {
        if (!Plugin.ModEnabled.Value)
        {
            return true;
        }

        // Every row, including those from stock callers while the mod is on, is a fresh prefab
        // instance under the list root.
        var row = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
        row.gameObject.SetActive(true);

        var displayName = Services.AchievementService.FormatStatName(statKey);
        var progressText = $"{Services.AchievementService.FormatAmount(currentAmount)} / {Services.AchievementService.FormatAmount(totalAmount)}";
        var currentAchievement = _currentAchievement;
        // Wiki links need the config switch, an open achievement and an id in the whitelist. Rows
        // created with no open achievement never get one.
        bool showWikiAffordance = Plugin.EnableWikiLinks.Value &&
                                  currentAchievement != null &&
                                  WikiLinkChecklistIds.Contains(currentAchievement.m_id);

        // Completed rows always show their real name and progress in green, whatever the display
        // mode or reveal state.
        if (currentAmount >= totalAmount)
        {
            row.StatName.color = CompletedColor;
            row.Progress.color = CompletedColor;
            row.StatName.text = displayName;
            row.Progress.text = progressText;

            if (showWikiAffordance)
            {
                MakeRowClickableForWiki(row, displayName);
            }

            return false;
        }

        // With no open achievement the mode defaults to Revealable. The Revealable branch below
        // also requires an achievement, so such rows end up fully masked.
        var displayMode = currentAchievement != null
            ? Services.AchievementService.GetDisplayMode(currentAchievement)
            : Services.AchievementDisplayMode.Revealable;
        var isStatRevealed = currentAchievement != null && Services.AchievementService.IsStatRevealed(currentAchievement, statKey);

        // All mode shows every name; otherwise a stat shows its name only once it has been
        // revealed through the service.
        if (displayMode == Services.AchievementDisplayMode.All || isStatRevealed)
        {
            row.StatName.color = RevealedNameColor;
            row.Progress.color = RevealedProgressColor;
            row.StatName.text = displayName;
            row.Progress.text = progressText;

            if (showWikiAffordance)
            {
                MakeRowClickableForWiki(row, displayName);
            }

            return false;
        }

        // The hidden-but-revealable case masks only the name: progress stays readable and the row
        // becomes a click target that reveals its name.
        if (displayMode == Services.AchievementDisplayMode.Revealable && currentAchievement != null)
        {
            row.StatName.color = HiddenColor;
            row.Progress.color = RevealedProgressColor;
            row.StatName.text = "???  (click to reveal)";
            row.Progress.text = progressText;
            MakeRowClickableToReveal(__instance, row, currentAchievement, statKey, displayName);
            return false;
        }

        // Any other mode, or no open achievement, masks both name and progress.
        row.StatName.color = HiddenColor;
        row.Progress.color = HiddenColor;
        row.StatName.text = "???";
        row.Progress.text = "??? / ???";
        return false;
    }

    /// <summary>
    /// Clears transient modal state (coroutines, current achievement, cached header/biome maps) when the detail panel closes.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(nameof(AchievementsGui.CloseDetails))]
    private static void CloseDetails_Prefix(AchievementsGui __instance)
    {
        // A void prefix never skips the stock method, so the stock close always runs after this
        // cleanup.
        if (!Plugin.ModEnabled.Value)
        {
            return;
        }

        // Halts unfinished row batches so they cannot add rows after the panel closes. Wiki
        // lookups keep running because they are hosted on the plugin object, not on this GUI.
        __instance.StopAllCoroutines();
        _currentAchievement = null;
        HiddenBiomeHeaders.Clear();
        StatToBiomeTier.Clear();
    }

    /// <summary>
    /// Makes an individual hidden requirement row click to reveal itself and, where configured, open its wiki page.
    /// </summary>
    private static void MakeRowClickableToReveal(AchievementsGui gui, AchievementDetailUnlockCondition row, Achievement achievement, string statKey, string displayName)
    {
        // A background added here is almost transparent; an Image the prefab already carries keeps
        // its own colour.
        var rowBackground = row.gameObject.GetComponent<Image>();
        if (rowBackground == null)
        {
            rowBackground = row.gameObject.AddComponent<Image>();
            rowBackground.color = new Color(1f, 1f, 1f, 0.01f);
        }
        rowBackground.raycastTarget = true;

        var rowButton = row.gameObject.GetComponent<Button>();
        if (rowButton == null)
        {
            rowButton = row.gameObject.AddComponent<Button>();
        }

        var colors = rowButton.colors;
        colors.normalColor = new Color(1f, 1f, 1f, 0.01f);
        colors.highlightedColor = new Color(1f, 0.85f, 0.4f, 0.14f);
        colors.pressedColor = new Color(1f, 0.85f, 0.4f, 0.25f);
        colors.selectedColor = colors.highlightedColor;
        rowButton.colors = colors;
        rowButton.targetGraphic = rowBackground;
        // Replacing the event drops any earlier listener before the reveal handler is attached.
        rowButton.onClick = new Button.ButtonClickedEvent();
        rowButton.onClick.AddListener(() =>
        {
            // The reveal is stored first, so the HasAnyUnrevealedCondition check below already
            // counts this stat as revealed.
            Services.AchievementService.RevealStat(achievement, statKey);
            row.StatName.color = RevealedNameColor;
            row.StatName.text = displayName;

            // The pointer is on the row when it is clicked, so the wiki hint starts in its hovered
            // state and shows the click-for-wiki suffix at once.
            if (Plugin.EnableWikiLinks.Value && WikiLinkChecklistIds.Contains(achievement.m_id))
            {
                MakeRowClickableForWiki(row, displayName, initiallyHovered: true);
            }
            else
            {
                // Without wiki support the row becomes static text: the tint is cleared and the
                // button destroyed, so later clicks do nothing.
                rowBackground.color = Color.clear;
                UnityEngine.Object.Destroy(rowButton);
            }

            // Revealing the last hidden condition one by one is promoted to revealing the whole
            // achievement.
            if (!Services.AchievementService.HasAnyUnrevealedCondition(achievement))
            {
                Services.AchievementService.RevealAchievement(achievement);
            }

            // Only grouped rows have a tier entry; flat rows have none, so no header changes for
            // them.
            if (StatToBiomeTier.TryGetValue(statKey, out var tier) &&
                HiddenBiomeHeaders.TryGetValue(tier, out var header))
            {
                RevealBiomeHeaderVisual(header, tier);
                HiddenBiomeHeaders.Remove(tier);
            }

            // Refreshed last so the Reveal and Hide buttons match the state after every reveal
            // above.
            UpdateRevealButton(gui, achievement);
        });
    }

    /// <summary>
    /// Adds the shared hover styling and click-to-open-wiki behavior to a clickable achievement row.
    /// </summary>
    private static void MakeRowClickableForWiki(AchievementDetailUnlockCondition row, string displayName, bool initiallyHovered = false)
    {
        // A blank name would give an empty wiki query, so the row is left without a wiki handler.
        if (string.IsNullOrWhiteSpace(displayName))
        {
            return;
        }

        var rowBackground = row.gameObject.GetComponent<Image>() ?? row.gameObject.AddComponent<Image>();
        // The near-transparent colour keeps the resting row looking unchanged while the button
        // tints it on hover and press.
        rowBackground.color = new Color(1f, 1f, 1f, 0.01f);
        rowBackground.raycastTarget = true;

        var rowButton = row.gameObject.GetComponent<Button>() ?? row.gameObject.AddComponent<Button>();
        var colors = rowButton.colors;
        colors.normalColor = new Color(1f, 1f, 1f, 0.01f);
        colors.highlightedColor = new Color(1f, 0.85f, 0.4f, 0.14f);
        colors.pressedColor = new Color(1f, 0.85f, 0.4f, 0.25f);
        colors.selectedColor = colors.highlightedColor;
        rowButton.colors = colors;
        rowButton.targetGraphic = rowBackground;

        // The hint rewrites the label text from the plain display name, so suffixes never build up
        // when the same row is set up twice.
        var hoverHint = row.gameObject.GetComponent<WikiRowHoverHint>() ?? row.gameObject.AddComponent<WikiRowHoverHint>();
        hoverHint.Init(row.StatName, displayName, initiallyHovered);

        rowButton.onClick = new Button.ButtonClickedEvent();
        // The handler captures the display name, not the label text, so the hint suffixes never
        // reach the wiki query.
        rowButton.onClick.AddListener(() => OpenWikiForItem(displayName, hoverHint));
    }

    /// <summary>
    /// Normalizes UI-facing display names into wiki-query-friendly plain text.
    /// </summary>
    private static string SanitizeWikiName(string rawName)
    {
        if (string.IsNullOrWhiteSpace(rawName))
        {
            return string.Empty;
        }

        // Example: "<b>Deer</b>   Trophy" has its tags removed and the run of spaces collapsed,
        // giving "Deer Trophy". Null or whitespace-only input returns an empty string.
        var noTags = RichTextTagRegex.Replace(rawName, string.Empty);
        return MultiWhitespaceRegex.Replace(noTags, " ").Trim();
    }

    /// <summary>
    /// Opens the Valheim wiki page for an item, resolving redirects/search fallbacks off the main thread first.
    /// </summary>
    private static void OpenWikiForItem(string displayName, WikiRowHoverHint? hoverHint)
    {
        var cleanName = SanitizeWikiName(displayName);
        if (string.IsNullOrEmpty(cleanName))
        {
            return;
        }

        // A cached URL opens straight away with no network request. The cache and the in-flight
        // set both ignore case.
        if (WikiUrlCache.TryGetValue(cleanName, out var resolvedUrl))
        {
            hoverHint?.ShowOpened();
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, $"Wiki opened: {cleanName}", 0, null, false, true);
            Application.OpenURL(resolvedUrl);
            return;
        }

        // HashSet.Add returns false when the name is already present, so a second click during a
        // running lookup is ignored.
        if (!WikiLookupInFlight.Add(cleanName))
        {
            return;
        }

        hoverHint?.ShowOpening();

        // The lookup coroutine runs on the plugin object rather than the achievements GUI, so
        // closing the panel, which stops the GUI's coroutines, does not cancel it.
        if (Plugin.Instance != null)
        {
            Plugin.Instance.StartCoroutine(ResolveAndOpenWikiUrl(cleanName, hoverHint));
            return;
        }

        // With no plugin instance there is no coroutine host, so the direct article URL is opened
        // without any check and nothing is cached.
        WikiLookupInFlight.Remove(cleanName);
        hoverHint?.ShowOpened();
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, $"Wiki opened: {cleanName}", 0, null, false, true);
        var fallbackArticle = cleanName.Replace(' ', '_');
        Application.OpenURL("https://valheim.fandom.com/wiki/" + Uri.EscapeDataString(fallbackArticle));
    }

    /// <summary>
    /// Resolves a wiki article by API query, falling back to search when no exact page match can be confirmed.
    /// </summary>
    private static IEnumerator ResolveAndOpenWikiUrl(string cleanName, WikiRowHoverHint? hoverHint)
    {
        // Article titles use underscores for spaces, so "Deer Trophy" becomes "Deer_Trophy" before
        // escaping. The search URL escapes the name with its spaces.
        var article = cleanName.Replace(' ', '_');
        var directUrl = "https://valheim.fandom.com/wiki/" + Uri.EscapeDataString(article);
        var searchUrl = "https://valheim.fandom.com/wiki/Special:Search?query=" + Uri.EscapeDataString(cleanName) + "&scope=internal";
        var apiUrl = "https://valheim.fandom.com/api.php?action=query&titles=" + Uri.EscapeDataString(article) + "&redirects=1&format=json";

        // The blocking request runs on a worker task; the coroutine checks it once per frame and
        // yields until it is done.
        var lookupTask = System.Threading.Tasks.Task.Run(() => CheckWikiPageExists(apiUrl, directUrl, searchUrl));
        while (!lookupTask.IsCompleted)
        {
            yield return null;
        }

        // The name is released before the URL opens, so a later click can start a new lookup if
        // this result was not cached.
        WikiLookupInFlight.Remove(cleanName);
        var targetUrl = directUrl;
        // A faulted or cancelled task falls back to the direct article URL, and nothing is cached
        // for that case.
        if (!lookupTask.IsFaulted && !lookupTask.IsCanceled)
        {
            targetUrl = lookupTask.Result.Url;
            if (lookupTask.Result.CacheResolved)
            {
                WikiUrlCache[cleanName] = targetUrl;
            }
        }

        hoverHint?.ShowOpened();
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, $"Wiki opened: {cleanName}", 0, null, false, true);
        // Opening the URL happens here in the coroutine on the main thread, not inside the worker
        // task.
        Application.OpenURL(targetUrl);
    }

    /// <summary>
    /// Performs the blocking wiki API lookup used to determine whether the exact article exists.
    /// </summary>
    private static (string Url, bool CacheResolved) CheckWikiPageExists(string apiUrl, string directUrl, string searchUrl)
    {
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(apiUrl);
            request.Method = "GET";
            // Both timeouts are 2000 ms, so a slow wiki ends in the catch block below rather than
            // holding the lookup open.
            request.Timeout = 2000;
            request.ReadWriteTimeout = 2000;
            request.UserAgent = $"{Plugin.ModName}/{Plugin.ModVersion}";

            using var response = (HttpWebResponse)request.GetResponse();
            using var stream = response.GetResponseStream();
            if (stream == null)
            {
                return (directUrl, false);
            }

            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            // "missing" is checked before "pageid", so a reply containing both sends the user to
            // search. Both outcomes are cached.
            if (json.Contains("\"missing\""))
            {
                return (searchUrl, true);
            }

            if (json.Contains("\"pageid\""))
            {
                return (directUrl, true);
            }

            // A reply with neither marker opens the direct article but is not cached, so the next
            // click queries again.
            return (directUrl, false);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogDebug($"Wiki lookup failed for {apiUrl}: {ex.Message}");
            return (directUrl, false);
        }
    }

    /// <summary>
    /// Destroys all achievement detail rows and clears per-open biome bookkeeping before a new panel is built.
    /// </summary>
    private static void ClearDetailsRows(AchievementsGui gui)
    {
        // The biome maps are cleared together with the rows they point to, so no stale header or
        // tier from the last open is reused.
        HiddenBiomeHeaders.Clear();
        StatToBiomeTier.Clear();
        foreach (Transform child in gui.m_achievementDetailsListRoot)
        {
            // Destroy is deferred to the end of the frame, so the old rows still exist in the
            // hierarchy while the new ones are being added.
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Syncs the right-hand detail title with the localized display name of the opened achievement.
    /// </summary>
    private static void UpdateDetailsHeader(AchievementsGui gui, Achievement achievement)
    {
        // The found header is cached statically; when no title text is found, the lookup runs
        // again on the next open.
        if (_detailsHeaderText == null)
        {
            _detailsHeaderText = FindDetailsHeaderText(gui);
        }

        if (_detailsHeaderText != null)
        {
            // Without a localization instance the raw achievement name is shown.
            _detailsHeaderText.text = Localization.instance != null ? Localization.instance.Localize(achievement.m_name) : achievement.m_name;
        }
    }

    /// <summary>
    /// Finds the non-row text element that should display the achievement's title in the detail panel.
    /// </summary>
    private static TMP_Text? FindDetailsHeaderText(AchievementsGui gui)
    {
        // Inactive children are included. The first text outside the row list and outside any
        // button is taken as the title, which leaves out row labels and the corner button labels.
        var texts = gui.m_achievementDetails.GetComponentsInChildren<TMP_Text>(true);
        foreach (var text in texts)
        {
            if (text.transform.IsChildOf(gui.m_achievementDetailsListRoot))
            {
                continue;
            }

            if (text.GetComponentInParent<Button>() != null)
            {
                continue;
            }

            return text;
        }

        return null;
    }

    /// <summary>
    /// Creates or refreshes the bottom-right reveal button for the open achievement detail panel.
    /// </summary>
    private static void UpdateRevealButton(AchievementsGui gui, Achievement achievement)
    {
        var revealButton = EnsureCornerButton(gui, RevealButtonName, "Reveal", ref _revealButton);
        var hideButton = EnsureCornerButton(gui, HideButtonName, "Hide", ref _hideButton);

        var mode = Services.AchievementService.GetDisplayMode(achievement);
        // Reveal and Hide are offered only for locked achievements in Revealable mode while the
        // master reveal-all option is off.
        var canShowActions = !achievement.m_unlocked &&
                             !Plugin.MasterRevealAll.Value &&
                             mode == Services.AchievementDisplayMode.Revealable;
        bool showReveal = canShowActions && Services.AchievementService.HasAnyUnrevealedCondition(achievement);
        bool showHide = canShowActions && Services.AchievementService.HasAnyManuallyRevealedEntry(achievement);

        if (revealButton != null)
        {
            // Hidden buttons keep their old listener, but since they are inactive it cannot be
            // clicked until it is replaced here.
            revealButton.gameObject.SetActive(showReveal);
            if (showReveal)
            {
                var revealRect = revealButton.transform as RectTransform;
                if (revealRect != null)
                {
                    revealRect.anchorMin = new Vector2(1f, 0f);
                    revealRect.anchorMax = new Vector2(1f, 0f);
                    revealRect.pivot = new Vector2(1f, 0f);
                    revealRect.sizeDelta = new Vector2(82f, 34f);
                    // Anchored to the bottom-right corner: the right edge sits 14 units in from
                    // the panel's right side and the bottom 18 units up.
                    revealRect.anchoredPosition = new Vector2(-14f, 18f);
                }
                // Moved to the last sibling so it draws above the rows and other panel content.
                revealButton.transform.SetAsLastSibling();

                // The listener is rebuilt on every refresh, because the button is shared and must
                // act on the achievement now open.
                revealButton.onClick = new Button.ButtonClickedEvent();
                revealButton.onClick.AddListener(() =>
                {
                    Services.AchievementService.RevealAchievement(achievement);
                    gui.CloseDetails();
                    gui.OnOpenAchievementDetails(achievement, true);
                });
            }
        }

        if (hideButton != null)
        {
            hideButton.gameObject.SetActive(showHide);
            if (showHide)
            {
                var hideRect = hideButton.transform as RectTransform;
                if (hideRect != null)
                {
                    hideRect.anchorMin = new Vector2(1f, 0f);
                    hideRect.anchorMax = new Vector2(1f, 0f);
                    hideRect.pivot = new Vector2(1f, 0f);
                    hideRect.sizeDelta = new Vector2(82f, 34f);
                    // When both buttons show, Hide sits left of Reveal: -14 minus Reveal's width
                    // of 82 minus a 6-unit gap gives -102. When Reveal is hidden, Hide takes the
                    // corner spot at -14.
                    hideRect.anchoredPosition = new Vector2(showReveal ? -102f : -14f, 18f);
                }
                hideButton.transform.SetAsLastSibling();

                hideButton.onClick = new Button.ButtonClickedEvent();
                hideButton.onClick.AddListener(() =>
                {
                    Services.AchievementService.HideAchievement(achievement);
                    gui.CloseDetails();
                    gui.OnOpenAchievementDetails(achievement, true);
                });
            }
        }
    }

    /// <summary>
    /// Reuses or creates a shared detail-panel button seeded from a stock button template.
    /// </summary>
    private static Button? EnsureCornerButton(AchievementsGui gui, string name, string defaultLabel, ref Button? cached)
    {
        // A destroyed cached button reports as null under Unity's equality, so the lookup below
        // runs again after the panel is rebuilt.
        if (cached != null)
        {
            return cached;
        }

        // The first Button under the details panel, inactive ones included, serves as the template
        // for size, sprite and label style.
        var templateButton = gui.m_achievementDetails.GetComponentInChildren<Button>(true);
        if (templateButton == null)
        {
            Plugin.Log.LogWarning("Could not find template button in m_achievementDetails.");
            return null;
        }

        var parent = templateButton.transform.parent != null ? templateButton.transform.parent : gui.m_achievementDetails.transform;
        var existing = parent.Find(name);
        if (existing != null)
        {
            cached = existing.GetComponent<Button>();
            return cached;
        }

        // The clone copies the template's listeners as well, so the click event is replaced with
        // an empty one below.
        var clone = UnityEngine.Object.Instantiate(templateButton.gameObject, parent);
        clone.name = name;
        clone.transform.SetAsLastSibling();
        var layoutElement = clone.GetComponent<LayoutElement>() ?? clone.AddComponent<LayoutElement>();
        // Ignoring layout keeps any layout group on the parent from moving the corner-anchored
        // clone.
        layoutElement.ignoreLayout = true;

        var btn = clone.GetComponent<Button>();
        btn.onClick = new Button.ButtonClickedEvent();

        var rect = clone.transform as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = new Vector2(1f, 0f);
            rect.pivot = new Vector2(1f, 0f);
            rect.sizeDelta = new Vector2(82f, 34f);
            rect.anchoredPosition = new Vector2(-14f, 18f);
        }

        var label = clone.GetComponentInChildren<TMP_Text>(true);
        if (label != null)
        {
            label.text = defaultLabel;
            // The label size is capped at 16 so the short label fits the 82 by 34 button; a
            // smaller template size is kept.
            label.fontSize = Mathf.Min(label.fontSize, 16f);
        }

        cached = btn;
        return cached;
    }

    /// <summary>
    /// Creates, toggles, and updates the mod's "Hide Completed" filter button at the bottom-left of the details panel.
    /// </summary>
    private static void UpdateHideCompletedButton(AchievementsGui gui, Achievement achievement, bool show)
    {
        // When hidden, the existing button is only switched off, so it can be shown again later
        // without being rebuilt.
        if (!show)
        {
            _hideCompletedButton?.SetVisible(false);
            return;
        }

        if (_hideCompletedButton == null || !_hideCompletedButton.IsAlive)
        {
            // The same template search as for the corner buttons; with no Button under the panel
            // the filter button is not created.
            var template = gui.m_achievementDetails.GetComponentInChildren<Button>(true);
            if (template == null)
            {
                return;
            }

            var parent = template.transform.parent != null ? template.transform.parent : gui.m_achievementDetails.transform;
            // Anchored bottom-left, 14 units in and 18 up, with a size of 196 by 34, on the side
            // opposite the Reveal and Hide buttons.
            _hideCompletedButton = FilterToggleButton.CreateOrAttach(
                parent,
                HideCompletedButtonName,
                template,
                new Vector2(0f, 0f),
                new Vector2(0f, 0f),
                new Vector2(14f, 18f),
                new Vector2(196f, 34f),
                () =>
                {
                    // The toggle flips the shared static state, then closes and reopens the panel
                    // so every coroutine rebuilds rows with the new filter.
                    _hideCompletedActive = !_hideCompletedActive;
                    gui.CloseDetails();
                    gui.OnOpenAchievementDetails(achievement, true);
                },
                15f);
        }

        if (_hideCompletedButton == null)
        {
            return;
        }

        // The click handler is set again on every call so it reopens the achievement now open; the
        // callback given at creation captured whichever achievement was open then.
        _hideCompletedButton.SetOnClick(() =>
        {
            _hideCompletedActive = !_hideCompletedActive;
            gui.CloseDetails();
            gui.OnOpenAchievementDetails(achievement, true);
        });
        _hideCompletedButton.SetVisible(true);
        // The label and the on or off look follow the stored toggle, so a filter left on shows as
        // active on the next achievement.
        _hideCompletedButton.SetState("Hide Completed", _hideCompletedActive);
    }

    /// <summary>
    /// Counts all requirement conditions on an achievement so the UI can decide whether completed-row filtering is meaningful.
    /// </summary>
    private static int GetTotalConditionCount(Achievement achievement)
    {
        // Example: three enemy triggers and one crafting trigger give 4, so the filter button is
        // offered. Null entries in the linked-achievement list still count.
        return achievement.m_statTrigger.Count +
               achievement.m_otherAchievementTriggers.Count +
               achievement.m_enemyStatsTriggers.Count +
               achievement.m_foodEatenTriggers.Count +
               achievement.m_itemCraftTriggers.Count +
               achievement.m_itemPickupTriggers.Count +
               achievement.m_knownCommandsTriggers.Count +
               achievement.m_knownWorldKeysTriggers.Count +
               achievement.m_knownWorldTriggers.Count +
               achievement.m_pickableTriggers.Count +
               achievement.m_piecePlacedTriggers.Count;
    }

    /// <summary>
    /// Determines whether hiding completed rows would still leave at least one incomplete condition on the achievement.
    /// </summary>
    private static bool HasAnyIncompleteCondition(Achievement achievement, int diffIndex)
    {
        // Lists are checked in order and the first incomplete condition ends the search, so the
        // remaining lists are not read.
        foreach (var req in achievement.m_statTrigger)
        {
            if (Services.AchievementService.GetEffectivePlayerStat(diffIndex, req.m_stat) < req.m_amountAboveEquals)
            {
                return true;
            }
        }

        foreach (var other in achievement.m_otherAchievementTriggers)
        {
            // A null linked achievement counts as neither complete nor incomplete.
            if (other != null && !other.m_unlocked)
            {
                return true;
            }
        }

        foreach (var req in achievement.m_enemyStatsTriggers)
        {
            if (Services.AchievementService.GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat) < req.m_amount)
            {
                return true;
            }
        }

        // The eight dictionary lists use the same selectors as the row coroutines, so this check
        // and the rendered rows agree on what is complete.
        return HasIncompleteDictTrigger(diffIndex, achievement.m_foodEatenTriggers, s => s.m_foodEatenStats) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_itemCraftTriggers, s => s.m_itemCraftStats) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_itemPickupTriggers, s => s.m_itemPickupStats) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_knownCommandsTriggers, s => s.m_knownCommands) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_knownWorldKeysTriggers, s => s.m_knownWorldKeys) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_knownWorldTriggers, s => s.m_knownWorlds) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_pickableTriggers, s => s.m_pickableStats) ||
               HasIncompleteDictTrigger(diffIndex, achievement.m_piecePlacedTriggers, s => s.m_piecesPlacedStats);
    }

    /// <summary>
    /// Checks a dictionary-backed requirement list for any entry that has not yet reached its threshold.
    /// </summary>
    private static bool HasIncompleteDictTrigger(int diffIndex, List<Achievement.DictStatRequirement> triggers, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector)
    {
        foreach (var req in triggers)
        {
            if (Services.AchievementService.GetEffectiveDictStat(diffIndex, selector, req.m_stat) < req.m_amount)
            {
                return true;
            }
        }
        // An empty list has nothing incomplete and returns false.
        return false;
    }

    /// <summary>
    /// An immutable snapshot of one requirement: its raw key for lookups and reveals, the values
    /// read at open, its formatted name used for sorting, and its tier used for grouping.
    /// </summary>
    private readonly struct GroupedStatEntry
    {
        public readonly string StatKey;
        public readonly float Current;
        public readonly float Target;
        public readonly string DisplayName;
        public readonly Services.BiomeTier Biome;

        public GroupedStatEntry(string statKey, float current, float target, string displayName, Services.BiomeTier biome)
        {
            StatKey = statKey;
            Current = current;
            Target = target;
            DisplayName = displayName;
            Biome = biome;
        }
    }

    /// <summary>
    /// Both maps are valid only for the achievement now open; the clear and close paths empty them,
    /// so keys never span two achievements.
    /// </summary>
    private static readonly Dictionary<Services.BiomeTier, AchievementDetailUnlockCondition> HiddenBiomeHeaders = new();
    /// <summary>
    /// Stat keys are matched exactly with ordinal comparison, the same keys passed to CreateStatRow
    /// and to RevealStat.
    /// </summary>
    private static readonly Dictionary<string, Services.BiomeTier> StatToBiomeTier = new(StringComparer.Ordinal);
    /// <summary>
    /// Resolved wiki URLs are cached by cleaned name for as long as the process runs, and no entry
    /// is ever removed.
    /// </summary>
    private static readonly Dictionary<string, string> WikiUrlCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Names whose lookup is still running; an entry is removed once the lookup ends or when no
    /// coroutine host exists.
    /// </summary>
    private static readonly HashSet<string> WikiLookupInFlight = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Strips stock rich-text tags from display names before they are used as wiki search queries.
    /// </summary>
    private static readonly Regex RichTextTagRegex = new("<[^>]+>", RegexOptions.Compiled);
    /// <summary>
    /// Collapses repeated whitespace introduced during localization and rich-text stripping.
    /// </summary>
    private static readonly Regex MultiWhitespaceRegex = new("\\s+", RegexOptions.Compiled);
    /// <summary>
    /// Explicit whitelist of stock achievement ids whose requirement rows should expose wiki support.
    /// </summary>
    private static readonly HashSet<string> WikiLinkChecklistIds = new(StringComparer.Ordinal)
    {
        "KillAllCreatures",
        "KillAllCreaturesHard",
        "AllBosses",
        "AllBossesNormal",
        "AllBossesHard",
        "AllMiniBosses",
        "AllItemCraft",
        "AllWeaponCraft",
        "AllFoodCooked",
        "AllFoodEaten",
        "AllBuildPieces",
        "FindAllTrophies",
        "GrindFish",
        "DeathByTreeAll"
    };
    /// <summary>
    /// Shared by completed rows, fully completed biome headers and the all-completed summary row.
    /// </summary>
    private static readonly Color CompletedColor = Color.green;
    private static readonly Color RevealedNameColor = new Color(0.88f, 0.88f, 0.88f, 1f);
    /// <summary>
    /// Also used for the readable progress text of rows whose names are still hidden.
    /// </summary>
    private static readonly Color RevealedProgressColor = new Color(1f, 0.85f, 0.4f, 1f);
    private static readonly Color HiddenColor = Color.gray;

    /// <summary>
    /// Shows a wiki hint next to a row label while hovered and reports the wiki opening progress.
    /// </summary>
    private sealed class WikiRowHoverHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The suffixes are TextMeshPro rich text appended to the label only. The wiki query uses
        /// the captured display name, so this markup never reaches the lookup.
        /// </summary>
        private const string HoverSuffix = "  <color=#B8C8D8><size=85%>(click for wiki)</size></color>";
        private const string OpeningSuffix = "  <color=#FFD166><size=85%>(opening wiki...)</size></color>";
        private const string OpenedSuffix = "  <color=#88E088><size=85%>(wiki opened)</size></color>";
        private TMP_Text? _label;
        private bool _isHovered;
        /// <summary>
        /// The label text without any suffix; every state change rebuilds the label from it.
        /// </summary>
        private string _baseText = string.Empty;

        public void Init(TMP_Text label, string baseText, bool initiallyHovered = false)
        {
            _label = label;
            _baseText = baseText;
            _isHovered = initiallyHovered;
            // Init overwrites the label straight away, so whatever text the row showed before is
            // replaced by the plain name or the hovered name.
            _label.text = initiallyHovered ? _baseText + HoverSuffix : _baseText;
        }

        public void ShowOpening()
        {
            // Progress is shown only while the pointer is on the row; if the pointer has left, the
            // label keeps its plain name.
            if (_label != null && _isHovered)
            {
                _label.text = _baseText + OpeningSuffix;
            }
        }

        public void ShowOpened()
        {
            if (_label != null && _isHovered)
            {
                _label.text = _baseText + OpenedSuffix;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            if (_label != null)
            {
                _label.text = _baseText + HoverSuffix;
            }
        }

        /// <summary>
        /// Leaving the row drops any suffix, including the opened message from a lookup that just
        /// finished.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            if (_label != null)
            {
                _label.text = _baseText;
            }
        }

        /// <summary>
        /// Resetting when the panel is switched off stops a hover or opened suffix from showing on
        /// a row that becomes active again.
        /// </summary>
        private void OnDisable()
        {
            _isHovered = false;
            if (_label != null)
            {
                _label.text = _baseText;
            }
        }
    }
}
