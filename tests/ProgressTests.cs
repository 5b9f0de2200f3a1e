/*
 * Checks how progress is counted. Character scope uses only the current profile's stats. Global
 * scope adds every listed profile except cheated ones, unless a setting lets them in. Importing
 * Steam unlocks completes an achievement whose id is flagged. The wood target needs 3 pickups, so
 * each uncheated profile's single pickup counts as a third.
 */
using AchievementHelper.Services;
using Xunit;

public class ProgressTests : PluginTest
{
    [Fact]
    public void Character_counts_own_stats_Global_adds_uncheated_profiles_and_Steam_unlocks_import()
    {
        Achievement gatherer = AddAchievement("Gatherer");
        gatherer.m_itemPickupTriggers.Add(new Achievement.DictStatRequirement { m_stat = "$item_wood", m_amount = 3 });
        Achievement egg = AddAchievement("Egg");
        egg.m_itemPickupTriggers.Add(Need("$item_dragonegg"));
        var other = new PlayerProfile("other.fch", 2);
        var cheater = new PlayerProfile("cheater.fch", 3) { m_usedCheats = true };
        Slot1(Profile, s => s.m_itemPickupStats)["$item_wood"] = 1;
        Slot1(other, s => s.m_itemPickupStats)["$item_wood"] = 1;
        Slot1(cheater, s => s.m_itemPickupStats)["$item_wood"] = 5;
        SaveSystem.Profiles.AddRange(new[] { Profile, other, cheater });
        Steamworks.SteamUserStats.Achievements["Egg"] = true;
        InitializeAchievements();
        var mode = Setting<ProgressScope>("2 - Progression", "Progress Mode");

        Assert.False(gatherer.m_unlocked);
        // Own 1 of 3 gives 33.333 percent, checked to three decimals.
        Assert.Equal(100f / 3, AchievementService.GetCompletionPercentage(gatherer), 3);

        mode.Value = ProgressScope.Global;
        Assert.False(gatherer.m_unlocked);
        // Own 1 plus the other profile's 1 gives 2 of 3; the cheater's 5 is ignored.
        Assert.Equal(200f / 3, AchievementService.GetCompletionPercentage(gatherer), 3);

        Setting<bool>("2 - Progression", "Include Cheated Characters In Global Mode").Value = true;
        // 1 + 1 + 5 = 7, at least 3, so it unlocks.
        Assert.True(gatherer.m_unlocked);

        mode.Value = ProgressScope.Character;
        // Back to 1 of 3: the unlock is re-checked rather than kept.
        Assert.False(gatherer.m_unlocked);

        Assert.False(egg.m_unlocked);
        Setting<bool>("2 - Progression", "Import Steam Unlocks").Value = true;
        // The Steam flag, keyed by id "Egg", unlocks it without any pickup and raises the
        // percentage to 100.
        Assert.True(egg.m_unlocked);
        Assert.Equal(100f, AchievementService.GetCompletionPercentage(egg));
    }
}
