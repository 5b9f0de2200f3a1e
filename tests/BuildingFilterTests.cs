/*
 * Tests the build menu's "Not Built" filter. The constructor creates an achievement needing a bed
 * and a chair, with the chair already placed. It also sets up a hammer with bed, chair and table,
 * a BuildUi with three piece buttons under a tab row, and a Hud with a description and three
 * icons, then equips the hammer. The tests check badges, the filter label and count, the Hud icons
 * and description, and that placing a piece updates the count. They also check when the filter
 * survives closing the menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BuildingFilterTests : PluginTest
{
    private readonly PieceTable _hammer;
    private readonly BuildUi _buildUi;
    private readonly Hud _hud;

    public BuildingFilterTests()
    {
        Achievement pieces = AddAchievement("AllBuildPieces");
        pieces.m_piecePlacedTriggers.Add(Need("$piece_bed"));
        pieces.m_piecePlacedTriggers.Add(Need("$piece_chair"));
        // Only the bed is still missing; the table is no part of the achievement, so it is never
        // badged or counted.
        Slot1(Profile, s => s.m_piecesPlacedStats)["$piece_chair"] = 1;
        InitializeAchievements();
        MakeInventoryGui();

        _hammer = Add<PieceTable>("Hammer");
        foreach (string name in new[] { "bed", "chair", "table" })
        {
            Piece piece = Add<Piece>(name);
            piece.m_name = "$piece_" + name;
            piece.m_description = "A " + name;
            _hammer.m_pieces.Add(piece.gameObject);
        }
        _buildUi = Add<BuildUi>("BuildUi");
        _buildUi.m_currentBuildTool = _hammer;
        // The filter button is looked up in the tab container's parent, so the container must sit
        // inside this row.
        RectTransform row = Add<RectTransform>("TabRow", _buildUi.transform);
        _buildUi.m_tabContainer = Add<RectTransform>("Tabs", row);
        _buildUi.m_tabButtons.Add(MakeButton("Tab", _buildUi.m_tabContainer));
        for (int i = 0; i < 3; i++) _buildUi.m_pieceButtons.Add(Add<BuildUiPieceButton>("PieceButton" + i, _buildUi.transform));
        _hud = Add<Hud>("Hud");
        Hud.instance = _hud;
        _hud.m_pieceDescription = Add<TMPro.TextMeshProUGUI>("Description", _hud.transform);
        for (int i = 0; i < 3; i++) _hud.m_pieceIcons.Add(new Hud.PieceIconData { m_go = Add<RectTransform>("Icon" + i).gameObject });
        Player.SetPlaceMode(_hammer);
    }

    private string[] Shown() => _buildUi.m_pieceButtons.Where(b => b.gameObject.activeSelf).Select(b => b.m_piece.m_name).ToArray();

    private Button FilterButton() => _buildUi.m_tabContainer.parent.Find("AchievementHelper_BuildUiFilterButton").GetComponent<Button>();

    [Fact]
    public void Not_Built_filter_badges_and_description_mark_the_missing_piece()
    {
        _buildUi.OpenBuildMenu();
        Assert.Equal(new[] { "$piece_bed", "$piece_chair", "$piece_table" }, Shown());
        Assert.Equal(new[] { true, false, false }, _buildUi.m_pieceButtons.Select(b => HasBadge(b.gameObject)));
        Assert.Equal("Not Built (1) [OFF]", Label(FilterButton().transform).text);

        FilterButton().Press();
        // The table is hidden as well, since only missing achievement pieces stay listed.
        Assert.Equal(new[] { "$piece_bed" }, Shown());
        Assert.Equal("Not Built (1) [ON]", Label(FilterButton().transform).text);

        _hud.UpdatePieceList(Player, Vector2Int.zero, 0, false);
        Assert.True(HasBadge(_hud.m_pieceIcons[0].m_go));
        Assert.False(HasBadge(_hud.m_pieceIcons[1].m_go));
        _hud.SetupPieceInfo(Player.GetSelectedPiece());
        // The note is added as a colored line below the piece's own description.
        Assert.Equal("A bed\n<color=#FFD166>Not built for achievement</color>", _hud.m_pieceDescription.text);

        Player.PlacePiece(Player.GetSelectedPiece(), Vector3.zero, Quaternion.identity, false, false);
        _buildUi.UpdatePieceButtons();
        // Placing the bed drops the count to 0 while the filter stays on.
        Assert.Equal("Not Built (0) [ON]", Label(FilterButton().transform).text);
    }

    [Fact]
    public void Filter_survives_menu_close_until_reset_on_close_is_on_or_the_tool_is_unequipped()
    {
        _buildUi.OpenBuildMenu();
        FilterButton().Press();
        _buildUi.Close();
        _buildUi.OpenBuildMenu();
        // By default the filter is still on after the menu is closed and reopened.
        Assert.Equal(new[] { "$piece_bed" }, Shown());

        Setting<bool>("7 - Building", "Reset Filter On Menu Close").Value = true;
        _buildUi.Close();
        _buildUi.OpenBuildMenu();
        // With reset on, closing turns the filter off, so all three pieces show.
        Assert.Equal(3, Shown().Length);

        FilterButton().Press();
        // The filter is on again, then the hammer is unequipped and re-equipped without closing
        // the menu; afterwards all pieces show.
        Player.SetPlaceMode(null);
        Player.SetPlaceMode(_hammer);
        _buildUi.OpenBuildMenu();
        Assert.Equal(3, Shown().Length);
    }
}
