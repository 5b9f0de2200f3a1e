/*
 * Checks the inventory-grid badge. Honey is not eaten yet, so slot 0 is badged, while the eaten
 * raspberry in slot 1 is not. The badge starts in the top-left corner, moves to the bottom-right
 * when the position setting changes and disappears when the badge setting is off, without another
 * UpdateGui call.
 */
using AchievementHelper.Services;
using UnityEngine;
using Xunit;

public class InventoryBadgeTests : PluginTest
{
    [Fact]
    public void Badge_marks_missing_items_in_the_chosen_corner_and_goes_when_switched_off()
    {
        Achievement eaten = AddAchievement("AllFoodEaten");
        eaten.m_foodEatenTriggers.Add(Need("$item_honey"));
        eaten.m_foodEatenTriggers.Add(Need("$item_raspberry"));
        Slot1(Profile, s => s.m_foodEatenStats)["$item_raspberry"] = 1;
        InitializeAchievements();
        InventoryGui gui = MakeInventoryGui();
        InventoryGrid grid = gui.m_playerGrid;
        grid.m_inventory.m_inventory.Add(Item("$item_honey").m_itemData);
        grid.m_inventory.m_inventory.Add(Item("$item_raspberry").m_itemData);

        grid.UpdateGui(Player, null);
        Assert.True(HasBadge(grid.m_elements[0].m_go));
        Assert.False(HasBadge(grid.m_elements[1].m_go));
        RectTransform Badge() => (RectTransform)grid.m_elements[0].m_go.transform.Find("AchievementHelper_UnbuiltBadge");
        // An anchor of (0, 1) pins the badge to the top-left corner.
        Assert.Equal(new Vector2(0f, 1f), Badge().anchorMin);

        Setting<BadgeCorner>("5 - Badges", "Inventory Badge Position").Value = BadgeCorner.BottomRight;
        Assert.Equal(new Vector2(1f, 0f), Badge().anchorMin);
        // The (-2, 2) offset pulls the badge 2 units left and up from the bottom-right corner,
        // keeping it inside the slot.
        Assert.Equal(new Vector2(-2f, 2f), Badge().anchoredPosition);

        Setting<bool>("5 - Badges", "Show Inventory Badge").Value = false;
        Assert.False(HasBadge(grid.m_elements[0].m_go));
    }
}
