// Base of every test: a small game world played by the stand-ins in stubs/, and the plug-in
// started as example/ starts it. Dispose destroys both, which unpatches.
using System;
using System.Collections.Generic;
using AchievementHelper;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh instance, so the constructor resets the game's static singletons and
/// lists before starting the plug-in. The assembly attribute keeps tests from running in parallel,
/// because they all share those statics.
/// </summary>
public abstract class PluginTest : IDisposable
{
    /// <summary>
    /// Parent of every object made by Add unless another parent is given.
    /// </summary>
    protected readonly GameObject World = new GameObject("World");
    protected readonly GameObject Manager;
    protected readonly Plugin Plugin;
    /// <summary>
    /// Slot1 writes stats into player slot 1 of this profile.
    /// </summary>
    protected readonly PlayerProfile Profile = new PlayerProfile("me.fch", 1);
    protected readonly Player Player;
    /// <summary>
    /// Filled by AddAchievement and handed to the game only in InitializeAchievements, so
    /// achievements must be added before that call.
    /// </summary>
    protected readonly AchievementList List = new AchievementList();

    protected PluginTest()
    {
        // Game, ObjectDB, ZNetScene and the local player are set before the plug-in component is
        // added, so they already exist when it starts.
        Localization.instance = new Localization();
        Game.instance = Add<Game>("Game");
        Game.instance.m_playerProfile = Profile;
        SaveSystem.Profiles.Clear();
        Steamworks.SteamUserStats.Achievements.Clear();
        // Cleared so that one test's achievements or zone system cannot carry into the next.
        Achievements.m_instance = null;
        SpawnSystem.m_instances.Clear();
        ZoneSystem.instance = null;
        ObjectDB.instance = Add<ObjectDB>("ObjectDB");
        ZNetScene.instance = Add<ZNetScene>("ZNetScene");
        Player = Add<Player>("Player");
        Player.m_localPlayer = Player;
        Hud.instance = null;
        InventoryGui.instance = null;

        // The plug-in has its own object apart from World, so a test can destroy it alone.
        Manager = new GameObject("BepInEx_Manager");
        Plugin = Manager.AddComponent<Plugin>();
        // Every test starts with all spoilers hidden, whatever an earlier test revealed.
        AchievementHelper.Services.AchievementService.HideAllSpoilers();
    }

    public void Dispose()
    {
        Object.Destroy(Manager);
        Object.Destroy(World);
    }

    /// <summary>
    /// The cast throws if T does not match the type the entry was bound with.
    /// </summary>
    protected ConfigEntry<T> Setting<T>(string section, string key) =>
        (ConfigEntry<T>)Plugin.Config[new ConfigDefinition(section, key)];

    protected T Add<T>(string name, Transform parent = null) where T : Component
    {
        // Every object gets a RectTransform; when that already satisfies T, as with
        // Add<RectTransform>, it is returned instead of a second component being added.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent ?? World.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    protected Achievement AddAchievement(string id, bool secret = false)
    {
        // For id "Wood" the name key is "$ach_Wood", and the translation is stored under
        // "ach_Wood" as "Wood name".
        var achievement = new Achievement { m_id = id, m_name = "$ach_" + id, m_isSecret = secret };
        List.m_achievements.Add(achievement);
        Localization.instance.m_translations["ach_" + id] = id + " name";
        return achievement;
    }

    /// <summary>The game's start of its achievements, which the plug-in hooks.</summary>
    protected void InitializeAchievements()
    {
        // Each call creates a new Achievements object under World.
        Achievements achievements = Add<Achievements>("Achievements");
        achievements.m_achievementLists.Add(List);
        achievements.Initialize();
    }

    /// <summary>
    /// Amount 1, so a stat of 1 meets it.
    /// </summary>
    protected static Achievement.DictStatRequirement Need(string stat) =>
        new Achievement.DictStatRequirement { m_stat = stat, m_amount = 1 };

    protected ItemDrop Item(string sharedName, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material, float food = 0f)
    {
        // The object name drops the leading "$" ("$item_axe" becomes "item_axe"), while the shared
        // name keeps it.
        ItemDrop item = Add<ItemDrop>(sharedName.TrimStart('$'));
        item.m_itemData.m_shared.m_name = sharedName;
        item.m_itemData.m_shared.m_itemType = type;
        item.m_itemData.m_shared.m_food = food;
        ObjectDB.instance.m_items.Add(item.gameObject);
        return item;
    }

    /// <summary>A button with a text child, as the game's buttons that the plug-in clones.</summary>
    protected Button MakeButton(string name, Transform parent)
    {
        Button button = Add<Button>(name, parent);
        Add<TextMeshProUGUI>("Text", button.transform);
        return button;
    }

    /// <summary>The inventory window with its crafting panel, achievements tab and two grids.</summary>
    protected InventoryGui MakeInventoryGui()
    {
        InventoryGui gui = Add<InventoryGui>("InventoryGui");
        InventoryGui.instance = gui;
        gui.m_craftButton = MakeButton("Craft", gui.transform);
        RectTransform crafting = Add<RectTransform>("Crafting", gui.transform);
        gui.m_recipeListRoot = Add<RectTransform>("RecipeList", crafting);
        // The prefab sits under World, so it is not a child of the recipe list.
        gui.m_recipeElementPrefab = MakeButton("RecipeElement", World.transform).gameObject;
        gui.m_achievementsPanel = Add<RectTransform>("Achievements", gui.transform);
        gui.m_achievementListRoot = Add<RectTransform>("AchievementList", gui.m_achievementsPanel);
        gui.m_achievementListElementPrefab = Add<AchievementListElement>("AchievementElement");
        gui.m_achievementListElementPrefab.m_name = Add<TextMeshProUGUI>("Name", gui.m_achievementListElementPrefab.transform);
        gui.m_playerGrid = Add<InventoryGrid>("PlayerGrid", gui.transform);
        gui.m_playerGrid.m_elementPrefab = Add<RectTransform>("Slot").gameObject;
        return gui;
    }

    /// <summary>
    /// Depth-first search in child order that returns the first match; the root itself is never
    /// compared.
    /// </summary>
    protected static Transform Find(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name) return child;
            Transform found = Find(child, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// The true argument includes inactive children.
    /// </summary>
    protected static TMP_Text Label(Transform button) => button.GetComponentInChildren<TMP_Text>(true);

    protected static bool HasBadge(GameObject go)
    {
        // Looks only at direct children, and tests the badge's own active flag, not its parents'.
        Transform badge = go.transform.Find("AchievementHelper_UnbuiltBadge");
        return badge != null && badge.gameObject.activeSelf;
    }

    /// <summary>
    /// Always reads player slot 1; the selector picks which stats dictionary.
    /// </summary>
    protected static Dictionary<string, float> Slot1(PlayerProfile profile, Func<PlayerProfile.PlayerStats, Dictionary<string, float>> stats) =>
        stats(profile.m_playerStats[1]);
}
