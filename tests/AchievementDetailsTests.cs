/*
 * Tests the achievement details pane. The constructor builds an inventory GUI whose achievements
 * panel holds a closed details panel with a list root and a close button, plus a row prefab with
 * name and progress texts. Each test opens an achievement and reads the rows back as "name |
 * progress". The first test checks concealed rows, single-row reveals by click and the
 * whole-achievement reveal and hide buttons, which are recorded in a saved-state setting. The
 * second checks biome headers, the hide-completed toggle and wiki links on rows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AchievementDetailsTests : PluginTest
{
    private readonly AchievementsGui _gui;

    public AchievementDetailsTests()
    {
        InventoryGui inventory = MakeInventoryGui();
        _gui = inventory.m_achievementsPanel.gameObject.AddComponent<AchievementsGui>();
        RectTransform details = Add<RectTransform>("Details", inventory.m_achievementsPanel);
        _gui.m_achievementDetails = details.gameObject;
        _gui.m_achievementDetailsListRoot = Add<RectTransform>("List", details);
        MakeButton("Close", details);
        details.gameObject.SetActive(false);
        var prefab = Add<AchievementDetailUnlockCondition>("Row");
        prefab.StatName = Add<TMPro.TextMeshProUGUI>("Name", prefab.transform);
        prefab.Progress = Add<TMPro.TextMeshProUGUI>("Progress", prefab.transform);
        _gui.m_achievementDetailsElementPrefab = prefab;
        // The translations turn tokens into plain names, so "$item_axe" shows as "axe" in the rows
        // the asserts compare.
        foreach (string name in new[] { "axe", "club", "bow" }) Localization.instance.m_translations["item_" + name] = name;
        foreach (string name in new[] { "boar", "neck", "troll" }) Localization.instance.m_translations["enemy_" + name] = name;
    }

    /// <summary>
    /// Walks the list root's children in order and joins each row's two texts, so a crafted axe
    /// reads "axe | 1 / 1".
    /// </summary>
    private string[] Rows() => _gui.m_achievementDetailsListRoot.Cast<Transform>()
        .Select(t => t.GetComponent<AchievementDetailUnlockCondition>())
        .Select(r => r.StatName.text + " | " + r.Progress.text).ToArray();

    private Transform Row(int index) => _gui.m_achievementDetailsListRoot.GetChild(index);

    private Button DetailsButton(string name) => _gui.m_achievementDetails.transform.Find(name)?.GetComponent<Button>();

    /// <summary>
    /// Closing first makes every open rebuild the rows from an empty pane, even when the same
    /// achievement is opened twice.
    /// </summary>
    private void Open(Achievement achievement)
    {
        _gui.CloseDetails();
        _gui.OnOpenAchievementDetails(achievement, true);
    }

    [Fact]
    public void Concealed_rows_show_question_marks_and_clicks_and_buttons_reveal_and_hide()
    {
        Achievement boss = AddAchievement("Boss1Eikthyr", secret: true);
        boss.m_enemyStatsTriggers.Add(new Achievement.EnemyStatRequirement { m_stat = "$enemy_eikthyr", m_amount = 1 });
        Achievement crafts = AddAchievement("AllItemCraft");
        foreach (string item in new[] { "$item_axe", "$item_club", "$item_bow" }) crafts.m_itemCraftTriggers.Add(Need(item));
        Slot1(Profile, s => s.m_itemCraftStats)["$item_axe"] = 1;
        InitializeAchievements();
        // With grouping off the rows form a flat list with no biome header rows.
        Setting<bool>("3 - Achievements Tab", "Group Details By Biome").Value = false;
        // The asserts show two kinds of entry: "AllItemCraft:$item_club" for one revealed row, and
        // the bare achievement ID once the whole achievement is revealed.
        var saved = Setting<string>("9 - Saved State", "Revealed Achievement IDs");

        Open(boss);
        // A secret achievement conceals its name and its numbers and offers no click-to-reveal
        // hint.
        Assert.Equal(new[] { "??? | ??? / ???" }, Rows());

        Open(crafts);
        // The crafted axe is shown in full, while the two uncrafted items are concealed but still
        // show their 0 / 1 progress.
        Assert.Equal(new[] { "axe | 1 / 1", "???  (click to reveal) | 0 / 1", "???  (click to reveal) | 0 / 1" }, Rows());
        Row(1).GetComponent<Button>().Press();
        Assert.StartsWith("club", Row(1).GetComponent<AchievementDetailUnlockCondition>().StatName.text);
        Assert.Equal("AllItemCraft:$item_club", saved.Value);
        // The hide button appears once at least one row of this achievement is revealed.
        Assert.True(DetailsButton("AchievementHelper_HideButton").gameObject.activeSelf);

        Row(2).GetComponent<Button>().Press();
        // After the last concealed row is revealed, the saved list holds the achievement ID
        // itself.
        Assert.Contains("AllItemCraft", saved.Value.Split(','));

        DetailsButton("AchievementHelper_HideButton").Press();
        // Hide removes every reveal for the achievement, so the saved value becomes empty and club
        // is concealed again.
        Assert.Equal("", saved.Value);
        Assert.Equal("???  (click to reveal) | 0 / 1", Rows()[1]);

        DetailsButton("AchievementHelper_RevealButton").Press();
        Assert.Equal("AllItemCraft", saved.Value);
        // Sorted because the row order after a full reveal is not what this assert checks.
        Assert.Equal(new[] { "axe | 1 / 1", "bow | 0 / 1", "club | 0 / 1" }, Rows().OrderBy(r => r).ToArray());
    }

    [Fact]
    public void Entries_group_by_biome_when_on_and_hide_completed_and_wiki_clicks_follow_their_settings()
    {
        Achievement kills = AddAchievement("KillAllCreatures");
        // The spawn lists place boar and neck in Meadows and troll in Black Forest, and the rows
        // below are grouped by those biomes.
        var spawn = Add<SpawnSystem>("SpawnSystem");
        SpawnSystem.m_instances.Add(spawn);
        spawn.m_spawnLists.Add(new SpawnSystemList());
        foreach ((string name, Heightmap.Biome biome) in new[] { ("boar", Heightmap.Biome.Meadows), ("neck", Heightmap.Biome.Meadows),
                     ("troll", Heightmap.Biome.BlackForest) })
        {
            Character enemy = Add<Character>(name);
            enemy.m_name = "$enemy_" + name;
            spawn.m_spawnLists[0].m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = enemy.gameObject, m_biome = biome });
            kills.m_enemyStatsTriggers.Add(new Achievement.EnemyStatRequirement { m_stat = enemy.m_name, m_amount = 1 });
        }
        // One boar kill in player stats slot 1, enemy stats slot 0; neck and troll stay at zero.
        Profile.m_playerStats[1].m_enemyStats[0]["$enemy_boar"] = 1;
        InitializeAchievements();
        const string hidden = "???  (click to reveal) | 0 / 1";

        Open(kills);
        // Each header sums its group: Meadows is 1 / 2 (boar done, neck not). The Black Forest
        // group has no progress, so its header hides the biome name as well.
        Assert.Equal(new[] { "— Meadows — | 1 / 2", "boar | 1 / 1", hidden, "— ???  (click to reveal) — | 0 / 1", hidden }, Rows());

        Button hideCompleted = DetailsButton("AchievementHelper_HideCompletedButton");
        hideCompleted.Press();
        // Hiding completed rows drops the boar row, but the Meadows header still counts it, so it
        // stays 1 / 2.
        Assert.Equal(new[] { "— Meadows — | 1 / 2", hidden, "— ???  (click to reveal) — | 0 / 1", hidden }, Rows());
        // The second press turns the toggle off again before the next step.
        hideCompleted.Press();

        Setting<bool>("3 - Achievements Tab", "Group Details By Biome").Value = false;
        // The setting change re-renders the open pane without calling Open again.
        Assert.Equal(new[] { "boar | 1 / 1", hidden, hidden }, Rows());

        Row(0).GetComponent<Button>().Press();
        Assert.StartsWith("https://valheim.fandom.com/wiki/", Application.OpenedUrls.Last());
        Setting<bool>("3 - Achievements Tab", "Open Wiki On Checklist Click").Value = false;
        // With wiki clicks off, the rows carry no Button component at all.
        Assert.Null(Row(0).GetComponent<Button>());
    }
}
