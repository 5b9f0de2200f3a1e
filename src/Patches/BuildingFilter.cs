/*
 * Lets the player narrow the build menu to pieces that AchievementService reports as still
 * missing, and marks those pieces in the menu and in the piece description. The
 * PieceTable.UpdateAvailable postfix is the centre of it. It counts the target pieces in the full
 * table into BuildingFilterState. When the filter is on, it also strips every other piece from the
 * available lists. The BuildUi patches read that shared state to show, place and label a toggle
 * button whose click flips FilterActive and rebuilds the lists. Changing build table, placing a
 * piece and closing the menu reset or recompute that state. Badges are small child objects found
 * by a fixed name, so each tile and icon reuses a single badge.
 */
using System.Collections.Generic;
using AchievementHelper.Services;
using AchievementHelper.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementHelper.Patches
{
    /// <summary>
    /// Static state shared by every patch in this file; FilterActive is the toggle, while the other
    /// two fields are written by the UpdateAvailable postfix and read when the button is drawn.
    /// </summary>
    internal static class BuildingFilterState
    {
        internal static bool FilterActive;
        internal static bool TableHasBuildTargets;
        internal static int TotalMissingCount;

        internal static void ToggleFilter(BuildUi buildUi = null)
        {
            // Flipping the flag alone changes nothing on screen, so the player's available-piece
            // list is rebuilt and then the open menu's tabs and buttons are redrawn from it.
            FilterActive = !FilterActive;
            if (Player.m_localPlayer != null && Player.m_localPlayer.m_buildPieces != null)
                Player.m_localPlayer.UpdateAvailablePiecesList();

            // The redraw is skipped when no BuildUi is given or its object is inactive; the lists
            // are still rebuilt in that case.
            if (buildUi != null && buildUi.gameObject.activeInHierarchy)
            {
                buildUi.UpdateTagButtons(true);
                buildUi.UpdatePieceButtons();
            }
        }

        internal static void ResetFilterPreservingSelection()
        {
            // Already off means nothing to undo, so no list rebuild happens.
            if (!FilterActive) return;

            FilterActive = false;
            Player player = Player.m_localPlayer;
            if (player == null || player.m_buildPieces == null) return;

            // The selected piece is read before the rebuild and set again afterward, so the
            // unfiltered list comes back with the same piece chosen.
            Piece selectedPiece = player.GetSelectedPiece();
            player.UpdateAvailablePiecesList();

            if (selectedPiece != null)
                player.SetSelectedPiece(selectedPiece);
        }
    }

    [HarmonyPatch(typeof(PieceTable))]
    internal static class PieceTableFilterPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch("UpdateAvailable")]
        private static void UpdateAvailable_Postfix(PieceTable __instance)
        {
            // Counting runs over the full table before any filtering. The label count and
            // TableHasBuildTargets therefore describe every available piece, not only the ones
            // left shown.
            bool hasTargets = false;
            int missingCount = 0;
            foreach (Piece piece in __instance.m_availablePieces)
            {
                if (piece == null || string.IsNullOrEmpty(piece.m_name)) continue;
                if (!AchievementService.IsBuildPieceTarget(piece.m_name)) continue;
                hasTargets = true;
                if (!AchievementService.HasBuiltPiece(piece.m_name)) missingCount++;
            }

            BuildingFilterState.TableHasBuildTargets = hasTargets;
            BuildingFilterState.TotalMissingCount = missingCount;

            // With no target pieces in this table the filter is skipped even when FilterActive is
            // set, so the menu is never emptied of everything.
            if (!Plugin.ModEnabled.Value || !Plugin.EnableNotBuiltFilter.Value ||
                !BuildingFilterState.FilterActive || !hasTargets) return;

            __instance.m_availablePieces.RemoveWhere(p => !AchievementService.IsPieceMissingForAchievement(p));

            // Each category list is filtered the same way as the overall set, so the tabs only
            // hold missing pieces.
            for (int cat = 0; cat < __instance.m_availablePiecesByCategory.Count; cat++)
            {
                List<Piece> categoryList = __instance.m_availablePiecesByCategory[cat];
                categoryList.RemoveAll(p => !AchievementService.IsPieceMissingForAchievement(p));

                if (cat < __instance.m_selectedPiece.Length)
                {
                    // The stored grid selection is turned into a list index as y*15+x. For
                    // example, (2,1) gives 17; if filtering left 10 pieces in that category, the
                    // selection resets to (0,0) so it cannot point past the list.
                    Vector2Int sel = __instance.m_selectedPiece[cat];
                    int index = sel.y * 15 + sel.x;
                    if (index < 0 || index >= categoryList.Count)
                        __instance.m_selectedPiece[cat] = Vector2Int.zero;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Player))]
    internal static class PlayerBuildingFilterPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch("SetPlaceMode")]
        private static void SetPlaceMode_Prefix(Player __instance, PieceTable buildPieces)
        {
            // Only the local player's tool changes matter. This runs as a prefix, so m_buildPieces
            // still holds the old table when compared. Leaving place mode (null) or switching
            // tables clears all filter state, while re-entering with the same table keeps it.
            if (__instance != Player.m_localPlayer) return;
            if (buildPieces == null || buildPieces != __instance.m_buildPieces)
            {
                BuildingFilterState.FilterActive = false;
                BuildingFilterState.TableHasBuildTargets = false;
                BuildingFilterState.TotalMissingCount = 0;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("PlacePiece", new[] { typeof(Piece), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool) })]
        private static void PlacePiece_Postfix(Player __instance)
        {
            // After a placement the list is rebuilt so the not-built counts and the filtered
            // pieces are computed again; this is skipped when the mod or the filter option is off.
            if (__instance != Player.m_localPlayer || !Plugin.ModEnabled.Value ||
                !Plugin.EnableNotBuiltFilter.Value) return;

            if (__instance.m_buildPieces != null)
                __instance.UpdateAvailablePiecesList();
        }
    }

    [HarmonyPatch(typeof(BuildUiPieceButton))]
    internal static class BuildUiPieceButtonPatches
    {
        /// <summary>
        /// Fixed child name used by Find here and in the Hud patch to reuse an existing badge
        /// instead of adding another; it must stay unique among a tile's children.
        /// </summary>
        internal const string UnbuiltBadgeName = "AchievementHelper_UnbuiltBadge";
        private static readonly Color BadgeBgColor = new Color(0.08f, 0.08f, 0.08f, 0.85f);
        private static readonly Color BadgeGoldColor = new Color(1f, 0.85f, 0.3f, 1f);

        [HarmonyPostfix]
        [HarmonyPatch("Setup")]
        private static void Setup_Postfix(BuildUiPieceButton __instance, Piece pieceInfo)
        {
            // When the badge should not show, an existing one is only deactivated, never
            // destroyed, so a later Setup can turn it back on.
            bool showBadge = Plugin.ModEnabled.Value && Plugin.ShowUnbuiltPieceBadges.Value &&
                AchievementService.IsPieceMissingForAchievement(pieceInfo);

            SetBadge(__instance.transform, showBadge);
        }

        /// <summary>
        /// Shows the tile's badge, creating it with the Hud's font on first use, or hides an
        /// existing one; returns the badge when shown, else null.
        /// </summary>
        internal static Transform SetBadge(Transform tileTransform, bool show)
        {
            Transform badgeT = tileTransform.Find(UnbuiltBadgeName);
            if (!show)
            {
                if (badgeT != null) badgeT.gameObject.SetActive(false);
                return null;
            }

            if (badgeT == null)
            {
                // The Hud's build-selection text, when present, supplies the font so the badge
                // matches the game's UI.
                TMP_Text reference = Hud.instance != null ? Hud.instance.m_buildSelection : null;
                badgeT = CreateUnbuiltBadge(tileTransform, reference);
            }

            badgeT.gameObject.SetActive(true);
            // Moving it to last sibling draws the badge above the tile's other children.
            badgeT.SetAsLastSibling();
            return badgeT;
        }

        /// <summary>
        /// Builds a 16x16 dark square pinned by its top-right corner 2 units inside the tile's
        /// top-right corner, with a gold bold "!" stretched to fill it. Neither the image nor the
        /// text takes raycasts, so clicks reach the tile underneath. Without a reference text the
        /// TextMeshPro default font is kept.
        /// </summary>
        internal static Transform CreateUnbuiltBadge(Transform tileTransform, TMP_Text referenceText)
        {
            GameObject badgeRoot = new GameObject(UnbuiltBadgeName, typeof(RectTransform));
            badgeRoot.transform.SetParent(tileTransform, false);

            RectTransform rootRect = (RectTransform)badgeRoot.transform;
            rootRect.anchorMin = new Vector2(1f, 1f);
            rootRect.anchorMax = new Vector2(1f, 1f);
            rootRect.pivot = new Vector2(1f, 1f);
            rootRect.sizeDelta = new Vector2(16f, 16f);
            rootRect.anchoredPosition = new Vector2(-2f, -2f);

            Image bg = badgeRoot.AddComponent<Image>();
            bg.color = BadgeBgColor;
            bg.raycastTarget = false;

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(badgeRoot.transform, false);

            RectTransform textRect = (RectTransform)textGo.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            TextMeshProUGUI badgeText = textGo.AddComponent<TextMeshProUGUI>();
            if (referenceText != null)
            {
                badgeText.font = referenceText.font;
                badgeText.fontSharedMaterial = referenceText.fontSharedMaterial;
            }
            badgeText.fontSize = 13;
            badgeText.fontStyle = FontStyles.Bold;
            badgeText.alignment = TextAlignmentOptions.Center;
            badgeText.color = BadgeGoldColor;
            badgeText.raycastTarget = false;
            badgeText.text = "!";

            return badgeRoot.transform;
        }
    }

    [HarmonyPatch(typeof(BuildUi))]
    internal static class BuildUiFilterPatches
    {
        private const string BuildFilterButtonName = "AchievementHelper_BuildUiFilterButton";
        /// <summary>
        /// One button is shared across menu opens; _lastBuildUi remembers the most recent BuildUi
        /// seen by the hooks so RefreshOpenBuildUi can redraw it.
        /// </summary>
        private static FilterToggleButton _filterButton;
        private static BuildUi _lastBuildUi;

        /// <summary>
        /// Redraws the remembered menu and its button only while it is active. It then rebuilds the
        /// piece info panel for the selected piece, which reruns the SetupPieceInfo postfix and its
        /// description note.
        /// </summary>
        internal static void RefreshOpenBuildUi()
        {
            if (_lastBuildUi != null && _lastBuildUi.gameObject.activeInHierarchy)
            {
                _lastBuildUi.UpdateTagButtons(true);
                _lastBuildUi.UpdatePieceButtons();
                RefreshFilterButton(_lastBuildUi);
            }

            if (Hud.instance != null && Player.m_localPlayer != null)
            {
                Piece selected = Player.m_localPlayer.GetSelectedPiece();
                if (selected != null)
                    Hud.instance.SetupPieceInfo(selected);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("OpenBuildMenu")]
        private static void OpenBuildMenu_Postfix(BuildUi __instance)
        {
            _lastBuildUi = __instance;
            RefreshFilterButton(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdatePieceButtons")]
        private static void UpdatePieceButtons_Postfix(BuildUi __instance)
        {
            _lastBuildUi = __instance;
            RefreshFilterButton(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch("Close")]
        private static void Close_Postfix()
        {
            // Controlled by a config option; when on, closing the menu turns the filter off but
            // keeps the selected piece.
            if (Plugin.ResetBuildFilterOnClose.Value)
                BuildingFilterState.ResetFilterPreservingSelection();
        }

        private static void RefreshFilterButton(BuildUi buildUi)
        {
            // TableHasBuildTargets comes from the UpdateAvailable postfix, so the button only
            // appears once that has run for the current table with at least one target piece. It
            // also stays hidden for tools that hide the advanced menu.
            bool shouldShow = Plugin.ModEnabled.Value && Plugin.EnableNotBuiltFilter.Value &&
                              BuildingFilterState.TableHasBuildTargets &&
                              buildUi.m_currentBuildTool != null &&
                              !buildUi.m_currentBuildTool.m_hideAdvancedMenu;

            if (!shouldShow)
            {
                // Null-conditional because the button may never have been created.
                _filterButton?.SetVisible(false);
                return;
            }

            FilterToggleButton button = EnsureFilterButton(buildUi);
            if (button == null) return;

            button.SetVisible(true);
            AlignFilterButtonToLastTab(buildUi, button);
            // The label shows the count from the full table, for example "Not Built (3)", and the
            // active flag sets the button's on/off state.
            button.SetState($"Not Built ({BuildingFilterState.TotalMissingCount})",
                BuildingFilterState.FilterActive);
        }

        private static void AlignFilterButtonToLastTab(BuildUi buildUi, FilterToggleButton button)
        {
            // Uses the tab container's parent as the row the button sits in, falling back to the
            // BuildUi's own transform.
            Transform row = buildUi.m_tabContainer != null && buildUi.m_tabContainer.parent != null
                ? buildUi.m_tabContainer.parent
                : buildUi.transform;

            // Forcing the layout first makes the tab positions current before their corners are
            // read.
            if (buildUi.m_tabContainer != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(buildUi.m_tabContainer);

            if (buildUi.m_tabButtons != null && buildUi.m_tabButtons.Count > 0 &&
                row is RectTransform rect)
            {
                Button lastTab = buildUi.m_tabButtons[buildUi.m_tabButtons.Count - 1];
                if (lastTab != null && lastTab.transform is RectTransform tabRect)
                {
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right.
                    // Indices 1 and 2 are the tab's top edge, and converted into the row's local
                    // space their x difference is the tab width.
                    Vector3[] corners = new Vector3[4];
                    tabRect.GetWorldCorners(corners);
                    Vector3 topLeft = rect.InverseTransformPoint(corners[1]);
                    Vector3 topRight = rect.InverseTransformPoint(corners[2]);
                    float tabWidth = topRight.x - topLeft.x;

                    // Only widths strictly between 140 and 450 are applied; otherwise the button
                    // keeps its previous or initial layout.
                    if (tabWidth > 140f && tabWidth < 450f)
                    {
                        // Offset of the last tab's right edge from the row's right edge, usually
                        // zero or negative. It is passed with the tab width so the button lines up
                        // with that tab.
                        float right = topRight.x - rect.rect.xMax;
                        button.SetLayout(new Vector2(right, 4f), new Vector2(tabWidth, 34f));
                    }
                }
            }
        }

        private static FilterToggleButton EnsureFilterButton(BuildUi buildUi)
        {
            // Reuses the button while its object still exists; otherwise a new one is made or
            // attached under the same name.
            if (_filterButton != null && _filterButton.IsAlive) return _filterButton;

            Transform root = buildUi.m_tabContainer != null && buildUi.m_tabContainer.parent != null
                ? buildUi.m_tabContainer.parent
                : buildUi.transform;

            // The craft button is the preferred style template and the first tab is the fallback.
            // If neither exists, null is passed on.
            Button template = InventoryGui.instance != null ? InventoryGui.instance.m_craftButton : null;
            if (template == null && buildUi.m_tabButtons.Count > 0)
                template = buildUi.m_tabButtons[0];

            _filterButton = FilterToggleButton.CreateOrAttach(
                root, BuildFilterButtonName, template,
                new Vector2(1f, 1f), new Vector2(1f, 0f),
                new Vector2(-24f, 4f), new Vector2(235f, 34f),
                () => BuildingFilterState.ToggleFilter(buildUi), 15f);

            return _filterButton;
        }
    }

    [HarmonyPatch(typeof(Hud))]
    internal static class HudBuildingPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch("UpdatePieceList")]
        private static void UpdatePieceList_Postfix(Hud __instance, Player player)
        {
            // Icons are matched to pieces by position, so the i-th icon gets a badge based on the
            // i-th entry of GetBuildPieces. Icons past the end of that list always have their
            // badge hidden.
            if (player == null) return;
            List<Piece> buildPieces = player.GetBuildPieces();
            bool showBadges = Plugin.ModEnabled.Value && Plugin.ShowUnbuiltPieceBadges.Value;

            for (int i = 0; i < __instance.m_pieceIcons.Count; i++)
            {
                Hud.PieceIconData data = __instance.m_pieceIcons[i];
                if (data?.m_go == null) continue;

                bool show = showBadges && i < buildPieces.Count &&
                            AchievementService.IsPieceMissingForAchievement(buildPieces[i]);

                Transform badgeT = data.m_go.transform.Find(BuildUiPieceButtonPatches.UnbuiltBadgeName);
                if (!show)
                {
                    if (badgeT != null) badgeT.gameObject.SetActive(false);
                    continue;
                }

                if (badgeT == null)
                {
                    badgeT = BuildUiPieceButtonPatches.CreateUnbuiltBadge(
                        data.m_go.transform, __instance.m_buildSelection);
                    badgeT.SetAsLastSibling();
                }

                // SetActive is only called when the state actually changes.
                if (!badgeT.gameObject.activeSelf)
                    badgeT.gameObject.SetActive(true);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("SetupPieceInfo")]
        private static void SetupPieceInfo_Postfix(Hud __instance, Piece piece)
        {
            if (!Plugin.ModEnabled.Value || !Plugin.ShowUnbuiltPieceDescription.Value ||
                piece == null || __instance.m_pieceDescription == null) return;
            if (!AchievementService.IsPieceMissingForAchievement(piece)) return;

            // The note is appended on a new line after the existing description, or used alone
            // when the description is empty.
            const string note = "<color=#FFD166>Not built for achievement</color>";
            string current = __instance.m_pieceDescription.text;
            __instance.m_pieceDescription.text = string.IsNullOrEmpty(current) ? note : current + "\n" + note;
        }
    }
}
