/*
 * Checks the indicator group the plug-in adds under an enemy's health bar. "Undefeated" shows
 * while the kill achievement lacks that enemy, and "Trophy" while its trophy has not been picked
 * up. The boar has neither, so it shows both icons; the neck has both and the tamed troll is
 * skipped, so they show none. Each setting hides its own icon after the next HUD update.
 */
using UnityEngine;
using Xunit;

public class EnemyHudTests : PluginTest
{
    [Fact]
    public void Health_bar_shows_undefeated_and_trophy_icons_each_off_with_its_setting()
    {
        Achievement kills = AddAchievement("KillAllCreatures");
        Achievement trophies = AddAchievement("FindAllTrophies");
        var enemies = new Character[3];
        string[] names = { "boar", "neck", "troll" };
        for (int i = 0; i < 3; i++)
        {
            enemies[i] = Add<Character>(names[i]);
            enemies[i].m_name = "$enemy_" + names[i];
            CharacterDrop drops = enemies[i].gameObject.AddComponent<CharacterDrop>();
            // Each enemy drops a trophy-type item, and the trophy achievement requires picking
            // that item up.
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Item("$item_trophy_" + names[i], ItemDrop.ItemData.ItemType.Trophy).gameObject });
            ZNetScene.instance.m_prefabs.Add(enemies[i].gameObject);
            kills.m_enemyStatsTriggers.Add(new Achievement.EnemyStatRequirement { m_stat = enemies[i].m_name, m_amount = 1 });
            trophies.m_itemPickupTriggers.Add(Need("$item_trophy_" + names[i]));
        }
        Profile.m_playerStats[1].m_enemyStats[0]["$enemy_neck"] = 1;
        Slot1(Profile, s => s.m_itemPickupStats)["$item_trophy_neck"] = 1;
        // The troll is tamed, though neither killed nor its trophy picked up.
        enemies[2].m_tamed = true;
        InitializeAchievements();

        EnemyHud hud = Add<EnemyHud>("EnemyHud");
        hud.m_baseHud = Add<RectTransform>("BaseHud").gameObject;
        Add<RectTransform>("Health", hud.m_baseHud.transform);
        foreach (Character enemy in enemies) hud.ShowHud(enemy, false);
        // An icon counts only when the indicator group exists, is active and the named slot is
        // active; a missing group reads as no icon.
        bool Icon(int enemy, string slot)
        {
            Transform root = hud.m_huds[enemies[enemy]].m_gui.transform.Find("Health").Find("AchievementHelper_EnemyIndicators");
            return root != null && root.gameObject.activeSelf && root.Find(slot).gameObject.activeSelf;
        }
        void Refresh()
        {
            // Moves the clock forward a second so each update runs at a later time than the one
            // before.
            Time.unscaledTime += 1f;
            hud.UpdateHuds();
        }

        Assert.True(Icon(0, "Undefeated"));
        Assert.True(Icon(0, "Trophy"));
        Assert.False(Icon(1, "Undefeated") || Icon(1, "Trophy"));
        Assert.False(Icon(2, "Undefeated") || Icon(2, "Trophy"));

        Setting<bool>("8 - Enemies", "Show Undefeated Icon").Value = false;
        Refresh();
        Assert.False(Icon(0, "Undefeated"));
        // Turning off one icon leaves the other one showing.
        Assert.True(Icon(0, "Trophy"));

        Setting<bool>("8 - Enemies", "Show Missing Trophy Icon").Value = false;
        Refresh();
        Assert.False(Icon(0, "Trophy"));
    }
}
