/*
 * Checks the plug-in's start and stop. It counts the bound settings and checks a few defaults,
 * confirms the game's achievement methods carry patches, and shows that changing a setting
 * re-checks an achievement at once. After the plug-in's host object is destroyed, no patched
 * method may have an owner left.
 */
using System.Linq;
using AchievementHelper.Services;
using HarmonyLib;
using Xunit;

public class PluginStartTests : PluginTest
{
    [Fact]
    public void Awake_binds_every_setting_patches_the_game_and_OnDestroy_unpatches()
    {
        var keys = Plugin.Config.Keys.ToList();
        // Exactly 31 entries, and every section starts with a digit followed by " - ".
        Assert.Equal(31, keys.Count);
        Assert.All(keys, k => Assert.Matches(@"^\d - ", k.Section));
        Assert.True(Setting<bool>("1 - General", "Enabled").Value);
        Assert.Equal(ProgressScope.Character, Setting<ProgressScope>("2 - Progression", "Progress Mode").Value);
        Assert.Equal(BadgeCorner.TopLeft, Setting<BadgeCorner>("5 - Badges", "Inventory Badge Position").Value);
        Assert.Equal("", Setting<string>("9 - Saved State", "Revealed Achievement IDs").Value);

        // Only methods with at least one owner count, so methods whose patches were all removed
        // are left out.
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Count > 0)
            .Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        Assert.Contains("Achievement.CheckUnlocked", patched);
        Assert.Contains("Achievements.Initialize", patched);

        Achievement wood = AddAchievement("Wood");
        wood.m_itemPickupTriggers.Add(Need("$item_wood"));
        InitializeAchievements();
        Slot1(Profile, s => s.m_itemPickupStats)["$item_wood"] = 1;
        // No further initialize call follows, so the unlock must come from the setting change
        // alone.
        Setting<ProgressScope>("2 - Progression", "Progress Mode").Value = ProgressScope.Global;
        Assert.True(wood.m_unlocked);

        UnityEngine.Object.Destroy(Manager);
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Count > 0);
    }
}
