/*
 * Starts the mod: it binds every config entry into static fields that other classes read, hooks
 * game and scene events, and drives the per-frame work. Awake must run before anything reads those
 * statics. Update ticks Floppy and ItemBuffs every frame, calls Swapper.Frame every frame for the
 * first local user's body, and calls Swapper.Tick every quarter second; LateUpdate pins puppet
 * ragdolls. The event handlers add the skill bar UI to each HUD, reset Swapper on a new run, flag
 * skill bar highlights on a scene change, and give the local player's new body its saved choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RainCycler
{
    [BepInPlugin("local.cyvenor", "CyveNor", "0.7.4")]
    [BepInDependency("ntshtng.PassiveSkillHud", BepInDependency.DependencyFlags.SoftDependency)]
    public class RainCyclerPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Log = Logger;
            Instance = this;
            ShowPassives = Config.Bind("UI", "ShowPassives", true, "Show the survivor's passive above the skill bar.");
            // Each change of ShowPassives raises SettingsVersion, so a reader that holds an older
            // number can tell the setting has changed since.
            ShowPassives.SettingChanged += (sender, args) => SettingsVersion++;
            UseWheel = Config.Bind("Input", "UseMouseWheel", true, "Scroll the mouse wheel to browse the options of the hovered skill.");
            ChatMessage = Config.Bind("UI", "ChatMessage", true, "Print what happened in chat.");
            PeacefulStages = Config.Bind("Rules", "PeacefulStages", "bazaar,computationalexchange,ss2_voidshop,mysteryspace", "Comma separated words. A stage whose internal name contains one of them is 'peaceful': free switching, passives can be changed.");
            // A stored value exactly equal to this three-word list is replaced by the default,
            // which adds mysteryspace; any other value is kept.
            if (PeacefulStages.Value == "bazaar,computationalexchange,ss2_voidshop") PeacefulStages.Value = (string)PeacefulStages.DefaultValue;
            ProudStages = Config.Bind("Rules", "ProudStages", "moon2,moon,voidraid,solutionalhaunt,solusweb,soulbound threshold,soulboundthreshold,ultima,limbo,artifactworld,goldshores,meridian", "Final boss stages (same kind of list). Passives can be changed here, but only once every ProudPassiveSeconds.");
            // The same rule applies here: this exact list becomes the default, which adds
            // meridian.
            if (ProudStages.Value == "moon2,moon,voidraid,solutionalhaunt,solusweb,soulbound threshold,soulboundthreshold,ultima,limbo,artifactworld,goldshores") ProudStages.Value = (string)ProudStages.DefaultValue;
            ProudPassiveSeconds = Config.Bind("Rules", "ProudPassiveSeconds", 120f, "Seconds between passive changes in the stages of ProudStages.");
            FloppyEnabled = Config.Bind("Floppy", "Enabled", true, "Floppy ragdoll animations on certain occasions (buffs like Blight or Collapse, Hex of Acceleration, Goobo Jr., ...).");
            UseKeys = Config.Bind("Keys", "EnableKeys", true, "Open the swap menus with the keys below while playing (Interact picks).");
            ShowKeyHints = Config.Bind("Keys", "ShowKeyHints", true, "Show the keys over the skills for a few seconds (after the first Interact press, and on first entering a safe stage).");
            // Order is primary, secondary, utility, special, matching indexes 0 to 3 in
            // Keys.Skill.
            SkillKeys = new ConfigEntry<KeyCode>[]
            {
                Config.Bind("Keys", "PrimaryKey", KeyCode.Alpha1, "Opens the primary skill menu."),
                Config.Bind("Keys", "SecondaryKey", KeyCode.Alpha2, "Opens the secondary skill menu."),
                Config.Bind("Keys", "UtilityKey", KeyCode.Alpha3, "Opens the utility skill menu."),
                Config.Bind("Keys", "SpecialKey", KeyCode.Alpha4, "Opens the special skill menu."),
            };
            PassiveKey = Config.Bind("Keys", "PassiveKey", KeyCode.Alpha5, "Opens the passive menu (safe stages, and final boss stages when allowed).");
            ReverseJump = Config.Bind("UI", "ReverseJumpAnimation", true, "The jump animation played when changing skin runs backwards.");
            SwapSound = Config.Bind("Sounds", "SwapEvent", "", "Sound event played when a skill or passive changes. Empty = the Engineer's charge sound. Example: Play_UI_menuClick");
            // Each of these four subscriptions is removed again in OnDestroy.
            HUD.onHudTargetChangedGlobal += OnHud;
            CharacterBody.onBodyStartGlobal += OnBodyStart;
            SceneManager.activeSceneChanged += OnScene;
            Run.onRunStartGlobal += OnRunStart;
            ItemCountFix.Install();
            HeresyAnim.Install();
        }

        private void Start()
        {
            if (Chainloader.PluginInfos.TryGetValue("ntshtng.PassiveSkillHud", out PluginInfo entry) && entry.Instance != null)
            {
                ConfigFile config = entry.Instance.Config;
                // Acts only when the soft dependency is loaded and has a bool entry "Show
                // passives" in section General.
                if (config.TryGetEntry("General", "Show passives", out ConfigEntry<bool> show))
                {
                    // switched off without saving, PassiveSkillHud's own file keeps the user's setting
                    bool saveOnConfigSet = config.SaveOnConfigSet;
                    // Saving is off only for this one write, so the change stays in memory and the
                    // previous flag is restored right after.
                    config.SaveOnConfigSet = false;
                    show.Value = false;
                    config.SaveOnConfigSet = saveOnConfigSet;
                    Log.LogWarning("PassiveSkillHud is installed: its passive display was switched off, Rain Cycler shows passives itself. You can uninstall PassiveSkillHud.");
                }
            }
        }

        private void OnDestroy()
        {
            HUD.onHudTargetChangedGlobal -= OnHud;
            CharacterBody.onBodyStartGlobal -= OnBodyStart;
            SceneManager.activeSceneChanged -= OnScene;
            Run.onRunStartGlobal -= OnRunStart;
        }

        private static void OnHud(HUD hud)
        {
            // The check keeps each HUD at one SkillBarUi when the event fires again for the same
            // HUD.
            if (!hud.GetComponent<SkillBarUi>()) hud.gameObject.AddComponent<SkillBarUi>();
        }

        // A new run resets the swapper
        private static void OnRunStart(Run run)
        {
            Swapper.ResetRun();
        }

        private static void OnScene(Scene from, Scene to)
        {
            // the first peaceful stage of a run highlights the skill bar once
            if (Swapper.IsPeaceful() && RoR2.Run.instance && highlightedRun != RoR2.Run.instance)
            {
                highlightedRun = RoR2.Run.instance;
                SkillBarUi.HighlightPending = true;
            }
            // Unlike the highlight, this is flagged on every proud stage that is entered.
            if (Swapper.IsProud()) SkillBarUi.ProudPending = true;
        }

        // The local player's new body gets the saved choices back, two frames after it starts
        private void OnBodyStart(CharacterBody body)
        {
            // Only bodies that a player controls and this side has authority over.
            if (!body || !body.isPlayerControlled || !body.hasEffectiveAuthority) return;
            StartCoroutine(ApplyLater(body));
        }

        private IEnumerator ApplyLater(CharacterBody body)
        {
            yield return null;
            yield return null;
            // The body may have been destroyed during the two frames; a body without a skill
            // locator is also skipped.
            if (!body || !body.skillLocator) yield break;
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            if (user == null) yield break;
            // The choices come from the first local user, whichever player owns the body.
            Swapper.ApplySaved(user, body);
        }

        // Puppet ragdolls are pinned to their models after the frame's animation
        private void LateUpdate()
        {
            Ragdoll.Pin();
        }

        // Every frame for the local player's body, the slower checks four times a second
        private void Update()
        {
            // These two run every frame, even when there is no local body.
            Floppy.Tick();
            ItemBuffs.Tick();
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user != null ? user.cachedBody : null;
            if (!body) return;
            Swapper.Frame(body);
            // Unscaled time keeps the quarter-second cadence during a pause: a Tick at 10.0 means
            // the next one comes at 10.25 or later.
            if (Time.unscaledTime < nextTick) return;
            nextTick = Time.unscaledTime + 0.25f;
            Swapper.Tick(body);
        }

        internal static ManualLogSource Log;

        internal static RainCyclerPlugin Instance;

        internal static ConfigEntry<bool> ShowPassives;

        internal static ConfigEntry<bool> UseWheel;

        internal static ConfigEntry<bool> ChatMessage;

        internal static ConfigEntry<string> PeacefulStages;

        internal static ConfigEntry<bool> ReverseJump;

        internal static ConfigEntry<string> SwapSound;

        internal static ConfigEntry<string> ProudStages;

        internal static ConfigEntry<float> ProudPassiveSeconds;

        internal static ConfigEntry<bool> UseKeys;

        internal static ConfigEntry<bool> ShowKeyHints;

        internal static ConfigEntry<bool> FloppyEnabled;

        internal static ConfigEntry<KeyCode>[] SkillKeys;

        internal static ConfigEntry<KeyCode> PassiveKey;

        /// <summary>
        /// Counts ShowPassives changes since startup.
        /// </summary>
        internal static int SettingsVersion;

        /// <summary>
        /// Unscaled time of the next Swapper.Tick.
        /// </summary>
        private float nextTick;

        /// <summary>
        /// The run whose first peaceful stage already set HighlightPending.
        /// </summary>
        private static RoR2.Run highlightedRun;
    }
}
