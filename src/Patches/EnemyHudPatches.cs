/*
 * Adds small icons beside the health bar of ordinary enemy HUDs when AchievementService reports
 * the enemy as not yet defeated or its trophy as missing. A ShowHud postfix sets up each HUD as it
 * appears. A throttled UpdateHuds postfix re-checks every active, non-mount, non-player, non-boss
 * HUD at most once every 0.25 seconds of unscaled time. For each HUD, one root object with two
 * fixed icon slots is created the first time it is needed. After that, only the root's and the
 * slots' active states are toggled.
 */
using System.Collections.Generic;
using AchievementHelper.Services;
using AchievementHelper.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementHelper.Patches
{
    [HarmonyPatch(typeof(EnemyHud))]
    internal static class EnemyHudPatches
    {
        private const string IndicatorsRootName = "AchievementHelper_EnemyIndicators";
        private const string UndefeatedSlotName = "Undefeated";
        private const string TrophySlotName = "Trophy";
        private const float RefreshIntervalSeconds = 0.25f;
        private static readonly Color BackdropColor = new Color(0.05f, 0.05f, 0.05f, 0.82f);
        private static readonly Color UndefeatedIconColor = new Color(1f, 0.42f, 0.35f, 1f);
        private static readonly Color TrophyIconColor = new Color(1f, 0.85f, 0.32f, 1f);

        /// <summary>
        /// Shared by every EnemyHud instance; it holds the earliest unscaled time at which the next
        /// refresh pass may run.
        /// </summary>
        private static float _nextRefreshTime;

        [HarmonyPostfix]
        [HarmonyPatch("ShowHud")]
        private static void ShowHud_Postfix(EnemyHud __instance, Character c, bool isMount)
        {
            // Mounts, players and bosses never get indicators, and a HUD without a GUI object is
            // left alone.
            if (isMount || c == null || c.IsPlayer() || c.IsBoss()) return;
            if (!__instance.m_huds.TryGetValue(c, out EnemyHud.HudData hudData) || hudData?.m_gui == null) return;
            UpdateHudIndicators(hudData);
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdateHuds")]
        private static void UpdateHuds_Postfix(EnemyHud __instance)
        {
            // Unscaled time keeps the throttle running when the time scale changes. For example, a
            // pass at 10.0 sets the next allowed pass to 10.25, and every UpdateHuds call before
            // then returns at once.
            if (Time.unscaledTime < _nextRefreshTime) return;
            _nextRefreshTime = Time.unscaledTime + RefreshIntervalSeconds;

            foreach (KeyValuePair<Character, EnemyHud.HudData> kvp in __instance.m_huds)
            {
                EnemyHud.HudData hudData = kvp.Value;
                if (hudData == null || hudData.m_isMount || hudData.m_character == null
                    || hudData.m_gui == null) continue;
                if (hudData.m_character.IsPlayer() || hudData.m_character.IsBoss()) continue;
                // Inactive HUD objects are skipped; their indicators are updated when they are
                // shown again or become active.
                if (!hudData.m_gui.activeSelf) continue;

                UpdateHudIndicators(hudData);
            }
        }

        private static void UpdateHudIndicators(EnemyHud.HudData hudData)
        {
            Character enemy = hudData.m_character;
            bool modOn = Plugin.ModEnabled.Value;
            bool showUndefeated = modOn && Plugin.ShowUndefeatedEnemyIcon.Value &&
                AchievementService.IsEnemyMissingForAchievement(enemy);
            bool showTrophy = modOn && Plugin.ShowMissingTrophyIcon.Value &&
                AchievementService.IsEnemyMissingTrophyForAchievement(enemy);

            // The indicators hang off the "Health" child when it exists, otherwise off the HUD's
            // GUI root.
            Transform healthBarT = hudData.m_gui.transform.Find("Health");
            Transform parent = healthBarT != null ? healthBarT : hudData.m_gui.transform;

            Transform rootT = parent.Find(IndicatorsRootName);
            bool anyVisible = showUndefeated || showTrophy;

            // With nothing to show, the root is hidden, not destroyed, and is only created once an
            // icon is first needed.
            if (!anyVisible)
            {
                if (rootT != null && rootT.gameObject.activeSelf) rootT.gameObject.SetActive(false);
                return;
            }

            if (rootT == null) rootT = CreateIndicatorsRoot(parent);
            if (!rootT.gameObject.activeSelf) rootT.gameObject.SetActive(true);

            Transform undefeatedSlot = rootT.Find(UndefeatedSlotName);
            // Each slot is toggled only when its state differs; hidden slots are ignored by the
            // layout group, so the row shrinks to the visible icons.
            if (undefeatedSlot != null && undefeatedSlot.gameObject.activeSelf != showUndefeated)
                undefeatedSlot.gameObject.SetActive(showUndefeated);

            Transform trophySlot = rootT.Find(TrophySlotName);
            if (trophySlot != null && trophySlot.gameObject.activeSelf != showTrophy)
                trophySlot.gameObject.SetActive(showTrophy);
        }

        /// <summary>
        /// The root anchors to the middle of the parent's right edge with a left pivot, so it
        /// starts 4 units past that edge and grows to the right. The horizontal layout with a
        /// preferred-size fitter makes its width follow the visible slots: both slots give 22+3+22
        /// = 47, one gives 22.
        /// </summary>
        private static Transform CreateIndicatorsRoot(Transform parent)
        {
            GameObject root = new GameObject(IndicatorsRootName, typeof(RectTransform));
            root.transform.SetParent(parent, false);

            RectTransform rt = (RectTransform)root.transform;
            rt.anchorMin = new Vector2(1f, 0.5f);
            rt.anchorMax = new Vector2(1f, 0.5f);
            rt.pivot = new Vector2(0f, 0.5f);
            rt.anchoredPosition = new Vector2(4f, 0f);
            rt.sizeDelta = new Vector2(48f, 22f);

            HorizontalLayoutGroup layout = root.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 3f;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            ContentSizeFitter fitter = root.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            CreateIconSlot(root.transform, UndefeatedSlotName,
                IconLoader.UndefeatedSprite, UndefeatedIconColor);
            CreateIconSlot(root.transform, TrophySlotName,
                IconLoader.TrophySprite, TrophyIconColor);

            return root.transform;
        }

        /// <summary>
        /// Each slot is a 22x22 dark backdrop with the sprite inset 8% on every side and its aspect
        /// kept. Neither image takes raycasts, so the icons never block clicks.
        /// </summary>
        private static void CreateIconSlot(Transform parent, string name, Sprite sprite, Color iconColor)
        {
            GameObject slot = new GameObject(name, typeof(RectTransform));
            slot.transform.SetParent(parent, false);

            RectTransform slotRt = (RectTransform)slot.transform;
            slotRt.sizeDelta = new Vector2(22f, 22f);

            Image backdrop = slot.AddComponent<Image>();
            backdrop.color = BackdropColor;
            backdrop.raycastTarget = false;

            GameObject iconGo = new GameObject("Icon", typeof(RectTransform));
            iconGo.transform.SetParent(slot.transform, false);

            RectTransform iconRt = (RectTransform)iconGo.transform;
            iconRt.anchorMin = new Vector2(0.08f, 0.08f);
            iconRt.anchorMax = new Vector2(0.92f, 0.92f);
            iconRt.offsetMin = Vector2.zero;
            iconRt.offsetMax = Vector2.zero;

            Image icon = iconGo.AddComponent<Image>();
            icon.sprite = sprite;
            icon.color = iconColor;
            icon.preserveAspect = true;
            icon.raycastTarget = false;
        }
    }
}
