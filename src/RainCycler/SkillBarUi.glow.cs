/*
 * Draws the animated overlays on the bar: a spinning glow on extra rows that have alternatives, a
 * turning spiral behind the skin button, and a pulsing cursor ring on the menu target or the
 * pending candidate. Each overlay is a plain Image parented to the bar, built by MakeOverlay and
 * registered in extras so that FindFreeBottom and IsObstacle skip it. PlaceOverlay sizes each one
 * to a square around its icon and moves it to the first sibling, so it draws under the icons. The
 * keyboard menu's fields live alongside.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RainCycler
{
    public partial class SkillBarUi
    {
        /// <summary>
        /// True while the keyboard menu is open; Close resets it.
        /// </summary>
        private bool keyboard;
        private int keyboardWhich;          // the key that opened the keyboard menu
        private int openedFrame;            // the frame it opened on; that press doesn't pick

        // rows with alternatives get a glow, until hovered or for a set time
        private void UpdateHighlight(CharacterBody body)
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            // Pending requests are consumed only for the local user's own, player-controlled body.
            if (body && body.isPlayerControlled && PrimaryIcon && user != null && user.cachedBody == body)
            {
                // HighlightPending starts a glow that lasts until hovered (duration 0);
                // ProudPending starts one lasting 10 s. The else means that when both are set, the
                // proud glow waits for a later frame.
                if (HighlightPending && Swapper.IsPeaceful()) { HighlightPending = false; StartGlow(user, body, 0f); }
                else if (ProudPending && Swapper.IsProud()) { ProudPending = false; StartGlow(user, body, 10f); }
            }

            if (glows.Count == 0) return;
            // Once Swapper.PassivesOpen() turns false, all glows are removed.
            if (!Swapper.PassivesOpen()) { ClearGlow(); return; }
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            Transform bar = iconBox.parent;
            Vector2 mouse = Input.mousePosition;
            // Walks backwards so RemoveAt does not skip entries.
            for (int i = glows.Count - 1; i >= 0; i--)
            {
                Glow glow = glows[i];
                float age = Time.unscaledTime - glow.Start;
                // A glow ends when its image or icon is gone, when an untimed glow's icon is
                // hovered, or when a timed one outlives its duration.
                if (glow.Image == null || !glow.Icon || (glow.Duration <= 0f && ScreenRect(glow.Icon).Contains(mouse))
                    || (glow.Duration > 0f && age > glow.Duration)) { if (glow.Image != null) Destroy(glow.Image.gameObject); glows.RemoveAt(i); continue; }
                // Repeats every 1.6 s, shrinking from 1.6 to 1.15 times the icon size and then
                // snapping back. At age 2.4 the phase is 0.5, giving a scale of 1.375.
                float phase = age / 1.6f % 1f;
                PlaceOverlay(glow.Image, glow.Icon, bar, Mathf.Lerp(1.6f, 1.15f, phase), iconBox.localPosition.z);
                // Turns 55 degrees per second; the negative z angle turns it clockwise.
                glow.Image.rectTransform.localEulerAngles = new Vector3(0f, 0f, -age * 55f);
                float enter = Mathf.Clamp01(age / 0.6f);
                // Fades in over 0.6 s, and timed glows fade out over their last 1.5 s: with a
                // duration of 10 at age 9, the factor is 1 / 1.5, about 0.67.
                if (glow.Duration > 0f) enter *= Mathf.Clamp01((glow.Duration - age) / 1.5f);
                // Breathes between 0.6 and 1 within each cycle, capped at an alpha of 0.8.
                float breathe = 0.6f + 0.4f * Mathf.Sin(phase * Mathf.PI);
                glow.Image.color = new Color(SpiralColor.r, SpiralColor.g, SpiralColor.b, enter * breathe * 0.8f);
            }
        }

        private void StartGlow(LocalUser user, CharacterBody body, float duration)
        {
            // A new request replaces every existing glow.
            ClearGlow();
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            foreach (Icon icon in icons)
            {
                // Only shown row icons with at least two options glow, so the passive and the skin
                // button never do.
                if (!icon.Skill || !icon.IsShown || !icon.Rect || Swapper.GetOptions(user, body, icon.Skill, true).Count < 2) continue;
                Image image = MakeOverlay(RoundSprites.Glow, "RainCyclerSpiral", iconBox.parent, iconBox);
                // Starts fully transparent; UpdateHighlight fades it in.
                image.color = new Color(SpiralColor.r, SpiralColor.g, SpiralColor.b, 0f);
                glows.Add(new Glow() { Image = image, Icon = icon.Rect, Start = Time.unscaledTime, Duration = duration });
            }
            if (glows.Count > 0) passiveHintStart = Time.unscaledTime;      // their key hints show with it
        }

        private void ClearGlow()
        {
            foreach (Glow glow in glows) if (glow.Image != null) Destroy(glow.Image.gameObject);
            glows.Clear();
        }

        /// <summary>
        /// Covers each overlay and label and anything under them; destroyed entries fail the Unity
        /// null check and are skipped.
        /// </summary>
        private bool IsExtra(Transform t)
        {
            foreach (Transform extra in extras)
                if (extra && (t == extra || t.IsChildOf(extra))) return true;
            return false;
        }

        /// <summary>
        /// Centred anchors and pivot mean localPosition sets the centre; ignoreLayout keeps the
        /// bar's layout from moving it. The layer is copied from like.
        /// </summary>
        private Image MakeOverlay(Sprite sprite, string name, Transform bar, Transform like)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            gameObject.GetComponent<LayoutElement>().ignoreLayout = true;
            gameObject.layer = like.gameObject.layer;
            Image image = gameObject.GetComponent<Image>();
            image.sprite = sprite;
            image.type = Image.Type.Simple;
            image.raycastTarget = false;
            RectTransform box = image.rectTransform;
            box.SetParent(bar, false);
            box.anchorMin = new Vector2(0.5f, 0.5f); box.anchorMax = new Vector2(0.5f, 0.5f); box.pivot = new Vector2(0.5f, 0.5f);
            extras.Add(box);            // never an obstacle
            return image;
        }

        private void PlaceOverlay(Image image, RectTransform on, Transform bar, float scale, float zFrom)
        {
            RectTransform box = image.rectTransform;
            if (box.parent != bar) box.SetParent(bar, false);
            box.SetAsFirstSibling();
            Rect rect = GetBox(on, bar);
            // Sized to the icon's longer side times scale: a 60 by 60 icon at 1.35 gives an
            // 81-unit square.
            float side = Mathf.Max(rect.width, rect.height) * scale;
            box.sizeDelta = new Vector2(side, side);
            box.localPosition = new Vector3(rect.center.x, rect.center.y, zFrom);
            box.localScale = Vector3.one;
        }

        private void UpdateOverlays()
        {
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            Transform bar = iconBox.parent;
            float depth = iconBox.localPosition.z;
            // A start of 0 means unset, so the spin clock starts on the first call.
            if (overlayStart == 0f) overlayStart = Time.unscaledTime;
            float spin = Time.unscaledTime - overlayStart;

            // a slowly turning spiral behind the skin button, fading in when it appears
            RectTransform skinIcon = null;
            foreach (Icon icon in icons) if (icon.IsSkin && icon.IsShown) skinIcon = icon.Rect;
            if (skinIcon)
            {
                if (skinSpiral == null) skinSpiral = MakeOverlay(RoundSprites.SkinSpiral, "RainCyclerSkinSpiral", bar, iconBox);
                // Set to -1 whenever the button hides, so the next appearance fades in again over
                // 2.5 s.
                if (spiralShownAt < 0f) spiralShownAt = Time.unscaledTime;
                skinSpiral.gameObject.SetActive(true);
                PlaceOverlay(skinSpiral, skinIcon, bar, 1.35f, depth);
                // Turns 40 degrees per second.
                skinSpiral.rectTransform.localEulerAngles = new Vector3(0f, 0f, -spin * 40f);     // same sense as the glow
                float appear = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.unscaledTime - spiralShownAt) / 2.5f));
                skinSpiral.color = new Color(SpiralColor.r, SpiralColor.g, SpiralColor.b, SpiralColor.a * appear);
            }
            else
            {
                spiralShownAt = -1f;
                if (skinSpiral != null) skinSpiral.gameObject.SetActive(false);
            }

            // rests on the current target, hops to each candidate under the cursor
            RectTransform wanted = null;
            // Sits on the pending candidate while pointing, otherwise on the open menu's target.
            if (open && pointing && pending >= 0 && pending < options.Count) wanted = options[pending].Rect;
            else if (open && targetRect) wanted = targetRect;
            if (wanted)
            {
                if (cursor == null) cursor = MakeOverlay(RoundSprites.Outline, "RainCyclerCursor", bar, iconBox);
                cursor.gameObject.SetActive(true);
                // Restarts the pulse whenever the cursor moves to a new rect.
                if (wanted != lastWant) { lastWant = wanted; cursorStart = Time.unscaledTime; }
                float phase = ((Time.unscaledTime - cursorStart) / 3.6f) % 1f;   // restarts on each hop
                PlaceOverlay(cursor, wanted, bar, Mathf.Lerp(1.45f, 1.08f, phase), depth);
                cursor.rectTransform.localEulerAngles = Vector3.zero;
                // A smoothed triangle: alpha is 0 at phases 0 and 1 and peaks at 0.7 at phase 0.5,
                // while the ring shrinks from 1.45 to 1.08.
                float pulse = Mathf.SmoothStep(0f, 1f, phase < 0.5f ? phase * 2f : (1f - phase) * 2f);
                cursor.color = new Color(SpiralColor.r, SpiralColor.g, SpiralColor.b, 0.7f * pulse);
            }
            else { lastWant = null; if (cursor != null) cursor.gameObject.SetActive(false); }
        }
    }
}
