/*
 * Checks that an item's tooltip gains one coloured line for each achievement target it still
 * misses. The test registers achievements with craft, eat, pickup and pickable targets, and marks
 * one item per achievement as done in slot 1 of the profile. It then initializes the achievements
 * and compares whole tooltip strings. A grill converting meat into cooked meat lets raw meat
 * report that its cooked form is not eaten. Two settings are then switched off to show that a line
 * can be hidden on its own, and that disabling the plug-in leaves only the bare name.
 */
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

public class ItemTooltipTests : PluginTest
{
    /// <summary>
    /// Creates the achievement, then adds a requirement of count 1 for each name to whichever
    /// trigger list the selector returns, so one helper fills any of the four lists.
    /// </summary>
    private void Targets(string id, System.Func<Achievement, System.Collections.Generic.List<Achievement.DictStatRequirement>> list, params string[] names)
    {
        Achievement achievement = AddAchievement(id);
        foreach (string name in names) list(achievement).Add(Need(name));
    }

    /// <summary>
    /// Builds a new item with that shared name, which Item also registers in ObjectDB, and reads
    /// its tooltip.
    /// </summary>
    private string Tooltip(string name) => Item(name).m_itemData.GetTooltip();

    [Fact]
    public void Tooltips_name_what_is_still_missing_and_each_line_follows_its_setting()
    {
        Targets("AllItemCraft", a => a.m_itemCraftTriggers, "$item_axe", "$item_club");
        // Both achievements fill the craft list, yet the expected text below is "Not crafted" for
        // the axe and "Not cooked" for cooked meat.
        Targets("AllFoodCooked", a => a.m_itemCraftTriggers, "$item_cookedmeat", "$item_stew");
        Targets("AllFoodEaten", a => a.m_foodEatenTriggers, "$item_cookedmeat", "$item_honey");
        Targets("FindAllTrophies", a => a.m_itemPickupTriggers, "$item_trophy_boar", "$item_trophy_deer");
        Targets("GrindFish", a => a.m_pickableTriggers, "$item_fish1", "$item_fish2");
        // The cooked result is a consumable with food 20, and the station is added to ZNetScene's
        // prefabs.
        CookingStation grill = Add<CookingStation>("piece_cookingstation");
        grill.m_conversion.Add(new CookingStation.ItemConversion
            { m_from = Item("$item_meat"), m_to = Item("$item_cookedmeat", Type.Consumable, 20f) });
        ZNetScene.instance.m_prefabs.Add(grill.gameObject);
        // A count of 1 meets each Need, so these items must show no extra line.
        Slot1(Profile, s => s.m_itemCraftStats)["$item_club"] = 1;
        Slot1(Profile, s => s.m_itemCraftStats)["$item_stew"] = 1;
        Slot1(Profile, s => s.m_foodEatenStats)["$item_honey"] = 1;
        Slot1(Profile, s => s.m_itemPickupStats)["$item_trophy_deer"] = 1;
        Slot1(Profile, s => s.m_pickableStats)["$item_fish2"] = 1;
        InitializeAchievements();

        // Each missing target adds a newline, this colour tag, its text and this closing suffix.
        const string open = "\n<color=#FFD166>", close = " for achievement</color>";
        Assert.Equal("$item_axe" + open + "Not crafted" + close, Tooltip("$item_axe"));
        Assert.Equal("$item_cookedmeat" + open + "Not cooked" + close + open + "Not eaten" + close, Tooltip("$item_cookedmeat"));
        Assert.Equal("$item_meat" + open + "Not cooked" + close + open + "Cooked variant not eaten" + close, Tooltip("$item_meat"));
        Assert.Equal("$item_trophy_boar" + open + "Not collected" + close, Tooltip("$item_trophy_boar"));
        Assert.Equal("$item_fish1" + open + "Not caught" + close, Tooltip("$item_fish1"));
        foreach (string done in new[] { "$item_club", "$item_stew", "$item_honey", "$item_trophy_deer", "$item_fish2" })
            Assert.Equal(done, Tooltip(done));

        // Only the raw-meat line goes; its own "Not cooked" line stays.
        Setting<bool>("4 - Item Tooltips", "Show Raw Item Not Eaten").Value = false;
        Assert.Equal("$item_meat" + open + "Not cooked" + close, Tooltip("$item_meat"));
        // With the plug-in off, even unmet targets add nothing.
        Setting<bool>("1 - General", "Enabled").Value = false;
        Assert.Equal("$item_axe", Tooltip("$item_axe"));
    }
}
