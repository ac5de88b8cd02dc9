/*
 * Runs the column of candidates that opens above a skill slot, an extra row or the skin button.
 * While Swapper.ScoreboardHeld is true, the mouse drives it: hovering opens the menu, scrolling or
 * hovering moves the pending candidate, and a click commits it through Swapper. Without the hold,
 * HandleKeys can open a keyboard menu, which UpdateKeyboard then drives until the same key, a pick
 * or a blocking condition closes it. Open builds the Option list and its Icon clones, Close
 * destroys them and resets the shared target state, and PlaceFlyout stacks the clones above the
 * target each frame.
 */
using RoR2;
using RoR2.UI;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RainCycler
{
    public partial class SkillBarUi
    {
        /// <summary>
        /// Values of the which argument and of keyboardWhich: 0 to 3 are skill keys, 4 is the
        /// passive key and 5 is the skin button.
        /// </summary>
        private const int SkillKeyCount = 4;
        private const int PassiveButton = 4;
        private const int SkinButton = 5;
        /// <summary>
        /// Pixels around the target and its candidates that still count as inside the menu.
        /// </summary>
        private const float HoverMargin = 12f;

        private bool open;
        private GenericSkill target;
        private bool targetIsRow;
        private bool targetIsSkin;
        private RectTransform targetRect;
        /// <summary>
        /// The hover key that last produced no candidates; it is kept so Open is not retried every
        /// frame while the mouse stays on it.
        /// </summary>
        private object rejected;
        /// <summary>
        /// Index into optionDefs of the candidate a click or interact would pick.
        /// </summary>
        private int pending;
        /// <summary>
        /// When true, the cursor ring sits on the pending candidate rather than on the target.
        /// </summary>
        private bool pointing;
        private Vector2 lastMouse;

        private Image cursor;
        private Image skinSpiral;       // behind the skin button while it is shown
        private float overlayStart;
        private RectTransform lastWant;
        private float cursorStart;

        private void UpdateFlyout(CharacterBody body)
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody local = user != null ? user.cachedBody : null;
            // Only the local user's own, player-controlled body gets a menu; anything else closes
            // it.
            if (!body || !local || local != body || !body.isPlayerControlled)
            {
                Close();
                rejected = null;
                return;
            }

            bool held = Swapper.ScoreboardHeld(user);
            // An open keyboard menu takes over the frame completely.
            if (keyboard) { UpdateKeyboard(user, body, held); return; }

            // Letting go of the hold closes the mouse menu; only then are the keyboard shortcuts
            // checked.
            if (!held)
            {
                Close(soundWhenOpen: true);
                rejected = null;
                HandleKeys(user, body);
                return;
            }

            Vector2 mouse = Input.mousePosition;
            // Counts as movement only when the mouse shifted by more than one pixel (squared
            // distance over 1).
            bool moved = (mouse - lastMouse).sqrMagnitude > 1f;
            lastMouse = mouse;

            // leaving ends the hover (a target not on screen counts as left)
            if (open && (!targetRect || !Inside(mouse))) { Close(soundWhenOpen: true); rejected = null; }

            if (!open)
            {
                if (!FindHover(mouse, out object key, out GenericSkill skill, out bool row, out bool skin, out RectTransform rect)) { rejected = null; return; }
                if (key == rejected) return;      // no candidates: stay still
                // Opening fails when there are no candidates, and that key is then remembered.
                if (!Open(user, body, skill, row, skin, rect, false)) { rejected = key; return; }
                Fx.MenuOpen(body.gameObject);
            }

            float scroll = Input.mouseScrollDelta.y;
            if (RainCyclerPlugin.UseWheel.Value && Mathf.Abs(scroll) > 0.01f && optionDefs.Count > 0)
            {
                // Wraps around in both directions: with 3 candidates and pending 0, a downward
                // scroll gives ((0 - 1) % 3 + 3) % 3 = 2.
                pending = ((pending + (scroll > 0f ? 1 : -1)) % optionDefs.Count + optionDefs.Count) % optionDefs.Count;
                pointing = true;
            }

            int hovered = HoveredOption(mouse);
            // Hovering moves the pending candidate only when the mouse has moved, so a still
            // cursor does not undo a scroll choice.
            if (hovered >= 0 && moved) { pending = hovered; pointing = true; }
            if (hovered >= 0) pointing = true;

            PlaceFlyout();
            Tint();

            if (Input.GetMouseButtonDown(0))
            {
                int pick = hovered;
                // A click on the target button itself picks the pending candidate.
                if (pick < 0 && ScreenRect(targetRect).Contains(mouse)) pick = pending;
                if (pick >= 0 && pick < optionDefs.Count)
                {
                    if (targetIsSkin)
                    {
                        RectTransform skinRect = targetRect;      // Close clears it; the menu reopens on the same button
                        Swapper.CommitSkin(body, optionDefs[pick].SkinIndex);
                        Close();
                        Open(user, body, null, false, true, skinRect, false);
                    }
                    else
                    {
                        // Commits the chosen SkillDef for the target slot or row, then closes the
                        // menu.
                        Swapper.Commit(user, body, target, optionDefs[pick].Skill, targetIsRow, false);
                        Close();
                    }
                }
            }
        }

        // shared with the keyboard menu: the pending candidate bright, the others grey, all dark while locked
        private void Tint()
        {
            // Skin menus are never locked; skill menus ask Swapper.IsLocked.
            bool locked = !targetIsSkin && Swapper.IsLocked(target, targetIsRow);
            for (int option = 0; option < options.Count; option++)
            {
                Color wanted = locked ? new Color(0.4f, 0.4f, 0.4f, 1f) : option == pending ? Color.white : new Color(0.65f, 0.65f, 0.65f, 1f);
                // The ready panel marks currentIndex, which is set only when the menu includes the
                // current choice.
                options[option].SetState(option == currentIndex, wanted);
            }
        }

        private void HandleKeys(LocalUser user, CharacterBody body)
        {
            // Keys do nothing when disabled in settings, while typing, while paused, or while the
            // body is dead.
            if (!RainCyclerPlugin.UseKeys.Value || Keys.Typing() || Keys.Paused() || !body.healthComponent || !body.healthComponent.alive) return;
            for (int slot = 0; slot < SkillKeyCount; slot++)
                if (Input.GetKeyDown(Keys.Skill(slot))) { OpenWithKey(user, body, slot); return; }
            if (Input.GetKeyDown(Keys.Passive)) { OpenWithKey(user, body, PassiveButton); return; }
            // interact opens the skins, unless it is aimed at something
            if (Keys.InteractDown(user) && Swapper.IsPeaceful() && !Keys.InteractableTargeted(body))
                OpenWithKey(user, body, SkinButton);
        }

        // keyboard menu: scroll moves, interact picks, the same key again closes it
        private bool OpenWithKey(LocalUser user, CharacterBody body, int which)
        {
            // Resolves which into a skill, a rect, a row flag and a skin flag, then opens with the
            // current choice included so it starts as the pending one. On failure no keyboard
            // state is set.
            GenericSkill skill = null;
            RectTransform rect = null;
            bool row = false;
            bool skin = false;
            if (which < SkillKeyCount)
            {
                SkillIcon skillIcon = which < hud.skillIcons.Length ? hud.skillIcons[which] : null;
                if (!skillIcon || !skillIcon.gameObject.activeInHierarchy || !skillIcon.targetSkill) return false;
                skill = skillIcon.targetSkill;
                rect = (RectTransform)skillIcon.transform;
            }
            else if (which == PassiveButton)
            {
                if (!Swapper.PassivesOpen()) return false;
                // Only a shown row icon with at least two options qualifies.
                foreach (Icon icon in icons)        // the first row with alternatives
                {
                    if (!icon.IsShown || !icon.Skill || !icon.Rect || !SwitchableRow(icon, user)) continue;
                    skill = icon.Skill;
                    rect = icon.Rect;
                    row = true;
                    break;
                }
                if (!skill) return false;
            }
            else
            {
                // Takes the last shown skin icon found.
                foreach (Icon icon in icons) if (icon.IsSkin && icon.IsShown && icon.Rect) rect = icon.Rect;
                if (!rect) return false;
                skin = true;
            }
            if (!Open(user, body, skill, row, skin, rect, true)) return false;
            keyboard = true;
            keyboardWhich = which;
            // Recorded so UpdateKeyboard ignores an interact on this same frame.
            openedFrame = Time.frameCount;
            Fx.MenuOpen(body.gameObject);
            return true;
        }

        private void UpdateKeyboard(LocalUser user, CharacterBody body, bool held)
        {
            // Closes when the hold starts, while typing, while paused, on death, or when the
            // target is gone.
            if (held || Keys.Typing() || Keys.Paused() || !body.healthComponent || !body.healthComponent.alive || !targetRect) { Close(soundWhenOpen: true); return; }

            // Checks the four skill keys and the passive key. The key that opened the menu closes
            // it; any other key closes it and opens that key's menu instead.
            for (int key = 0; key <= PassiveButton; key++)
            {
                if (!Input.GetKeyDown(key < SkillKeyCount ? Keys.Skill(key) : Keys.Passive)) continue;
                if (key == keyboardWhich) { Close(soundWhenOpen: true); return; }      // same key again closes
                Close();
                OpenWithKey(user, body, key);
                return;
            }

            float scroll = Input.mouseScrollDelta.y;
            if (Mathf.Abs(scroll) > 0.01f && optionDefs.Count > 0)
                pending = ((pending + (scroll > 0f ? 1 : -1)) % optionDefs.Count + optionDefs.Count) % optionDefs.Count;
            // Always set, so the cursor stays on the pending candidate while the keyboard drives
            // the menu.
            pointing = true;

            PlaceFlyout();
            Tint();

            // the press that opened the menu doesn't pick
            if (!Keys.InteractDown(user) || Time.frameCount == openedFrame || pending < 0 || pending >= optionDefs.Count) return;
            Option picked = optionDefs[pending];
            if (targetIsSkin)
            {
                ModelSkinController skins = Swapper.SkinController(body);
                if (skins && picked.SkinIndex == Swapper.CurrentSkin(body, skins)) { Close(soundWhenOpen: true); return; }     // the skin already worn just closes
                RectTransform skinRect = targetRect;
                Swapper.CommitSkin(body, picked.SkinIndex);
                Close();
                // The skin menu reopens on the same button, again with the current skin included,
                // and keeps the keyboard state.
                if (Open(user, body, null, false, true, skinRect, true))
                {
                    keyboard = true;
                    keyboardWhich = SkinButton;
                    openedFrame = Time.frameCount;
                }
                return;
            }
            Swapper.Commit(user, body, target, picked.Skill, targetIsRow, false);
            Close();
        }

        /// <summary>
        /// Skill slots are checked before the extra icons. The key is the GenericSkill for a slot
        /// and the Icon for an extra, so rejected is matched by identity. Extras count only while
        /// Swapper.PassivesOpen() is true.
        /// </summary>
        private bool FindHover(Vector2 mouse, out object key, out GenericSkill skill, out bool row, out bool skin, out RectTransform rect)
        {
            key = null; skill = null; row = false; skin = false; rect = null;
            foreach (SkillIcon skillIcon in hud.skillIcons)
            {
                if (!skillIcon || !skillIcon.gameObject.activeInHierarchy || !skillIcon.targetSkill) continue;
                RectTransform box = (RectTransform)skillIcon.transform;
                if (!ScreenRect(box).Contains(mouse)) continue;
                skill = skillIcon.targetSkill; key = skill; rect = box;
                return true;
            }
            if (!Swapper.PassivesOpen()) return false;
            foreach (Icon icon in icons)
            {
                if (!icon.IsShown || (!icon.Skill && !icon.IsSkin) || !icon.Rect || !ScreenRect(icon.Rect).Contains(mouse)) continue;
                skill = icon.Skill; key = icon; skin = icon.IsSkin; row = !skin; rect = icon.Rect;
                return true;
            }
            return false;
        }

        private bool Open(LocalUser user, CharacterBody body, GenericSkill skill, bool row, bool skin, RectTransform rect, bool includeCurrent)
        {
            List<Option> list = new List<Option>();
            int current = -1;
            // Skins come from UnlockedSkins and skills from Swapper.GetOptions, in that order. The
            // current entry is left out unless includeCurrent is true, in which case its list
            // position becomes current.
            if (skin)
            {
                ModelSkinController skins = Swapper.SkinController(body);
                if (skins == null) return false;
                int now = Swapper.CurrentSkin(body, skins);
                foreach (int index in Swapper.UnlockedSkins(user, skins))
                {
                    if (index == now) { if (!includeCurrent) continue; current = list.Count; }
                    SkinDef skinDef = skins.skins[index];
                    list.Add(new Option { Icon = skinDef.icon, Name = skinDef.nameToken, SkinIndex = index });
                }
            }
            else
            {
                if (row && !Swapper.PassivesOpen()) return false;
                foreach (SkillDef definition in Swapper.GetOptions(user, body, skill, row))
                {
                    if (definition == skill.skillDef) { if (!includeCurrent) continue; current = list.Count; }
                    list.Add(new Option { Icon = definition.icon, Name = definition.skillNameToken, Desc = definition.skillDescriptionToken, Keywords = definition.keywordTokens, Skill = definition });
                }
            }
            // At least one alternative is needed. A keyboard menu listing only the current choice
            // has 1 entry, which is below 2, so it fails.
            if (list.Count < (includeCurrent ? 2 : 1)) return false;

            Color title = GetTooltipTitleColor(body);
            // Candidates for extra rows are round, like the rows themselves; skin and slot
            // candidates stay square.
            bool round = row && !skin;
            List<Icon> made = new List<Icon>();
            foreach (Option option in list)
            {
                Icon icon = new Icon(option);
                // If any clone fails, the ones already made are destroyed and any menu already
                // open stays as it was.
                if (!icon.TryCreate(PrimaryIcon, title, round)) { foreach (Icon created in made) created.Destroy(); return false; }
                made.Add(icon);
            }
            // Closing only after every clone succeeded is what keeps a failed Open from wiping a
            // working menu.
            Close();
            open = true; target = skill; targetIsRow = row; targetIsSkin = skin; targetRect = rect;
            optionDefs.AddRange(list); options.AddRange(made);
            currentIndex = includeCurrent ? current : -1;
            // Pending starts on the current choice when it is listed, otherwise on the first
            // candidate.
            pending = Mathf.Max(0, currentIndex);
            pointing = includeCurrent;
            // Made the last siblings so they draw over the HUD's own overlays.
            foreach (Icon option in options) option.Rect.SetAsLastSibling();    // above the HUD's own overlays
            return true;
        }

        private void Close(bool soundWhenOpen = false)
        {
            // Fx.MenuClose is called only when soundWhenOpen is set and a menu was actually open.
            if (soundWhenOpen && open && hud.targetBodyObject) Fx.MenuClose(hud.targetBodyObject);
            foreach (Icon option in options) option.Destroy();
            options.Clear();
            optionDefs.Clear();
            open = false;
            keyboard = false;
            currentIndex = -1;
            target = null;
            targetIsSkin = false;
            targetRect = null;
        }

        // the button and its candidates, with a margin
        private bool Inside(Vector2 mouse)
        {
            // Example: a 60-pixel target with one candidate above it expands to their joint
            // bounds, then grows 12 pixels on every side.
            Rect box = ScreenRect(targetRect);
            foreach (Icon option in options)
            {
                if (!option.Rect) continue;
                Rect other = ScreenRect(option.Rect);
                box = Rect.MinMaxRect(Mathf.Min(box.xMin, other.xMin), Mathf.Min(box.yMin, other.yMin), Mathf.Max(box.xMax, other.xMax), Mathf.Max(box.yMax, other.yMax));
            }
            box = Rect.MinMaxRect(box.xMin - HoverMargin, box.yMin - HoverMargin, box.xMax + HoverMargin, box.yMax + HoverMargin);
            return box.Contains(mouse);
        }

        /// <summary>
        /// Returns the first candidate under the mouse, or -1 when there is none.
        /// </summary>
        private int HoveredOption(Vector2 mouse)
        {
            for (int option = 0; option < options.Count; option++)
                if (options[option].Rect && ScreenRect(options[option].Rect).Contains(mouse)) return option;
            return -1;
        }

        private void PlaceFlyout()
        {
            if (options.Count == 0 || !targetRect) return;
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            Transform bar = iconBox.parent;
            Rect primaryBox = GetBox(iconBox, bar);
            Rect targetBox = GetBox(targetRect, bar);
            // With a 60-high icon, the gap is 6.
            float gap = primaryBox.height * 0.1f;

            // a slot's candidates start above any passive standing over it
            float stackFrom = targetBox.yMax;
            // For a slot target, any shown extra icon standing over it horizontally raises the
            // starting height.
            if (!targetIsRow && !targetIsSkin) foreach (Icon icon in icons)
                {
                    if (!icon.IsShown || !icon.Rect) continue;
                    Rect box = GetBox(icon.Rect, bar);
                    if (box.xMax > targetBox.xMin && box.xMin < targetBox.xMax && box.yMax > stackFrom) stackFrom = box.yMax;
                }

            // one above the other, upward
            float y = stackFrom + gap;
            foreach (Icon option in options)
            {
                // Each candidate is centred on the target's x with its bottom at y; y then rises
                // by one height plus the gap. At 60 high, candidates start at stackFrom + 6, then
                // +72, and so on.
                Vector2 offset = new Vector2(targetBox.center.x - primaryBox.center.x, y - primaryBox.yMin);
                option.SetLocalPosition(iconBox.localPosition + (Vector3)offset);
                y += primaryBox.height + gap;
            }
        }
    }
}
