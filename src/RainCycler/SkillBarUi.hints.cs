/*
 * Holds the state shared across SkillBarUi and draws the key hints and the ghost art for pending
 * skills. UpdateLabels gathers LabelWant entries each frame, then reuses one KeyLabel per target
 * RectTransform, hides unwanted labels and drops those whose target or label is gone. The wanted
 * labels are skill keys after the first interact of a run, passive keys after a glow, the interact
 * key on the skin button, and the interact key on the keyboard menu's pending candidate.
 * UpdateGhosts draws a fading copy of the SkillDef from Swapper.PendingFor over each slot that has
 * one, and removes ghosts whose pending choice has cleared.
 */
using RoR2;
using RoR2.UI;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RainCycler
{
    public partial class SkillBarUi
    {
        /// <summary>
        /// A single instance, reused by SkinInfoFor, whose Visible flag decides whether the skin
        /// button shows.
        /// </summary>
        private sealed class SkinInfo
        {
            public bool Visible;
            public Sprite Icon;
            public string NameToken;
        }

        private sealed class Option
        {
            public Sprite Icon;
            public string Name;
            public string Desc;
            public string[] Keywords;
            public SkillDef Skill;     // null for skins
            /// <summary>
            /// Read only in skin menus, where Skill is null.
            /// </summary>
            public int SkinIndex;
        }

        private static readonly Color SpiralColor = new Color(0.8f, 0.8f, 0.84f, 0.45f);

        /// <summary>
        /// Starts at -1 so the first LateUpdate always rebuilds.
        /// </summary>
        private int shownSettingsVersion = -1;

        private readonly List<Icon> icons = new List<Icon>();
        /// <summary>
        /// optionDefs and options are parallel lists: index i of each describes the same candidate,
        /// and pending and currentIndex index both.
        /// </summary>
        private readonly List<Option> optionDefs = new List<Option>();
        private readonly List<Icon> options = new List<Icon>();
        private readonly List<Glow> glows = new List<Glow>();
        /// <summary>
        /// SkinInfoFor updates this one object in place and returns it each time.
        /// </summary>
        private readonly SkinInfo skinInfo = new SkinInfo();
        private readonly List<Rect> slots = new List<Rect>();
        private readonly List<Graphic> graphics = new List<Graphic>();
        /// <summary>
        /// The four-corner buffer GetWorldCorners fills for GetBox and ScreenRect.
        /// </summary>
        private readonly static Vector3[] corners = new Vector3[4];

        private sealed class Glow
        {
            public Image Image;             // the spinning overlay
            public RectTransform Icon;
            public float Start;
            public float Duration;          // <=0: until the icon is hovered
        }

        private float spiralShownAt = -1f;
        private readonly HashSet<Transform> extras = new HashSet<Transform>();      // our overlays, not obstacles

        /// <summary>
        /// One ghost image per slot skill, kept while a pending choice exists.
        /// </summary>
        private readonly Dictionary<GenericSkill, Image> ghosts = new Dictionary<GenericSkill, Image>();

        private sealed class KeyLabel
        {
            public GameObject Root;
            public Image Back;
            public TMP_Text Text;
            public bool Used;
        }

        private sealed class LabelWant
        {
            public RectTransform On;
            public string Text;
            public float Alpha;
            public float Scale = 1f;
        }

        private readonly Dictionary<RectTransform, KeyLabel> labels = new Dictionary<RectTransform, KeyLabel>();
        private readonly List<LabelWant> labelWants = new List<LabelWant>();

        /// <summary>
        /// Static, so skill hints start only once per Run.instance, across component instances.
        /// </summary>
        private static Run hintedRun;
        private float skillHintStart = -1f;     // skill key hints, from the first interact of a run
        private float passiveHintStart = -1f;   // passive key hints, from a glow

        /// <summary>
        /// Index of the choice already in use within an open menu, or -1 when it is not listed.
        /// </summary>
        private int currentIndex = -1;

        private void WantLabel(RectTransform on, string text, float alpha, float scale = 1f)
        {
            // Null targets and alphas of 0.01 or below are dropped.
            if (on && alpha > 0.01f) labelWants.Add(new LabelWant { On = on, Text = text, Alpha = alpha, Scale = scale });
        }

        private void UpdateLabels()
        {
            labelWants.Clear();
            LocalUser user = LocalUserManager.GetFirstLocalUser();

            if (user != null && PrimaryIcon)
            {
                // The first interact of a new run starts the skill key hints.
                if (RainCyclerPlugin.ShowKeyHints.Value && Run.instance != null && hintedRun != Run.instance && Keys.InteractDown(user))
                {
                    hintedRun = Run.instance;
                    skillHintStart = Time.unscaledTime;
                }
                // Turning hints off stops both timers, and any hints already showing with them.
                if (!RainCyclerPlugin.ShowKeyHints.Value)
                {
                    skillHintStart = -1f;
                    passiveHintStart = -1f;
                }

                float skillAlpha = HintAlpha(skillHintStart);
                if (skillAlpha > 0f && RainCyclerPlugin.UseKeys.Value)
                {
                    for (int slot = 0; slot < hud.skillIcons.Length && slot < SkillKeyCount; slot++)
                    {
                        SkillIcon skillIcon = hud.skillIcons[slot];
                        if (!skillIcon || !skillIcon.gameObject.activeInHierarchy || !skillIcon.targetSkill) continue;
                        float press = Swapper.SecondsSinceUse(skillIcon.targetSkill);
                        // Grows to 1.9 right after a use and shrinks back to 1 by 0.45 s; 0.15 s
                        // after a use it is 1 + 0.9 × (1 - 0.333), about 1.6.
                        float scale = 1f + 0.9f * Mathf.Clamp01(1f - press / 0.45f);
                        WantLabel((RectTransform)skillIcon.transform, Keys.Label(Keys.Skill(slot)), skillAlpha, scale);
                    }
                }
                float passiveAlpha = HintAlpha(passiveHintStart);
                if (passiveAlpha > 0f && RainCyclerPlugin.UseKeys.Value)
                {
                    foreach (Icon icon in icons)
                        if (icon.IsShown && icon.Skill && icon.Rect && SwitchableRow(icon, user))
                            WantLabel(icon.Rect, Keys.Label(Keys.Passive), passiveAlpha);
                }
                // the skin button always shows its key
                if (RainCyclerPlugin.UseKeys.Value)
                    foreach (Icon icon in icons)
                        if (icon.IsSkin && icon.IsShown && icon.Rect)
                            WantLabel(icon.Rect, Keys.InteractName(user), 0.95f);
                if (open && keyboard && pending >= 0 && pending < options.Count)
                    WantLabel(options[pending].Rect, Keys.InteractName(user), 1f);
            }

            // one label per icon, reused; unused ones hide, those of destroyed icons go
            foreach (KeyLabel spare in labels.Values) spare.Used = false;
            foreach (LabelWant want in labelWants)
            {
                RectTransform on = want.On;
                KeyLabel label;
                // A missing label, or one whose object was destroyed, is rebuilt on the same
                // target.
                if (!labels.TryGetValue(on, out label) || label.Root == null) label = labels[on] = MakeLabel(on);
                label.Used = true;
                label.Root.SetActive(true);
                label.Text.text = want.Text;
                label.Root.transform.localScale = Vector3.one * want.Scale;
                // The backing disc gets 70% of the wanted alpha, so an alpha of 0.5 gives 0.35.
                Color back = label.Back.color; back.a = 0.7f * want.Alpha; label.Back.color = back;
                Color text = label.Text.color; text.a = want.Alpha; label.Text.color = text;
            }

            List<RectTransform> spares = null;
            foreach (KeyValuePair<RectTransform, KeyLabel> entry in labels)
            {
                // Dead entries are collected first because the dictionary cannot be changed while
                // it is being enumerated.
                if (entry.Key == null || entry.Value.Root == null) (spares ?? (spares = new List<RectTransform>())).Add(entry.Key);
                else if (!entry.Value.Used) entry.Value.Root.SetActive(false);
            }
            if (spares != null) foreach (RectTransform key in spares) labels.Remove(key);
        }

        /// <summary>
        /// Builds a 26 by 26 disc centred on its target and parented to it, so it moves with it. It
        /// is the last sibling, so it draws on top, and holds an auto-sized bold text of 6 to 14
        /// points.
        /// </summary>
        private KeyLabel MakeLabel(RectTransform on)
        {
            GameObject gameObject = new GameObject("RainCyclerKey", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            gameObject.layer = on.gameObject.layer;             // the HUD / scoreboard camera
            gameObject.GetComponent<LayoutElement>().ignoreLayout = true;
            RectTransform root = (RectTransform)gameObject.transform;
            root.SetParent(on, false);
            root.anchorMin = new Vector2(0.5f, 0.5f); root.anchorMax = new Vector2(0.5f, 0.5f); root.pivot = new Vector2(0.5f, 0.5f);
            root.sizeDelta = new Vector2(26f, 26f);
            root.anchoredPosition = Vector2.zero;
            root.SetAsLastSibling();

            Image back = gameObject.GetComponent<Image>();
            back.sprite = RoundSprites.Disc;
            back.color = new Color(0f, 0f, 0f, 0.7f);
            back.raycastTarget = false;

            GameObject textObject = new GameObject("Text", typeof(RectTransform)) { layer = gameObject.layer };
            RectTransform textBox = (RectTransform)textObject.transform;
            textBox.SetParent(root, false);
            textBox.anchorMin = Vector2.zero; textBox.anchorMax = Vector2.one;
            textBox.offsetMin = new Vector2(1f, 1f);
            textBox.offsetMax = new Vector2(-1f, -1f);
            TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
            // Takes the font and material of the first text in the primary icon, when there is
            // one.
            TMP_Text copyStyle = PrimaryIcon ? PrimaryIcon.GetComponentInChildren<TMP_Text>(true) : null;
            if (copyStyle)
            {
                text.font = copyStyle.font;
                text.fontSharedMaterial = copyStyle.fontSharedMaterial;
            }
            text.alignment = TextAlignmentOptions.Center;
            text.enableAutoSizing = true; text.fontSizeMin = 6f; text.fontSizeMax = 14f; text.fontStyle = FontStyles.Bold;
            text.color = Color.white;
            text.raycastTarget = false;

            extras.Add(root);           // never an obstacle
            return new KeyLabel { Root = gameObject, Back = back, Text = text };
        }

        // fades in, holds for a few seconds, then fades out
        private static float HintAlpha(float start)
        {
            // A negative start means the hint is off. Otherwise alpha ramps up over 0.4 s, holds
            // until 6.6 s and reaches 0 at 7 s; at age 6.8, for example, it is 0.5.
            if (start < 0f) return 0f;
            float age = Time.unscaledTime - start;
            if (age < 0.4f) return age / 0.4f;
            if (age < 6.6f) return 1f;
            if (age < 7f) return (7f - age) / 0.4f;
            return 0f;
        }

        private bool SwitchableRow(Icon icon, LocalUser user)
        {
            CharacterBody body = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            // A row counts as switchable with at least two options; the body is looked up from the
            // HUD each call.
            return body && Swapper.GetOptions(user, body, icon.Skill, true).Count >= 2;
        }

        // a faded copy of the pending skill's art over its slot
        private void UpdateGhosts()
        {
            RectTransform iconBox = (RectTransform)PrimaryIcon.transform;
            Transform bar = iconBox.parent;

            // Ghosts are removed when their skill is gone, their image was destroyed, or no choice
            // is pending any longer.
            List<GenericSkill> dead = null;
            foreach (KeyValuePair<GenericSkill, Image> entry in ghosts)
                if (!entry.Key || entry.Value == null || Swapper.PendingFor(entry.Key) == null)
                    (dead ?? (dead = new List<GenericSkill>())).Add(entry.Key);
            if (dead != null)
                foreach (GenericSkill key in dead)
                {
                    if (ghosts.TryGetValue(key, out Image image) && image != null) Destroy(image.gameObject);
                    ghosts.Remove(key);
                }

            foreach (SkillIcon skillIcon in hud.skillIcons)
            {
                if (!skillIcon || !skillIcon.gameObject.activeInHierarchy || !skillIcon.targetSkill) continue;
                SkillDef pending = Swapper.PendingFor(skillIcon.targetSkill);
                if (!pending) continue;
                if (!ghosts.TryGetValue(skillIcon.targetSkill, out Image image) || image == null)
                {
                    image = MakeOverlay(pending.icon, "RainCyclerPending", bar, iconBox);
                    image.color = new Color(1f, 1f, 1f, 0f);
                    ghosts[skillIcon.targetSkill] = image;
                }
                image.sprite = pending.icon;      // the pending choice may change
                RectTransform box = image.rectTransform;
                Rect rect = GetBox((RectTransform)skillIcon.transform, bar);
                box.sizeDelta = new Vector2(rect.width, rect.height);
                box.localPosition = new Vector3(rect.center.x, rect.center.y, iconBox.localPosition.z);
                // Placed just after the slot icon among the bar's children, so it draws over that
                // slot; the index is clamped to the last child. A slot not directly under the bar
                // gets its ghost last instead.
                if (skillIcon.transform.parent == bar) box.SetSiblingIndex(Mathf.Min(skillIcon.transform.GetSiblingIndex() + 1, bar.childCount - 1));
                else box.SetAsLastSibling();
                Color color = image.color;
                // Fades toward 0.5 at 2 per second, so a new ghost reaches full strength in 0.25
                // s.
                color.a = Mathf.MoveTowards(color.a, 0.5f, Time.unscaledDeltaTime * 2f);
                image.color = color;
            }
        }
    }
}
