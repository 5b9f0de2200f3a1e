/*
 * Assigns a biome progression tier to enemies, craftable items, build pieces and tree-chop stats.
 * It combines hand-written tables with indexes built lazily from the running game's spawn lists,
 * ObjectDB recipes, cooking stations, piece prefabs and vegetation. Each public lookup first calls
 * the Ensure* builders it depends on, and a builder marks itself done only once its game singleton
 * exists, so early lookups fall back to tables or Uncategorized and the build retries later. Items
 * resolve recursively through recipes and cooking conversions down to known base materials, with a
 * per-request visiting set breaking cycles. Results are memoised in ItemBiomeCache and
 * PieceBiomeCache, which builders clear when they add data. ResetCache drops everything so it is
 * rebuilt on demand, and the Log* methods emit one summary per key of what could not be
 * classified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AchievementHelper.Services
{
    // Maps Valheim biomes to progression tiers for enemies, craft items, build pieces and trees.
    //
    // Biome masks (Heightmap.Biome, bitmask):
    //   Meadows 1, Swamp 2, Mountain 4, BlackForest 8, Plains 16, AshLands 32,
    //   DeepNorth 64, Ocean 256, Mistlands 512
    //
    // Item shared names come from ItemDrop/recipe requirements.
    public static class BiomeClassifier
    {
        // --- Enemy: overrides first, then the SpawnSystem index ---
        public static BiomeTier GetEnemyBiome(string enemySharedName)
        {
            // Null or empty names return before any index is touched, so no game state is needed
            // for them.
            if (string.IsNullOrEmpty(enemySharedName)) return BiomeTier.Uncategorized;

            // The override table is read before the index is built, so overridden names resolve
            // even when no SpawnSystem exists yet.
            if (EnemyBiomeOverrides.TryGetValue(enemySharedName, out var tier))
                return tier;

            // If no SpawnSystem is reachable the build is skipped and retried on the next call;
            // until then every name without an override comes back Uncategorized.
            EnsureEnemyIndexBuilt();

            // The index holds the lowest tier any enabled, unconditional spawner places the mob
            // in, plus copies of the overrides.
            return EnemyBiomeByName.TryGetValue(enemySharedName, out var indexed)
                ? indexed
                : BiomeTier.Uncategorized;
        }

        // --- Craft item: recipe/cooking chain → Valheim tier of required materials ---
        public static BiomeTier GetItemBiome(string sharedName)
        {
            if (string.IsNullOrEmpty(sharedName)) return BiomeTier.Uncategorized;
            // All three builds run before the cache check because each clears ItemBiomeCache on
            // its first successful run; checking first could return a tier computed from
            // incomplete indexes. The enemy index matters here because it supplies material tiers
            // derived from mob drops.
            EnsureEnemyIndexBuilt();
            EnsureItemIndexBuilt();
            EnsureCookingIndexBuilt();

            // A cache hit skips the recursive resolution entirely.
            if (ItemBiomeCache.TryGetValue(sharedName, out var cached))
                return cached;

            // A fresh guard set per request holds only the chain of items currently being
            // resolved, so an item crafted from itself, directly or through others, ends that
            // branch as Uncategorized.
            var visiting = new HashSet<string>(StringComparer.Ordinal);
            var tier = ResolveItemBiome(sharedName, visiting);
            // Uncategorized results are cached too, so an item stays unclassified until an index
            // build or ResetCache clears the cache.
            ItemBiomeCache[sharedName] = tier;
            return tier;
        }

        // --- Build piece: crafting station tier + required materials ---
        public static BiomeTier GetPieceBiome(string pieceName)
        {
            if (string.IsNullOrEmpty(pieceName)) return BiomeTier.Uncategorized;
            // The item and cooking indexes are needed because piece materials resolve through
            // ResolveItemBiome; the piece index maps the name and supplies station pieces for
            // stations with no level table.
            EnsureEnemyIndexBuilt();
            EnsureItemIndexBuilt();
            EnsureCookingIndexBuilt();
            EnsurePieceIndexBuilt();

            // The cache check follows the builds since EnsurePieceIndexBuilt clears
            // PieceBiomeCache on its first successful run.
            if (PieceBiomeCache.TryGetValue(pieceName, out var cached))
                return cached;

            // Keys are the piece's m_name token; names found neither among ZNetScene prefabs nor
            // in any item's build table end here.
            if (!PieceByName.TryGetValue(pieceName, out var piece) || piece == null)
            {
                // Unknown names are remembered as Uncategorized until the piece cache is cleared.
                PieceBiomeCache[pieceName] = BiomeTier.Uncategorized;
                return BiomeTier.Uncategorized;
            }

            // A new guard set per request; ResolvePieceBiome adds piece keys with a prefix so they
            // cannot collide with item shared names in the same set.
            var visiting = new HashSet<string>(StringComparer.Ordinal);
            var tier = ResolvePieceBiome(piece, visiting);
            PieceBiomeCache[pieceName] = tier;
            return tier;
        }

        // --- Tree chopped: biome where this tree kind spawns (ZoneSystem.m_vegetation), else static table ---
        public static BiomeTier GetTreeStatBiome(PlayerStatType stat)
        {
            // The vegetation index wins over the static table; when ZoneSystem is not ready the
            // build is skipped and only the table answers.
            EnsureTreeIndexBuilt();
            if (TreeBiomeByStat.TryGetValue(stat, out var tier))
                return tier;
            // Stats absent from both sources, including any stat that is not a tree chop, yield
            // Uncategorized.
            return TreeStatBiomes.TryGetValue(stat, out var fallback)
                ? fallback
                : BiomeTier.Uncategorized;
        }

        /// <summary>
        /// A piece's tier is the hardest tier among its material requirements, raised to its
        /// crafting station's level-1 tier when that is harder. Any material resolving to
        /// Uncategorized makes the whole piece Uncategorized, as does a piece with no usable
        /// requirements. This method only reads PieceBiomeCache; GetPieceBiome writes it, and
        /// station pieces reached through GetCraftingStationBiome can reuse earlier answers.
        /// </summary>
        private static BiomeTier ResolvePieceBiome(Piece piece, HashSet<string> visiting)
        {
            if (piece == null) return BiomeTier.Uncategorized;

            // Falls back to the GameObject name when the piece has no m_name, and uses that same
            // name as the cache key.
            var pieceName = !string.IsNullOrEmpty(piece.m_name) ? piece.m_name : piece.name;
            if (PieceBiomeCache.TryGetValue(pieceName, out var cached))
                return cached;

            // The prefix keeps a piece whose name equals an item shared name from tripping the
            // item cycle guard, and the other way round.
            var guardKey = "piece:" + pieceName;
            // A piece already on the current chain, such as a station whose own build cost leads
            // back to itself, cuts this branch off as Uncategorized instead of recursing forever.
            if (!visiting.Add(guardKey))
                return BiomeTier.Uncategorized;

            try
            {
                // Starts at the lowest tier so only real ingredients raise the running maximum;
                // hasMaterials separates an all-Meadows piece from one with nothing to count.
                var materialTier = BiomeTier.Meadows;
                var hasMaterials = false;

                if (piece.m_resources != null)
                {
                    foreach (var req in piece.m_resources)
                    {
                        // Empty slots and zero amounts are not costs and are skipped without
                        // counting as materials.
                        if (req == null || req.m_resItem == null || req.m_amount <= 0) continue;
                        hasMaterials = true;
                        var ingTier = ResolveIngredientBiome(req.m_resItem, visiting);
                        // One unresolvable ingredient returns Uncategorized at once; the finally
                        // block still removes the guard key.
                        if (ingTier == BiomeTier.Uncategorized)
                            return BiomeTier.Uncategorized;
                        if (ingTier > materialTier)
                            materialTier = ingTier;
                    }
                }

                // Example: Wood (Meadows) and Bronze (BlackForest) give BlackForest; an empty or
                // fully skipped requirement list gives Uncategorized.
                var tier = hasMaterials ? materialTier : BiomeTier.Uncategorized;
                // Stations flagged m_upgrader are skipped, and a station can only raise a tier the
                // materials already produced.
                if (tier != BiomeTier.Uncategorized
                    && piece.m_craftingStation != null
                    && !piece.m_craftingStation.m_upgrader)
                {
                    // Pieces are treated as needing station level 1, so table-driven stations
                    // contribute their first entry; for example $piece_forge gives BlackForest.
                    var stationTier = GetCraftingStationBiome(piece.m_craftingStation, 1, visiting);
                    if (stationTier != BiomeTier.Uncategorized && stationTier > tier)
                        tier = stationTier;
                }

                return tier;
            }
            finally
            {
                // Removing the key on every exit, including early returns, lets sibling branches
                // visit the same piece again; only ancestors on the current chain are blocked.
                visiting.Remove(guardKey);
            }
        }

        /// <summary>
        /// Logs one summary per logKey: how many of the given pieces are uncategorized and which
        /// unknown materials most often block them. Each material counts at most once per piece, so
        /// a count is the number of pieces it affects.
        /// </summary>
        public static void LogUncategorizedPieces(string logKey, IEnumerable<string> pieceNames)
        {
            // The pieces: prefix lets the same logKey still produce enemy and item summaries; the
            // set ignores case, so keys differing only in case log once.
            if (!LoggedSummaryKeys.Add("pieces:" + logKey))
                return;

            EnsureEnemyIndexBuilt();
            EnsureItemIndexBuilt();
            EnsureCookingIndexBuilt();
            // The builds are ensured here as well because PieceByName and the recipe and cooking
            // maps are read directly below, not only through GetPieceBiome.
            EnsurePieceIndexBuilt();

            // Ignores case like the material tables, so prefab names differing only in case share
            // one count.
            var unknownCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var uncategorized = 0;

            foreach (var pieceName in pieceNames)
            {
                // This call also fills PieceBiomeCache for every non-empty name listed.
                if (GetPieceBiome(pieceName) != BiomeTier.Uncategorized)
                    continue;

                uncategorized++;
                // Pieces that are not indexed or have no requirement array cannot be broken down,
                // so they are counted under a MISSING_PIECE: key instead of by material.
                if (!PieceByName.TryGetValue(pieceName, out var piece)
                    || piece == null
                    || piece.m_resources == null)
                {
                    var missingKey = "MISSING_PIECE:" + pieceName;
                    unknownCounts.TryGetValue(missingKey, out var m);
                    unknownCounts[missingKey] = m + 1;
                    continue;
                }

                // visited lives for the whole piece, so a sub-material reached from two
                // requirements is walked once.
                var visited = new HashSet<string>(StringComparer.Ordinal);
                // A set, so a leaf blocking several requirements of one piece is counted once for
                // it.
                var unknownLeaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var req in piece.m_resources)
                {
                    if (req == null || req.m_resItem == null || req.m_amount <= 0) continue;

                    // Each requirement is tried in the same order resolution uses: known prefab
                    // tables, then full item resolution, then a walk into its recipe or cooking
                    // sources.
                    var prefab = Utils.GetPrefabName(req.m_resItem.gameObject);
                    var sharedName = req.m_resItem.m_itemData?.m_shared?.m_name;

                    // Known materials are never the blocker and are skipped.
                    if (!string.IsNullOrEmpty(prefab) && TryGetKnownMaterialBiome(prefab, out _))
                        continue;

                    if (!string.IsNullOrEmpty(sharedName)
                        && GetItemBiome(sharedName) != BiomeTier.Uncategorized)
                        continue;

                    // Items with a recipe or cooking source are broken down further so the log
                    // names the base material rather than the intermediate.
                    if (!string.IsNullOrEmpty(sharedName)
                        && (RecipeBySharedName.ContainsKey(sharedName)
                            || CookingSourcesBySharedName.ContainsKey(sharedName)))
                    {
                        CollectUnknownLeaves(sharedName, visited, unknownLeaves);
                        continue;
                    }

                    // A requirement with no recipe, no cooking source and no known tier is itself
                    // the unknown leaf; one without a prefab name is dropped.
                    if (!string.IsNullOrEmpty(prefab))
                        unknownLeaves.Add(prefab);
                }

                foreach (var leaf in unknownLeaves)
                {
                    unknownCounts.TryGetValue(leaf, out var c);
                    unknownCounts[leaf] = c + 1;
                }
            }

            // When nothing is uncategorized only a debug line is written.
            if (uncategorized == 0)
            {
                Plugin.Log.LogDebug($"[BiomeClassifier] {logKey}: all build pieces categorized.");
                return;
            }

            // Sorted by count descending, ties by key, capped at 30. Example: counts A=3, C=3, B=1
            // print as A(3), C(3), B(1).
            var top = string.Join(", ", unknownCounts
                .OrderByDescending(kvp => kvp.Value)
                .ThenBy(kvp => kvp.Key)
                .Take(30)
                .Select(kvp => $"{kvp.Key}({kvp.Value})"));

            Plugin.Log.LogInfo(
                $"[BiomeClassifier] {logKey}: {uncategorized} uncategorized build pieces. " +
                $"Top unknown materials: {top}");
        }

        /// <summary>
        /// Logs once per logKey the enemies in enemyNames that have no tier, each shown as its
        /// formatted display name followed by the raw shared name.
        /// </summary>
        public static void LogUncategorizedEnemies(string logKey, IEnumerable<string> enemyNames)
        {
            // The enemies: prefix separates this summary from piece and item summaries that use
            // the same logKey.
            if (!LoggedSummaryKeys.Add("enemies:" + logKey))
                return;

            EnsureEnemyIndexBuilt();

            var uncategorized = new List<string>();
            foreach (var enemyName in enemyNames)
            {
                // Duplicates in enemyNames are not removed, so a repeated uncategorized name
                // appears more than once.
                if (GetEnemyBiome(enemyName) != BiomeTier.Uncategorized) continue;
                var display = AchievementService.FormatStatName(enemyName);
                uncategorized.Add($"{display} ({enemyName})");
            }

            if (uncategorized.Count == 0)
            {
                Plugin.Log.LogDebug($"[BiomeClassifier] {logKey}: all enemies categorized.");
                return;
            }

            // Sorting the combined strings orders by display name first, ignoring case.
            uncategorized.Sort(StringComparer.OrdinalIgnoreCase);
            Plugin.Log.LogInfo(
                $"[BiomeClassifier] {logKey}: {uncategorized.Count} uncategorized enemies: " +
                string.Join(", ", uncategorized));
        }

        /// <summary>
        /// One summary per log key for craftable items.
        /// Logs the dominant unknown leaf materials across all uncategorized items.
        /// </summary>
        public static void LogUncategorizedMaterialsForItems(string logKey, IEnumerable<string> sharedNames)
        {
            // The items: prefix keeps this summary independent of the piece and enemy ones for the
            // same key.
            if (!LoggedSummaryKeys.Add("items:" + logKey))
                return;

            EnsureEnemyIndexBuilt();
            EnsureItemIndexBuilt();
            // No piece index is needed; items resolve through recipes and cooking only.
            EnsureCookingIndexBuilt();

            var unknownCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var uncategorizedItems = 0;

            foreach (var sharedName in sharedNames)
            {
                if (GetItemBiome(sharedName) != BiomeTier.Uncategorized)
                    continue;

                uncategorizedItems++;
                // Fresh sets per item, so a leaf shared by several items adds one to its count for
                // each of them.
                var visited = new HashSet<string>(StringComparer.Ordinal);
                var unknownLeaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // The walk starts at the item itself; with neither a recipe nor a cooking source,
                // its own prefab becomes the leaf.
                CollectUnknownLeaves(sharedName, visited, unknownLeaves);

                foreach (var leaf in unknownLeaves)
                {
                    unknownCounts.TryGetValue(leaf, out var c);
                    unknownCounts[leaf] = c + 1;
                }
            }

            if (uncategorizedItems == 0)
            {
                Plugin.Log.LogDebug($"[BiomeClassifier] {logKey}: all craft items categorized.");
                return;
            }

            var top = string.Join(", ", unknownCounts
                .OrderByDescending(kvp => kvp.Value)
                .ThenBy(kvp => kvp.Key)
                .Take(30)
                .Select(kvp => $"{kvp.Key}({kvp.Value})"));

            Plugin.Log.LogInfo(
                $"[BiomeClassifier] {logKey}: {uncategorizedItems} uncategorized craft items. " +
                $"Top unknown base materials: {top}");
        }

        /// <summary>
        /// Lookup order matters: the hand-written table beats the Mold prefix rule, which beats
        /// tiers derived from mob drops, so a drop also listed in BaseMaterialBiomes keeps the
        /// table tier. All three comparisons ignore case.
        /// </summary>
        private static bool TryGetKnownMaterialBiome(string prefabName, out BiomeTier tier)
        {
            if (BaseMaterialBiomes.TryGetValue(prefabName, out tier))
                return true;
            // Example: any prefab name beginning with Mold, in any case, maps to DeepNorth without
            // a table entry.
            if (prefabName.StartsWith("Mold", StringComparison.OrdinalIgnoreCase))
            {
                tier = BiomeTier.DeepNorth;
                return true;
            }
            // Derived tiers exist only once the enemy index has been built, which is why resolvers
            // ensure it first.
            return DerivedMaterialBiomes.TryGetValue(prefabName, out tier);
        }

        // --- Resolution ---
        private static BiomeTier ResolveItemBiome(string sharedName, HashSet<string> visiting)
        {
            // Resolves an item by shared name: cached value, then known prefab tier, then its
            // recipe, then its cooking sources; the first that gives a tier wins. A recipe that
            // fails does not stop the cooking route from being tried.
            if (string.IsNullOrEmpty(sharedName)) return BiomeTier.Uncategorized;

            // Reads results of earlier top-level lookups; nothing inside this recursion writes to
            // the cache.
            if (ItemBiomeCache.TryGetValue(sharedName, out var cached))
                return cached;

            // Known materials return before the cycle guard, so base materials never enter the
            // visiting set and may appear any number of times in a chain.
            if (PrefabNameBySharedName.TryGetValue(sharedName, out var prefab)
                && TryGetKnownMaterialBiome(prefab, out var knownTier))
                return knownTier;

            // An item already on the chain, for example one that cooks back into its own source,
            // ends this branch with Uncategorized.
            if (!visiting.Add(sharedName))
                return BiomeTier.Uncategorized;

            try
            {
                // Recipes with an empty requirement list are ignored, so such items go straight to
                // the cooking route.
                if (RecipeBySharedName.TryGetValue(sharedName, out var recipe)
                    && recipe.m_resources != null
                    && recipe.m_resources.Length > 0)
                {
                    var tier = EvaluateRecipe(recipe, visiting);
                    if (tier != BiomeTier.Uncategorized)
                        return tier;
                }

                if (CookingSourcesBySharedName.TryGetValue(sharedName, out var cookingSources)
                    && cookingSources.Count > 0)
                {
                    // Cooking takes the cheapest route: each source's tier is the harder of its
                    // input's tier and its station's tier, and the lowest of those is kept.
                    var best = BiomeTier.Uncategorized;
                    foreach (var src in cookingSources)
                    {
                        var fromTier = ResolveItemBiome(src.FromSharedName, visiting);
                        if (fromTier == BiomeTier.Uncategorized) continue;
                        // Example: an input at Meadows on piece_cookingstation_iron (Swamp) gives
                        // Swamp; the same input on piece_cookingstation (Meadows) gives Meadows,
                        // so Meadows is the answer. A station with Uncategorized tier leaves the
                        // input tier unchanged.
                        var conversionTier = fromTier;
                        if (src.StationBiome != BiomeTier.Uncategorized
                            && src.StationBiome > conversionTier)
                            conversionTier = src.StationBiome;
                        // best starts as Uncategorized and is replaced only by a candidate that
                        // compares lower; unresolvable inputs were skipped above.
                        if (conversionTier < best)
                            best = conversionTier;
                    }

                    if (best != BiomeTier.Uncategorized)
                        return best;
                }

                return BiomeTier.Uncategorized;
            }
            finally
            {
                // Removing the name in finally, even after an early return, blocks only ancestors;
                // siblings may resolve the same item again.
                visiting.Remove(sharedName);
            }
        }

        /// <summary>
        /// Evaluates one recipe. With m_requireOnlyOneIngredient it takes the lowest tier among
        /// resolvable alternatives, ignoring unresolvable ones; otherwise it takes the highest tier
        /// and fails on any unresolvable ingredient. The material tier is then raised to the
        /// station's tier for the recipe's minimum station level.
        /// </summary>
        private static BiomeTier EvaluateRecipe(Recipe recipe, HashSet<string> visiting)
        {
            BiomeTier materialTier;

            if (recipe.m_requireOnlyOneIngredient)
            {
                // Alternative materials — cheapest path wins.
                var bestAlt = BiomeTier.Uncategorized;
                foreach (var req in recipe.m_resources)
                {
                    // Empty slots, zero amounts and resources flagged m_upgraderResource are left
                    // out in both modes.
                    if (req == null || req.m_resItem == null || req.m_amount <= 0 || req.m_upgraderResource)
                        continue;
                    var ingTier = ResolveIngredientBiome(req.m_resItem, visiting);
                    if (ingTier == BiomeTier.Uncategorized) continue;
                    // Only alternatives that resolve compete; if none does, bestAlt stays
                    // Uncategorized and the recipe fails below.
                    if (ingTier < bestAlt)
                        bestAlt = ingTier;
                }

                materialTier = bestAlt;
            }
            else
            {
                // All materials required — hardest ingredient biome.
                var hardest = BiomeTier.Meadows;
                var hasMaterials = false;
                foreach (var req in recipe.m_resources)
                {
                    if (req == null || req.m_resItem == null || req.m_amount <= 0 || req.m_upgraderResource)
                        continue;
                    hasMaterials = true;
                    var ingTier = ResolveIngredientBiome(req.m_resItem, visiting);
                    // Every ingredient is needed here, so one unknown ingredient makes the whole
                    // recipe Uncategorized.
                    if (ingTier == BiomeTier.Uncategorized)
                        return BiomeTier.Uncategorized;
                    if (ingTier > hardest)
                        hardest = ingTier;
                }

                // A recipe whose requirements are all skipped has no materials and gives
                // Uncategorized rather than Meadows.
                materialTier = hasMaterials ? hardest : BiomeTier.Uncategorized;
            }

            if (materialTier == BiomeTier.Uncategorized)
                return BiomeTier.Uncategorized;

            // Example: Wood (Meadows) and Bronze (BlackForest) at $piece_forge with
            // m_minStationLevel 4 read index 3, Swamp, which is harder than BlackForest, so Swamp
            // is returned.
            if (recipe.m_craftingStation != null && !recipe.m_craftingStation.m_upgrader)
            {
                // A station tier only raises the result; a lower or unknown station tier leaves
                // the material tier.
                var stationTier = GetCraftingStationBiome(
                    recipe.m_craftingStation, recipe.m_minStationLevel, visiting);
                if (stationTier != BiomeTier.Uncategorized && stationTier > materialTier)
                    return stationTier;
            }

            return materialTier;
        }

        /// <summary>
        /// Checks the ingredient's prefab name against the known tables first, which covers drops
        /// and base items without recipes, then falls back to full resolution by shared name.
        /// </summary>
        private static BiomeTier ResolveIngredientBiome(ItemDrop resItem, HashSet<string> visiting)
        {
            var prefab = Utils.GetPrefabName(resItem.gameObject);
            if (!string.IsNullOrEmpty(prefab) && TryGetKnownMaterialBiome(prefab, out var known))
                return known;

            // An ItemDrop without item data or shared name cannot be resolved, so the ingredient
            // is Uncategorized.
            var sharedName = resItem.m_itemData?.m_shared?.m_name;
            return string.IsNullOrEmpty(sharedName)
                ? BiomeTier.Uncategorized
                : ResolveItemBiome(sharedName, visiting);
        }

        /// <summary>
        /// Non-upgrader station: fixed tier by station name and <paramref name="minLevel"/>;
        /// otherwise falls back to the station piece's own build cost.
        /// </summary>
        private static BiomeTier GetCraftingStationBiome(
            CraftingStation station, int minLevel, HashSet<string> visiting)
        {
            // Stations flagged m_upgrader get no tier here; callers skip them too.
            if (station == null || string.IsNullOrEmpty(station.m_name) || station.m_upgrader)
                return BiomeTier.Uncategorized;

            if (StationLevelBiomes.TryGetValue(station.m_name, out var tiers) && tiers.Length > 0)
            {
                // Clamps minLevel - 1 into the array: level 0 or 1 reads index 0 and levels past
                // the end read the last entry. Example: $piece_workbench at level 5 reads index 4,
                // Mountain, and level 9 reads Mountain as well.
                var idx = Math.Max(0, Math.Min(minLevel - 1, tiers.Length - 1));
                return tiers[idx];
            }

            // Stations without a level table fall back to the build cost of the station piece,
            // which needs the piece index.
            EnsurePieceIndexBuilt();
            // The station's own Piece component is tried first; otherwise the piece is looked up
            // by the station's m_name.
            var stationPiece = station.GetComponent<Piece>();
            if (stationPiece == null)
                PieceByName.TryGetValue(station.m_name, out stationPiece);

            // Passing the shared visiting set means a station piece that requires its own station
            // ends as Uncategorized instead of looping.
            return stationPiece != null
                ? ResolvePieceBiome(stationPiece, visiting)
                : BiomeTier.Uncategorized;
        }

        /// <summary>
        /// Walks the recipe and cooking graph below an item and collects prefab names of materials
        /// that have no tier and nothing further to break down. visited is never unmarked, so each
        /// shared name is expanded at most once per walk, which also stops cycles.
        /// </summary>
        private static void CollectUnknownLeaves(
            string sharedName,
            HashSet<string> visited,
            HashSet<string> unknownLeaves)
        {
            if (string.IsNullOrEmpty(sharedName) || !visited.Add(sharedName))
                return;

            // Known materials are never leaves.
            if (PrefabNameBySharedName.TryGetValue(sharedName, out var prefab)
                && TryGetKnownMaterialBiome(prefab, out _))
                return;

            // Filters requirements as EvaluateRecipe does, but visits every one regardless of
            // m_requireOnlyOneIngredient so all blockers get listed.
            if (RecipeBySharedName.TryGetValue(sharedName, out var recipe)
                && recipe.m_resources != null
                && recipe.m_resources.Length > 0)
            {
                var anyReq = false;
                foreach (var req in recipe.m_resources)
                {
                    if (req == null || req.m_resItem == null || req.m_amount <= 0 || req.m_upgraderResource)
                        continue;

                    anyReq = true;
                    var childPrefab = Utils.GetPrefabName(req.m_resItem.gameObject);
                    var childShared = req.m_resItem.m_itemData?.m_shared?.m_name;

                    if (!string.IsNullOrEmpty(childPrefab)
                        && TryGetKnownMaterialBiome(childPrefab, out _))
                        continue;

                    // Children that resolve on their own are not blockers; this check may run full
                    // resolution and cache their tiers.
                    if (!string.IsNullOrEmpty(childShared)
                        && GetItemBiome(childShared) != BiomeTier.Uncategorized)
                        continue;

                    // Children with a recipe or cooking source are expanded; children with neither
                    // are recorded as leaves by prefab name, and a child with no prefab name is
                    // dropped.
                    if (!string.IsNullOrEmpty(childShared)
                        && (RecipeBySharedName.ContainsKey(childShared)
                            || CookingSourcesBySharedName.ContainsKey(childShared)))
                        CollectUnknownLeaves(childShared, visited, unknownLeaves);
                    else if (!string.IsNullOrEmpty(childPrefab))
                        unknownLeaves.Add(childPrefab);
                }

                // Only a recipe with at least one usable requirement ends the walk here; otherwise
                // cooking sources and finally the item itself are tried.
                if (anyReq)
                    return;
            }

            // Every cooking input is expanded, whether or not it resolves on its own.
            if (CookingSourcesBySharedName.TryGetValue(sharedName, out var sources)
                && sources.Count > 0)
            {
                foreach (var src in sources)
                    CollectUnknownLeaves(src.FromSharedName, visited, unknownLeaves);
                return;
            }

            // An item with no usable recipe requirements and no cooking source is itself the leaf,
            // when its prefab name is known.
            if (PrefabNameBySharedName.TryGetValue(sharedName, out var leafPrefab)
                && !string.IsNullOrEmpty(leafPrefab))
                unknownLeaves.Add(leafPrefab);
        }

        // --- Indexes built from live game state (cached until ResetCache) ---
        private static readonly Dictionary<string, BiomeTier> EnemyBiomeByName =
            new Dictionary<string, BiomeTier>(StringComparer.Ordinal);
        /// <summary>
        /// Tier of each mob-dropped item prefab, filled by DeriveDropsFromCharacterPrefab and
        /// checked last by TryGetKnownMaterialBiome.
        /// </summary>
        private static readonly Dictionary<string, BiomeTier> DerivedMaterialBiomes =
            new Dictionary<string, BiomeTier>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Crafting recipe per output shared name; the first enabled, craftable recipe in ObjectDB
        /// order is kept.
        /// </summary>
        private static readonly Dictionary<string, Recipe> RecipeBySharedName =
            new Dictionary<string, Recipe>(StringComparer.Ordinal);
        /// <summary>
        /// Cooking conversions keyed by output shared name; each entry holds one input and the tier
        /// of the station converting it, and several stations may list the same input.
        /// </summary>
        private static readonly Dictionary<string, List<CookingConversionSource>> CookingSourcesBySharedName =
            new Dictionary<string, List<CookingConversionSource>>(StringComparer.Ordinal);
        /// <summary>
        /// Build pieces by m_name token, preferring an enabled prefab over a disabled one with the
        /// same name.
        /// </summary>
        private static readonly Dictionary<string, Piece> PieceByName =
            new Dictionary<string, Piece>(StringComparer.Ordinal);
        /// <summary>
        /// Prefab name for a shared name; the first writer wins, so a name recorded by an earlier
        /// build is never replaced by a later one.
        /// </summary>
        private static readonly Dictionary<string, string> PrefabNameBySharedName =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Memoised tiers for top-level item lookups, Uncategorized included; cleared when the
        /// enemy, item or cooking index is first built.
        /// </summary>
        private static readonly Dictionary<string, BiomeTier> ItemBiomeCache =
            new Dictionary<string, BiomeTier>(StringComparer.Ordinal);
        /// <summary>
        /// Memoised piece tiers, Uncategorized included; cleared when the piece index is built.
        /// </summary>
        private static readonly Dictionary<string, BiomeTier> PieceBiomeCache =
            new Dictionary<string, BiomeTier>(StringComparer.Ordinal);
        /// <summary>
        /// Lowest vegetation tier found for each tree-chop stat.
        /// </summary>
        private static readonly Dictionary<PlayerStatType, BiomeTier> TreeBiomeByStat =
            new Dictionary<PlayerStatType, BiomeTier>();
        /// <summary>
        /// Prefixed summary keys already logged, compared ignoring case.
        /// </summary>
        private static readonly HashSet<string> LoggedSummaryKeys =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Each flag is set only once its source is available, so a failed attempt leaves it false
        /// and the build retries on the next lookup.
        /// </summary>
        private static bool _enemyIndexBuilt;
        private static bool _itemIndexBuilt;
        private static bool _cookingIndexBuilt;
        private static bool _pieceIndexBuilt;
        private static bool _treeIndexBuilt;

        /// <summary>
        /// Drops every index, cache and logged summary key; the next lookup rebuilds what it needs
        /// from whatever game state exists then.
        /// </summary>
        public static void ResetCache()
        {
            EnemyBiomeByName.Clear();
            DerivedMaterialBiomes.Clear();
            RecipeBySharedName.Clear();
            CookingSourcesBySharedName.Clear();
            PieceByName.Clear();
            PrefabNameBySharedName.Clear();
            ItemBiomeCache.Clear();
            PieceBiomeCache.Clear();
            TreeBiomeByStat.Clear();
            // Clearing the log keys lets each summary be logged again after a reset.
            LoggedSummaryKeys.Clear();
            _enemyIndexBuilt = false;
            _itemIndexBuilt = false;
            _cookingIndexBuilt = false;
            _pieceIndexBuilt = false;
            _treeIndexBuilt = false;
        }

        #region SpawnSystem index

        /// <summary>
        /// Builds EnemyBiomeByName from the world's spawn lists and enabled alternative-biome spawn
        /// lists, then derives material tiers from what those mobs drop.
        /// </summary>
        private static void EnsureEnemyIndexBuilt()
        {
            if (_enemyIndexBuilt) return;

            // The zone control prefab's SpawnSystem is preferred; a live SpawnSystem instance is
            // the fallback.
            var spawn = (ZoneSystem.instance != null && ZoneSystem.instance.m_zoneCtrlPrefab != null)
                ? ZoneSystem.instance.m_zoneCtrlPrefab.GetComponent<SpawnSystem>()
                : null;

            if (spawn == null && SpawnSystem.m_instances != null && SpawnSystem.m_instances.Count > 0)
                spawn = SpawnSystem.m_instances[0];

            // Without any SpawnSystem the flag stays false, so the build is retried on the next
            // call.
            if (spawn == null)
                return;

            // The flag is set before indexing; cached item tiers are dropped because derived drop
            // tiers are about to change which materials count as known.
            _enemyIndexBuilt = true;
            ItemBiomeCache.Clear();

            var spawnedPrefabs = new List<GameObject>();

            if (spawn.m_spawnLists != null)
            {
                foreach (var list in spawn.m_spawnLists)
                {
                    if (list == null || list.m_spawners == null) continue;
                    // Regular lists pass mask 0, meaning each spawner's own biome mask is used as
                    // is.
                    IndexSpawnerList(list.m_spawners, 0, spawnedPrefabs);
                }
            }

            if (AltBiomeList.m_altBiomes != null)
            {
                foreach (var alt in AltBiomeList.m_altBiomes)
                {
                    if (alt == null || !alt.m_enabled || alt.m_spawn == null) continue;
                    // Alternative lists pass their biome so spawners are clamped to it in
                    // IndexSpawnerList.
                    IndexSpawnerList(alt.m_spawn, alt.m_biome, spawnedPrefabs);
                }
            }

            // Overrides are copied in after spawn indexing and replace any indexed tier, so drop
            // derivation below uses the override tiers.
            foreach (var kvp in EnemyBiomeOverrides)
                EnemyBiomeByName[kvp.Key] = kvp.Value;

            // Each prefab is processed once: spawned prefabs first, then every ZNetScene prefab,
            // which reaches mobs that have an override but no spawner.
            var derivedFrom = new HashSet<GameObject>();
            foreach (var go in spawnedPrefabs)
            {
                if (go == null || !derivedFrom.Add(go)) continue;
                DeriveDropsFromCharacterPrefab(go);
            }

            if (ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null)
            {
                foreach (var prefab in ZNetScene.instance.m_prefabs)
                {
                    if (prefab == null || !derivedFrom.Add(prefab)) continue;
                    DeriveDropsFromCharacterPrefab(prefab);
                }
            }

            Plugin.Log.LogDebug(
                $"[BiomeClassifier] Indexed {EnemyBiomeByName.Count} enemies from SpawnSystem " +
                $"and derived {DerivedMaterialBiomes.Count} material biomes from mob drops.");
        }

        /// <summary>
        /// Records the lowest tier at which each enabled spawner places a character, and collects
        /// the prefabs it indexed for drop derivation.
        /// </summary>
        private static void IndexSpawnerList(
            List<SpawnSystem.SpawnData> spawners,
            Heightmap.Biome fallbackBiomeMask,
            List<GameObject> spawnedPrefabs)
        {
            foreach (var sd in spawners)
            {
                // Disabled, dev-disabled and prefab-less spawners do not count.
                if (sd == null || !sd.m_enabled || sd.m_devDisabled) continue;
                if (sd.m_prefab == null) continue;
                // Spawners gated on a global key or a persistent event are skipped, so only
                // unconditional spawns set a mob's tier.
                if (!string.IsNullOrEmpty(sd.m_requiredGlobalKey)
                    || !string.IsNullOrEmpty(sd.m_requiredPersistentEvent))
                    continue;

                // Only prefabs with a named Character are indexed; the key is its m_name token.
                var character = sd.m_prefab.GetComponent<Character>();
                if (character == null || string.IsNullOrEmpty(character.m_name)) continue;

                var mask = sd.m_biome;
                // With a list biome, the spawner mask is intersected with it and no overlap falls
                // back to the list biome. Example: spawner mask 9 (Meadows|BlackForest) in a
                // BlackForest list (8) gives 8, BlackForest; in a Swamp list (2) the intersection
                // is 0, so 2, Swamp.
                if (fallbackBiomeMask != 0)
                {
                    var inBiome = mask & fallbackBiomeMask;
                    mask = inBiome != 0 ? inBiome : fallbackBiomeMask;
                }

                // Masks with none of the mapped biome bits give Uncategorized and the spawner is
                // ignored.
                var tier = MapLowestBiome(mask);
                if (tier == BiomeTier.Uncategorized) continue;

                // Added before the tier comparison, so a prefab can appear more than once; the
                // caller skips duplicates.
                spawnedPrefabs.Add(sd.m_prefab);

                // When several spawners place the same character, the lowest tier is kept.
                if (!EnemyBiomeByName.TryGetValue(character.m_name, out var existing)
                    || tier < existing)
                {
                    EnemyBiomeByName[character.m_name] = tier;
                }
            }
        }

        /// <summary>
        /// Mob resource drops (CharacterDrop) share the mob's spawn biome; when several mobs
        /// drop the same item, the lowest tier wins. Only direct drops are derived here.
        /// </summary>
        private static void DeriveDropsFromCharacterPrefab(GameObject prefab)
        {
            // Only characters already tiered in EnemyBiomeByName pass their tier to their drops.
            var character = prefab.GetComponent<Character>();
            if (character == null || string.IsNullOrEmpty(character.m_name)) return;
            if (!EnemyBiomeByName.TryGetValue(character.m_name, out var mobTier)
                || mobTier == BiomeTier.Uncategorized)
                return;

            var drop = prefab.GetComponent<CharacterDrop>();
            if (drop == null || drop.m_drops == null) return;

            foreach (var entry in drop.m_drops)
            {
                if (entry == null || entry.m_prefab == null) continue;
                // Drops with no chance or a zero maximum amount are skipped.
                if (entry.m_chance <= 0f || entry.m_amountMax <= 0) continue;
                // Only drops carrying an ItemDrop component become material tiers.
                if (entry.m_prefab.GetComponent<ItemDrop>() == null) continue;

                // Keyed by prefab name, the same key TryGetKnownMaterialBiome checks.
                var prefabName = Utils.GetPrefabName(entry.m_prefab);
                if (string.IsNullOrEmpty(prefabName)) continue;

                if (!DerivedMaterialBiomes.TryGetValue(prefabName, out var existing)
                    || mobTier < existing)
                {
                    DerivedMaterialBiomes[prefabName] = mobTier;
                }
            }
        }

        /// <summary>
        /// Picks one tier from a possibly multi-bit mask by testing biomes in progression order
        /// rather than bit order. Example: Swamp|Ocean (2|256) gives Ocean because Ocean is tested
        /// before Swamp; Meadows|Plains (1|16) gives Meadows.
        /// </summary>
        private static BiomeTier MapLowestBiome(Heightmap.Biome mask)
        {
            if ((mask & Heightmap.Biome.Meadows) != 0) return BiomeTier.Meadows;
            if ((mask & Heightmap.Biome.BlackForest) != 0) return BiomeTier.BlackForest;
            if ((mask & Heightmap.Biome.Ocean) != 0) return BiomeTier.Ocean;
            if ((mask & Heightmap.Biome.Swamp) != 0) return BiomeTier.Swamp;
            if ((mask & Heightmap.Biome.Mountain) != 0) return BiomeTier.Mountain;
            if ((mask & Heightmap.Biome.Plains) != 0) return BiomeTier.Plains;
            if ((mask & Heightmap.Biome.Mistlands) != 0) return BiomeTier.Mistlands;
            if ((mask & Heightmap.Biome.AshLands) != 0) return BiomeTier.Ashlands;
            if ((mask & Heightmap.Biome.DeepNorth) != 0) return BiomeTier.DeepNorth;
            return BiomeTier.Uncategorized;
        }

        #endregion

        #region ObjectDB / recipes / cooking indexes

        // Index every ObjectDB item (prefab → shared name), every enabled non-upgrader recipe,
        // and the Cooking/Oven conversion graph.

        private static void EnsureItemIndexBuilt()
        {
            // Needs ObjectDB; before it exists the build is skipped and retried later.
            if (_itemIndexBuilt || ObjectDB.instance == null) return;

            _itemIndexBuilt = true;
            // Tiers cached before recipes were indexed may be Uncategorized, so the cache is
            // dropped.
            ItemBiomeCache.Clear();

            foreach (var prefab in ObjectDB.instance.m_items)
            {
                if (prefab == null) continue;
                var shared = prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;
                if (string.IsNullOrEmpty(shared)) continue;
                // The first ObjectDB prefab for a shared name wins.
                if (!PrefabNameBySharedName.ContainsKey(shared))
                    PrefabNameBySharedName[shared] = Utils.GetPrefabName(prefab);
            }

            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                // Disabled recipes, upgrade-only recipes and recipes at m_upgrader stations are
                // left out, so only recipes that craft a new item are indexed.
                if (recipe == null || recipe.m_item == null || !recipe.m_enabled) continue;
                if (recipe.m_noCraftOnlyUpgrade) continue;

                var station = recipe.m_craftingStation;
                if (station != null && station.m_upgrader) continue;

                var sharedName = recipe.m_item.m_itemData?.m_shared?.m_name;
                if (string.IsNullOrEmpty(sharedName)) continue;

                if (!PrefabNameBySharedName.ContainsKey(sharedName))
                    PrefabNameBySharedName[sharedName] =
                        Utils.GetPrefabName(recipe.m_item.gameObject);

                // When several recipes make the same item, the first in ObjectDB order is kept.
                if (!RecipeBySharedName.ContainsKey(sharedName))
                    RecipeBySharedName[sharedName] = recipe;
            }
        }

        /// <summary>
        /// Indexes every CookingStation conversion among ZNetScene prefabs, keyed by the output
        /// item.
        /// </summary>
        private static void EnsureCookingIndexBuilt()
        {
            if (_cookingIndexBuilt || ZNetScene.instance == null || ZNetScene.instance.m_prefabs == null)
                return;

            _cookingIndexBuilt = true;
            // Cooking sources change item resolution, so cached item tiers are dropped.
            ItemBiomeCache.Clear();

            var added = 0;
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null) continue;

                var station = prefab.GetComponent<CookingStation>();
                if (station == null || station.m_conversion == null) continue;

                var stationPrefab = Utils.GetPrefabName(prefab);
                // Station tier comes from CookingStationBiomes by prefab name; unlisted stations
                // get Uncategorized, which ResolveItemBiome treats as adding nothing above the
                // input tier.
                var stationTier = CookingStationBiomes.TryGetValue(stationPrefab, out var st)
                    ? st
                    : BiomeTier.Uncategorized;

                foreach (var conv in station.m_conversion)
                {
                    var fromShared = conv?.m_from?.m_itemData?.m_shared?.m_name;
                    var toShared = conv?.m_to?.m_itemData?.m_shared?.m_name;
                    if (string.IsNullOrEmpty(fromShared) || string.IsNullOrEmpty(toShared)) continue;
                    // A conversion from an item to itself would only add a cycle and is skipped.
                    if (fromShared == toShared) continue;

                    // Inputs and outputs are both recorded so known-material checks and
                    // CollectUnknownLeaves can find their prefab names.
                    if (!PrefabNameBySharedName.ContainsKey(fromShared))
                        PrefabNameBySharedName[fromShared] =
                            Utils.GetPrefabName(conv.m_from.gameObject);
                    if (!PrefabNameBySharedName.ContainsKey(toShared))
                        PrefabNameBySharedName[toShared] =
                            Utils.GetPrefabName(conv.m_to.gameObject);

                    if (!CookingSourcesBySharedName.TryGetValue(toShared, out var list))
                    {
                        list = new List<CookingConversionSource>();
                        CookingSourcesBySharedName[toShared] = list;
                    }

                    // The same input may be added by several stations; each becomes its own
                    // candidate route.
                    list.Add(new CookingConversionSource(fromShared, stationTier));
                    added++;
                }
            }

            Plugin.Log.LogDebug($"[BiomeClassifier] Indexed {added} cooking conversions.");
        }

        /// <summary>
        /// Maps piece m_name tokens to prefabs, first from ZNetScene and then from item build
        /// tables.
        /// </summary>
        private static void EnsurePieceIndexBuilt()
        {
            if (_pieceIndexBuilt || ZNetScene.instance == null || ZNetScene.instance.m_prefabs == null)
                return;

            _pieceIndexBuilt = true;
            // Cached piece tiers, including misses for names not indexed yet, are dropped.
            PieceBiomeCache.Clear();

            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null) continue;
                var piece = prefab.GetComponent<Piece>();
                if (piece == null || string.IsNullOrEmpty(piece.m_name)) continue;
                // The first prefab for a name wins unless a later one is enabled and the stored
                // one is not.
                if (!PieceByName.TryGetValue(piece.m_name, out var existing)
                    || (!existing.m_enabled && piece.m_enabled))
                {
                    PieceByName[piece.m_name] = piece;
                }
            }

            // Build-table pieces only fill names ZNetScene did not provide.
            if (ObjectDB.instance != null && ObjectDB.instance.m_items != null)
            {
                foreach (var prefab in ObjectDB.instance.m_items)
                {
                    if (prefab == null) continue;
                    var table = prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
                    if (table == null || table.m_pieces == null) continue;
                    foreach (var pieceGo in table.m_pieces)
                    {
                        if (pieceGo == null) continue;
                        var piece = pieceGo.GetComponent<Piece>();
                        if (piece == null || string.IsNullOrEmpty(piece.m_name)) continue;
                        if (!PieceByName.ContainsKey(piece.m_name))
                            PieceByName[piece.m_name] = piece;
                    }
                }
            }

            Plugin.Log.LogDebug($"[BiomeClassifier] Indexed {PieceByName.Count} build pieces.");
        }

        /// <summary>
        /// Builds TreeBiomeByStat from ZoneSystem vegetation: for each enabled tree whose log
        /// prefab carries an ImpactEffect, its hit-variant stat gets the lowest tier the vegetation
        /// entry spawns in.
        /// </summary>
        private static void EnsureTreeIndexBuilt()
        {
            if (_treeIndexBuilt || ZoneSystem.instance == null || ZoneSystem.instance.m_vegetation == null)
                return;

            _treeIndexBuilt = true;
            TreeBiomeByStat.Clear();

            foreach (var veg in ZoneSystem.instance.m_vegetation)
            {
                if (veg == null || !veg.m_enable || veg.m_prefab == null) continue;
                var tree = veg.m_prefab.GetComponent<TreeBase>();
                if (tree == null || tree.m_logPrefab == null) continue;
                var impact = tree.m_logPrefab.GetComponent<ImpactEffect>();
                if (impact == null) continue;
                var stat = impact.m_hitVariant;
                // Only stats whose enum value lies between FirTreeChopped and PineTreeChopped
                // inclusive are accepted; other hit variants are ignored.
                if (stat < PlayerStatType.FirTreeChopped || stat > PlayerStatType.PineTreeChopped) continue;

                var tier = MapLowestBiome(veg.m_biome);
                if (tier == BiomeTier.Uncategorized) continue;

                // Several vegetation entries can share a stat; the lowest tier is kept.
                if (!TreeBiomeByStat.TryGetValue(stat, out var existing) || tier < existing)
                    TreeBiomeByStat[stat] = tier;
            }

            Plugin.Log.LogDebug(
                $"[BiomeClassifier] Indexed {TreeBiomeByStat.Count} tree stat biomes from ZoneSystem.");
        }

        #endregion

        #region Static tier tables

        // Boss + known-alias overrides; these take precedence over the SpawnSystem index.
        private static readonly Dictionary<string, BiomeTier> EnemyBiomeOverrides =
            new Dictionary<string, BiomeTier>(StringComparer.Ordinal)
            {
                ["$enemy_eikthyr"] = BiomeTier.Meadows,
                ["$enemy_boarpiggy"] = BiomeTier.Meadows,
                ["$piece_trainingdummy"] = BiomeTier.Meadows,
                ["$enemy_gdking"] = BiomeTier.BlackForest,
                ["$enemy_skeletonfire"] = BiomeTier.BlackForest,
                ["$enemy_ghost"] = BiomeTier.BlackForest,
                ["$enemy_skeleton_poison"] = BiomeTier.BlackForest,
                ["$enemy_bonemass"] = BiomeTier.Swamp,
                ["$enemy_draugr"] = BiomeTier.Swamp,
                ["$enemy_draugrelite"] = BiomeTier.Swamp,
                ["$enemy_surtling"] = BiomeTier.Swamp,
                ["$enemy_kvastur"] = BiomeTier.Swamp,
                ["$enemy_dragon"] = BiomeTier.Mountain,
                ["$enemy_fenringcultist_hildir"] = BiomeTier.Mountain,
                ["$enemy_bat"] = BiomeTier.Mountain,
                ["$enemy_ulv"] = BiomeTier.Mountain,
                ["$enemy_fenringcultist"] = BiomeTier.Mountain,
                ["$enemy_wolfcub"] = BiomeTier.Mountain,
                ["$enemy_goblinking"] = BiomeTier.Plains,
                ["$enemy_goblinbrute_hildircombined"] = BiomeTier.Plains,
                ["$enemy_goblin_hildir"] = BiomeTier.Plains,
                ["$enemy_goblinshaman"] = BiomeTier.Plains,
                ["$enemy_blobtar"] = BiomeTier.Plains,
                ["$enemy_loxcalf"] = BiomeTier.Plains,
                ["$enemy_chicken"] = BiomeTier.Plains,
                ["$enemy_hen"] = BiomeTier.Plains,
                ["$enemy_seekerqueen"] = BiomeTier.Mistlands,
                ["$enemy_tick"] = BiomeTier.Mistlands,
                ["$enemy_seeker_brood"] = BiomeTier.Mistlands,
                ["$enemy_dverger"] = BiomeTier.Mistlands,
                ["$enemy_dvergr_mage"] = BiomeTier.Mistlands,
                ["$enemy_skeleton_summoned"] = BiomeTier.Mistlands,
                ["$enemy_fader"] = BiomeTier.Ashlands,
                ["$enemy_charred_melee_Dyrnwyn"] = BiomeTier.Ashlands,
                ["$enemy_morgen"] = BiomeTier.Ashlands,
                ["$enemy_charred_mage"] = BiomeTier.Ashlands,
                ["$enemy_asksvin_hatchling"] = BiomeTier.Ashlands,
                ["$enemy_charred_melee_Fader"] = BiomeTier.Ashlands,
                ["$enemy_charred_twitcher_summoned"] = BiomeTier.Ashlands,
                ["$enemy_summonedtroll"] = BiomeTier.Ashlands,
                ["$enemy_frozenking"] = BiomeTier.DeepNorth,
                ["$enemy_frozenking_p3"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_eikthyr"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_gdking"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_bonemass"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_dragon"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_goblinking"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_seekerqueen"] = BiomeTier.DeepNorth,
                ["$enemy_aspect_fader"] = BiomeTier.DeepNorth,
                ["$enemy_trollfrost"] = BiomeTier.DeepNorth,
                ["$enemy_jotun_warrior"] = BiomeTier.DeepNorth,
                ["$enemy_jotun_witch"] = BiomeTier.DeepNorth,
                ["$enemy_elakingmole"] = BiomeTier.DeepNorth,
                ["$enemy_fallenwarrior"] = BiomeTier.DeepNorth,
                ["$enemy_blobfrost"] = BiomeTier.DeepNorth,
                ["$enemy_blobmork"] = BiomeTier.DeepNorth,
                ["$enemy_blobmorkmini"] = BiomeTier.DeepNorth,
                ["$enemy_goblin_deepnorth"] = BiomeTier.DeepNorth,
                ["$enemy_dvergr_deepnorth"] = BiomeTier.DeepNorth,
                ["$enemy_moosecalf"] = BiomeTier.DeepNorth,
                ["$spiritcaller_boar"] = BiomeTier.DeepNorth,
                ["$spiritcaller_bjorn"] = BiomeTier.DeepNorth,
                ["$spiritcaller_wolf"] = BiomeTier.DeepNorth,
                ["$spiritcaller_moose"] = BiomeTier.DeepNorth
            };

        // Fallback tree stat tiers when the vegetation index has no entry.
        private static readonly Dictionary<PlayerStatType, BiomeTier> TreeStatBiomes =
            new Dictionary<PlayerStatType, BiomeTier>
            {
                [PlayerStatType.WoodTreeChopped] = BiomeTier.Meadows,
                [PlayerStatType.RoundlogTreeChopped] = BiomeTier.Meadows,
                [PlayerStatType.BeechTreeChopped] = BiomeTier.Meadows,
                [PlayerStatType.FirTreeChopped] = BiomeTier.BlackForest,
                [PlayerStatType.OakTreeChopped] = BiomeTier.BlackForest,
                [PlayerStatType.CedarTreeChopped] = BiomeTier.Swamp,
                [PlayerStatType.YggdrasilWoodTreeChopped] = BiomeTier.Mistlands,
                [PlayerStatType.AshTreeChopped] = BiomeTier.Ashlands,
                [PlayerStatType.BirchTreeChopped] = BiomeTier.DeepNorth,
                [PlayerStatType.PineTreeChopped] = BiomeTier.DeepNorth
            };

        // Craft-item material leaves keyed by base item prefab name (Mold* prefix handled in TryGetKnownMaterialBiome).
        private static readonly Dictionary<string, BiomeTier> BaseMaterialBiomes =
            new Dictionary<string, BiomeTier>(StringComparer.OrdinalIgnoreCase)
            {
                ["Wood"] = BiomeTier.Meadows,
                ["FineWood"] = BiomeTier.Meadows,
                ["Stone"] = BiomeTier.Meadows,
                ["Flint"] = BiomeTier.Meadows,
                ["Resin"] = BiomeTier.Meadows,
                ["Feathers"] = BiomeTier.Meadows,
                ["HardAntler"] = BiomeTier.Meadows,
                ["LeatherScraps"] = BiomeTier.Meadows,
                ["DeerHide"] = BiomeTier.Meadows,
                ["RawMeat"] = BiomeTier.Meadows,
                ["NeckTail"] = BiomeTier.Meadows,
                ["Raspberry"] = BiomeTier.Meadows,
                ["Mushroom"] = BiomeTier.Meadows,
                ["Dandelion"] = BiomeTier.Meadows,
                ["Honey"] = BiomeTier.Meadows,
                ["QueenBee"] = BiomeTier.Meadows,
                ["BeechSeeds"] = BiomeTier.Meadows,
                ["BirchSeeds"] = BiomeTier.Meadows,
                ["Acorn"] = BiomeTier.Meadows,
                ["AxeHead1"] = BiomeTier.Meadows,
                ["AxeHead2"] = BiomeTier.Meadows,
                ["BarberKit"] = BiomeTier.Meadows,
                ["Ironpit"] = BiomeTier.Meadows,
                ["StoneRock"] = BiomeTier.Meadows,
                ["Fish1"] = BiomeTier.Meadows,
                ["Fish2"] = BiomeTier.Meadows,

                ["RoundLog"] = BiomeTier.BlackForest,
                ["CopperOre"] = BiomeTier.BlackForest,
                ["Copper"] = BiomeTier.BlackForest,
                ["CopperScrap"] = BiomeTier.BlackForest,
                ["TinOre"] = BiomeTier.BlackForest,
                ["Tin"] = BiomeTier.BlackForest,
                ["Bronze"] = BiomeTier.BlackForest,
                ["BronzeNails"] = BiomeTier.BlackForest,
                ["Coal"] = BiomeTier.BlackForest,
                ["SurtlingCore"] = BiomeTier.BlackForest,
                ["BoneFragments"] = BiomeTier.BlackForest,
                ["GreydwarfEye"] = BiomeTier.BlackForest,
                ["TrollHide"] = BiomeTier.BlackForest,
                ["TrophyForestTroll"] = BiomeTier.BlackForest,
                ["BjornHide"] = BiomeTier.BlackForest,
                ["BearHide"] = BiomeTier.BlackForest,
                ["Blueberries"] = BiomeTier.BlackForest,
                ["Thistle"] = BiomeTier.BlackForest,
                ["MushroomYellow"] = BiomeTier.BlackForest,
                ["Carrot"] = BiomeTier.BlackForest,
                ["CarrotSeeds"] = BiomeTier.BlackForest,
                ["PineCone"] = BiomeTier.BlackForest,
                ["FirCone"] = BiomeTier.BlackForest,
                ["CryptKey"] = BiomeTier.BlackForest,
                ["YmirRemains"] = BiomeTier.BlackForest,
                ["Thunderstone"] = BiomeTier.BlackForest,
                ["FishingBait"] = BiomeTier.BlackForest,
                ["FireworksRocket_White"] = BiomeTier.BlackForest,
                ["Coins"] = BiomeTier.BlackForest,
                ["Amber"] = BiomeTier.BlackForest,
                ["AmberPearl"] = BiomeTier.BlackForest,
                ["Ruby"] = BiomeTier.BlackForest,
                ["Fish5"] = BiomeTier.BlackForest,

                ["Chitin"] = BiomeTier.Ocean,
                ["SerpentScale"] = BiomeTier.Ocean,
                ["SerpentMeat"] = BiomeTier.Ocean,
                ["Fish3"] = BiomeTier.Ocean,
                ["Fish8"] = BiomeTier.Ocean,
                ["Fish12"] = BiomeTier.Ocean,

                ["IronScrap"] = BiomeTier.Swamp,
                ["Iron"] = BiomeTier.Swamp,
                ["IronNails"] = BiomeTier.Swamp,
                ["ElderBark"] = BiomeTier.Swamp,
                ["WitheredBone"] = BiomeTier.Swamp,
                ["Guck"] = BiomeTier.Swamp,
                ["Chain"] = BiomeTier.Swamp,
                ["Root"] = BiomeTier.Swamp,
                ["Entrails"] = BiomeTier.Swamp,
                ["Ooze"] = BiomeTier.Swamp,
                ["Bloodbag"] = BiomeTier.Swamp,
                ["Turnip"] = BiomeTier.Swamp,
                ["TurnipSeeds"] = BiomeTier.Swamp,
                ["Wishbone"] = BiomeTier.Swamp,
                ["ScytheHandle"] = BiomeTier.Swamp,
                ["BlobVial"] = BiomeTier.Swamp,
                ["PungentPebbles"] = BiomeTier.Swamp,
                ["FragrantBundle"] = BiomeTier.Swamp,
                ["CuredSquirrelHamstring"] = BiomeTier.Swamp,
                ["PowderedDragonEgg"] = BiomeTier.Swamp,
                ["FreshSeaweed"] = BiomeTier.Swamp,
                ["Toadstool"] = BiomeTier.Swamp,
                ["MushroomBzerker"] = BiomeTier.Swamp,
                ["SpiceForests"] = BiomeTier.Swamp,
                ["SpiceOceans"] = BiomeTier.Swamp,
                ["HelmetRootCrown"] = BiomeTier.Swamp,
                ["BarrelRings"] = BiomeTier.Swamp,
                ["CandleWick"] = BiomeTier.Swamp,
                ["SilverNecklace"] = BiomeTier.Swamp,
                ["Fish6"] = BiomeTier.Swamp,

                ["SilverOre"] = BiomeTier.Mountain,
                ["Silver"] = BiomeTier.Mountain,
                ["Obsidian"] = BiomeTier.Mountain,
                ["Crystal"] = BiomeTier.Mountain,
                ["FreezeGland"] = BiomeTier.Mountain,
                ["WolfPelt"] = BiomeTier.Mountain,
                ["WolfFang"] = BiomeTier.Mountain,
                ["WolfMeat"] = BiomeTier.Mountain,
                ["WolfHairBundle"] = BiomeTier.Mountain,
                ["WolfClaw"] = BiomeTier.Mountain,
                ["FenrisHair"] = BiomeTier.Mountain,
                ["FenrisClaw"] = BiomeTier.Mountain,
                ["JuteRed"] = BiomeTier.Mountain,
                ["Onion"] = BiomeTier.Mountain,
                ["OnionSeeds"] = BiomeTier.Mountain,
                ["DragonEgg"] = BiomeTier.Mountain,
                ["DragonTear"] = BiomeTier.Mountain,
                ["SpiceMountains"] = BiomeTier.Mountain,
                ["Fish4_cave"] = BiomeTier.Mountain,

                ["BlackMetalScrap"] = BiomeTier.Plains,
                ["BlackMetal"] = BiomeTier.Plains,
                ["Tar"] = BiomeTier.Plains,
                ["Needle"] = BiomeTier.Plains,
                ["LoxPelt"] = BiomeTier.Plains,
                ["LoxMeat"] = BiomeTier.Plains,
                ["Flax"] = BiomeTier.Plains,
                ["LinenThread"] = BiomeTier.Plains,
                ["Barley"] = BiomeTier.Plains,
                ["BarleyFlour"] = BiomeTier.Plains,
                ["SpicePlains"] = BiomeTier.Plains,
                ["Cloudberry"] = BiomeTier.Plains,
                ["GoblinTotem"] = BiomeTier.Plains,
                ["YagluthDrop"] = BiomeTier.Plains,
                ["ChickenEgg"] = BiomeTier.Plains,
                ["ChickenMeat"] = BiomeTier.Plains,
                ["Fish7"] = BiomeTier.Plains,

                ["YggdrasilWood"] = BiomeTier.Mistlands,
                ["BlackMarble"] = BiomeTier.Mistlands,
                ["Softtissue"] = BiomeTier.Mistlands,
                ["Sap"] = BiomeTier.Mistlands,
                ["Eitr"] = BiomeTier.Mistlands,
                ["Wisp"] = BiomeTier.Mistlands,
                ["BlackCore"] = BiomeTier.Mistlands,
                ["Carapace"] = BiomeTier.Mistlands,
                ["Mandible"] = BiomeTier.Mistlands,
                ["ScaleHide"] = BiomeTier.Mistlands,
                ["BloodClot"] = BiomeTier.Mistlands,
                ["Bilebag"] = BiomeTier.Mistlands,
                ["RoyalJelly"] = BiomeTier.Mistlands,
                ["JuteBlue"] = BiomeTier.Mistlands,
                ["Hook"] = BiomeTier.Mistlands,
                ["DvergrNeedle"] = BiomeTier.Mistlands,
                ["DvergrKeyFragment"] = BiomeTier.Mistlands,
                ["DvergrKey"] = BiomeTier.Mistlands,
                ["MechanicalSpring"] = BiomeTier.Mistlands,
                ["Lantern"] = BiomeTier.Mistlands,
                ["QueenDrop"] = BiomeTier.Mistlands,
                ["BugMeat"] = BiomeTier.Mistlands,
                ["HareMeat"] = BiomeTier.Mistlands,
                ["MushroomJotunPuffs"] = BiomeTier.Mistlands,
                ["MushroomMagecap"] = BiomeTier.Mistlands,
                ["SpiceMistlands"] = BiomeTier.Mistlands,
                ["Fish9"] = BiomeTier.Mistlands,

                ["Blackwood"] = BiomeTier.Ashlands,
                ["Grausten"] = BiomeTier.Ashlands,
                ["FlametalOreNew"] = BiomeTier.Ashlands,
                ["FlametalNew"] = BiomeTier.Ashlands,
                ["FlametalOre"] = BiomeTier.Ashlands,
                ["Flametal"] = BiomeTier.Ashlands,
                ["MoltenCore"] = BiomeTier.Ashlands,
                ["BellFragment"] = BiomeTier.Ashlands,
                ["Bell"] = BiomeTier.Ashlands,
                ["ShieldCore"] = BiomeTier.Ashlands,
                ["FaderDrop"] = BiomeTier.Ashlands,
                ["FaderEmber"] = BiomeTier.Ashlands,
                ["GemstoneRed"] = BiomeTier.Ashlands,
                ["GemstoneBlue"] = BiomeTier.Ashlands,
                ["GemstoneGreen"] = BiomeTier.Ashlands,
                ["SulfurStone"] = BiomeTier.Ashlands,
                ["Sulfur"] = BiomeTier.Ashlands,
                ["CharcoalResin"] = BiomeTier.Ashlands,
                ["ProustitePowder"] = BiomeTier.Ashlands,
                ["CharredBone"] = BiomeTier.Ashlands,
                ["Charredskull"] = BiomeTier.Ashlands,
                ["CharredCogwheel"] = BiomeTier.Ashlands,
                ["Pot_Shard_Green"] = BiomeTier.Ashlands,
                ["AskHide"] = BiomeTier.Ashlands,
                ["AskBladder"] = BiomeTier.Ashlands,
                ["AsksvinNeck"] = BiomeTier.Ashlands,
                ["AsksvinPelvis"] = BiomeTier.Ashlands,
                ["AsksvinRibcage"] = BiomeTier.Ashlands,
                ["AsksvinSkull"] = BiomeTier.Ashlands,
                ["AsksvinCarrionNeck"] = BiomeTier.Ashlands,
                ["AsksvinCarrionPelvic"] = BiomeTier.Ashlands,
                ["AsksvinCarrionRibcage"] = BiomeTier.Ashlands,
                ["AsksvinCarrionSkull"] = BiomeTier.Ashlands,
                ["MorgenHeart"] = BiomeTier.Ashlands,
                ["MorgenSinew"] = BiomeTier.Ashlands,
                ["BonemawSerpentTooth"] = BiomeTier.Ashlands,
                ["BonemawTooth"] = BiomeTier.Ashlands,
                ["CelestialFeather"] = BiomeTier.Ashlands,
                ["Fiddlehead"] = BiomeTier.Ashlands,
                ["Fiddleheadfern"] = BiomeTier.Ashlands,
                ["SmokePuff"] = BiomeTier.Ashlands,
                ["MushroomSmokePuff"] = BiomeTier.Ashlands,
                ["Vineberry"] = BiomeTier.Ashlands,
                ["VineberryCluster"] = BiomeTier.Ashlands,
                ["VineberrySeeds"] = BiomeTier.Ashlands,
                ["VoltureMeat"] = BiomeTier.Ashlands,
                ["AsksvinMeat"] = BiomeTier.Ashlands,
                ["BonemawSerpentMeat"] = BiomeTier.Ashlands,
                ["DyrnwynBladeFragment"] = BiomeTier.Ashlands,
                ["DyrnwynHiltFragment"] = BiomeTier.Ashlands,
                ["DyrnwynTipFragment"] = BiomeTier.Ashlands,
                ["SpiceAshlands"] = BiomeTier.Ashlands,
                ["Fish11"] = BiomeTier.Ashlands,

                ["Frostwood"] = BiomeTier.DeepNorth,
                ["Ice"] = BiomeTier.DeepNorth,
                ["LiquidFrost"] = BiomeTier.DeepNorth,
                ["FrostCore"] = BiomeTier.DeepNorth,
                ["GoldOre"] = BiomeTier.DeepNorth,
                ["Gold"] = BiomeTier.DeepNorth,
                ["NornThread"] = BiomeTier.DeepNorth,
                ["OrbFrostFire"] = BiomeTier.DeepNorth,
                ["OrbThunderBlood"] = BiomeTier.DeepNorth,
                ["AncientGemstoneOrange"] = BiomeTier.DeepNorth,
                ["AncientGemstoneGreen"] = BiomeTier.DeepNorth,
                ["AncientGemstonePurple"] = BiomeTier.DeepNorth,
                ["AncientGemstoneBlack"] = BiomeTier.DeepNorth,
                ["Lingonberry"] = BiomeTier.DeepNorth,
                ["Kale"] = BiomeTier.DeepNorth,
                ["KaleSeeds"] = BiomeTier.DeepNorth,
                ["Poteitr"] = BiomeTier.DeepNorth,
                ["Oat"] = BiomeTier.DeepNorth,
                ["OatSeeds"] = BiomeTier.DeepNorth,
                ["OatFlour"] = BiomeTier.DeepNorth,
                ["Snowball"] = BiomeTier.DeepNorth,
                ["SealBlubber"] = BiomeTier.DeepNorth,
                ["MooseHide"] = BiomeTier.DeepNorth,
                ["MooseMeat"] = BiomeTier.DeepNorth,
                ["GlowWorm"] = BiomeTier.DeepNorth,
                ["SpiceDeepNorth"] = BiomeTier.DeepNorth,
                ["Fish10"] = BiomeTier.DeepNorth,

                ["AtgeirGold"] = BiomeTier.DeepNorth,
                ["AxeGold"] = BiomeTier.DeepNorth,
                ["BattleaxeGold"] = BiomeTier.DeepNorth,
                ["BowGold"] = BiomeTier.DeepNorth,
                ["CrossbowGold"] = BiomeTier.DeepNorth,
                ["FistGold"] = BiomeTier.DeepNorth,
                ["KnifeGold"] = BiomeTier.DeepNorth,
                ["MaceGold"] = BiomeTier.DeepNorth,
                ["SledgeGold"] = BiomeTier.DeepNorth,
                ["SpearGold"] = BiomeTier.DeepNorth,
                ["SwordGold"] = BiomeTier.DeepNorth,
                ["THSwordGold"] = BiomeTier.DeepNorth,
                ["ShieldGold"] = BiomeTier.DeepNorth,
                ["ShieldGoldBuckler"] = BiomeTier.DeepNorth,
                ["ShieldGoldTower"] = BiomeTier.DeepNorth,
                ["HelmetDNHeavy"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthHeavyChest"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthHeavylegs"] = BiomeTier.DeepNorth,
                ["HelmetDNMediumHood"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthMediumChest"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthMediumlegs"] = BiomeTier.DeepNorth,
                ["HelmetDNMage"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthMageChest"] = BiomeTier.DeepNorth,
                ["ArmorDeepNorthMagelegs"] = BiomeTier.DeepNorth,
                ["StaffFrostOrbs"] = BiomeTier.DeepNorth,
                ["StaffThunderBlood"] = BiomeTier.DeepNorth,
                ["StaffOrbofAhri"] = BiomeTier.DeepNorth,
                ["StaffSpiritCaller"] = BiomeTier.DeepNorth
            };

        /// <summary>
        /// Tier per crafting station m_name token, indexed by required station level minus one with
        /// clamping in GetCraftingStationBiome. Example: $piece_blackforge at level 3 reads index
        /// 2, Ashlands.
        /// </summary>
        private static readonly Dictionary<string, BiomeTier[]> StationLevelBiomes =
            new Dictionary<string, BiomeTier[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["$piece_workbench"] = new[]
                {
                    BiomeTier.Meadows, BiomeTier.Meadows, BiomeTier.Meadows,
                    BiomeTier.BlackForest, BiomeTier.Mountain
                },
                ["$piece_forge"] = new[]
                {
                    BiomeTier.BlackForest, BiomeTier.BlackForest, BiomeTier.BlackForest,
                    BiomeTier.Swamp, BiomeTier.Swamp, BiomeTier.Swamp, BiomeTier.Mountain
                },
                ["$piece_cauldron"] = new[]
                {
                    BiomeTier.BlackForest, BiomeTier.Swamp, BiomeTier.Mountain,
                    BiomeTier.Plains, BiomeTier.Mistlands, BiomeTier.Ashlands, BiomeTier.DeepNorth
                },
                ["$piece_meadcauldron"] = new[] { BiomeTier.BlackForest },
                ["$piece_preptable"] = new[] { BiomeTier.Swamp },
                ["$piece_artisanstation"] = new[] { BiomeTier.Mountain },
                ["$piece_blackforge"] = new[]
                {
                    BiomeTier.Mistlands, BiomeTier.Mistlands, BiomeTier.Ashlands,
                    BiomeTier.Ashlands, BiomeTier.DeepNorth
                },
                ["$piece_magetable"] = new[]
                {
                    BiomeTier.Mistlands, BiomeTier.Mistlands, BiomeTier.Ashlands, BiomeTier.DeepNorth
                }
            };

        /// <summary>
        /// Cooking station tiers keyed by prefab name, not by m_name token as in
        /// StationLevelBiomes.
        /// </summary>
        private static readonly Dictionary<string, BiomeTier> CookingStationBiomes =
            new Dictionary<string, BiomeTier>(StringComparer.OrdinalIgnoreCase)
            {
                ["piece_cookingstation"] = BiomeTier.Meadows,
                ["piece_cookingstation_iron"] = BiomeTier.Swamp,
                ["piece_oven"] = BiomeTier.Mountain
            };

        #endregion

        /// <summary>
        /// One way to obtain a cooked item: the input's shared name and the tier of the station
        /// converting it, Uncategorized if that station is unlisted.
        /// </summary>
        private readonly struct CookingConversionSource
        {
            public readonly string FromSharedName;
            public readonly BiomeTier StationBiome;

            public CookingConversionSource(string fromSharedName, BiomeTier stationBiome)
            {
                FromSharedName = fromSharedName;
                StationBiome = stationBiome;
            }
        }
    }
}
