/*
 * Works out how each achievement is shown, which of its hidden parts the player has revealed, and
 * how far it has progressed, optionally adding up stats from the player's other characters.
 * Display modes come from two fixed tables, keyed by id and by localized name. Reveal state is a
 * case-insensitive set of ids and "id:key" entries that is loaded lazily from the plugin config
 * and written back on every change. Progress and unlock checks go through the GetEffective*
 * methods, which combine the current profile with a merged cache of other profiles when the scope
 * is Global. OnAchievementsInitialized must run first, because it builds the target sets and
 * trophy/cooking maps that the lookup methods read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.Services
{
    /// <summary>
    /// Custom display/progress mode for achievements. Each achievement's mode is looked up
    /// by its id or its localized name, falling back to vanilla secrecy.
    /// </summary>
    public enum AchievementDisplayMode
    {
        All,        // Standard progress tracker — always visible (vanilla non-secret behavior).
        Simple,     // Name/description/icon only, no progress bar, no criteria breakdown.
        Revealable, // Completely hidden until the player reveals it (with full details).
        Hidden      // Basic info visible (e.g. Boss name), details/icon stay hidden until reveal.
    }

    /// <summary>
    /// Central logic for achievement display modes, per-achievement reveal state, and
    /// cross-character/global progress aggregation. Display modes are resolved via data
    /// tables; reveal state is kept in the plugin configuration.
    /// </summary>
    public static class AchievementService
    {
        /// <summary>
        /// Set on the first EnsureRevealedLoaded call, before the config string is parsed. The
        /// string is therefore parsed at most once, and later outside edits to the config value are
        /// not read back.
        /// </summary>
        private static bool _revealedLoaded;
        /// <summary>
        /// Per-difficulty-slot totals from every other character that was merged. Null outside
        /// Global scope or when no profile is loaded; the GetEffective* methods then use only the
        /// current profile.
        /// </summary>
        private static PlayerProfile.PlayerStats[] _otherCharactersStats;

        /// <summary>
        /// Order matters. Reveal state and the target caches are ready before achievements are
        /// re-checked, and the debug dump comes last, once the display modes can be resolved.
        /// </summary>
        public static void OnAchievementsInitialized()
        {
            EnsureRevealedLoaded();
            // Clears any biome data cached from a previous session, before the trigger caches and
            // progress are rebuilt.
            BiomeClassifier.ResetCache();
            RebuildTriggerCaches();
            // Passing true re-evaluates every unlock against the configured scope. This only
            // happens if both the achievement system and the game instance exist.
            RefreshProgressScope(recheckUnlocks: true);
            DumpAllAchievements();
        }

        /// <summary>
        /// Called when the scope setting changes. It rebuilds or drops the other-characters cache
        /// and can then re-run unlock evaluation and refresh an open achievements panel.
        /// </summary>
        public static void RefreshProgressScope(bool recheckUnlocks)
        {
            if (Plugin.ProgressScopeConfig.Value == ProgressScope.Global)
            {
                // The merge reads every saved profile, so it is done once here rather than on each
                // stat lookup.
                RebuildOtherCharactersCache();
            }
            else
            {
                // Dropping the cache is enough to switch back to current-profile-only values,
                // because every GetEffective* method checks for null.
                _otherCharactersStats = null;
            }

            // With recheckUnlocks false, only the cache changes. Unlock flags keep whatever state
            // they already had.
            if (!recheckUnlocks || Achievements.m_instance == null || Game.instance == null)
            {
                return;
            }

            // This resets and re-derives every unlock flag, so it can lock achievements again that
            // the current scope no longer satisfies.
            ReevaluateAllAchievements();

            InventoryGui gui = InventoryGui.instance;
            // The list is rebuilt only while the panel is visible, so a closed panel is left
            // alone.
            if (gui != null && gui.m_achievementsPanel != null && gui.m_achievementsPanel.gameObject.activeInHierarchy)
            {
                gui.UpdateAchievementsList();
            }
        }

        /// <summary>
        /// Resolves the mode in three steps: id table, then localized-name table, then the game's
        /// secret flag. Only the tables can yield All or Simple. Example: an id missing from
        /// ModeById whose name localizes to "The Hunter" resolves to Revealable.
        /// </summary>
        public static AchievementDisplayMode GetDisplayMode(Achievement achievement)
        {
            // A null achievement is treated as fully Hidden, so callers show nothing for it.
            if (achievement == null)
            {
                return AchievementDisplayMode.Hidden;
            }

            // Lookup goes by id first, then by localized name.
            AchievementDisplayMode mode;
            // Both tables compare keys ignoring case, so "boss1eikthyr" also matches.
            if (ModeById.TryGetValue(achievement.m_id, out mode))
            {
                return mode;
            }

            // Without a Localization instance the raw name token is looked up instead, and that
            // token only matches if it happens to equal a table key.
            string localizedName = Localization.instance != null
                ? Localization.instance.Localize(achievement.m_name)
                : achievement.m_name;

            // This only matches when Localize returns one of the literal strings in
            // ModeByLocalizedName, with case ignored.
            if (ModeByLocalizedName.TryGetValue(localizedName, out mode))
            {
                return mode;
            }

            // Fall back to vanilla secrecy.
            return achievement.m_isSecret ? AchievementDisplayMode.Hidden : AchievementDisplayMode.Revealable;
        }

        /// <summary>
        /// An achievement counts as revealed when it is unlocked, when the master reveal setting is
        /// on, or when its bare id is in the reveal set. Stat-level entries such as "id:stat" do
        /// not count here.
        /// </summary>
        public static bool IsRevealed(Achievement achievement)
        {
            if (achievement == null)
            {
                return false;
            }

            if (achievement.m_unlocked || Plugin.MasterRevealAll.Value)
            {
                return true;
            }

            // Loads the saved reveal set on first use, so callers need no separate initialisation
            // step.
            EnsureRevealedLoaded();
            return RevealedIds.Contains(achievement.m_id);
        }

        /// <summary>
        /// A stat is revealed if its whole achievement is revealed, or if "id:statKey" was stored
        /// by RevealStat. An empty key reports false unless the achievement itself is revealed.
        /// </summary>
        public static bool IsStatRevealed(Achievement achievement, string statKey)
        {
            if (IsRevealed(achievement))
            {
                return true;
            }

            if (achievement == null || string.IsNullOrEmpty(statKey))
            {
                return false;
            }

            EnsureRevealedLoaded();
            // Example: achievement id "GrindFish" with stat key "X" is looked up as "GrindFish:X".
            // The set ignores case.
            return RevealedIds.Contains(achievement.m_id + ":" + statKey);
        }

        /// <summary>
        /// Marks the whole achievement as revealed and persists it. An empty id is ignored, so no
        /// "" entry can be stored.
        /// </summary>
        public static void RevealAchievement(Achievement achievement)
        {
            if (achievement == null || string.IsNullOrEmpty(achievement.m_id))
            {
                return;
            }

            EnsureRevealedLoaded();

            // HashSet.Add returns false for an id already present (case ignored), so the config is
            // written only when something actually changed.
            if (RevealedIds.Add(achievement.m_id))
            {
                SaveRevealedIds();
            }
        }

        /// <summary>
        /// Stores a single criterion as "id:statKey". Biome headers use this too, with a "biome:"
        /// prefix on the key.
        /// </summary>
        public static void RevealStat(Achievement achievement, string statKey)
        {
            if (achievement == null || string.IsNullOrEmpty(achievement.m_id) || string.IsNullOrEmpty(statKey))
            {
                return;
            }

            EnsureRevealedLoaded();

            if (RevealedIds.Add(achievement.m_id + ":" + statKey))
            {
                SaveRevealedIds();
            }
        }

        /// <summary>
        /// Asks the game's own check first. If that says no, it falls back to the player's private
        /// known-biome name set, read through reflection. With no local player, it returns false.
        /// </summary>
        public static bool IsBiomeKnownByPlayer(BiomeTier tier)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return false;
            }

            // Tiers that map to no game biome (None) can never be known.
            Heightmap.Biome biome = tier.ToGameBiome();
            if (biome == Heightmap.Biome.None)
            {
                return false;
            }

            // One BiomeSector per biome is built and reused, so repeated UI checks do not allocate
            // new ones.
            if (!BiomeSectorCache.TryGetValue(biome, out BiomeSector sector))
            {
                sector = new BiomeSector(null, biome);
                BiomeSectorCache[biome] = sector;
            }

            if (player.IsBiomeKnown(sector))
            {
                return true;
            }

            // If the field is missing or not a HashSet<string>, the pattern match fails and the
            // method falls through to false.
            if (PlayerKnownBiomeField?.GetValue(player) is HashSet<string> knownBiomes)
            {
                string biomeName = BiomeSector.GetBiomeName(biome);
                if (knownBiomes.Contains(biomeName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A biome header shows when its tier is Uncategorized, when the achievement is revealed,
        /// when the player has visited the biome, or when the header was revealed by hand.
        /// </summary>
        public static bool IsBiomeHeaderRevealed(Achievement achievement, BiomeTier tier)
        {
            if (tier == BiomeTier.Uncategorized)
            {
                return true;
            }

            if (IsRevealed(achievement) || IsBiomeKnownByPlayer(tier))
            {
                return true;
            }

            // Stored as "id:biome:<tier>". HasAnyManuallyRevealedEntry and HideAchievement
            // therefore see it through the "id:" prefix.
            return IsStatRevealed(achievement, "biome:" + tier);
        }

        /// <summary>
        /// Uncategorized headers are always visible, so nothing is stored for them.
        /// </summary>
        public static void RevealBiomeHeader(Achievement achievement, BiomeTier tier)
        {
            if (tier == BiomeTier.Uncategorized)
            {
                return;
            }

            RevealStat(achievement, "biome:" + tier);
        }

        /// <summary>
        /// True when the achievement is still hidden and at least one unmet criterion has not been
        /// revealed on its own. Unlocked or revealed achievements, or a missing profile, give
        /// false.
        /// </summary>
        public static bool HasAnyUnrevealedCondition(Achievement achievement)
        {
            if (achievement == null || achievement.m_unlocked || IsRevealed(achievement))
            {
                return false;
            }

            PlayerProfile profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            if (profile == null)
            {
                return false;
            }

            // The difficulty requirement doubles as the index into the stats slots. An
            // out-of-range index makes every GetEffective* lookup return 0, so all numeric
            // criteria look unmet.
            int diffIndex = (int)achievement.m_difficultyRequirement;

            foreach (Achievement.PlayerStatRequirement req in achievement.m_statTrigger)
            {
                // Player-stat criteria are keyed by the enum's ToString(), matching the key that
                // FormatStatName and RevealStat receive.
                if (GetEffectivePlayerStat(diffIndex, req.m_stat) < req.m_amountAboveEquals && !IsStatRevealed(achievement, req.m_stat.ToString()))
                {
                    return true;
                }
            }

            foreach (Achievement other in achievement.m_otherAchievementTriggers)
            {
                // Prerequisite achievements are keyed by their m_name token, not their id. Null
                // entries are skipped.
                if (other != null && !other.m_unlocked && !IsStatRevealed(achievement, other.m_name))
                {
                    return true;
                }
            }

            foreach (Achievement.EnemyStatRequirement req in achievement.m_enemyStatsTriggers)
            {
                // Enemy criteria only compare the value against the amount; the operator is not
                // used here.
                if (GetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat) < req.m_amount && !IsStatRevealed(achievement, req.m_stat))
                {
                    return true;
                }
            }

            // Each dictionary-based trigger list is checked with its matching stats dictionary.
            // The || chain stops at the first list that has an unrevealed unmet entry.
            return HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_foodEatenTriggers, s => s.m_foodEatenStats)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_itemCraftTriggers, s => s.m_itemCraftStats)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_itemPickupTriggers, s => s.m_itemPickupStats)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_knownCommandsTriggers, s => s.m_knownCommands)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_knownWorldKeysTriggers, s => s.m_knownWorldKeys)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_knownWorldTriggers, s => s.m_knownWorlds)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_pickableTriggers, s => s.m_pickableStats)
                || HasUnrevealedDictTrigger(achievement, diffIndex, achievement.m_piecePlacedTriggers, s => s.m_piecesPlacedStats);
        }

        /// <summary>
        /// Shared by every dictionary trigger kind. A requirement counts only if its effective
        /// value is below the amount and its m_stat key has not been revealed.
        /// </summary>
        private static bool HasUnrevealedDictTrigger(Achievement achievement, int diffIndex, List<Achievement.DictStatRequirement> triggers, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector)
        {
            foreach (Achievement.DictStatRequirement req in triggers)
            {
                if (GetEffectiveDictStat(diffIndex, selector, req.m_stat) < req.m_amount && !IsStatRevealed(achievement, req.m_stat))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the whole set back as one sorted, comma-joined string and saves the config file
        /// straight away.
        /// </summary>
        private static void SaveRevealedIds()
        {
            // Sorting keeps the stored string stable no matter what order entries were added in.
            Plugin.RevealedAchievementIds.Value = string.Join(",", RevealedIds.OrderBy(id => id));
            Plugin.Instance.Config.Save();
        }

        /// <summary>
        /// Only the master flag is set. Individual reveal entries stay in place, so turning the
        /// flag off later brings back the earlier per-item state.
        /// </summary>
        public static void RevealAllSpoilers()
        {
            Plugin.MasterRevealAll.Value = true;
            Plugin.Instance.Config.Save();
        }

        /// <summary>
        /// Matches the bare id or any "id:" entry, case ignored. Example: for id "AllBosses" both
        /// "allbosses" and "AllBosses:biome:X" count.
        /// </summary>
        public static bool HasAnyManuallyRevealedEntry(Achievement achievement)
        {
            if (achievement == null || string.IsNullOrEmpty(achievement.m_id))
            {
                return false;
            }

            EnsureRevealedLoaded();

            string prefix = achievement.m_id + ":";

            foreach (string entry in RevealedIds)
            {
                // The prefix includes the colon, so an id such as "AllBossesHard" does not match
                // the prefix for "AllBosses".
                if (entry.Equals(achievement.m_id, StringComparison.OrdinalIgnoreCase) ||
                    entry.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the achievement and all of its per-criterion and biome-header entries in a
        /// single pass, then saves only if anything was removed.
        /// </summary>
        public static void HideAchievement(Achievement achievement)
        {
            if (achievement == null || string.IsNullOrEmpty(achievement.m_id))
            {
                return;
            }

            EnsureRevealedLoaded();

            string prefix = achievement.m_id + ":";

            // Uses the same id-or-"id:"-prefix rule as HasAnyManuallyRevealedEntry, so the two
            // stay consistent.
            int removed = RevealedIds.RemoveWhere(entry =>
                entry.Equals(achievement.m_id, StringComparison.OrdinalIgnoreCase) ||
                entry.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

            if (removed > 0)
            {
                SaveRevealedIds();
            }
        }

        /// <summary>
        /// Turns off the master flag and wipes every stored reveal, in memory and in the config,
        /// then saves once.
        /// </summary>
        public static void HideAllSpoilers()
        {
            // Marks the set as loaded first, so a later lazy load cannot fill the now-cleared set
            // again.
            EnsureRevealedLoaded();
            Plugin.MasterRevealAll.Value = false;
            RevealedIds.Clear();
            Plugin.RevealedAchievementIds.Value = string.Empty;
            Plugin.Instance.Config.Save();
        }

        /// <summary>
        /// Decides whether the whole entry is blanked out. Only secret, locked achievements
        /// qualify, and the master reveal overrides everything.
        /// </summary>
        public static bool IsConcealed(Achievement achievement)
        {
            if (achievement == null || achievement.m_unlocked || Plugin.MasterRevealAll.Value)
            {
                return false;
            }

            // Non-secret achievements are never concealed, whatever their display mode.
            if (!achievement.m_isSecret)
            {
                return false;
            }

            AchievementDisplayMode mode = GetDisplayMode(achievement);

            // With this option on, secret achievements whose mode is Simple, All or Revealable are
            // shown anyway, and only Hidden-mode ones stay concealed.
            if (Plugin.OnlyHideSpoilerAchievements.Value && mode != AchievementDisplayMode.Hidden)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True if any trigger list has an entry, meaning there is a criteria breakdown to show.
        /// The lists are read without null checks.
        /// </summary>
        public static bool HasAnyDetails(Achievement achievement)
        {
            if (achievement == null)
            {
                return false;
            }

            return achievement.m_statTrigger.Count > 0
                || achievement.m_enemyStatsTriggers.Count > 0
                || achievement.m_foodEatenTriggers.Count > 0
                || achievement.m_itemCraftTriggers.Count > 0
                || achievement.m_itemPickupTriggers.Count > 0
                || achievement.m_knownCommandsTriggers.Count > 0
                || achievement.m_knownWorldKeysTriggers.Count > 0
                || achievement.m_knownWorldTriggers.Count > 0
                || achievement.m_pickableTriggers.Count > 0
                || achievement.m_piecePlacedTriggers.Count > 0
                || achievement.m_otherAchievementTriggers.Count > 0;
        }

        /// <summary>
        /// Resolves a stat/enum key to a localized display name with robust fallbacks so the
        /// criteria breakdown stays readable even when a stat has no translation entry.
        /// </summary>
        public static string FormatStatName(string statKey)
        {
            if (string.IsNullOrEmpty(statKey))
            {
                return string.Empty;
            }

            // Keys that parse as the stat enum are turned into "$stat_<key>" tokens before
            // translation. Any other key is localized as it stands.
            string localizationKey = Enum.TryParse(statKey, out PlayerStatType _)
                ? "$stat_" + statKey
                : statKey;

            // Without a Localization instance the token itself becomes the candidate text and goes
            // on to the bracket test.
            string localized = Localization.instance != null
                ? Localization.instance.Localize(localizationKey)
                : localizationKey;

            // A result wrapped in square brackets is treated as having no translation, as is an
            // empty result.
            if (!string.IsNullOrEmpty(localized) && !(localized.StartsWith("[") && localized.EndsWith("]")))
            {
                return localized;
            }

            // The fallback strips leading '$' signs and splits the name into words. Example:
            // "$KillCount" becomes "Kill Count".
            return SplitPascalCase(statKey.TrimStart('$'));
        }

        /// <summary>
        /// Whole numbers print without decimals and others with at most one. Example: 3.0 gives
        /// "3", 2.46 gives "2.5".
        /// </summary>
        public static string FormatAmount(float value)
        {
            return Mathf.Approximately(value, Mathf.Round(value))
                ? Mathf.RoundToInt(value).ToString()
                : value.ToString("0.#");
        }

        /// <summary>
        /// Inserts a space before each upper-case letter that follows a lower-case letter or digit,
        /// and turns underscores into spaces.
        /// </summary>
        private static string SplitPascalCase(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(input.Length + 8);

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                // No space is added inside runs of capitals or right after a space or underscore.
                // Example: "HP_Max" becomes "HP Max", not "H P  Max".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(input[i - 1]) && input[i - 1] != ' ' && input[i - 1] != '_')
                {
                    builder.Append(' ');
                }

                // The underscore itself becomes the separator, so the check above avoids a second
                // space after it.
                builder.Append(c == '_' ? ' ' : c);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Averages per-criterion ratios between 0 and 1 and scales the average to a percentage.
        /// Unlocked gives 100. A null achievement, missing profile or bad difficulty slot gives 0.
        /// </summary>
        public static float GetCompletionPercentage(Achievement achievement)
        {
            if (achievement == null)
            {
                return 0f;
            }

            if (achievement.m_unlocked)
            {
                return 100f;
            }

            PlayerProfile profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            if (profile == null)
            {
                return 0f;
            }

            int diffIndex = (int)achievement.m_difficultyRequirement;
            // Guards the index into the current profile's stats array. The GetEffective* methods
            // check it again for the merged cache.
            if (diffIndex < 0 || diffIndex >= profile.m_playerStats.Length)
            {
                return 0f;
            }

            float totalRatio = 0f;
            int totalCount = 0;

            foreach (Achievement.PlayerStatRequirement req in achievement.m_statTrigger)
            {
                float current = GetEffectivePlayerStat(diffIndex, req.m_stat);
                // Targets are raised to at least 1, so a zero or negative amount cannot divide by
                // zero. Any positive progress then counts fully.
                float target = Mathf.Max(1f, req.m_amountAboveEquals);
                totalRatio += Mathf.Clamp01(current / target);
                totalCount++;
            }

            foreach (Achievement.EnemyStatRequirement req in achievement.m_enemyStatsTriggers)
            {
                bool hasStat = TryGetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat, out float current);
                // A satisfied operator counts 1. Otherwise partial progress is shown as
                // current/amount, even for operators where approaching the amount means nothing.
                totalRatio += EvaluateOperator(hasStat, current, req.m_amount, req.m_operator)
                    ? 1f
                    : Mathf.Clamp01(current / Mathf.Max(1f, req.m_amount));
                totalCount++;
            }

            // Dictionary triggers add their own ratios through the ref accumulators. Their
            // operators are not applied; only current/amount is used.
            AccumulateDictTriggers(diffIndex, achievement.m_itemCraftTriggers, s => s.m_itemCraftStats, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_itemPickupTriggers, s => s.m_itemPickupStats, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_foodEatenTriggers, s => s.m_foodEatenStats, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_piecePlacedTriggers, s => s.m_piecesPlacedStats, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_pickableTriggers, s => s.m_pickableStats, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_knownCommandsTriggers, s => s.m_knownCommands, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_knownWorldKeysTriggers, s => s.m_knownWorldKeys, ref totalRatio, ref totalCount);
            AccumulateDictTriggers(diffIndex, achievement.m_knownWorldTriggers, s => s.m_knownWorlds, ref totalRatio, ref totalCount);

            // Prerequisite achievements are all-or-nothing. A null entry still adds to the count
            // and contributes 0.
            foreach (Achievement other in achievement.m_otherAchievementTriggers)
            {
                totalRatio += other != null && other.m_unlocked ? 1f : 0f;
                totalCount++;
            }

            // An achievement with no criteria at all reports 0 rather than dividing by zero.
            if (totalCount <= 0)
            {
                return 0f;
            }

            // Example: stat 5 of 10 gives 0.5, a met enemy criterion gives 1, a locked
            // prerequisite gives 0. That is 1.5 / 3 = 0.5, shown as 50.
            return (totalRatio / totalCount) * 100f;
        }

        /// <summary>Re-evaluates an achievement's unlock state against the effective (scope-aware) stats.</summary>
        public static bool EvaluateAchievementUnlocked(Achievement achievement)
        {
            if (achievement == null)
            {
                return false;
            }

            if (achievement.m_unlocked)
            {
                return true;
            }

            PlayerProfile profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            if (profile == null)
            {
                return false;
            }

            // Same slot guard as GetCompletionPercentage. An out-of-range difficulty never
            // unlocks.
            int diffIndex = (int)achievement.m_difficultyRequirement;
            if (diffIndex < 0 || diffIndex >= profile.m_playerStats.Length)
            {
                return false;
            }

            // Player-stat criteria always use "greater or equal". The other trigger kinds use
            // their own operator.
            foreach (Achievement.PlayerStatRequirement req in achievement.m_statTrigger)
            {
                if (GetEffectivePlayerStat(diffIndex, req.m_stat) < req.m_amountAboveEquals)
                {
                    return false;
                }
            }

            // Returns at the first failed group. The order of these checks changes nothing but how
            // soon it stops.
            if (!AreDictTriggersMet(diffIndex, achievement.m_knownWorldTriggers, s => s.m_knownWorlds))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_knownWorldKeysTriggers, s => s.m_knownWorldKeys))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_knownCommandsTriggers, s => s.m_knownCommands))
            {
                return false;
            }

            // A missing enemy stat fails every operator, because EvaluateOperator rejects values
            // that were not found.
            foreach (Achievement.EnemyStatRequirement req in achievement.m_enemyStatsTriggers)
            {
                bool hasStat = TryGetEffectiveEnemyStat(diffIndex, req.m_modifier, req.m_stat, out float current);
                if (!EvaluateOperator(hasStat, current, req.m_amount, req.m_operator))
                {
                    return false;
                }
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_itemPickupTriggers, s => s.m_itemPickupStats))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_itemCraftTriggers, s => s.m_itemCraftStats))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_pickableTriggers, s => s.m_pickableStats))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_foodEatenTriggers, s => s.m_foodEatenStats))
            {
                return false;
            }

            if (!AreDictTriggersMet(diffIndex, achievement.m_piecePlacedTriggers, s => s.m_piecesPlacedStats))
            {
                return false;
            }

            // Null prerequisites are skipped here, so they do not block unlocking.
            foreach (Achievement other in achievement.m_otherAchievementTriggers)
            {
                if (other != null && !other.m_unlocked)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In Global scope, adds the merged other-character value to the current one. Stats listed
        /// in RecordStatTypes take the larger of the two instead. Outside Global, only the current
        /// profile's value is returned.
        /// </summary>
        public static float GetEffectivePlayerStat(int diffIndex, PlayerStatType stat)
        {
            PlayerProfile current = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            float currentValue = 0f;

            // The current value is left at 0 when the slot is out of range or when a cheated
            // current profile is excluded in Global scope.
            if (current != null && diffIndex >= 0 && diffIndex < current.m_playerStats.Length && IncludeCurrentProfileInScope(current))
            {
                current.m_playerStats[diffIndex].m_stats.TryGetValue(stat, out currentValue);
            }

            // Falls back to the current value alone when the scope is not Global or the merged
            // cache is missing or too short for this slot.
            if (Plugin.ProgressScopeConfig.Value != ProgressScope.Global || _otherCharactersStats == null || diffIndex < 0 || diffIndex >= _otherCharactersStats.Length)
            {
                return currentValue;
            }

            _otherCharactersStats[diffIndex].m_stats.TryGetValue(stat, out float otherValue);

            // Example: current 3 and others 4 give 7 for a summed stat. For a record stat, 120 and
            // 90 give 120.
            return RecordStatTypes.Contains(stat)
                ? Mathf.Max(currentValue, otherValue)
                : currentValue + otherValue;
        }

        /// <summary>
        /// Convenience wrapper that drops the found/not-found flag and returns 0 when the stat is
        /// absent.
        /// </summary>
        public static float GetEffectiveEnemyStat(int diffIndex, KillModifiers modifier, string statKey)
        {
            TryGetEffectiveEnemyStat(diffIndex, modifier, statKey, out float value);
            return value;
        }

        public static bool TryGetEffectiveEnemyStat(int diffIndex, KillModifiers modifier, string statKey, out float value)
        {
            int modIndex = (int)modifier;
            // The kill modifier picks which enemy-stats dictionary is read, so each modifier keeps
            // separate counts.
            return TryGetEffectiveDictStat(diffIndex, s => s.m_enemyStats[modIndex], statKey, out value);
        }

        public static float GetEffectiveDictStat(int diffIndex, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector, string statKey)
        {
            TryGetEffectiveDictStat(diffIndex, selector, statKey, out float value);
            return value;
        }

        /// <summary>
        /// Reads one key from the selected dictionary of the current profile and, in Global scope,
        /// from the merged cache. Values are always summed, and the result reports whether either
        /// side had the key.
        /// </summary>
        public static bool TryGetEffectiveDictStat(int diffIndex, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector, string statKey, out float value)
        {
            PlayerProfile current = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            bool hasCurrent = false;
            float currentValue = 0f;

            if (current != null && diffIndex >= 0 && diffIndex < current.m_playerStats.Length && IncludeCurrentProfileInScope(current))
            {
                // Presence matters to EvaluateOperator. A key stored with value 0 still counts as
                // found and can satisfy a "less or equal" or "equal" check.
                hasCurrent = selector(current.m_playerStats[diffIndex]).TryGetValue(statKey, out currentValue);
            }

            if (Plugin.ProgressScopeConfig.Value != ProgressScope.Global || _otherCharactersStats == null || diffIndex < 0 || diffIndex >= _otherCharactersStats.Length)
            {
                value = currentValue;
                return hasCurrent;
            }

            // The merged cache holds no zero-valued keys, because MergeStringDict skips zeros. A
            // key only found there always comes with a non-zero value.
            bool hasOther = selector(_otherCharactersStats[diffIndex]).TryGetValue(statKey, out float otherValue);
            value = currentValue + otherValue;
            return hasCurrent || hasOther;
        }

        // ---------------------------------------------------------------
        // Achievement target lookups
        // ---------------------------------------------------------------

        public static bool IsItemCraftTarget(string sharedName)
        {
            // These target lookups read sets filled by RebuildTriggerCaches and compare names with
            // case. They all return false until that rebuild has run.
            return CraftTargets.Contains(sharedName);
        }

        public static bool IsFoodCookTarget(string sharedName)
        {
            return CookTargets.Contains(sharedName);
        }

        public static bool IsFoodEatenTarget(string sharedName)
        {
            return FoodEatenTargets.Contains(sharedName);
        }

        public static bool IsBuildPieceTarget(string pieceName)
        {
            return BuildPieceTargets.Contains(pieceName);
        }

        public static bool IsEnemyTarget(string enemyName)
        {
            return EnemyTargets.Contains(enemyName);
        }

        public static bool IsTrophyTarget(string trophySharedName)
        {
            return TrophyTargets.Contains(trophySharedName);
        }

        public static bool IsFishTarget(string fishSharedName)
        {
            return FishTargets.Contains(fishSharedName);
        }

        public static bool TryGetCookedVariant(string rawSharedName, out string cookedSharedName)
        {
            // Maps a raw item name to the first cooked food found for it among the cooking-station
            // prefabs.
            return RawToCookedMap.TryGetValue(rawSharedName, out cookedSharedName);
        }

        /// <summary>
        /// True when crafting or cooking this recipe would add a target that has not been crafted
        /// yet. isFoodRecipe tells the caller whether the item, or its cooked form, is a cooking
        /// target.
        /// </summary>
        public static bool IsRecipeMissingForAchievement(Recipe recipe, out bool isFoodRecipe)
        {
            isFoodRecipe = false;

            // A recipe with no resolvable item name is never flagged and keeps isFoodRecipe false.
            string sharedName = recipe?.m_item?.m_itemData?.m_shared?.m_name;
            if (string.IsNullOrEmpty(sharedName))
            {
                return false;
            }

            bool isCookTarget = IsFoodCookTarget(sharedName);
            // Covers raw ingredients. Example: a raw item whose cooked form is a cook target and
            // has no craft count yet returns true, and isFoodRecipe is set.
            bool cookedIsTarget = TryGetCookedVariant(sharedName, out string cookedName) && IsFoodCookTarget(cookedName);
            isFoodRecipe = isCookTarget || cookedIsTarget;

            // Cooked food is tracked through item-craft stats, matching how the cooking targets
            // are collected from craft triggers.
            if (isCookTarget && !HasCraftedItem(sharedName))
            {
                return true;
            }

            if (cookedIsTarget && !HasCraftedItem(cookedName))
            {
                return true;
            }

            if (IsItemCraftTarget(sharedName) && !HasCraftedItem(sharedName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads stats slot 1 only, whatever the achievement difficulty, so "done" means at least
        /// one craft recorded in that slot.
        /// </summary>
        public static bool HasCraftedItem(string sharedName)
        {
            return GetEffectiveDictStat(1, s => s.m_itemCraftStats, sharedName) >= 1f;
        }

        public static bool HasEatenFood(string sharedName)
        {
            return GetEffectiveDictStat(1, s => s.m_foodEatenStats, sharedName) >= 1f;
        }

        public static bool HasBuiltPiece(string pieceName)
        {
            return GetEffectiveDictStat(1, s => s.m_piecesPlacedStats, pieceName) >= 1f;
        }

        public static bool IsPieceMissingForAchievement(Piece piece)
        {
            return piece != null
                && !string.IsNullOrEmpty(piece.m_name)
                && IsBuildPieceTarget(piece.m_name)
                && !HasBuiltPiece(piece.m_name);
        }

        /// <summary>
        /// Uses slot 7 when the current achievement difficulty is 7 or higher and slot 1 otherwise,
        /// and reads the default kill-modifier dictionary.
        /// </summary>
        public static bool HasKilledEnemy(string enemyName)
        {
            int diffIndex = (int)Achievements.GetCurrentAchievementDifficulty() >= 7 ? 7 : 1;
            return GetEffectiveEnemyStat(diffIndex, default(KillModifiers), enemyName) >= 1f;
        }

        public static bool HasPickedUpTrophy(string trophySharedName)
        {
            return GetEffectiveDictStat(1, s => s.m_itemPickupStats, trophySharedName) >= 1f;
        }

        /// <summary>
        /// Fish catches are counted through the pickable stats dictionary, the same one the fishing
        /// targets come from.
        /// </summary>
        public static bool HasCaughtFish(string fishSharedName)
        {
            return GetEffectiveDictStat(1, s => s.m_pickableStats, fishSharedName) >= 1f;
        }

        /// <summary>
        /// Only non-player, non-boss, untamed creatures whose name is a kill target and has no
        /// recorded kill are flagged.
        /// </summary>
        public static bool IsEnemyMissingForAchievement(Character character)
        {
            return character != null
                && !character.IsPlayer()
                && !character.IsBoss()
                && !character.IsTamed()
                && !string.IsNullOrEmpty(character.m_name)
                && IsEnemyTarget(character.m_name)
                && !HasKilledEnemy(character.m_name);
        }

        /// <summary>
        /// Flags a creature when its trophy is a collection target that has not been picked up. It
        /// uses the same creature filters as the kill check.
        /// </summary>
        public static bool IsEnemyMissingTrophyForAchievement(Character character)
        {
            if (character == null || character.IsPlayer() || character.IsBoss() || character.IsTamed())
            {
                return false;
            }

            return TryGetCharacterTrophy(character, out string trophy) && IsTrophyTarget(trophy) && !HasPickedUpTrophy(trophy);
        }

        /// <summary>
        /// Resolves a creature's trophy from the prefab scan done at initialisation. If that is
        /// missing, it scans the creature's own drop table once and caches the result.
        /// </summary>
        public static bool TryGetCharacterTrophy(Character character, out string trophySharedName)
        {
            trophySharedName = string.Empty;

            if (character == null || string.IsNullOrEmpty(character.m_name))
            {
                return false;
            }

            // A cached empty string means "no trophy" and returns false without scanning again.
            if (CharacterTrophyMap.TryGetValue(character.m_name, out string cached))
            {
                trophySharedName = cached;
                return !string.IsNullOrEmpty(cached);
            }

            // The name is cached even when empty. The prefab scan only caches creatures that do
            // have a trophy.
            string trophy = FindTrophyDropName(character.GetComponent<CharacterDrop>());
            CharacterTrophyMap[character.m_name] = trophy;
            trophySharedName = trophy;
            return !string.IsNullOrEmpty(trophy);
        }

        /// <summary>
        /// Returns the first drop in the list whose item type is Trophy and has a name, or an empty
        /// string if there is none.
        /// </summary>
        private static string FindTrophyDropName(CharacterDrop dropComponent)
        {
            if (dropComponent == null || dropComponent.m_drops == null)
            {
                return string.Empty;
            }

            foreach (CharacterDrop.Drop drop in dropComponent.m_drops)
            {
                ItemDrop itemDrop = drop.m_prefab != null ? drop.m_prefab.GetComponent<ItemDrop>() : null;
                ItemDrop.ItemData.SharedData shared = itemDrop?.m_itemData?.m_shared;

                if (shared != null && shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy && !string.IsNullOrEmpty(shared.m_name))
                {
                    return shared.m_name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// In Global scope, a profile that used cheats is left out unless counting cheated
        /// characters is allowed. Other characters are filtered by the same rule during the merge.
        /// </summary>
        private static bool IncludeCurrentProfileInScope(PlayerProfile current)
        {
            if (Plugin.ProgressScopeConfig.Value != ProgressScope.Global)
            {
                return true;
            }

            return !current.m_usedCheats || Plugin.CountCheatedCharacters.Value;
        }

        /// <summary>
        /// All requirements in the list must pass their operator. An empty list counts as met.
        /// </summary>
        private static bool AreDictTriggersMet(int diffIndex, List<Achievement.DictStatRequirement> triggers, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector)
        {
            foreach (Achievement.DictStatRequirement req in triggers)
            {
                bool hasStat = TryGetEffectiveDictStat(diffIndex, selector, req.m_stat, out float current);
                if (!EvaluateOperator(hasStat, current, req.m_amount, req.m_operator))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares a found value against the target using the operator's numeric value. Not-found
        /// values and unknown operator values both fail.
        /// </summary>
        private static bool EvaluateOperator(bool hasValue, float current, float target, RequirementOperator op)
        {
            // Example: with operator 1 ("less or equal") and target 0, a stat that was never
            // recorded fails, while one recorded as 0 passes.
            if (!hasValue)
            {
                return false;
            }

            // The operator is switched on as an integer, so only values 0 to 3 are supported.
            switch ((int)op)
            {
                case 0:
                    return current >= target;
                case 1:
                    return current <= target;
                case 2:
                    // Equality checks use exact float comparison.
                    return current == target;
                case 3:
                    return current != target;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds one ratio between 0 and 1 per requirement to the caller's running totals, with the
        /// target raised to at least 1.
        /// </summary>
        private static void AccumulateDictTriggers(int diffIndex, List<Achievement.DictStatRequirement> triggers, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> selector, ref float totalRatio, ref int totalCount)
        {
            foreach (Achievement.DictStatRequirement req in triggers)
            {
                float current = GetEffectiveDictStat(diffIndex, selector, req.m_stat);
                float target = Mathf.Max(1f, req.m_amount);
                totalRatio += Mathf.Clamp01(current / target);
                totalCount++;
            }
        }

        /// <summary>
        /// Stats merged and combined by maximum instead of by sum. Both GetEffectivePlayerStat and
        /// MergeStatsSlot read this set.
        /// </summary>
        private static readonly HashSet<PlayerStatType> RecordStatTypes = new HashSet<PlayerStatType>
        {
            (PlayerStatType)129,
            (PlayerStatType)132,
            (PlayerStatType)130,
            (PlayerStatType)131
        };

        /// <summary>
        /// Holds bare achievement ids and "id:key" entries and ignores case, so lookups and
        /// removals need no normalising.
        /// </summary>
        private static readonly HashSet<string> RevealedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// May be null if the field cannot be found. The caller reads it through a null-conditional
        /// access.
        /// </summary>
        private static readonly FieldInfo PlayerKnownBiomeField = AccessTools.Field(typeof(Player), "m_knownBiome");
        /// <summary>
        /// Reused sectors for IsBiomeKnownByPlayer, one per biome.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, BiomeSector> BiomeSectorCache = new Dictionary<Heightmap.Biome, BiomeSector>();

        /// <summary>
        /// Target-name sets are filled from specific achievements' trigger lists by
        /// RebuildTriggerCaches and cleared each time it runs.
        /// </summary>
        private static readonly HashSet<string> CraftTargets = new HashSet<string>();
        private static readonly HashSet<string> CookTargets = new HashSet<string>();
        private static readonly HashSet<string> FoodEatenTargets = new HashSet<string>();
        private static readonly HashSet<string> BuildPieceTargets = new HashSet<string>();
        private static readonly HashSet<string> EnemyTargets = new HashSet<string>();
        private static readonly HashSet<string> TrophyTargets = new HashSet<string>();
        private static readonly HashSet<string> FishTargets = new HashSet<string>();

        /// <summary>
        /// Each raw name keeps the first cooked conversion found, so later cooking stations cannot
        /// overwrite it.
        /// </summary>
        private static readonly Dictionary<string, string> RawToCookedMap = new Dictionary<string, string>();
        /// <summary>
        /// Filled by the prefab scan with creatures that have trophies, then extended at runtime by
        /// TryGetCharacterTrophy, which also caches empty results.
        /// </summary>
        private static readonly Dictionary<string, string> CharacterTrophyMap = new Dictionary<string, string>();

        // ---------------------------------------------------------------
        // Mode tables: by achievement id, and by localized name as a fallback.
        // ---------------------------------------------------------------
        private static readonly Dictionary<string, AchievementDisplayMode> ModeById =
            new Dictionary<string, AchievementDisplayMode>(StringComparer.OrdinalIgnoreCase)
        {
            { "Boss1Eikthyr", AchievementDisplayMode.Hidden },
            { "Boss2Elder", AchievementDisplayMode.Hidden },
            { "Boss3Bonemass", AchievementDisplayMode.Hidden },
            { "Boss4Moder", AchievementDisplayMode.Hidden },
            { "Boss5Yagluth", AchievementDisplayMode.Hidden },
            { "Boss6Queen", AchievementDisplayMode.Hidden },
            { "Boss7Fader", AchievementDisplayMode.Hidden },
            { "Boss8FrozenKing", AchievementDisplayMode.Hidden },
            { "AllMiniBosses", AchievementDisplayMode.Revealable },
            { "AllBosses", AchievementDisplayMode.Revealable },
            { "AllBossesNormal", AchievementDisplayMode.Revealable },
            { "AllBossesHard", AchievementDisplayMode.Revealable },
            { "SoloBoss", AchievementDisplayMode.Simple },
            { "MultiplayerBoss", AchievementDisplayMode.Simple },
            { "KillAllCreatures", AchievementDisplayMode.Revealable },
            { "KillAllCreaturesHard", AchievementDisplayMode.Revealable },
            { "AllWeaponCraft", AchievementDisplayMode.Revealable },
            { "AllItemCraft", AchievementDisplayMode.Revealable },
            { "AllFoodCooked", AchievementDisplayMode.Revealable },
            { "AllFoodEaten", AchievementDisplayMode.Revealable },
            { "AllBuildPieces", AchievementDisplayMode.Revealable },
            { "FindAllTrophies", AchievementDisplayMode.Revealable },
            { "BuildDyrnwyn", AchievementDisplayMode.Hidden },
            { "GrindCook", AchievementDisplayMode.All },
            { "GrindEat", AchievementDisplayMode.All },
            { "GrindBuild", AchievementDisplayMode.All },
            { "BuildHouse", AchievementDisplayMode.All },
            { "BuildVillage", AchievementDisplayMode.All },
            { "BuildHigh", AchievementDisplayMode.All },
            { "BuildHighWorld", AchievementDisplayMode.All },
            { "GrindComfort", AchievementDisplayMode.All },
            { "GrindTrees", AchievementDisplayMode.All },
            { "GrindHarvest", AchievementDisplayMode.All },
            { "GrindForager", AchievementDisplayMode.All },
            { "GrindHoney", AchievementDisplayMode.All },
            { "GrindFish", AchievementDisplayMode.Revealable },
            { "BigFish", AchievementDisplayMode.Simple },
            { "Arrived", AchievementDisplayMode.Simple },
            { "GrindDays", AchievementDisplayMode.All },
            { "ExploreNSEW", AchievementDisplayMode.All },
            { "ExploreNSEWNoMap", AchievementDisplayMode.All },
            { "GrindSail", AchievementDisplayMode.All },
            { "GrindSailHelm", AchievementDisplayMode.All },
            { "GrindTreasure", AchievementDisplayMode.All },
            { "GrindLeviathan", AchievementDisplayMode.Hidden },
            { "SailEdge", AchievementDisplayMode.Hidden },
            { "FirstDeath", AchievementDisplayMode.Hidden },
            { "DeathByAllTypes", AchievementDisplayMode.Revealable },
            { "DeathByTree", AchievementDisplayMode.Simple },
            { "DeathByTreeAll", AchievementDisplayMode.Revealable },
            { "DeathByObliterator", AchievementDisplayMode.Hidden },
            { "ChildOfOdin", AchievementDisplayMode.All },
            { "KingsQueens", AchievementDisplayMode.All }
        };

        /// <summary>
        /// Second lookup used when no id entry matches. Its keys are literal display strings, so it
        /// can only help where Localize produces these exact texts.
        /// </summary>
        private static readonly Dictionary<string, AchievementDisplayMode> ModeByLocalizedName =
            new Dictionary<string, AchievementDisplayMode>(StringComparer.OrdinalIgnoreCase)
        {
            { "Eikthyr", AchievementDisplayMode.Hidden },
            { "The Elder", AchievementDisplayMode.Hidden },
            { "Bonemass", AchievementDisplayMode.Hidden },
            { "Moder", AchievementDisplayMode.Hidden },
            { "Yagluth", AchievementDisplayMode.Hidden },
            { "The Seeker Queen", AchievementDisplayMode.Hidden },
            { "Fader", AchievementDisplayMode.Hidden },
            { "Kall Fimbulbringer", AchievementDisplayMode.Hidden },

            { "Odin is Pleased", AchievementDisplayMode.Revealable },
            { "The Viking", AchievementDisplayMode.Revealable },
            { "The Tough Viking", AchievementDisplayMode.Revealable },
            { "The Toughest Viking", AchievementDisplayMode.Revealable },
            { "Lone Wolf", AchievementDisplayMode.Simple },
            { "Stronger Together", AchievementDisplayMode.Simple },

            { "The Hunter", AchievementDisplayMode.Revealable },
            { "The Master Hunter", AchievementDisplayMode.Revealable },
            { "The Blacksmith", AchievementDisplayMode.Revealable },
            { "The Artisan", AchievementDisplayMode.Revealable },

            { "The Master Chef", AchievementDisplayMode.Revealable },
            { "The Gourmet", AchievementDisplayMode.Revealable },

            { "The Carpenter", AchievementDisplayMode.Revealable },
            { "The Trophy Collector", AchievementDisplayMode.Revealable },
            { "The Chosen One", AchievementDisplayMode.Hidden },

            { "The Cook", AchievementDisplayMode.All },
            { "No Adventuring On an Empty Stomach", AchievementDisplayMode.All },
            { "The Builder", AchievementDisplayMode.All },
            { "The Homesteader", AchievementDisplayMode.All },
            { "The Architect", AchievementDisplayMode.All },
            { "Mighty Halls", AchievementDisplayMode.All },
            { "Top of the World", AchievementDisplayMode.All },
            { "Comfort is King", AchievementDisplayMode.All },
            { "The Lumberjack", AchievementDisplayMode.All },
            { "The Farmer", AchievementDisplayMode.All },
            { "The Forager", AchievementDisplayMode.All },
            { "The Beekeeper", AchievementDisplayMode.All },

            { "The Fisherman", AchievementDisplayMode.Revealable },
            { "A Catch Worthy of Njord", AchievementDisplayMode.Simple },

            { "I Have Arrived!", AchievementDisplayMode.Simple },
            { "The Survivor", AchievementDisplayMode.All },
            { "The Explorer", AchievementDisplayMode.All },
            { "The Pathfinder", AchievementDisplayMode.All },
            { "The Sailor", AchievementDisplayMode.All },
            { "The Captain", AchievementDisplayMode.All },
            { "The Treasure Hunter", AchievementDisplayMode.All },
            { "No Time For Snoozing", AchievementDisplayMode.Hidden },
            { "The Legends Are True", AchievementDisplayMode.Hidden },
            { "The First of Many", AchievementDisplayMode.Hidden },

            { "Are You Alright?", AchievementDisplayMode.Revealable },
            { "Accidents Happen", AchievementDisplayMode.Simple },
            { "That Can't Be an Accident", AchievementDisplayMode.Revealable },
            { "Obliterated", AchievementDisplayMode.Hidden },

            { "Child of Odin", AchievementDisplayMode.All },
            { "Kings and Queens of Valheim", AchievementDisplayMode.All }
        };

        // ---------------------------------------------------------------
        // Cross-character progress aggregation
        // ---------------------------------------------------------------

        private static void RebuildOtherCharactersCache()
        {
            // Without a current profile there is no slot count to size the cache by, so global
            // aggregation is turned off.
            PlayerProfile current = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            if (current == null)
            {
                _otherCharactersStats = null;
                return;
            }

            // The merged array has as many slots as the current profile. Extra slots in other
            // profiles are ignored.
            int slotCount = current.m_playerStats.Length;
            var merged = new PlayerProfile.PlayerStats[slotCount];
            for (int i = 0; i < slotCount; i++)
            {
                merged[i] = new PlayerProfile.PlayerStats();
            }

            // Both file name and player id are used to skip the active character, since either one
            // alone might not identify it.
            string currentFile = current.GetFilename() ?? string.Empty;
            long currentPlayerId = current.GetPlayerID();
            int mergedCount = 0;

            try
            {
                foreach (PlayerProfile profile in SaveSystem.GetAllPlayerProfiles())
                {
                    if (profile == null)
                    {
                        continue;
                    }

                    string profileFile = profile.GetFilename() ?? string.Empty;

                    // An empty current file name disables this check, because an empty name cannot
                    // match reliably.
                    if (!string.IsNullOrEmpty(currentFile) && profileFile.Equals(currentFile, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A player id of 0 is treated as unknown and does not exclude anything.
                    if (currentPlayerId != 0 && profile.GetPlayerID() == currentPlayerId)
                    {
                        continue;
                    }

                    // Cheated profiles are skipped unless the setting allows them, matching
                    // IncludeCurrentProfileInScope.
                    if (profile.m_usedCheats && !Plugin.CountCheatedCharacters.Value)
                    {
                        continue;
                    }

                    // Only slots present in both profiles are merged, which prevents index
                    // overruns when slot counts differ.
                    int slotsToMerge = Mathf.Min(slotCount, profile.m_playerStats.Length);
                    for (int i = 0; i < slotsToMerge; i++)
                    {
                        MergeStatsSlot(merged[i], profile.m_playerStats[i]);
                    }

                    mergedCount++;
                }
            }
            catch (Exception e)
            {
                // A failure part-way through is logged, and whatever was merged before it is still
                // used.
                Plugin.Log.LogWarning("Failed to aggregate other character profiles: " + e.Message);
            }

            // The cache is published even if nothing was merged. Lookups then add zeros instead of
            // falling back to the current profile alone.
            _otherCharactersStats = merged;
            Plugin.Log.LogInfo($"Global progress cache built from {mergedCount} other character(s).");
        }

        /// <summary>
        /// Folds one profile's slot into the running totals: numeric stats by sum (or maximum for
        /// record stats), every name-keyed dictionary by sum, and each kill-modifier dictionary up
        /// to the shorter array's length.
        /// </summary>
        private static void MergeStatsSlot(PlayerProfile.PlayerStats target, PlayerProfile.PlayerStats source)
        {
            if (source == null)
            {
                return;
            }

            foreach (KeyValuePair<PlayerStatType, float> entry in source.m_stats)
            {
                // Zero values are skipped, so they never create keys in the merged cache.
                if (entry.Value == 0f)
                {
                    continue;
                }

                float existing;
                target.m_stats.TryGetValue(entry.Key, out existing);
                // Example: existing 50 plus incoming 80 gives 80 for a record stat, and 130 for
                // any other stat.
                target.m_stats[entry.Key] = RecordStatTypes.Contains(entry.Key) ? Mathf.Max(existing, entry.Value) : existing + entry.Value;
            }

            MergeStringDict(target.m_knownWorlds, source.m_knownWorlds);
            MergeStringDict(target.m_knownWorldKeys, source.m_knownWorldKeys);
            MergeStringDict(target.m_knownCommands, source.m_knownCommands);
            MergeStringDict(target.m_itemPickupStats, source.m_itemPickupStats);
            MergeStringDict(target.m_itemCraftStats, source.m_itemCraftStats);
            MergeStringDict(target.m_pickableStats, source.m_pickableStats);
            MergeStringDict(target.m_foodEatenStats, source.m_foodEatenStats);
            MergeStringDict(target.m_piecesPlacedStats, source.m_piecesPlacedStats);

            // Kill-modifier dictionaries are paired by index, so counts for the same modifier add
            // together.
            int enemyCount = Mathf.Min(target.m_enemyStats.Length, source.m_enemyStats.Length);
            for (int i = 0; i < enemyCount; i++)
            {
                MergeStringDict(target.m_enemyStats[i], source.m_enemyStats[i]);
            }
        }

        /// <summary>
        /// Adds each non-zero source value to the target, creating the key when it is missing.
        /// Unlike numeric stats, there is no maximum rule here.
        /// </summary>
        private static void MergeStringDict(Dictionary<string, float> target, Dictionary<string, float> source)
        {
            if (source == null)
            {
                return;
            }

            foreach (KeyValuePair<string, float> entry in source)
            {
                if (entry.Value == 0f)
                {
                    continue;
                }

                target.TryGetValue(entry.Key, out float existing);
                target[entry.Key] = existing + entry.Value;
            }
        }

        // ---------------------------------------------------------------
        // Retroactive unlock evaluation
        // ---------------------------------------------------------------

        private static void ReevaluateAllAchievements()
        {
            // Rebuilds every unlock flag from scratch: clear them all, optionally restore platform
            // unlocks, evaluate standalone achievements, then evaluate achievements that depend on
            // others.
            if (Achievements.m_instance == null)
            {
                return;
            }

            var all = new List<Achievement>();

            foreach (AchievementList list in Achievements.m_instance.m_achievementLists)
            {
                foreach (Achievement achievement in list.m_achievements)
                {
                    if (achievement != null)
                    {
                        all.Add(achievement);
                    }
                }
            }

            // Clearing first means the result depends only on the current scope and the platform
            // sync. Earlier in-memory unlocks are not kept.
            foreach (Achievement achievement in all)
            {
                achievement.m_unlocked = false;
            }

            // Achievements already unlocked on the platform are restored before evaluation and are
            // skipped by both passes below, so they fire no event.
            if (Plugin.SyncSteamUnlocks.Value)
            {
                foreach (Achievement achievement in all)
                {
                    if (IsUnlockedOnSteam(achievement))
                    {
                        achievement.m_unlocked = true;
                    }
                }
            }

            bool anyNewUnlock = false;

            // First pass: only achievements without prerequisites, so their flags are settled
            // before any achievement that depends on them is checked.
            foreach (Achievement achievement in all)
            {
                if (achievement.m_otherAchievementTriggers.Count > 0 || achievement.m_unlocked)
                {
                    continue;
                }

                // Lenient build achievements get the game's own lenient check before the normal
                // CheckUnlocked call.
                if (achievement.m_lenientBuildAchievement)
                {
                    Piece.CheckLenientBuildAchUnlocked(achievement);
                }

                if (achievement.CheckUnlocked())
                {
                    Achievements.AchievementEvent(achievement);
                    anyNewUnlock = true;
                }
            }

            // Second pass: achievements with prerequisites, evaluated after the first pass has
            // unlocked whatever it can.
            foreach (Achievement achievement in all)
            {
                if (achievement.m_otherAchievementTriggers.Count == 0 || achievement.m_unlocked)
                {
                    continue;
                }

                if (achievement.CheckUnlocked())
                {
                    Achievements.AchievementEvent(achievement);
                    anyNewUnlock = true;
                }
            }

            // The platform's achievement manager is synchronised only when this run fired at least
            // one unlock event.
            if (anyNewUnlock)
            {
                Splatform.PlatformManager.DistributionPlatform?.AchievementManager?.Synchronize();
            }
        }

        /// <summary>
        /// Asks Steamworks for the achievement's platform id. A missing id, a failed query or any
        /// exception all give false, and exceptions are logged at debug level.
        /// </summary>
        private static bool IsUnlockedOnSteam(Achievement achievement)
        {
            try
            {
                string platformId = Achievements.GetAchievementInternalPlatformId(achievement);
                // GetAchievement's return value reports whether the query worked; the out value
                // holds the unlock state.
                if (!string.IsNullOrEmpty(platformId) && Steamworks.SteamUserStats.GetAchievement(platformId, out bool unlocked))
                {
                    return unlocked;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogDebug("Steam unlock check skipped for " + achievement.m_id + ": " + e.Message);
            }

            return false;
        }

        // ---------------------------------------------------------------
        // Dynamic trigger cache (character->trophy map, cooking conversions,
        // per-achievement target stat sets)
        // ---------------------------------------------------------------

        private static void EnsureRevealedLoaded()
        {
            // Lazy one-time load of the comma-separated reveal list from the config into
            // RevealedIds.
            if (_revealedLoaded)
            {
                return;
            }

            _revealedLoaded = true;

            string raw = Plugin.RevealedAchievementIds.Value;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return;
            }

            // Empty pieces are dropped and each id is trimmed, so "a, ,b" yields "a" and "b".
            foreach (string id in raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                RevealedIds.Add(id.Trim());
            }
        }

        /// <summary>
        /// Clears and refills the target sets and both name maps. It reads prefabs from the network
        /// scene and trigger lists from specific achievement ids, and skips each source that does
        /// not exist yet.
        /// </summary>
        private static void RebuildTriggerCaches()
        {
            CraftTargets.Clear();
            CookTargets.Clear();
            FoodEatenTargets.Clear();
            BuildPieceTargets.Clear();
            EnemyTargets.Clear();
            TrophyTargets.Clear();
            FishTargets.Clear();
            RawToCookedMap.Clear();
            CharacterTrophyMap.Clear();

            // Without a scene the trophy and cooking maps stay empty. TryGetCharacterTrophy can
            // still fill the trophy map later.
            if (ZNetScene.instance != null)
            {
                foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
                {
                    if (prefab == null)
                    {
                        continue;
                    }

                    Character character = prefab.GetComponent<Character>();
                    // The first prefab with a given creature name wins. Creatures with no trophy
                    // are not stored here.
                    if (character != null && !string.IsNullOrEmpty(character.m_name) && !CharacterTrophyMap.ContainsKey(character.m_name))
                    {
                        string trophy = FindTrophyDropName(prefab.GetComponent<CharacterDrop>());
                        if (!string.IsNullOrEmpty(trophy))
                        {
                            CharacterTrophyMap[character.m_name] = trophy;
                        }
                    }

                    CookingStation station = prefab.GetComponent<CookingStation>();
                    if (station == null)
                    {
                        continue;
                    }

                    // Each cooking-station conversion is a candidate raw-to-cooked pair.
                    foreach (CookingStation.ItemConversion conversion in station.m_conversion)
                    {
                        string fromName = conversion.m_from?.m_itemData?.m_shared?.m_name;
                        ItemDrop.ItemData.SharedData toShared = conversion.m_to?.m_itemData?.m_shared;

                        if (string.IsNullOrEmpty(fromName) || toShared == null || string.IsNullOrEmpty(toShared.m_name))
                        {
                            continue;
                        }

                        // Only conversions whose output is a consumable with positive food value
                        // are kept.
                        if (toShared.m_food <= 0f || toShared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
                        {
                            continue;
                        }

                        if (!RawToCookedMap.ContainsKey(fromName))
                        {
                            RawToCookedMap[fromName] = toShared.m_name;
                        }
                    }
                }
            }

            if (Achievements.m_instance == null)
            {
                return;
            }

            foreach (AchievementList list in Achievements.m_instance.m_achievementLists)
            {
                foreach (Achievement achievement in list.m_achievements)
                {
                    // Targets are taken only from these achievement ids. Ids that are not listed
                    // add nothing.
                    switch (achievement.m_id)
                    {
                        case "AllItemCraft":
                        case "AllWeaponCraft":
                            foreach (Achievement.DictStatRequirement req in achievement.m_itemCraftTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    CraftTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "AllFoodCooked":
                            // Cooking targets come from the item-craft triggers, which is why
                            // HasCraftedItem is used to check them.
                            foreach (Achievement.DictStatRequirement req in achievement.m_itemCraftTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    CookTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "AllFoodEaten":
                            foreach (Achievement.DictStatRequirement req in achievement.m_foodEatenTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    FoodEatenTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "AllBuildPieces":
                            foreach (Achievement.DictStatRequirement req in achievement.m_piecePlacedTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    BuildPieceTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "KillAllCreatures":
                        case "KillAllCreaturesHard":
                            // Enemy targets come from kill triggers, and TryGetCharacterTrophy and
                            // IsEnemyTarget match them against creature m_name.
                            foreach (Achievement.EnemyStatRequirement req in achievement.m_enemyStatsTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    EnemyTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "FindAllTrophies":
                            foreach (Achievement.DictStatRequirement req in achievement.m_itemPickupTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    TrophyTargets.Add(req.m_stat);
                                }
                            }
                            break;

                        case "GrindFish":
                            foreach (Achievement.DictStatRequirement req in achievement.m_pickableTriggers)
                            {
                                if (!string.IsNullOrEmpty(req.m_stat))
                                {
                                    FishTargets.Add(req.m_stat);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Diagnostic dump of every achievement with its resolved display mode,
        /// so users can sanity-check the settings table against the actual game data.
        /// </summary>
        private static void DumpAllAchievements()
        {
            if (Achievements.m_instance == null)
            {
                return;
            }

            // A running number across all lists gives each logged entry a stable position.
            int index = 0;

            foreach (AchievementList list in Achievements.m_instance.m_achievementLists)
            {
                foreach (Achievement achievement in list.m_achievements)
                {
                    index++;

                    string name = Localization.instance != null
                        ? Localization.instance.Localize(achievement.m_name)
                        : achievement.m_name;

                    AchievementDisplayMode mode = GetDisplayMode(achievement);

                    // Logged at debug level with a two-digit counter, the localized name, the
                    // secret flag, the difficulty and the resolved mode.
                    Plugin.Log.LogDebug($"[Ach #{index:00}] id={achievement.m_id} | name=\"{name}\" | secret={achievement.m_isSecret} | diff={achievement.m_difficultyRequirement} | mode={mode}");
                }
            }
        }
    }
}
