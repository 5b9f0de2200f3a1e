/*
 * Tests the achievements tab list. Incomplete tiles get a percentage label, and secret tiles show
 * "???". The plug-in adds a hide-completed button and a reveal-all button to the panel. Setting
 * changes re-render the open tab at once, and disabling the plug-in brings back the plain game
 * list.
 */
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class AchievementsTabTests : PluginTest
{
    [Fact]
    public void Tab_shows_percentages_hides_completed_and_reveals_all()
    {
        Achievement locked = AddAchievement("Gatherer");
        locked.m_itemPickupTriggers.Add(Need("$item_wood"));
        locked.m_itemPickupTriggers.Add(Need("$item_stone"));
        Achievement done = AddAchievement("Done");
        done.m_itemPickupTriggers.Add(Need("$item_wood"));
        Achievement secret = AddAchievement("Secret", secret: true);
        secret.m_itemPickupTriggers.Add(Need("$item_dragonegg"));
        // One wood pickup unlocks "Done" and completes half of "Gatherer": 1 of 2 requirements,
        // shown as 50%.
        Slot1(Profile, s => s.m_itemPickupStats)["$item_wood"] = 1;
        InventoryGui gui = MakeInventoryGui();
        InitializeAchievements();

        gui.UpdateAchievementsList();
        AchievementListElement Tile(Achievement a) => gui.m_achievementListElements.Single(t => t.m_achievement == a);
        Button ButtonNamed(string name) => gui.m_achievementsPanel.Find(name).GetComponent<Button>();

        Assert.True(done.m_unlocked);
        Assert.Equal("50%", Label(Tile(locked).transform.Find("AchievementHelper_Percent")).text);
        // A completed tile gets no percentage label at all.
        Assert.Null(Tile(done).transform.Find("AchievementHelper_Percent"));
        Assert.Equal("???", Tile(secret).m_name.text);

        ButtonNamed("AchievementHelper_TabHideCompletedButton").Press();
        Assert.False(Tile(done).gameObject.activeSelf);
        Assert.True(Tile(locked).gameObject.activeSelf);

        Button revealAll = ButtonNamed("AchievementHelper_RevealAllButton");
        // The label shows the action the button will take and the current state in brackets.
        Assert.Equal("Reveal All [OFF]", Label(revealAll.transform).text);
        revealAll.Press();
        Assert.Equal("Secret name", Tile(secret).m_name.text);
        Assert.Equal("Hide All [ON]", Label(revealAll.transform).text);
        revealAll.Press();
        Assert.Equal("???", Tile(secret).m_name.text);

        Setting<bool>("1 - General", "Enabled").Value = false;
        // Turning the plug-in off shows the hidden completed tile again and hides its reveal
        // button.
        Assert.True(Tile(done).gameObject.activeSelf);
        Assert.False(revealAll.gameObject.activeSelf);
    }

    [Fact]
    public void Spoiler_percentage_and_filter_settings_change_the_open_tab()
    {
        // Both achievements are flagged secret, yet the asserts below show KillAllCreatures by
        // name and keep Boss1Eikthyr as "???".
        Achievement kills = AddAchievement("KillAllCreatures", secret: true);
        kills.m_enemyStatsTriggers.Add(new Achievement.EnemyStatRequirement { m_stat = "$enemy_boar", m_amount = 2 });
        Achievement boss = AddAchievement("Boss1Eikthyr", secret: true);
        InventoryGui gui = MakeInventoryGui();
        InitializeAchievements();
        gui.UpdateAchievementsList();
        AchievementListElement Tile(Achievement a) => gui.m_achievementListElements.Single(t => t.m_achievement == a);

        Assert.Equal("KillAllCreatures name", Tile(kills).m_name.text);
        // No boar kills against the 2 required gives 0%.
        Assert.Equal("0%", Label(Tile(kills).transform.Find("AchievementHelper_Percent")).text);
        Assert.Equal("???", Tile(boss).m_name.text);

        Setting<bool>("3 - Achievements Tab", "Reveal Non-Spoiler Achievements").Value = false;
        Assert.Equal("???", Tile(kills).m_name.text);

        Setting<bool>("3 - Achievements Tab", "Reveal Non-Spoiler Achievements").Value = true;
        Setting<bool>("3 - Achievements Tab", "Show Progress Percentage").Value = false;
        // The assert passes whether the label is missing or only inactive.
        Assert.False(Tile(kills).transform.Find("AchievementHelper_Percent")?.gameObject.activeSelf ?? false);

        Setting<bool>("3 - Achievements Tab", "Show Hide Completed Button").Value = false;
        Assert.False(gui.m_achievementsPanel.Find("AchievementHelper_TabHideCompletedButton").gameObject.activeSelf);
    }
}
