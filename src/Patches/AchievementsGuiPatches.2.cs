/*
 * Replaces how the game's achievement details panel is filled in, using Harmony prefixes on
 * AchievementsGui. Opening details clears the old rows and sets the title and corner buttons. It
 * then either shows a single placeholder row or starts coroutines that build rows list by list,
 * some grouped under biome headers. The CreateStatRow prefix decides for each row whether to show
 * its name, a clickable "???" mask, or a full mask. It reads _currentAchievement, which is set on
 * open and cleared on close. The grouped coroutine fills the two biome lookup maps, and row and
 * header click handlers read them; both maps are emptied on open and close. The Reveal, Hide and
 * Hide Completed buttons rebuild the panel by calling CloseDetails before
 * OnOpenAchievementDetails, because the open prefix does nothing while the details object is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AchievementHelper.Services;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementHelper.Patches
{
    /// <summary>
    /// Every patch checks Plugin.ModEnabled first. When it is off, the bool prefixes return true
    /// and the void prefix returns at once, so the game's own methods run unchanged.
    /// </summary>
    [HarmonyPatch(typeof(AchievementsGui))]
    internal static class AchievementsGuiPatches
    {
        /// <summary>
        /// Header rows still showing "???" for the open panel, keyed only by tier. Entries are
        /// added by the grouped coroutine and removed when a header is revealed, either by clicking
        /// it or by revealing one of its stats.
        /// </summary>
        private static readonly Dictionary<BiomeTier, AchievementDetailUnlockCondition> HiddenBiomeHeaders = new Dictionary<BiomeTier, AchievementDetailUnlockCondition>();
        // stat key -> biome tier, so a per-row reveal can find and reveal its group's hidden header.
        private static readonly Dictionary<string, BiomeTier> StatToBiomeTier = new Dictionary<string, BiomeTier>(System.StringComparer.Ordinal);
        /// <summary>
        /// These three names are given to the cloned corner buttons, so EnsureCornerButton can find
        /// an existing clone by name with Transform.Find instead of cloning again.
        /// </summary>
        private const string RevealButtonName = "AchievementHelper_RevealButton";
        private const string HideButtonName = "AchievementHelper_HideButton";
        private const string HideCompletedButtonName = "AchievementHelper_HideCompletedButton";
        /// <summary>
        /// A snapshot of one requirement for the grouped display. StatKey is what gets passed to
        /// CreateStatRow, DisplayName is used only to sort rows inside a group, and Biome is the
        /// grouping key. The Select calls that build these are deferred, so the stat values are
        /// read when the coroutine's GroupBy enumerates them.
        /// </summary>
        private readonly struct GroupedStatEntry
        {
            public readonly string StatKey;
            public readonly float Current;
            public readonly float Target;
            public readonly string DisplayName;
            public readonly BiomeTier Biome;

            public GroupedStatEntry(string statKey, float current, float target, string displayName, BiomeTier biome)
            {
                StatKey = statKey;
                Current = current;
                Target = target;
                DisplayName = displayName;
                Biome = biome;
            }
        }
        /// <summary>
        /// Green marks met conditions. Amber colours the progress text of unmet rows and the names
        /// of revealed rows. Grey marks masked text. The two filter colours tint the Hide Completed
        /// button while its filter is on.
        /// </summary>
        private static readonly Color CompletedColor = Color.green;
        private static readonly Color RevealedProgressColor = new Color(1f, 0.85f, 0.4f, 1f);
        private static readonly Color RevealedNameColor = new Color(0.88f, 0.88f, 0.88f, 1f);
        private static readonly Color HiddenColor = Color.gray;
        private static readonly Color FilterActiveTextColor = new Color(1f, 0.85f, 0.35f, 1f);
        private static readonly Color FilterActiveBgColor = new Color(0.85f, 0.65f, 0.2f, 1f);
        /// <summary>
        /// Set by the open prefix before any row is created, so the CreateStatRow prefix can look
        /// up the display mode. It is null after CloseDetails. A row created while it is null falls
        /// through to the fully masked branch.
        /// </summary>
        private static Achievement _currentAchievement;
        /// <summary>
        /// Looked up once and then reused across openings. Unity's null check makes a destroyed
        /// text count as null, so it is searched for again in that case.
        /// </summary>
        private static TMP_Text _detailsHeaderText;
        /// <summary>
        /// These are cached clones reused on every open. EnsureCornerButton rebuilds one when Unity
        /// reports it as null, for example after it has been destroyed.
        /// </summary>
        private static Button _revealButton;
        private static Button _hideButton;
        private static Button _hideCompletedButton;
        /// <summary>
        /// Hide Completed toggle state. Because it is static it carries over from one achievement
        /// to the next. It only takes effect when the button is also shown, which is checked
        /// through filterApplied.
        /// </summary>
        private static bool _hideCompletedActive;

        /// <summary>
        /// Rebuilds the open panel so it reflects current settings. If the filter option is off,
        /// the toggle is cleared first, so the reopened panel is unfiltered and the button is not
        /// tinted.
        /// </summary>
        internal static void RefreshOpenDetailsIfVisible()
        {
            if (!Plugin.ShowHideCompletedFilter.Value)
            {
                _hideCompletedActive = false;
            }

            if (_currentAchievement == null || InventoryGui.instance == null || InventoryGui.instance.m_achievementsPanel == null)
            {
                return;
            }
            AchievementsGui gui = InventoryGui.instance.m_achievementsPanel.GetComponent<AchievementsGui>();
            if (gui == null || gui.m_achievementDetails == null || !gui.m_achievementDetails.activeInHierarchy)
            {
                return;
            }
            // The achievement is copied into a local before CloseDetails, because the CloseDetails
            // prefix sets _currentAchievement to null when the mod is enabled.
            Achievement achievement = _currentAchievement;
            gui.CloseDetails();
            gui.OnOpenAchievementDetails(achievement, true);
        }

        /// <summary>
        /// Takes over the game's method completely: every path below returns false, so the original
        /// never runs while the mod is enabled. Rows go into m_achievementDetailsListRoot, partly
        /// now and partly from coroutines over the next frames.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(nameof(AchievementsGui.OnOpenAchievementDetails))]
        private static bool OnOpenAchievementDetails_Prefix(AchievementsGui __instance, Achievement achievement, bool clickable)
        {
            if (!Plugin.ModEnabled.Value)
            {
                return true;
            }
            // Returning false here instead of true means an already open panel, a non-clickable
            // call or a null achievement does nothing at all, and the game's version is skipped
            // too.
            if (__instance.m_achievementDetails.gameObject.activeSelf || !clickable || achievement == null)
            {
                return false;
            }

            // Stops any coroutine still filling rows from an earlier open, so it cannot keep
            // adding rows into the freshly cleared list.
            __instance.StopAllCoroutines();
            ClearDetailsRows(__instance);
            // This must be set before any CreateStatRow call. Unity runs a started coroutine up to
            // its first yield straight away, so some rows are created within this method.
            _currentAchievement = achievement;
            __instance.m_achievementDetails.SetActive(true);
            UpdateDetailsHeader(__instance, achievement);
            UpdateRevealButton(__instance, achievement);
            bool achievementConcealed = AchievementService.IsConcealed(achievement);
            bool hasMultipleConditions = GetTotalConditionCount(achievement) > 1;
            // The filter button appears only when the option is on, the achievement is not
            // concealed, and there are at least two conditions. For example, an achievement with a
            // single food condition gets no button.
            bool showHideCompletedButton = Plugin.ShowHideCompletedFilter.Value && !achievementConcealed && hasMultipleConditions;
            UpdateHideCompletedButton(__instance, achievement, showHideCompletedButton);

            // Concealed achievements show a single "???" placeholder instead of their requirements.
            if (achievementConcealed)
            {
                // This row is built straight from the prefab rather than through CreateStatRow, so
                // it never gets the click-to-reveal behaviour.
                AchievementDetailUnlockCondition unknownRow = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
                unknownRow.gameObject.SetActive(true);
                unknownRow.StatName.color = HiddenColor;
                unknownRow.Progress.color = HiddenColor;
                unknownRow.StatName.text = "???";
                unknownRow.Progress.text = "??? / ???";
                return false;
            }

            // The difficulty enum as an int. It is passed to every AchievementService stat lookup,
            // so displayed progress matches that difficulty.
            int diffIndex = (int)achievement.m_difficultyRequirement;
            // Requiring showHideCompletedButton stops a toggle left on from another achievement
            // from filtering a panel that has no button to turn it off.
            bool filterApplied = _hideCompletedActive && showHideCompletedButton;

            // Without this, a filtered panel with every condition met would be empty; it shows one
            // green summary row instead.
            if (filterApplied && !HasAnyIncompleteCondition(achievement, diffIndex))
            {
                AchievementDetailUnlockCondition allDoneRow = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
                allDoneRow.gameObject.SetActive(true);
                allDoneRow.StatName.color = CompletedColor;
                allDoneRow.Progress.color = CompletedColor;
                allDoneRow.StatName.text = "All conditions completed";
                allDoneRow.Progress.text = "100%";
                return false;
            }

            // Only this achievement id has its player-stat conditions grouped, using the tree
            // biome mapping. Every other achievement lists player stats flat.
            if (Plugin.GroupDetailsByBiome.Value && achievement.m_id == "DeathByTreeAll")
            {
                IEnumerable<GroupedStatEntry> statTriggerEntries = achievement.m_statTrigger.Select(req =>
                    new GroupedStatEntry(req.m_stat.ToString(),
                        AchievementService.GetEffectivePlayerStat(diffIndex, req.m_stat),
                        req.m_amountAboveEquals,
                        AchievementService.FormatStatName(req.m_stat.ToString()),
                        BiomeClassifier.GetTreeStatBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, statTriggerEntries, filterApplied));
            }
            else
            {
                // Flat player-stat rows are created synchronously in this method, not spread over
                // frames.
                foreach (Achievement.PlayerStatRequirement requirement in achievement.m_statTrigger)
                {
                    float current = AchievementService.GetEffectivePlayerStat(diffIndex, requirement.m_stat);
                    if (filterApplied && current >= requirement.m_amountAboveEquals)
                    {
                        continue;
                    }

                    __instance.CreateStatRow(requirement.m_stat.ToString(), current, requirement.m_amountAboveEquals);
                }
            }

            // Another achievement is shown as 1 / 1 when unlocked or 0 / 1 when not, so
            // CreateStatRow's current >= target test colours it. Its m_name goes through
            // FormatStatName as if it were a stat key. Null entries are skipped.
            foreach (Achievement other in achievement.m_otherAchievementTriggers)
            {
                if (other == null)
                {
                    continue;
                }
                if (filterApplied && other.m_unlocked)
                {
                    continue;
                }
                __instance.CreateStatRow(other.m_name, other.m_unlocked ? 1f : 0f, 1f);
            }

            // Each grouping flag needs the GroupDetailsByBiome option plus a matching achievement
            // id. Lists whose flag is off use the flat coroutines instead.
            bool enemyGroupEnabled = Plugin.GroupDetailsByBiome.Value &&
                (achievement.m_id == "KillAllCreatures" || achievement.m_id == "KillAllCreaturesHard" || achievement.m_id == "AllMiniBosses" || achievement.m_id == "AllBosses" || achievement.m_id == "AllBossesNormal" || achievement.m_id == "AllBossesHard");
            bool foodGroupEnabled = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "AllFoodEaten";
            bool itemGroupEnabled = Plugin.GroupDetailsByBiome.Value &&
                (achievement.m_id == "AllItemCraft" || achievement.m_id == "AllWeaponCraft" || achievement.m_id == "AllFoodCooked");
            bool trophyGroupEnabled = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "FindAllTrophies";
            bool fishGroupEnabled = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "GrindFish";
            bool pieceGroupEnabled = Plugin.GroupDetailsByBiome.Value && achievement.m_id == "AllBuildPieces";

            // All the coroutines started below run side by side. Each one adds its first batch at
            // once, in the order started, and later batches from different lists can interleave
            // from frame to frame.
            if (enemyGroupEnabled)
            {
                // Uncategorised names are logged before the entries are built. The biome lookup is
                // still called for them, so they land in whatever tier it returns.
                BiomeClassifier.LogUncategorizedEnemies(achievement.m_id, achievement.m_enemyStatsTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> enemyEntries = achievement.m_enemyStatsTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetEnemyBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, enemyEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateEnemyStatsEffective(__instance, achievement, diffIndex, filterApplied));
            }

            if (foodGroupEnabled)
            {
                BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_foodEatenTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> foodEntries = achievement.m_foodEatenTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_foodEatenStats, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetItemBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, foodEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_foodEatenTriggers, diffIndex, s => s.m_foodEatenStats, filterApplied));
            }

            if (itemGroupEnabled)
            {
                BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_itemCraftTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> craftEntries = achievement.m_itemCraftTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_itemCraftStats, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetItemBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, craftEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_itemCraftTriggers, diffIndex, s => s.m_itemCraftStats, filterApplied));
            }

            if (trophyGroupEnabled)
            {
                BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_itemPickupTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> trophyEntries = achievement.m_itemPickupTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_itemPickupStats, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetItemBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, trophyEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_itemPickupTriggers, diffIndex, s => s.m_itemPickupStats, filterApplied));
            }

            // Commands, world keys and worlds are never grouped, whatever the option says.
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownCommandsTriggers, diffIndex, s => s.m_knownCommands, filterApplied));
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownWorldKeysTriggers, diffIndex, s => s.m_knownWorldKeys, filterApplied));
            __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_knownWorldTriggers, diffIndex, s => s.m_knownWorlds, filterApplied));

            if (fishGroupEnabled)
            {
                BiomeClassifier.LogUncategorizedMaterialsForItems(achievement.m_id, achievement.m_pickableTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> fishEntries = achievement.m_pickableTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_pickableStats, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetItemBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, fishEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_pickableTriggers, diffIndex, s => s.m_pickableStats, filterApplied));
            }

            if (pieceGroupEnabled)
            {
                BiomeClassifier.LogUncategorizedPieces(achievement.m_id, achievement.m_piecePlacedTriggers.Select(t => t.m_stat));
                IEnumerable<GroupedStatEntry> pieceEntries = achievement.m_piecePlacedTriggers.Select(req =>
                    new GroupedStatEntry(req.m_stat,
                        AchievementService.GetEffectiveDictStat(diffIndex, s => s.m_piecesPlacedStats, req.m_stat),
                        req.m_amount,
                        AchievementService.FormatStatName(req.m_stat),
                        BiomeClassifier.GetPieceBiome(req.m_stat)));
                __instance.StartCoroutine(PopulateGroupedEntriesEffective(__instance, achievement, pieceEntries, filterApplied));
            }
            else
            {
                __instance.StartCoroutine(PopulateDetailPanelEffective(__instance, achievement.m_piecePlacedTriggers, diffIndex, s => s.m_piecesPlacedStats, filterApplied));
            }

            // The scroll position is set once here, while rows from the coroutines may still be
            // arriving over later frames.
            if (__instance.m_detailsScrollbar != null)
            {
                __instance.m_detailsScrollbar.value = 1f;
            }
            return false;
        }

        /// <summary>
        /// Flat enemy rows. After every m_detailStatsPerFrame created rows it yields one frame;
        /// skipped completed rows do not count toward a batch. For example, with 10 per frame and
        /// 25 visible rows, it yields after rows 10 and 20, and the last 5 appear in the third
        /// frame. A value of 1 or less yields after every row.
        /// </summary>
        private static IEnumerator PopulateEnemyStatsEffective(AchievementsGui gui, Achievement achievement, int diffIndex, bool hideCompleted)
        {
            int count = 0;
            foreach (Achievement.EnemyStatRequirement requirement in achievement.m_enemyStatsTriggers)
            {
                float current = AchievementService.GetEffectiveEnemyStat(diffIndex, requirement.m_modifier, requirement.m_stat);
                if (hideCompleted && current >= requirement.m_amount)
                {
                    continue;
                }

                gui.CreateStatRow(requirement.m_stat, current, requirement.m_amount);
                count++;
                if (count >= gui.m_detailStatsPerFrame)
                {
                    yield return null;
                    count = 0;
                }
            }
        }

        /// <summary>
        /// The same batching as the enemy version, for any dictionary-backed list. The selector
        /// picks which PlayerStats dictionary GetEffectiveDictStat reads for each requirement's
        /// stat key.
        /// </summary>
        private static IEnumerator PopulateDetailPanelEffective(AchievementsGui gui, List<Achievement.DictStatRequirement> triggers, int diffIndex, System.Func<PlayerProfile.PlayerStats, System.Collections.Generic.Dictionary<string, float>> selector, bool hideCompleted)
        {
            int count = 0;
            foreach (Achievement.DictStatRequirement requirement in triggers)
            {
                float current = AchievementService.GetEffectiveDictStat(diffIndex, selector, requirement.m_stat);
                if (hideCompleted && current >= requirement.m_amount)
                {
                    continue;
                }

                gui.CreateStatRow(requirement.m_stat, current, requirement.m_amount);
                count++;
                if (count >= gui.m_detailStatsPerFrame)
                {
                    yield return null;
                    count = 0;
                }
            }
        }

        /// <summary>
        /// Groups the entries by biome, in the numeric order of BiomeTier. Each group gets a header
        /// row showing "completed / total", followed by its rows sorted case-insensitively by
        /// display name. The header and the rows all count toward the per-frame batch.
        /// </summary>
        private static IEnumerator PopulateGroupedEntriesEffective(AchievementsGui gui, Achievement achievement, IEnumerable<GroupedStatEntry> sourceEntries, bool hideCompleted)
        {
            AchievementDisplayMode mode = AchievementService.GetDisplayMode(achievement);
            bool allRevealed = mode == AchievementDisplayMode.All || AchievementService.IsRevealed(achievement);

            // A biome group is hidden under its "???  (click to reveal)" header until revealed, whether
            // by clicking that header (Revealable mode) or by revealing one of the group's own stats —
            // so revealing a stat brings its whole group into view.
            List<IGrouping<BiomeTier, GroupedStatEntry>> groups = sourceEntries.GroupBy(entry => entry.Biome)
                .OrderBy(g => (int)g.Key)
                .ToList();
            int count = 0;
            foreach (var group in groups)
            {
                List<GroupedStatEntry> entries = group.ToList();
                int completed = 0;
                bool anyRevealed = allRevealed;
                foreach (GroupedStatEntry entry in entries)
                {
                    // A group's name is shown if the whole achievement is revealed, or any entry
                    // is complete, or any incomplete entry was revealed on its own. For example, a
                    // group of 4 with 1 completed shows its real name and "1 / 4". IsStatRevealed
                    // is only asked until something has revealed the group.
                    if (entry.Current >= entry.Target) { completed++; anyRevealed = true; }
                    else if (!anyRevealed && AchievementService.IsStatRevealed(achievement, entry.StatKey)) anyRevealed = true;
                }

                // A grouping always has at least one entry, so this only skips a group whose
                // entries are all met. Its header is dropped too.
                if (hideCompleted && completed >= entries.Count)
                {
                    continue;
                }

                entries.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, System.StringComparison.OrdinalIgnoreCase));
                // A header revealed by an earlier click stays revealed through the service's
                // stored flag, even if none of its stats are revealed.
                bool headerRevealed = anyRevealed || AchievementService.IsBiomeHeaderRevealed(achievement, group.Key);
                string biomeName = headerRevealed ? group.Key.GetDisplayName() : "???  (click to reveal)";
                AchievementDetailUnlockCondition headerRow = CreateBiomeHeaderRow(gui, biomeName, completed, entries.Count);
                if (!headerRevealed)
                {
                    // Only masked headers are recorded. A stat click uses this map to unmask its
                    // header without rebuilding the panel.
                    HiddenBiomeHeaders[group.Key] = headerRow;
                    MakeBiomeHeaderClickableToReveal(gui, headerRow, achievement, group.Key);
                }

                count++;
                if (count >= gui.m_detailStatsPerFrame)
                {
                    yield return null;
                    count = 0;
                }

                foreach (GroupedStatEntry entry in entries)
                {
                    // Recorded before the completed check, so the map covers every entry in the
                    // group, including filtered ones.
                    StatToBiomeTier[entry.StatKey] = group.Key; // per-row reveal looks up its header via this
                    if (hideCompleted && entry.Current >= entry.Target)
                    {
                        continue;
                    }
                    // Goes through the patched CreateStatRow, which formats the name from StatKey
                    // and decides masking again for that single row.
                    gui.CreateStatRow(entry.StatKey, entry.Current, entry.Target);

                    count++;
                    if (count >= gui.m_detailStatsPerFrame)
                    {
                        yield return null;
                        count = 0;
                    }
                }
            }
        }

        private static AchievementDetailUnlockCondition CreateBiomeHeaderRow(AchievementsGui gui, string biomeName, int completed, int total)
        {
            // Made from the same prefab as stat rows, so a header looks like a row apart from the
            // bold text and the dark band.
            AchievementDetailUnlockCondition header = UnityEngine.Object.Instantiate(gui.m_achievementDetailsElementPrefab, gui.m_achievementDetailsListRoot);
            header.gameObject.SetActive(true);
            // Dark band on the header row so the group stands out from its child rows.
            Image band = header.gameObject.GetComponent<Image>() ?? header.gameObject.AddComponent<Image>();
            band.color = new Color(0f, 0f, 0f, 0.45f);
            // The band starts out ignoring clicks. Only MakeBiomeHeaderClickableToReveal turns
            // raycasts on for masked headers.
            band.raycastTarget = false;
            // Green only when every entry is met and there is at least one. A total of 0, or for
            // example "3 / 5", stays amber.
            Color color = (completed >= total && total > 0) ? CompletedColor : new Color(1f, 0.85f, 0.35f, 1f);
            header.StatName.fontStyle = FontStyles.Bold;
            header.Progress.fontStyle = FontStyles.Bold;
            header.StatName.color = color;
            header.Progress.color = color;
            header.StatName.text = "— " + biomeName + " —";
            header.Progress.text = string.Format("{0} / {1}", completed, total);
            return header;
        }

        // Mirrors MakeRowClickableToReveal for a hidden biome group: clicking the "???" header
        // reveals the group's name and flags it so the name stays visible afterwards.
        private static void MakeBiomeHeaderClickableToReveal(AchievementsGui gui, AchievementDetailUnlockCondition headerRow, Achievement achievement, BiomeTier tier)
        {
            // The header's Image becomes the click target and the Button's tint graphic. The
            // highlighted and pressed colours give hover and press feedback on the dark band.
            Image bg = headerRow.gameObject.GetComponent<Image>() ?? headerRow.gameObject.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.45f);
            bg.raycastTarget = true;
            Button button = headerRow.gameObject.GetComponent<Button>() ?? headerRow.gameObject.AddComponent<Button>();
            ColorBlock colors = button.colors;
            colors.normalColor = new Color(0f, 0f, 0f, 0.45f);
            colors.highlightedColor = new Color(0.25f, 0.2f, 0.08f, 0.65f);
            colors.pressedColor = new Color(0.35f, 0.28f, 0.1f, 0.75f);
            colors.selectedColor = colors.highlightedColor;
            button.colors = colors;
            button.targetGraphic = bg;
            // Any serialized or earlier listener is replaced, so a click runs only this handler.
            // The handler stores the reveal, updates the header in place, drops the tier from the
            // map so a later stat reveal skips it, and updates the corner buttons.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() =>
            {
                AchievementService.RevealBiomeHeader(achievement, tier);
                RevealBiomeHeaderVisual(headerRow, tier);
                HiddenBiomeHeaders.Remove(tier);
                UpdateRevealButton(gui, achievement);
            });
        }

        /// <summary>
        /// Unmasks a header without rebuilding the panel. The Button is destroyed and raycasts are
        /// turned off so the row stops taking clicks. Unity's null check also catches a header that
        /// has already been destroyed.
        /// </summary>
        private static void RevealBiomeHeaderVisual(AchievementDetailUnlockCondition headerRow, BiomeTier tier)
        {
            if (headerRow == null) return;
            headerRow.StatName.text = "— " + tier.GetDisplayName() + " —";
            Button btn = headerRow.gameObject.GetComponent<Button>();
            if (btn != null) Object.Destroy(btn);
            Image img = headerRow.gameObject.GetComponent<Image>();
            if (img != null)
            {
                img.color = new Color(0f, 0f, 0f, 0.45f);
                img.raycastTarget = false;
            }
        }

        /// <summary>
        /// Every row, including those the game itself asks for, is built here and the original is
        /// skipped. Met conditions are always shown in full green, before any reveal or mode check.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(nameof(AchievementsGui.CreateStatRow))]
        private static bool CreateStatRow_Prefix(AchievementsGui __instance, string statKey, float currentAmount, float totalAmount)
        {
            if (!Plugin.ModEnabled.Value) return true;

            AchievementDetailUnlockCondition row = UnityEngine.Object.Instantiate(__instance.m_achievementDetailsElementPrefab, __instance.m_achievementDetailsListRoot);
            row.gameObject.SetActive(true);

            string name = AchievementService.FormatStatName(statKey);
            string progress = AchievementService.FormatAmount(currentAmount) + " / " + AchievementService.FormatAmount(totalAmount);

            if (currentAmount >= totalAmount)
            {
                row.StatName.color = CompletedColor;
                row.Progress.color = CompletedColor;
                row.StatName.text = name;
                row.Progress.text = progress;
                return false;
            }

            Achievement currentAchievement = _currentAchievement;
            // With no open achievement the mode defaults to Revealable, but the Revealable branch
            // below also needs an achievement, so such a row ends up fully masked.
            AchievementDisplayMode mode = currentAchievement != null ? AchievementService.GetDisplayMode(currentAchievement) : AchievementDisplayMode.Revealable;
            // Revealing an individual stat (by clicking) also shows its real name
            bool statRevealed = currentAchievement != null && AchievementService.IsStatRevealed(currentAchievement, statKey);

            if (mode == AchievementDisplayMode.All || statRevealed)
            {
                row.StatName.color = RevealedNameColor;
                row.Progress.color = RevealedProgressColor;
                row.StatName.text = name;
                row.Progress.text = progress;
            }
            else if (mode == AchievementDisplayMode.Revealable && currentAchievement != null)
            {
                row.StatName.color = HiddenColor;
                row.Progress.color = RevealedProgressColor;
                row.StatName.text = "???  (click to reveal)";
                row.Progress.text = progress;
                MakeRowClickableToReveal(__instance, row, currentAchievement, statKey, name);
            }
            else
            {
                // Hidden — masked
                row.StatName.color = HiddenColor;
                row.Progress.color = HiddenColor;
                row.StatName.text = "???";
                row.Progress.text = "??? / ???";
            }
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(AchievementsGui.CloseDetails))]
        private static void CloseDetails_Prefix(AchievementsGui __instance)
        {
            if (!Plugin.ModEnabled.Value)
            {
                return;
            }
            __instance.StopAllCoroutines();
            _currentAchievement = null;
            HiddenBiomeHeaders.Clear();
            StatToBiomeTier.Clear();
        }

        /// <summary>
        /// Turns an unmasked-progress row into a button. A newly added Image is almost fully
        /// transparent, at alpha 0.01, but still catches raycasts; an Image the row already has
        /// keeps its colour. The click updates only this row, so the scroll position stays where it
        /// is.
        /// </summary>
        private static void MakeRowClickableToReveal(AchievementsGui gui, AchievementDetailUnlockCondition row, Achievement achievement, string statKey, string displayName)
        {
            Image bg = row.gameObject.GetComponent<Image>();
            if (bg == null)
            {
                bg = row.gameObject.AddComponent<Image>();
                bg.color = new Color(1f, 1f, 1f, 0.01f);
            }
            bg.raycastTarget = true;

            Button rowButton = row.gameObject.GetComponent<Button>();
            if (rowButton == null)
            {
                rowButton = row.gameObject.AddComponent<Button>();
            }

            ColorBlock colors = rowButton.colors;
            colors.normalColor = new Color(1f, 1f, 1f, 0.01f);
            colors.highlightedColor = new Color(1f, 0.85f, 0.4f, 0.14f);
            colors.pressedColor = new Color(1f, 0.85f, 0.4f, 0.25f);
            colors.selectedColor = colors.highlightedColor;
            rowButton.colors = colors;
            rowButton.targetGraphic = bg;
            // A fresh event drops any listener the row's Button already had, so one click cannot
            // run two handlers.
            rowButton.onClick = new Button.ButtonClickedEvent();
            rowButton.onClick.AddListener(() =>
            {
                AchievementService.RevealStat(achievement, statKey);
                // Update only this row's appearance — do NOT re-open details,
                // which would reset the scrollbar to the bottom.
                row.StatName.color = RevealedNameColor;
                row.StatName.text = displayName;
                // The click background is cleared. Destroy removes the Button at the end of the
                // frame, so the row cannot be clicked again.
                bg.color = Color.clear;
                UnityEngine.Object.Destroy(rowButton);
                // Once every condition is revealed, reveal the whole achievement.
                if (!AchievementService.HasAnyUnrevealedCondition(achievement))
                {
                    AchievementService.RevealAchievement(achievement);
                }
                // If this stat belongs to a hidden biome group, reveal that group's header.
                if (StatToBiomeTier.TryGetValue(statKey, out BiomeTier tier) && HiddenBiomeHeaders.TryGetValue(tier, out AchievementDetailUnlockCondition headerRow))
                {
                    // The two maps only hold data from the current open, so a click on a row left
                    // over from an earlier panel finds nothing here.
                    RevealBiomeHeaderVisual(headerRow, tier);
                    HiddenBiomeHeaders.Remove(tier);
                }
                UpdateRevealButton(gui, achievement);
            });
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so iterating the transform while
        /// destroying its children is fine. The old rows stay present until then.
        /// </summary>
        private static void ClearDetailsRows(AchievementsGui gui)
        {
            HiddenBiomeHeaders.Clear();
            StatToBiomeTier.Clear();
            foreach (Transform child in gui.m_achievementDetailsListRoot)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Uses the localized name when Localization exists, and otherwise the raw m_name.
        /// </summary>
        private static void UpdateDetailsHeader(AchievementsGui gui, Achievement achievement)
        {
            if (_detailsHeaderText == null)
            {
                _detailsHeaderText = FindDetailsHeaderText(gui);
            }

            if (_detailsHeaderText != null)
            {
                _detailsHeaderText.text = Localization.instance != null ? Localization.instance.Localize(achievement.m_name) : achievement.m_name;
            }
        }

        /// <summary>
        /// Returns the first text under the details panel, inactive ones included, that is neither
        /// inside the row list nor under a Button. That excludes row labels and button labels,
        /// including the cloned corner buttons.
        /// </summary>
        private static TMP_Text FindDetailsHeaderText(AchievementsGui gui)
        {
            foreach (TMP_Text text in gui.m_achievementDetails.GetComponentsInChildren<TMP_Text>(true))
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

        // Reveal/Hide buttons: shown only for locked achievements in Revealable mode while
        // Master Reveal All is off.
        private static void UpdateRevealButton(AchievementsGui gui, Achievement achievement)
        {
            // Both buttons are created even when they end up hidden, so the cached references stay
            // valid for later calls.
            Button revealButton = EnsureCornerButton(gui, RevealButtonName, "Reveal", ref _revealButton);
            Button hideButton = EnsureCornerButton(gui, HideButtonName, "Hide", ref _hideButton);

            AchievementDisplayMode mode = AchievementService.GetDisplayMode(achievement);
            // Buttons appear only for locked achievements in Revealable mode while MasterRevealAll
            // is off. Reveal also needs something still masked, and Hide needs something revealed
            // by hand.
            bool showButtons = !achievement.m_unlocked && !Plugin.MasterRevealAll.Value && mode == AchievementDisplayMode.Revealable;

            bool showRevealButton = showButtons && AchievementService.HasAnyUnrevealedCondition(achievement);
            bool showHideButton = showButtons && AchievementService.HasAnyManuallyRevealedEntry(achievement);

            if (revealButton != null)
            {
                revealButton.gameObject.SetActive(showRevealButton);
                if (showRevealButton)
                {
                    if (revealButton.transform is RectTransform revealRect)
                    {
                        revealRect.anchoredPosition = new Vector2(-14f, -12f);
                    }
                    // Moving the button to last sibling draws it above the other children of its
                    // parent.
                    revealButton.transform.SetAsLastSibling();
                    // The listener is replaced on every call so it captures the achievement now on
                    // display, not the one the button was first wired for.
                    revealButton.onClick = new Button.ButtonClickedEvent();
                    revealButton.onClick.AddListener(() =>
                    {
                        AchievementService.RevealAchievement(achievement);
                        gui.CloseDetails();
                        gui.OnOpenAchievementDetails(achievement, true);
                    });
                }
            }

            if (hideButton != null)
            {
                hideButton.gameObject.SetActive(showHideButton);
                if (showHideButton)
                {
                    if (hideButton.transform is RectTransform hideRect)
                    {
                        // With both buttons visible, Hide sits at x -126. That is the Reveal
                        // button's 105 width plus a 7 gap, starting from Reveal's -14 edge. Alone,
                        // Hide takes the -14 corner.
                        hideRect.anchoredPosition = new Vector2(showRevealButton ? -126f : -14f, -12f);
                    }
                    hideButton.transform.SetAsLastSibling();
                    hideButton.onClick = new Button.ButtonClickedEvent();
                    hideButton.onClick.AddListener(() =>
                    {
                        AchievementService.HideAchievement(achievement);
                        gui.CloseDetails();
                        gui.OnOpenAchievementDetails(achievement, true);
                    });
                }
            }
        }

        // Creates (once, then reuses) a corner button cloned from the details panel's own button
        // template. Position is applied per panel refresh by the callers.
        private static Button EnsureCornerButton(AchievementsGui gui, string name, string defaultLabel, ref Button cached)
        {
            // Looks for the button in three places: the static cache, then a child with this name
            // under the template's parent, and only then a new clone. Returns null when the panel
            // has no Button, and callers check for that.
            if (cached != null)
            {
                return cached;
            }

            Button template = gui.m_achievementDetails.GetComponentInChildren<Button>(true);
            if (template == null)
            {
                Plugin.Log.LogWarning("Could not find template button in m_achievementDetails.");
                return null;
            }

            Transform parent = template.transform.parent != null ? template.transform.parent : gui.m_achievementDetails.transform;

            Transform existing = parent.Find(name);
            if (existing != null)
            {
                cached = existing.GetComponent<Button>();
                return cached;
            }

            // Copy of the template keeps its sprites/colors/animations; its serialised onClick
            // is replaced below.
            GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, parent);
            clone.name = name;

            clone.transform.SetAsLastSibling();

            // Take the button out of the automatic layout so it can be placed freely.
            LayoutElement le = clone.GetComponent<LayoutElement>() ?? clone.AddComponent<LayoutElement>();
            // Without ignoreLayout, a layout group on the parent would override the anchors and
            // size set below.
            le.ignoreLayout = true;

            Button btn = clone.GetComponent<Button>();
            btn.onClick = new Button.ButtonClickedEvent();

            // Anchor to the top-right corner.
            if (clone.transform is RectTransform rect)
            {
                rect.anchorMin = new Vector2(1f, 1f);
                rect.anchorMax = new Vector2(1f, 1f);
                rect.pivot = new Vector2(1f, 1f);
                // 105 by 30 is the default size. UpdateHideCompletedButton overrides it for its
                // own button.
                rect.sizeDelta = new Vector2(105f, 30f);
                rect.anchoredPosition = new Vector2(-14f, -12f);
            }

            TMP_Text label = clone.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = defaultLabel;
                // The label is capped at 16, but a smaller template size is kept.
                label.fontSize = Mathf.Min(label.fontSize, 16f);
            }

            cached = btn;
            return cached;
        }

        /// <summary>
        /// Shares EnsureCornerButton with the Reveal and Hide buttons, but re-anchors to the
        /// top-left corner, 168 wide, each time it is shown. Its text and background tint follow
        /// _hideCompletedActive.
        /// </summary>
        private static void UpdateHideCompletedButton(AchievementsGui gui, Achievement achievement, bool show)
        {
            Button button = EnsureCornerButton(gui, HideCompletedButtonName, "Hide Completed", ref _hideCompletedButton);
            if (button == null)
            {
                return;
            }

            button.gameObject.SetActive(show);
            if (!show)
            {
                return;
            }

            if (button.transform is RectTransform rect)
            {
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0f, 1f);
                rect.sizeDelta = new Vector2(168f, 30f);
                rect.anchoredPosition = new Vector2(14f, -12f);
            }

            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                // Fixed size, no wrapping, so the label fits on one line.
                label.enableAutoSizing = false;
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.overflowMode = TextOverflowModes.Overflow;
                label.text = "Hide Completed";
                label.fontSize = 14f;
                label.color = _hideCompletedActive ? FilterActiveTextColor : Color.white;
            }

            Image bg = button.GetComponent<Image>();
            if (bg != null)
            {
                bg.color = _hideCompletedActive ? FilterActiveBgColor : Color.white;
            }

            button.transform.SetAsLastSibling();
            button.onClick = new Button.ButtonClickedEvent();
            // A click flips the static toggle and reopens the panel, which recomputes
            // filterApplied from the new value.
            button.onClick.AddListener(() =>
            {
                _hideCompletedActive = !_hideCompletedActive;
                gui.CloseDetails();
                gui.OnOpenAchievementDetails(achievement, true);
            });
        }

        /// <summary>
        /// Adds up all eleven condition lists. Null entries in m_otherAchievementTriggers count
        /// here even though no row is made for them. For example, 1 stat plus 1 food condition
        /// gives 2, which passes the "more than one" test.
        /// </summary>
        private static int GetTotalConditionCount(Achievement achievement)
        {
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
        /// Uses the same comparisons as the row filters: a row is skipped when current &gt;=
        /// target, and here a condition is incomplete when current &lt; target. So false means a
        /// filtered panel would have no rows. It returns at the first incomplete condition and
        /// ignores null linked achievements, as the row loop does.
        /// </summary>
        private static bool HasAnyIncompleteCondition(Achievement achievement, int diffIndex)
        {
            foreach (Achievement.PlayerStatRequirement req in achievement.m_statTrigger)
            {
                float current = AchievementService.GetEffectivePlayerStat(diffIndex, req.m_stat);
                if (current < req.m_amountAboveEquals) return true;
            }
            foreach (Achievement other in achievement.m_otherAchievementTriggers)
            {
                if (other == null) continue;
                if (!other.m_unlocked) return true;
            }
            foreach (Achievement.EnemyStatRequirement req in achievement.m_enemyStatsTriggers)
            {
                float current = AchievementService.GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat);
                if (current < req.m_amount) return true;
            }
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_foodEatenTriggers, s => s.m_foodEatenStats)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_itemCraftTriggers, s => s.m_itemCraftStats)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_itemPickupTriggers, s => s.m_itemPickupStats)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_knownCommandsTriggers, s => s.m_knownCommands)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_knownWorldKeysTriggers, s => s.m_knownWorldKeys)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_knownWorldTriggers, s => s.m_knownWorlds)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_pickableTriggers, s => s.m_pickableStats)) return true;
            if (HasIncompleteDictTrigger(diffIndex, achievement.m_piecePlacedTriggers, s => s.m_piecesPlacedStats)) return true;
            return false;
        }

        /// <summary>
        /// True as soon as one requirement's effective value, read from the dictionary the selector
        /// picks, is below its target. An empty list gives false.
        /// </summary>
        private static bool HasIncompleteDictTrigger(int diffIndex, List<Achievement.DictStatRequirement> triggers, System.Func<PlayerProfile.PlayerStats, System.Collections.Generic.Dictionary<string, float>> selector)
        {
            foreach (Achievement.DictStatRequirement req in triggers)
            {
                if (AchievementService.GetEffectiveDictStat(diffIndex, selector, req.m_stat) < req.m_amount) return true;
            }
            return false;
        }
    }
}
