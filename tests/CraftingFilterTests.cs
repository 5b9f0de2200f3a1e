/*
 * Tests the recipe-list filter at two stations. Workbench recipes belong to AllItemCraft and get
 * the "Not Crafted" label; cauldron recipes belong to AllFoodCooked and get "Not Cooked". Club and
 * soup are already crafted, so axe and stew are the missing ones. The tests check the listing, the
 * label count, badges, resetting on inventory close, and what switching off badges or the whole
 * plug-in does to an open list.
 */
using System.Linq;
using Xunit;

public class CraftingFilterTests : PluginTest
{
    private readonly InventoryGui _gui;
    private readonly CraftingStation _workbench;
    private readonly CraftingStation _cauldron;

    public CraftingFilterTests()
    {
        Achievement crafts = AddAchievement("AllItemCraft");
        Achievement cooks = AddAchievement("AllFoodCooked");
        foreach (string name in new[] { "$item_axe", "$item_club" }) crafts.m_itemCraftTriggers.Add(Need(name));
        foreach (string name in new[] { "$item_stew", "$item_soup" }) cooks.m_itemCraftTriggers.Add(Need(name));
        InitializeAchievements();

        _workbench = Add<CraftingStation>("Workbench");
        _workbench.m_name = "$piece_workbench";
        _cauldron = Add<CraftingStation>("Cauldron");
        _cauldron.m_name = "$piece_cauldron";
        foreach ((string item, CraftingStation station) in new[] { ("$item_axe", _workbench), ("$item_club", _workbench),
                     ("$item_stew", _cauldron), ("$item_soup", _cauldron) })
            ObjectDB.instance.m_recipes.Add(new Recipe { m_item = Item(item), m_craftingStation = station });
        Slot1(Profile, s => s.m_itemCraftStats)["$item_club"] = 1;
        Slot1(Profile, s => s.m_itemCraftStats)["$item_soup"] = 1;
        _gui = MakeInventoryGui();
    }

    /// <summary>
    /// Item tokens of the listed recipes, in list order.
    /// </summary>
    private string[] Listed() => _gui.m_availableRecipes.Select(p => p.Recipe.m_item.m_itemData.m_shared.m_name).ToArray();

    /// <summary>
    /// The button sits next to the recipe list, under the list root's parent.
    /// </summary>
    private UnityEngine.UI.Button FilterButton() =>
        _gui.m_recipeListRoot.parent.Find("AchievementHelper_CraftingFilterButton").GetComponent<UnityEngine.UI.Button>();

    [Fact]
    public void Toggle_lists_only_missing_recipes_with_count_and_badges_and_resets_on_close()
    {
        _gui.Show(_workbench);
        Assert.Equal(new[] { "$item_axe", "$item_club" }, Listed());
        // The count is 1 for the axe, and the filter starts off.
        Assert.Equal("Not Crafted (1) [OFF]", Label(FilterButton().transform).text);
        Assert.True(HasBadge(_gui.m_availableRecipes[0].InterfaceElement));
        Assert.False(HasBadge(_gui.m_availableRecipes[1].InterfaceElement));

        FilterButton().Press();
        Assert.Equal(new[] { "$item_axe" }, Listed());
        Assert.Equal("Not Crafted (1) [ON]", Label(FilterButton().transform).text);
        Assert.True(HasBadge(_gui.m_availableRecipes[0].InterfaceElement));

        _gui.Hide();
        // Hide resets the filter by default, so the cauldron starts unfiltered. Its label word and
        // count come from the cooking achievement.
        _gui.Show(_cauldron);
        Assert.Equal(new[] { "$item_stew", "$item_soup" }, Listed());
        Assert.Equal("Not Cooked (1) [OFF]", Label(FilterButton().transform).text);
        Assert.True(HasBadge(_gui.m_availableRecipes[0].InterfaceElement));

        FilterButton().Press();
        Assert.Equal(new[] { "$item_stew" }, Listed());
    }

    [Fact]
    public void Filter_stays_on_after_close_when_reset_is_off_and_nothing_shows_while_disabled()
    {
        // Reset is turned off first so the filter survives Hide.
        Setting<bool>("6 - Crafting & Cooking", "Reset Filter On Inventory Close").Value = false;
        _gui.Show(_workbench);
        FilterButton().Press();
        _gui.Hide();
        _gui.Show(_workbench);
        Assert.Equal(new[] { "$item_axe" }, Listed());

        Setting<bool>("5 - Badges", "Show Crafting Recipe Badge").Value = false;
        // Switching the badge setting off removes the badge from the open list.
        Assert.False(HasBadge(_gui.m_availableRecipes[0].InterfaceElement));

        Setting<bool>("1 - General", "Enabled").Value = false;
        // With the plug-in off, the full list returns and the button is hidden.
        Assert.Equal(new[] { "$item_axe", "$item_club" }, Listed());
        Assert.False(FilterButton().gameObject.activeSelf);
    }
}
