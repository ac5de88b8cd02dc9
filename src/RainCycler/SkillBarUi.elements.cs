/*
 * Works out, in the skill bar's local space, where the extra icons and the skin button go.
 * PlaceIcons measures the primary icon and its spacing to the second icon, collects the skill and
 * equipment slots on the primary's row, and places the skin button. It then lines the shown
 * passive icons up in columns over those slots, starting from the right, and raises them with
 * FindFreeBottom above any graphic in the way. GetBox and ScreenRect turn a RectTransform into a
 * bar-space or screen-space rectangle for every placement and hover test.
 */
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RainCycler
{
    public partial class SkillBarUi
    {
        // passives stand over the bar's slots from the right, further columns continue left of the last one
        private void PlaceIcons()
        {
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            Transform bar = iconBox.parent;
            Rect primaryBox = GetBox(iconBox, bar);
            SkillIcon next = hud.skillIcons.Length > 1 ? hud.skillIcons[1] : null;
            // The slot pitch is the horizontal distance between the first two skill icons. With no
            // second icon it is 1.1 widths: a 60-wide icon gives a step of 66 and a gap of 6.
            float step = next ? Mathf.Abs(iconBox.localPosition.x - next.transform.localPosition.x) : primaryBox.width * 1.1f;
            float gap = step - primaryBox.width;
            FindSlots(bar, primaryBox);
            // Falls back to the primary's own box so that a last slot always exists.
            if (slots.Count == 0) slots.Add(primaryBox);
            float top = primaryBox.yMax;
            foreach (Rect slot in slots) top = Mathf.Max(top, slot.yMax);
            PlaceSkinButton(iconBox, primaryBox, gap);

            int count = 0;
            // Only shown, non-skin icons take columns.
            foreach (Icon icon in icons) if (icon.IsShown && !icon.IsSkin) count++;
            if (count == 0) return;

            Rect lastSlot = slots[slots.Count - 1];
            List<Rect> columns = new List<Rect>();
            for (int column = 0; column < count; column++)
            {
                float center = ColumnCenter(column);
                // Each column is 80% of an icon wide; its y range is left at 0 because
                // FindFreeBottom tests only x overlap.
                columns.Add(Rect.MinMaxRect(center - primaryBox.width * 0.4f, 0f, center + primaryBox.width * 0.4f, 0f));
            }
            // Slot graphics whose top is below this line, half an icon above the row, do not push
            // the icons up.
            float popupLine = top + primaryBox.height * 0.5f;
            float bottom = FindFreeBottom(bar, columns, top + gap, primaryBox.height, gap, popupLine, primaryBox);

            int placed = 0;
            foreach (Icon icon in icons)
            {
                if (!icon.IsShown || icon.IsSkin) continue;
                // The offset moves the primary's box so its centre x and bottom land on the
                // column. It is added to the primary's localPosition because the clones share its
                // parent.
                Vector2 offset = new Vector2(ColumnCenter(placed) - primaryBox.center.x, bottom - primaryBox.yMin);
                icon.SetLocalPosition(iconBox.localPosition + (Vector3)offset);
                placed++;
            }

            float ColumnCenter(int column)
            {
                // Slots are sorted right to left, so column 0 is the rightmost slot. Columns past
                // the last slot keep stepping left: with 3 slots, column 4 sits 2 steps left of
                // the last slot.
                if (column >= slots.Count) return lastSlot.center.x - step * (column - slots.Count + 1);
                return slots[column].center.x;
            }
        }

        // right of the rightmost slot, or left of the leftmost when that runs off screen
        private void PlaceSkinButton(RectTransform primary, Rect primaryBox, float gap)
        {
            Icon skin = null;
            foreach (Icon icon in icons) if (icon.IsSkin && icon.IsShown) skin = icon;
            if (skin == null || !skin.Rect) return;

            // After the descending sort, slots[0] is the rightmost slot.
            Rect rightmost = slots[0];
            float x = rightmost.xMax + gap + primaryBox.width / 2f;
            float y = rightmost.center.y;
            skin.SetLocalPosition(primary.localPosition + new Vector3(x - primaryBox.center.x, y - primaryBox.center.y, 0f));
            // Measured after the first placement; if the button's right edge passes the screen
            // width, it moves to just left of the leftmost slot instead.
            if (ScreenRect(skin.Rect).xMax > Screen.width)
            {
                x = slots[slots.Count - 1].xMin - gap - primaryBox.width / 2f;
                skin.SetLocalPosition(primary.localPosition + new Vector3(x - primaryBox.center.x, y - primaryBox.center.y, 0f));
            }
        }

        // the skill and equipment slots on the primary's row, right to left
        private void FindSlots(Transform bar, Rect primaryBox)
        {
            slots.Clear();
            foreach (SkillIcon skillIcon in hud.skillIcons) AddSlot(skillIcon, bar, primaryBox);
            foreach (EquipmentIcon equipment in hud.equipmentIcons) AddSlot(equipment, bar, primaryBox);
            // Sorted by centre x in descending order, that is, right to left.
            slots.Sort((a, b) => b.center.x.CompareTo(a.center.x));
        }

        private void AddSlot(Component slot, Transform bar, Rect primaryBox)
        {
            if (!slot || !slot.gameObject.activeInHierarchy) return;
            Rect box = GetBox((RectTransform)slot.transform, bar);
            // A slot counts as on the primary's row when its centre is within 30% of an icon
            // height; a 60-high icon allows 18 units.
            if (Mathf.Abs(box.center.y - primaryBox.center.y) < primaryBox.height * 0.3f) slots.Add(box);
        }

        // lifts the bottom past anything drawn over the columns
        private float FindFreeBottom(Transform bar, List<Rect> columns, float bottom, float height, float gap, float popupLine, Rect iconBox)
        {
            // Fills the reused graphics list with active children only.
            bar.GetComponentsInChildren(false, graphics);
            // Each pass finds the highest top among obstacles that overlap both the band from
            // bottom to bottom plus height and any column, then moves bottom to just above it. It
            // stops when nothing overlaps, after at most 8 passes.
            for (int pass = 0; pass < 8; pass++)
            {
                float lift = float.NegativeInfinity;
                foreach (Graphic g in graphics)
                {
                    if (!IsObstacle(g)) continue;
                    Rect box = GetBox(g.rectTransform, bar);
                    // Graphics more than 1.6 icons wide or tall are ignored.
                    if (box.width > iconBox.width * 1.6f || box.height > iconBox.height * 1.6f) continue;
                    // Parts of a skill or equipment slot that stay below the popup line are not
                    // obstacles.
                    if (box.yMax <= popupLine && IsPartOfSlot(g.transform)) continue;
                    if (box.yMax <= bottom || box.yMin >= bottom + height) continue;
                    bool overColumn = false;
                    foreach (Rect column in columns) if (box.xMax > column.xMin && box.xMin < column.xMax) overColumn = true;
                    if (overColumn) lift = Mathf.Max(lift, box.yMax);
                }
                if (float.IsNegativeInfinity(lift)) break;
                bottom = lift + gap;
            }
            return bottom;
        }

        private bool IsObstacle(Graphic graphic)
        {
            // Disabled graphics, near-transparent ones (alpha 0.01 or less) and empty text are
            // excluded, as are the mod's own overlays, icons and candidates.
            if (!graphic.enabled || graphic.color.a <= 0.01f) return false;
            if (IsExtra(graphic.transform)) return false;       // our own overlays
            if (graphic is TMP_Text text && string.IsNullOrEmpty(text.text)) return false;
            foreach (Icon icon in icons) if (icon.Contains(graphic.transform)) return false;
            foreach (Icon option in options) if (option.Contains(graphic.transform)) return false;
            return true;
        }

        private bool IsPartOfSlot(Transform t)
        {
            foreach (SkillIcon icon in hud.skillIcons) if (icon && t.IsChildOf(icon.transform)) return true;
            foreach (EquipmentIcon equipment in hud.equipmentIcons) if (equipment && t.IsChildOf(equipment.transform)) return true;
            return false;
        }

        /// <summary>
        /// Axis-aligned bounds of the four world corners, expressed in space's local coordinates.
        /// The static corners buffer is shared by every call.
        /// </summary>
        private static Rect GetBox(RectTransform rectTransform, Transform space)
        {
            rectTransform.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (Vector3 corner in corners)
            {
                Vector2 point = space.InverseTransformPoint(corner);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        // screen pixels
        private static Rect ScreenRect(RectTransform rt)
        {
            rt.GetWorldCorners(corners);
            Camera camera = null;
            Canvas canvas = rt.GetComponentInParent<Canvas>();
            // Overlay canvases need no camera, since their world corners are already in pixels;
            // other canvases project through the root canvas's worldCamera.
            if (canvas) { canvas = canvas.rootCanvas; if (canvas.renderMode != RenderMode.ScreenSpaceOverlay) camera = canvas.worldCamera; }
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (Vector3 corner in corners)
            {
                Vector2 point = camera ? (Vector2)camera.WorldToScreenPoint(corner) : (Vector2)corner;
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private static Color GetTooltipTitleColor(CharacterBody body)
        {
            // Keeps the hue and saturation and caps the HSV value at 0.7: a value of 0.9 becomes
            // 0.7, while 0.5 stays 0.5.
            Color.RGBToHSV(body.bodyColor, out float hue, out float saturation, out float value);
            return Color.HSVToRGB(hue, saturation, Mathf.Min(value, 0.7f));
        }
    }
}
