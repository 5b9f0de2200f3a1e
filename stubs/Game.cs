// Stand-in for the game itself (its assembly is served by no registry): plain types with the
// fields that src/ reads. Every method that a patch in src/ targets is a real, non-inlined method,
// so its prefix or postfix runs when a caller calls it. Tests and example/ fill the fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public enum PlayerStatType
{
    Deaths, Builds, Crafts, EnemyKills, Jumps, ItemsPickedUp, TreeChops,
    WoodTreeChopped, BeechTreeChopped, RoundlogTreeChopped,
    FirTreeChopped, OakTreeChopped, CedarTreeChopped, YggdrasilWoodTreeChopped,
    AshTreeChopped, BirchTreeChopped, PineTreeChopped
}

public enum KillModifiers { None, Stars1, Stars2 }

public enum RequirementOperator { GreaterOrEqual, LessOrEqual, Equal, NotEqual }

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16,
        AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

public class BiomeSector
{
    public Heightmap.Biome m_biome;

    public BiomeSector(Heightmap heightmap, Heightmap.Biome biome) { m_biome = biome; }

    public static string GetBiomeName(Heightmap.Biome biome) => biome.ToString();
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}

public class Achievement
{
    public class PlayerStatRequirement { public PlayerStatType m_stat; public float m_amountAboveEquals; }

    public class EnemyStatRequirement
    {
        public KillModifiers m_modifier;
        public string m_stat;
        public float m_amount;
        public RequirementOperator m_operator;
    }

    public class DictStatRequirement { public string m_stat; public float m_amount; public RequirementOperator m_operator; }

    public string m_id;
    public string m_name;
    public bool m_isSecret;
    public bool m_unlocked;
    public int m_difficultyRequirement = 1;
    public bool m_lenientBuildAchievement;
    public List<PlayerStatRequirement> m_statTrigger = new List<PlayerStatRequirement>();
    public List<EnemyStatRequirement> m_enemyStatsTriggers = new List<EnemyStatRequirement>();
    public List<DictStatRequirement> m_foodEatenTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_itemCraftTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_itemPickupTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_knownCommandsTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_knownWorldKeysTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_knownWorldTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_pickableTriggers = new List<DictStatRequirement>();
    public List<DictStatRequirement> m_piecePlacedTriggers = new List<DictStatRequirement>();
    public List<Achievement> m_otherAchievementTriggers = new List<Achievement>();

    /// <summary>The game's own check: every trigger against the current character's stats.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckUnlocked()
    {
        if (m_unlocked) return true;
        PlayerProfile profile = Game.instance?.GetPlayerProfile();
        // An achievement with no trigger at all is unlocked by an event (AchievementEvent) only.
        if (profile == null || new System.Collections.IList[] { m_statTrigger, m_enemyStatsTriggers, m_foodEatenTriggers,
                m_itemCraftTriggers, m_itemPickupTriggers, m_knownCommandsTriggers, m_knownWorldKeysTriggers, m_knownWorldTriggers,
                m_pickableTriggers, m_piecePlacedTriggers, m_otherAchievementTriggers }.All(l => l.Count == 0)) return false;
        PlayerProfile.PlayerStats stats = profile.m_playerStats[m_difficultyRequirement];
        bool Dict(List<DictStatRequirement> triggers, Dictionary<string, float> values) =>
            triggers.All(t => values.TryGetValue(t.m_stat, out float v) && Compare(v, t.m_amount, t.m_operator));
        m_unlocked =
            m_statTrigger.All(t => stats.m_stats.TryGetValue(t.m_stat, out float v) && v >= t.m_amountAboveEquals) &&
            m_enemyStatsTriggers.All(t => stats.m_enemyStats[(int)t.m_modifier].TryGetValue(t.m_stat, out float v) &&
                                          Compare(v, t.m_amount, t.m_operator)) &&
            Dict(m_foodEatenTriggers, stats.m_foodEatenStats) && Dict(m_itemCraftTriggers, stats.m_itemCraftStats) &&
            Dict(m_itemPickupTriggers, stats.m_itemPickupStats) && Dict(m_knownCommandsTriggers, stats.m_knownCommands) &&
            Dict(m_knownWorldKeysTriggers, stats.m_knownWorldKeys) && Dict(m_knownWorldTriggers, stats.m_knownWorlds) &&
            Dict(m_pickableTriggers, stats.m_pickableStats) && Dict(m_piecePlacedTriggers, stats.m_piecesPlacedStats) &&
            m_otherAchievementTriggers.All(a => a.m_unlocked);
        return m_unlocked;
    }

    private static bool Compare(float value, float amount, RequirementOperator op) => op switch
    {
        RequirementOperator.GreaterOrEqual => value >= amount,
        RequirementOperator.LessOrEqual => value <= amount,
        RequirementOperator.Equal => value == amount,
        _ => value != amount
    };
}

public class AchievementList
{
    public List<Achievement> m_achievements = new List<Achievement>();
}

public class Achievements : MonoBehaviour
{
    public static Achievements m_instance;
    public static int CurrentDifficulty = 1;
    public List<AchievementList> m_achievementLists = new List<AchievementList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize() => m_instance = this;

    public static void AchievementEvent(Achievement achievement) => achievement.m_unlocked = true;

    public static string GetAchievementInternalPlatformId(Achievement achievement) => achievement.m_id;

    public static int GetCurrentAchievementDifficulty() => CurrentDifficulty;
}

namespace Splatform
{
    public class AchievementManager
    {
        public int SynchronizeCount;
        public void Synchronize() => SynchronizeCount++;
    }

    public class DistributionPlatform
    {
        public AchievementManager AchievementManager = new AchievementManager();
    }

    public static class PlatformManager
    {
        public static DistributionPlatform DistributionPlatform;
    }
}

public class PlayerProfile
{
    public class PlayerStats
    {
        public Dictionary<PlayerStatType, float> m_stats = new Dictionary<PlayerStatType, float>();
        public Dictionary<string, float> m_knownWorlds = new Dictionary<string, float>();
        public Dictionary<string, float> m_knownWorldKeys = new Dictionary<string, float>();
        public Dictionary<string, float> m_knownCommands = new Dictionary<string, float>();
        public Dictionary<string, float> m_itemPickupStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_itemCraftStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_pickableStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_foodEatenStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_piecesPlacedStats = new Dictionary<string, float>();
        public Dictionary<string, float>[] m_enemyStats =
            Enum.GetValues(typeof(KillModifiers)).Cast<object>().Select(_ => new Dictionary<string, float>()).ToArray();
    }

    private readonly string m_filename;
    private readonly long m_playerID;
    public PlayerStats[] m_playerStats = Enumerable.Range(0, 8).Select(_ => new PlayerStats()).ToArray();
    public bool m_usedCheats;

    public PlayerProfile(string filename, long playerId) { m_filename = filename; m_playerID = playerId; }

    public string GetFilename() => m_filename;

    public long GetPlayerID() => m_playerID;
}

public static class SaveSystem
{
    /// <summary>The profiles saved on this machine; the caller fills it.</summary>
    public static List<PlayerProfile> Profiles = new List<PlayerProfile>();

    public static List<PlayerProfile> GetAllPlayerProfiles() => Profiles;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class Localization
{
    public static Localization instance;
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    /// <summary>Replaces each $token by its translation; an unknown one becomes [token], as in the game.</summary>
    public string Localize(string text) => text == null ? null :
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string t) ? t : "[" + m.Groups[1].Value + "]");
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public List<string> m_shown = new List<string>();

    /// <summary>
    /// Only records the text in m_shown in this stub. The game draws the message on the HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showOnTop = false, bool log = true) =>
        m_shown.Add(text);
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Tool, Trophy, Fish }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_food;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();

        /// <summary>The game's item tooltip; here the item's name token alone.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip() => m_shared.m_name;
    }

    public ItemData m_itemData = new ItemData();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    public bool m_upgrader;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_upgraderResource;
    }

    public string m_name;
    public string m_description;
    public bool m_enabled = true;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;

    /// <summary>The game grants a lenient build achievement once any piece of it was placed.</summary>
    public static void CheckLenientBuildAchUnlocked(Achievement achievement)
    {
        PlayerProfile profile = Game.instance?.GetPlayerProfile();
        Dictionary<string, float> placed = profile?.m_playerStats[achievement.m_difficultyRequirement].m_piecesPlacedStats;
        if (placed != null && achievement.m_piecePlacedTriggers.Any(t => placed.ContainsKey(t.m_stat)))
            achievement.m_unlocked = true;
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public bool m_enabled = true;
    public bool m_noCraftOnlyUpgrade;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
        public int m_amountMax = 1;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public class TreeBase : MonoBehaviour
{
    public GameObject m_logPrefab;
}

public class ImpactEffect : MonoBehaviour
{
    public PlayerStatType m_hitVariant;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
}

public class ZoneSystem : MonoBehaviour
{
    public class ZoneVegetation
    {
        public bool m_enable = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    public static ZoneSystem instance;
    public GameObject m_zoneCtrlPrefab;
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public bool m_enabled = true;
        public bool m_devDisabled;
        public GameObject m_prefab;
        public string m_requiredGlobalKey = "";
        public string m_requiredPersistentEvent = "";
        public Heightmap.Biome m_biome;
    }

    public static List<SpawnSystem> m_instances = new List<SpawnSystem>();
    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
}

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public static class AltBiomeList
{
    public class AltBiome
    {
        public bool m_enabled = true;
        public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();
        public Heightmap.Biome m_biome;
    }

    public static List<AltBiome> m_altBiomes = new List<AltBiome>();
}

public class Character : MonoBehaviour
{
    public string m_name;
    public bool m_boss;
    public bool m_tamed;

    public bool IsPlayer() => this is Player;

    public bool IsBoss() => m_boss;

    public bool IsTamed() => m_tamed;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public PieceTable m_buildPieces;
    public CraftingStation m_currentStation;
    private HashSet<Heightmap.Biome> m_knownBiome = new HashSet<Heightmap.Biome>();

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void AddKnownBiome(Heightmap.Biome biome) => m_knownBiome.Add(biome);

    public bool IsBiomeKnown(BiomeSector sector) => m_knownBiome.Contains(sector.m_biome);

    public void UpdateAvailablePiecesList() => m_buildPieces?.UpdateAvailable(this);

    /// <summary>
    /// Always returns category 0 in this stub. The game returns the list for the build menu's
    /// selected category.
    /// </summary>
    public List<Piece> GetBuildPieces() => m_buildPieces != null ? m_buildPieces.m_availablePiecesByCategory[0] : new List<Piece>();

    public Piece GetSelectedPiece()
    {
        List<Piece> pieces = GetBuildPieces();
        if (m_buildPieces == null) return null;
        Vector2Int sel = m_buildPieces.m_selectedPiece[0];
        int index = sel.y * 15 + sel.x;
        return index >= 0 && index < pieces.Count ? pieces[index] : null;
    }

    public void SetSelectedPiece(Piece piece)
    {
        int index = GetBuildPieces().IndexOf(piece);
        if (index >= 0) m_buildPieces.m_selectedPiece[0] = new Vector2Int(index % 15, index / 15);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        UpdateAvailablePiecesList();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool allowSnap)
    {
        // This stub only adds one to the placed count for piece.m_name at CurrentDifficulty and
        // returns true. The game also creates the piece in the world and spends its resources.
        Dictionary<string, float> placed = Game.instance.GetPlayerProfile().m_playerStats[Achievements.CurrentDifficulty].m_piecesPlacedStats;
        placed.TryGetValue(piece.m_name, out float count);
        placed[piece.m_name] = count + 1f;
        return true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public HashSet<Piece> m_availablePieces = new HashSet<Piece>();
    public List<List<Piece>> m_availablePiecesByCategory = new List<List<Piece>> { new List<Piece>() };
    public Vector2Int[] m_selectedPiece = new Vector2Int[1];
    public bool m_hideAdvancedMenu;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(Player player)
    {
        m_availablePieces.Clear();
        m_availablePiecesByCategory[0].Clear();
        // Every enabled piece is added to the single category in this stub. The game also checks
        // what the player knows and has, and sorts pieces into categories.
        foreach (Piece piece in m_pieces.Select(go => go.GetComponent<Piece>()).Where(p => p != null && p.m_enabled))
        {
            m_availablePieces.Add(piece);
            m_availablePiecesByCategory[0].Add(piece);
        }
    }
}

public class BuildUiPieceButton : MonoBehaviour
{
    public Piece m_piece;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Piece pieceInfo) => m_piece = pieceInfo;
}

public class BuildUi : MonoBehaviour
{
    public PieceTable m_currentBuildTool;
    public RectTransform m_tabContainer;
    public List<Button> m_tabButtons = new List<Button>();
    public List<BuildUiPieceButton> m_pieceButtons = new List<BuildUiPieceButton>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        gameObject.SetActive(true);
        UpdatePieceButtons();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceButtons()
    {
        List<Piece> pieces = Player.m_localPlayer.GetBuildPieces();
        for (int i = 0; i < m_pieceButtons.Count; i++)
        {
            m_pieceButtons[i].gameObject.SetActive(i < pieces.Count);
            if (i < pieces.Count) m_pieceButtons[i].Setup(pieces[i]);
        }
    }

    public void UpdateTagButtons(bool force) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Close() => gameObject.SetActive(false);
}

public class Hud : MonoBehaviour
{
    public class PieceIconData { public GameObject m_go; }

    public static Hud instance;
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public List<PieceIconData> m_pieceIcons = new List<PieceIconData>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceList(Player player, Vector2Int selectedNr, int category, bool updateAllBuildStatuses) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece)
    {
        if (piece != null) m_pieceDescription.text = piece.m_description;
    }
}

public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public bool m_isMount;
    }

    public GameObject m_baseHud;
    public Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    /// <summary>Makes a health bar for the character from m_baseHud, as the game does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHud(Character c, bool isMount)
    {
        if (m_huds.ContainsKey(c)) return;
        GameObject gui = Instantiate(m_baseHud, transform);
        gui.SetActive(true);
        m_huds[c] = new HudData { m_character = c, m_gui = gui, m_isMount = isMount };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHuds() { }
}

public class AchievementDetailUnlockCondition : MonoBehaviour
{
    public TMP_Text StatName;
    public TMP_Text Progress;
}

public class AchievementsGui : MonoBehaviour
{
    public GameObject m_achievementDetails;
    public AchievementDetailUnlockCondition m_achievementDetailsElementPrefab;
    public RectTransform m_achievementDetailsListRoot;
    public Scrollbar m_detailsScrollbar;
    public int m_detailStatsPerFrame = 10;

    /// <summary>The game's detail window: one row per stat trigger of the achievement.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOpenAchievementDetails(Achievement achievement, bool clickable)
    {
        if (!clickable) return;
        m_achievementDetails.SetActive(true);
        PlayerProfile.PlayerStats stats = Game.instance.GetPlayerProfile().m_playerStats[achievement.m_difficultyRequirement];
        foreach (Achievement.PlayerStatRequirement req in achievement.m_statTrigger)
        {
            stats.m_stats.TryGetValue(req.m_stat, out float value);
            CreateStatRow(req.m_stat.ToString(), value, req.m_amountAboveEquals);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateStatRow(string statKey, float currentAmount, float totalAmount)
    {
        AchievementDetailUnlockCondition row = Instantiate(m_achievementDetailsElementPrefab, m_achievementDetailsListRoot);
        row.StatName.text = statKey;
        row.Progress.text = $"{currentAmount}/{totalAmount}";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseDetails()
    {
        foreach (Transform child in m_achievementDetailsListRoot)
            Destroy(child.gameObject);
        m_achievementDetails.SetActive(false);
    }
}

public class InventoryGui : MonoBehaviour
{
    public class RecipeDataPair
    {
        public Recipe Recipe;
        public GameObject InterfaceElement;
    }

    public static InventoryGui instance;
    public Button m_craftButton;
    public RectTransform m_achievementsPanel;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public RectTransform m_achievementListRoot;
    public AchievementListElement m_achievementListElementPrefab;
    public List<AchievementListElement> m_achievementListElements = new List<AchievementListElement>();
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;

    public static bool IsVisible() => instance != null && instance.gameObject.activeSelf;

    /// <summary>Lists the recipes made at the local player's current crafting station.</summary>
    public void UpdateCraftingPanel()
    {
        // Recipes are matched only by station name in this stub. The game also checks which
        // recipes the player knows and the station's level.
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        UpdateRecipeList(ObjectDB.instance.m_recipes
            .Where(r => r.m_enabled && r.m_craftingStation != null && station != null && r.m_craftingStation.m_name == station.m_name)
            .ToList());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (RecipeDataPair pair in m_availableRecipes)
            Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes)
            AddRecipeToList(Player.m_localPlayer, recipe, null, true);
    }

    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        // The player, item and canCraft arguments are ignored in this stub, and only the item's
        // name is shown. The game also sets the recipe's icon and its craftable look.
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        element.GetComponentInChildren<TMP_Text>(true).text = recipe.m_item.m_itemData.m_shared.m_name;
        m_availableRecipes.Add(new RecipeDataPair { Recipe = recipe, InterfaceElement = element });
    }

    public void Show(CraftingStation station)
    {
        gameObject.SetActive(true);
        Player.m_localPlayer.m_currentStation = station;
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => gameObject.SetActive(false);

    /// <summary>One tile per achievement; a locked secret one shows as "???", as the game hides it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAchievementsList()
    {
        foreach (AchievementListElement tile in m_achievementListElements)
            Destroy(tile.gameObject);
        m_achievementListElements.Clear();
        foreach (Achievement achievement in Achievements.m_instance.m_achievementLists.SelectMany(l => l.m_achievements))
        {
            AchievementListElement tile = Instantiate(m_achievementListElementPrefab, m_achievementListRoot);
            tile.m_achievement = achievement;
            tile.m_name.text = achievement.m_isSecret && !achievement.m_unlocked ? "???" : Localization.instance.Localize(achievement.m_name);
            m_achievementListElements.Add(tile);
        }
    }
}

public class AchievementListElement : MonoBehaviour
{
    public Achievement m_achievement;
    public TMP_Text m_name;
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
}

public class InventoryGrid : MonoBehaviour
{
    public class Element
    {
        public GameObject m_go;
        public ItemDrop.ItemData m_item;
    }

    public Inventory m_inventory = new Inventory();
    public GameObject m_elementPrefab;
    public List<Element> m_elements = new List<Element>();

    /// <summary>Redraws one slot per item of the inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        foreach (Element element in m_elements)
            Destroy(element.m_go);
        m_elements.Clear();
        foreach (ItemDrop.ItemData item in m_inventory.m_inventory)
            m_elements.Add(new Element { m_go = Instantiate(m_elementPrefab, transform), m_item = item });
    }
}
