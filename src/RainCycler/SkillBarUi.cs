/*
 * Adds extra icons to the HUD skill row for the local body, each cloned from the primary skill
 * icon: the passive skill when it is enabled, visible skill rows outside the four slots, and a
 * skin button. LateUpdate drives everything each frame. It rebuilds the icon list whenever the
 * shown SkillLocator or RainCyclerPlugin.SettingsVersion changes, then refreshes and places the
 * icons. After that it runs the highlight, flyout menu, overlay, ghost and key-label passes. The
 * nested Icon class wraps one clone, strips the vanilla SkillIcon parts it does not use, and keeps
 * the clone's art and tooltip in step with a skill, a passive, a skin or a menu candidate.
 */
using RoR2;
using RoR2.UI;
using RoR2.Skills;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RainCycler
{
    // HUD skill row: passives next to primaries (same icons, same hover hints) and a skin button
    // after them, each hover gets a selection panel of candidates above it.
    public partial class SkillBarUi : MonoBehaviour
    {
        /// <summary>
        /// Taken from the same GameObject in Awake; every pass reads the bar, skill icons and
        /// target body through it.
        /// </summary>
        private HUD hud;
        /// <summary>
        /// The locator the current icons were built for. LateUpdate compares it with the live one
        /// to detect a body change.
        /// </summary>
        private SkillLocator shownSkillLocator;
        /// <summary>
        /// Static request flags read by UpdateHighlight; each flag is cleared in the same step that
        /// starts its glow.
        /// </summary>
        internal static bool HighlightPending;
        internal static bool ProudPending;
        /// <summary>
        /// Unscaled time before which SkinInfoFor returns its cached answer. Rebuild sets it to 0
        /// so a new body is checked at once.
        /// </summary>
        private float nextSkinCheck;

        private void Awake()
        {
            hud = GetComponent<HUD>();
        }

        private void OnDestroy()
        {
            // Destroys the menu candidates, the glow overlays and the extra icon clones.
            ClearGlow();
            Close();
            ClearIcons();
        }

        private void LateUpdate()
        {
            // Relies on Unity's implicit bool, so a destroyed target object or a missing component
            // both give null.
            CharacterBody body = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            SkillLocator skillLocator = body ? body.skillLocator : null;
            // The cast to object makes this a reference comparison that bypasses Unity's
            // overloaded equality. Switching to another body's locator (or to none) triggers a
            // rebuild, and so does a bumped settings version.
            if ((object)skillLocator != shownSkillLocator || shownSettingsVersion != RainCyclerPlugin.SettingsVersion) Rebuild(body, skillLocator);
            // Without a primary icon there is no template and no geometry to measure, and every
            // later pass dereferences PrimaryIcon.
            if (!PrimaryIcon) return;

            if (icons.Count > 0)
            {
                foreach (Icon icon in icons) icon.Refresh();
                PlaceIcons();
            }
            // UpdateOverlays reads the open, pending and options state that UpdateFlyout has just
            // set, so the cursor follows this frame's choice. Labels come last for the same
            // reason.
            UpdateHighlight(body);
            UpdateFlyout(body);
            UpdateOverlays();
            UpdateGhosts();
            UpdateLabels();
        }

        /// <summary>
        /// The HUD's first skill icon, or null when there are none. It serves as the clone template
        /// and as the reference point for every position.
        /// </summary>
        private SkillIcon PrimaryIcon
        {
            get
            {
                SkillIcon[] skillIcons = hud.skillIcons;
                if (skillIcons == null || skillIcons.Length <= 0) return null;
                return hud.skillIcons[0];
            }
        }

        /// <summary>
        /// Tears down the menu, glows and icons first, so nothing still points at the old body. It
        /// then records what it built for and recreates the passives (when the setting allows) and
        /// one skin button.
        /// </summary>
        private void Rebuild(CharacterBody body, SkillLocator skillLocator)
        {
            Close();
            ClearGlow();
            ClearIcons();
            shownSkillLocator = skillLocator;
            // Recorded even when returning early below, so a body without a locator does not
            // trigger a rebuild every frame.
            shownSettingsVersion = RainCyclerPlugin.SettingsVersion;
            nextSkinCheck = 0f;
            // Hides any stale skin info from the previous body until SkinInfoFor checks the new
            // one.
            skinInfo.Visible = false;
            if (!skillLocator || !PrimaryIcon) return;

            Color titleColor = GetTooltipTitleColor(body);
            if (RainCyclerPlugin.ShowPassives.Value) AddPassives(body, skillLocator, titleColor);
            // The skin button is always created; its lambda captures this body, and Icon.Refresh
            // calls it every frame to decide visibility.
            AddIcon(new Icon(() => SkinInfoFor(body)), titleColor, false);
        }

        // the passive, then every visible skill row that isn't one of the four slots
        private void AddPassives(CharacterBody body, SkillLocator skillLocator, Color titleColor)
        {
            // The passive gets an icon only when its enabled flag is set.
            if (skillLocator.passiveSkill.enabled) AddIcon(new Icon(skillLocator.passiveSkill), titleColor, true);
            // Scans every GenericSkill on the body. A row is skipped if it is hidden in character
            // select, occupies one of the four slots, or offers any SkillDef that a slot also
            // offers.
            foreach (GenericSkill row in body.GetComponents<GenericSkill>())
                if (!row.hideInCharacterSelect && skillLocator.FindSkillSlot(row) == SkillSlot.None && !SharesSkillsWithSlot(row, skillLocator))
                    AddIcon(new Icon(row), titleColor, true);
        }

        // checked a few times a second: the skin button shows only when there is another skin to pick
        private SkinInfo SkinInfoFor(CharacterBody body)
        {
            // Inside the 0.25 s window the previous answer is reused, which keeps the Swapper
            // lookups to at most four per second.
            if (Time.unscaledTime < nextSkinCheck) return skinInfo;
            nextSkinCheck = Time.unscaledTime + 0.25f;
            skinInfo.Visible = false;
            // The button stays hidden while there is no body or while Swapper.IsPeaceful() is
            // false.
            if (!body || !Swapper.IsPeaceful()) return skinInfo;

            LocalUser user = LocalUserManager.GetFirstLocalUser();
            ModelSkinController skins = Swapper.SkinController(body);
            if (user == null || !skins) return skinInfo;
            List<int> unlocked = Swapper.UnlockedSkins(user, skins);
            int current = Swapper.CurrentSkin(body, skins);
            // Requires at least two unlocked skins and a current index that points at a non-null
            // SkinDef. With only skin 0 unlocked, for example, the button stays hidden.
            if (unlocked.Count < 2 || current < 0 || current >= skins.skins.Length || !skins.skins[current]) return skinInfo;

            skinInfo.Icon = skins.skins[current].icon;
            skinInfo.NameToken = skins.skins[current].nameToken;
            skinInfo.Visible = true;
            return skinInfo;
        }

        // a row offering a slot's own skills is that slot's copy, not a passive
        private static bool SharesSkillsWithSlot(GenericSkill row, SkillLocator skillLocator)
        {
            // A row without a family is never treated as a slot's copy.
            if (!row.skillFamily) return false;
            // Compares every variant of each slot with every variant of the row and stops at the
            // first shared SkillDef; empty slots and slots without a family are skipped.
            foreach (GenericSkill slot in new[] { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special })
            {
                if (!slot || !slot.skillFamily) continue;
                foreach (SkillFamily.Variant variant in slot.skillFamily.variants)
                    foreach (SkillFamily.Variant own in row.skillFamily.variants)
                        if (own.skillDef == variant.skillDef) return true;
            }
            return false;
        }

        private void AddIcon(Icon icon, Color titleColor, bool round)
        {
            // A failed TryCreate has already destroyed its clone, so the icon is simply not kept.
            if (!icon.TryCreate(PrimaryIcon, titleColor, round)) return;
            icons.Add(icon);
        }

        private void ClearIcons()
        {
            foreach (Icon icon in icons) icon.Destroy();
            icons.Clear();
        }

        /// <summary>
        /// Which constructor was used picks the source: Refresh checks option first, then
        /// skinProvider, then skill, and otherwise falls back to the passive. The other cached
        /// fields let Refresh skip work when nothing has changed.
        /// </summary>
        private sealed class Icon
        {
            private readonly GenericSkill skill;
            private readonly SkillLocator.PassiveSkill passive;
            private readonly Option option;
            private readonly System.Func<SkinInfo> skinProvider;
            /// <summary>
            /// The skin name token last drawn, so the art is redone only when the worn skin
            /// changes.
            /// </summary>
            private string shownSkinName;
            private GameObject root;
            private Image image;
            private TooltipProvider tooltip;
            private GameObject readyPanel;
            private bool round;
            /// <summary>
            /// Together with shownSkillDef and shownLanguage, marks whether the current art was
            /// drawn and for which SkillDef and language.
            /// </summary>
            private bool shown;
            private Object shownSkillDef;
            private string shownLanguage;

            /// <summary>
            /// How far, on each side, the round ready ring extends beyond the circular mask.
            /// </summary>
            private const float RingMargin = 1f;

            public Icon(SkillLocator.PassiveSkill passive) { this.passive = passive; }
            public Icon(GenericSkill skill) { this.skill = skill; }
            public Icon(Option option) { this.option = option; }
            public Icon(System.Func<SkinInfo> skinProvider) { this.skinProvider = skinProvider; }

            public bool IsSkin { get { return skinProvider != null; } }
            public GenericSkill Skill { get { return skill; } }
            public RectTransform Rect { get { return root ? (RectTransform)root.transform : null; } }

            /// <summary>
            /// Instantiates the template and keeps its image, tooltip and ready panel, hides its
            /// counters, flash and animation, then removes the SkillIcon script. It returns false,
            /// with the clone already destroyed, when the image is not inside the clone.
            /// </summary>
            public bool TryCreate(SkillIcon template, Color titleColor, bool round)
            {
                this.round = round;
                // The clone is placed under the same parent as the template, so it shares the
                // bar's local space; PlaceIcons and PlaceFlyout position it by offsetting from the
                // primary's localPosition.
                root = Object.Instantiate(template.gameObject, template.transform.parent);
                root.name = option != null ? "RainCyclerOption" : skinProvider != null ? "RainCyclerSkin" : "PassiveSkillIcon";

                SkillIcon clone = root.GetComponent<SkillIcon>();
                // only use fields this component owns; anything external (eg the disabled overlay) could destroy the clone
                image = Owns(clone.iconImage) ? clone.iconImage : null;
                if (!image) { RainCyclerPlugin.Log.LogWarning("The HUD's skill icon has an unexpected layout; icons not shown."); Destroy(); return false; }
                tooltip = Owns(clone.tooltipProvider) ? clone.tooltipProvider : root.GetComponentInChildren<TooltipProvider>();
                if (!tooltip)
                {
                    // With no tooltip anywhere in the clone, one is added on the image, and the
                    // image is made a raycast target so it can receive the pointer.
                    tooltip = image.gameObject.AddComponent<TooltipProvider>();
                    image.raycastTarget = true;
                }
                tooltip.titleColor = titleColor;
                if (Owns(clone.cooldownText)) clone.cooldownText.gameObject.SetActive(false);
                if (Owns(clone.stockText)) clone.stockText.gameObject.SetActive(false);
                if (Owns(clone.flashPanelObject)) clone.flashPanelObject.SetActive(false);
                if (Owns(clone.cooldownRemapPanel)) clone.cooldownRemapPanel.enabled = false;
                if (Owns(clone.animator)) clone.animator.enabled = false;     // the low-HP bounce

                // keybinding hints (eg clone of jump) stay disabled
                foreach (InputBindingDisplayController hint in root.GetComponentsInChildren<InputBindingDisplayController>(true))
                {
                    Transform owner = hint.transform.parent;
                    // Hides the hint's parent unless that parent is the clone root or contains the
                    // icon image; in those cases only the hint itself is hidden. The root is never
                    // deactivated.
                    Transform anchor = owner != root.transform && !image.transform.IsChildOf(owner) ? owner : hint.transform;
                    if (anchor != root.transform) anchor.gameObject.SetActive(false);
                }
                readyPanel = Owns(clone.isReadyPanelObject) ? clone.isReadyPanelObject : null;
                // Round icons and non-option icons show the panel; menu candidates start with it
                // hidden until SetState marks the current one.
                if (readyPanel) readyPanel.SetActive(round || option == null);   // options show a candidate as theirs
                // Removed at once, after its fields were read above, so the vanilla SkillIcon
                // logic never runs on the clone.
                Object.DestroyImmediate(clone);
                if (round) MakeRound(readyPanel);

                LayoutElement layout = root.GetComponent<LayoutElement>();
                if (!layout) layout = root.AddComponent<LayoutElement>();
                layout.ignoreLayout = true;     // we position it; the bar's layout would shove us back on the next rebuild

                // Draws the art and tooltip straight away so the clone never shows the template's
                // primary skill.
                Refresh();
                return true;
            }

            // circular icon with a circular ready ring around it
            private void MakeRound(GameObject readyPanel)
            {
                Image back = root.GetComponent<Image>();
                if (back) UseSprite(back, RoundSprites.Disc);

                // mask everything to the circle; the vanilla charge mesh draws straight on the mask
                GameObject maskObject = new GameObject("RoundMask", typeof(RectTransform), typeof(Image), typeof(Mask)) { layer = image.gameObject.layer };
                RectTransform mask = (RectTransform)maskObject.transform;
                RectTransform box = image.rectTransform;
                mask.SetParent(box.parent, false);
                // Taking the image's sibling index keeps the draw order the clone had.
                mask.SetSiblingIndex(box.GetSiblingIndex());
                mask.anchorMin = box.anchorMin; mask.anchorMax = box.anchorMax; mask.pivot = box.pivot;
                mask.offsetMin = box.offsetMin; mask.offsetMax = box.offsetMax;
                Image maskImage = maskObject.GetComponent<Image>();
                UseSprite(maskImage, RoundSprites.Disc);
                maskImage.raycastTarget = false;
                // The mask only clips; its own disc is not drawn.
                maskObject.GetComponent<Mask>().showMaskGraphic = false;
                box.SetParent(mask, false);
                box.anchorMin = Vector2.zero; box.anchorMax = Vector2.one; box.offsetMin = Vector2.zero; box.offsetMax = Vector2.zero;

                Image ring = readyPanel ? readyPanel.GetComponent<Image>() : null;
                if (!ring) return;
                UseSprite(ring, RoundSprites.Ring);
                RectTransform ringBox = ring.rectTransform;
                // Moved out to the mask's parent so the mask does not clip it, and made the last
                // sibling so it draws over the icon.
                ringBox.SetParent(mask.parent, false);
                ringBox.SetAsLastSibling();
                ringBox.anchorMin = mask.anchorMin; ringBox.anchorMax = mask.anchorMax; ringBox.pivot = mask.pivot;
                // With mask offsets of 0, the ring spans -1 to +1, one unit wider on every side.
                ringBox.offsetMin = mask.offsetMin - Vector2.one * RingMargin;
                ringBox.offsetMax = mask.offsetMax + Vector2.one * RingMargin;
            }

            /// <summary>
            /// Simple type with no aspect lock stretches the sprite over the whole rect.
            /// </summary>
            private static void UseSprite(Image target, Sprite sprite)
            {
                target.sprite = sprite;
                target.type = Image.Type.Simple;
                target.preserveAspect = false;
            }

            /// <summary>
            /// True only for a live object inside the clone (the root itself included), so template
            /// fields that point outside the clone are never touched.
            /// </summary>
            private bool Owns(Component component) { return component && component.transform.IsChildOf(root.transform); }
            private bool Owns(GameObject obj) { return obj && obj.transform.IsChildOf(root.transform); }

            public bool IsShown { get { return root && root.activeSelf; } }
            public bool Contains(Transform transform) { return root && transform.IsChildOf(root.transform); }

            /// <summary>
            /// The transform is written only when the position actually differs.
            /// </summary>
            public void SetLocalPosition(Vector3 position) { if (root && root.transform.localPosition != position) root.transform.localPosition = position; }

            /// <summary>
            /// Round icons keep their ring at all times; square ones show the ready panel only on
            /// the current candidate.
            /// </summary>
            public void SetState(bool current, Color tint)
            {
                if (!root) return;
                if (image) image.color = tint;
                if (!round && readyPanel) readyPanel.SetActive(current);
            }

            // art and tooltip, redone only when the skill, skin or language changes; once for options
            public void Refresh()
            {
                if (!root) return;

                if (option != null)
                {
                    // Menu candidates never change, so they are drawn once.
                    if (shown) return;
                    shown = true;
                    Show(option.Icon, option.Name, option.Desc, option.Keywords);
                    return;
                }

                if (skinProvider != null)
                {
                    SkinInfo info = skinProvider();
                    // A null SkinInfo, or one marked not visible, hides the button.
                    bool wanted = info != null && info.Visible;
                    if (root.activeSelf != wanted) root.SetActive(wanted);
                    if (wanted && info.NameToken != shownSkinName)
                    {
                        shownSkinName = info.NameToken;
                        Show(info.Icon, info.NameToken, null, null);
                    }
                    return;
                }

                SkillDef current = skill ? skill.skillDef : null;
                string language = Language.currentLanguageName;
                // Skips the redraw unless the SkillDef or the game language has changed since the
                // last draw.
                if (shown && current == shownSkillDef && language == shownLanguage) return;
                shown = true;
                shownSkillDef = current; shownLanguage = language;

                if (skill)
                {
                    // A row whose skillDef is null is hidden and not drawn.
                    root.SetActive(current);
                    if (!current) return;
                    Show(skill.icon, skill.skillNameToken, skill.skillDescriptionToken, current.keywordTokens);
                }
                else
                {
                    // A passive has at most one keyword token, so it is wrapped in a one-element
                    // array, or null when empty.
                    string[] keywords = string.IsNullOrEmpty(passive.keywordToken) ? null : new[] { passive.keywordToken };
                    Show(passive.icon, passive.skillNameToken, passive.skillDescriptionToken, keywords);
                }
            }

            /// <summary>
            /// The tooltip's body token is never null; the override text is used only when there
            /// are keywords.
            /// </summary>
            private void Show(Sprite sprite, string nameToken, string descriptionToken, string[] keywordTokens)
            {
                image.sprite = sprite;
                image.color = Color.white;        // vanilla greys/blues icons for state (which we don't show)
                tooltip.titleToken = nameToken;
                tooltip.bodyToken = descriptionToken ?? string.Empty;
                tooltip.overrideBodyText = BuildBodyText(descriptionToken, keywordTokens);
            }

            /// <summary>
            /// Returns null when there are no keywords, so the tooltip falls back to bodyToken.
            /// Otherwise it joins the translated description and each non-empty keyword with blank
            /// lines, so tokens D, K1, "", K2 give D, blank line, K1, blank line, K2.
            /// </summary>
            private static string BuildBodyText(string descriptionToken, string[] keywordTokens)
            {
                if (keywordTokens == null || keywordTokens.Length <= 0) return null;
                StringBuilder list = new StringBuilder(Language.GetString(descriptionToken));
                foreach (string keyword in keywordTokens)
                    if (!string.IsNullOrEmpty(keyword)) list.Append("\n\n").Append(Language.GetString(keyword));
                return list.ToString();
            }

            /// <summary>
            /// Root is cleared so later calls do nothing and IsShown reports false.
            /// </summary>
            public void Destroy()
            {
                if (root) Object.Destroy(root);
                root = null;
            }
        }
    }
}
