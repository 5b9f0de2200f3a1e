/*
 * Checks how BiomeClassifier places items, enemies and tree-chopping stats into a BiomeTier. Items
 * are classed through their recipes' station level and materials. The Eikthyr boss token is
 * classed with no setup, and fir chopping through the vegetation biome of the tree whose log
 * reports that stat. Unknown names give Uncategorized. The last two asserts cover a display name
 * and the mapping back to the game's biome enum.
 */
using AchievementHelper.Services;
using Xunit;

public class BiomeClassifierTests : PluginTest
{
    [Fact]
    public void Known_names_map_to_their_tiers_and_unknown_ones_to_Uncategorized()
    {
        ItemDrop bronze = Item("$item_bronze");
        bronze.gameObject.name = "Bronze";
        ItemDrop wood = Item("$item_wood");
        // Named the way a spawned copy would be, with Unity's clone suffix.
        wood.gameObject.name = "Wood(Clone)";
        CraftingStation workbench = Add<CraftingStation>("piece_workbench");
        workbench.m_name = "$piece_workbench";
        Recipe Recipe(string item, ItemDrop material, int level) => new Recipe
        {
            m_item = Item(item), m_craftingStation = workbench, m_minStationLevel = level,
            m_resources = new[] { new Piece.Requirement { m_resItem = material } }
        };
        ObjectDB.instance.m_recipes.Add(Recipe("$item_club", wood, 1));
        ObjectDB.instance.m_recipes.Add(Recipe("$item_spear", wood, 5));
        ObjectDB.instance.m_recipes.Add(Recipe("$item_knife_bronze", bronze, 1));
        ZoneSystem.instance = Add<ZoneSystem>("ZoneSystem");
        TreeBase fir = Add<TreeBase>("FirTree");
        fir.m_logPrefab = Add<ImpactEffect>("FirTree_log").gameObject;
        fir.m_logPrefab.GetComponent<ImpactEffect>().m_hitVariant = PlayerStatType.FirTreeChopped;
        ZoneSystem.instance.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_prefab = fir.gameObject, m_biome = Heightmap.Biome.Plains });
        InitializeAchievements();

        // Club and spear share the wood material but need station level 1 and 5 and land in
        // Meadows and Mountain. The bronze material puts the level-1 knife in Black Forest.
        Assert.Equal(BiomeTier.Meadows, BiomeClassifier.GetItemBiome("$item_club"));
        Assert.Equal(BiomeTier.Mountain, BiomeClassifier.GetItemBiome("$item_spear"));
        Assert.Equal(BiomeTier.BlackForest, BiomeClassifier.GetItemBiome("$item_knife_bronze"));
        Assert.Equal(BiomeTier.Uncategorized, BiomeClassifier.GetItemBiome("$item_unknown"));
        Assert.Equal(BiomeTier.BlackForest, BiomeClassifier.GetEnemyBiome("$enemy_gdking"));
        Assert.Equal(BiomeTier.Uncategorized, BiomeClassifier.GetEnemyBiome("$enemy_unknown"));
        Assert.Equal(BiomeTier.Plains, BiomeClassifier.GetTreeStatBiome(PlayerStatType.FirTreeChopped));
        Assert.Equal(BiomeTier.DeepNorth, BiomeClassifier.GetTreeStatBiome(PlayerStatType.BirchTreeChopped));
        Assert.Equal("Deep North", BiomeTier.DeepNorth.GetDisplayName());
        // The tier name Ashlands maps to the game's differently cased AshLands.
        Assert.Equal(Heightmap.Biome.AshLands, BiomeTier.Ashlands.ToGameBiome());
    }
}
