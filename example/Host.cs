// The host's part, as Risk of Rain 2 with BepInEx would do it: the game folder, the plug-ins loaded as the chainloader does, the game's content, and the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RainCycler.Example
{
    /// <summary>
    /// Sets up a game folder and plug-ins, registers the game's content, builds runs, survivor
    /// bodies and the HUD, and drives them with one-line text commands. Everything written to the
    /// console, including the output of Show, is captured by the recorder. The recorder is
    /// installed before any other step.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Each simulated frame advances the engine by this many seconds. Wait turns a duration
        /// into a frame count with it, so 1 s is 60 frames.
        /// </summary>
        public const float FrameSeconds = 1f / 60f;
        /// <summary>
        /// The order matches SkillSlot indices 0 to 3, which Slot relies on. The names are
        /// lowercase because Slot lowercases its input before searching.
        /// </summary>
        private static readonly string[] SlotNames = { "primary", "secondary", "utility", "special" };

        private readonly Recorder recorder;
        /// <summary>
        /// Keys are compared without regard to case, so "unlock skills.mage.icebomb" finds the def
        /// registered as "Skills.Mage.IceBomb".
        /// </summary>
        private readonly Dictionary<string, UnlockableDef> unlockables = new Dictionary<string, UnlockableDef>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys are exact family names, filled by Family. BuildBody looks up each of the five Mage
        /// families here and throws if one is missing.
        /// </summary>
        private readonly Dictionary<string, SkillFamily> families = new Dictionary<string, SkillFamily>();
        /// <summary>
        /// Skins are indexed 0 default, 1 Chrome, 2 Lunar. Every body's ModelSkinController shares
        /// this same array.
        /// </summary>
        private SkinDef[] skins;
        private GameObject runObject;
        /// <summary>
        /// A single object holds every loaded plug-in component. It is created the first time
        /// LoadPlugin runs.
        /// </summary>
        private GameObject manager;
        /// <summary>
        /// Found by reflection on the freshly loaded copy of the plug-in. Show invokes it as a
        /// static method with one GenericSkill argument.
        /// </summary>
        private MethodInfo pendingFor;

        public Host(string gameFolder, bool withPassiveSkillHud = false, bool echo = false)
        {
            // A null echo means lines are only recorded, not written anywhere else.
            recorder = new Recorder(echo ? Console.Out : null);
            Console.SetOut(recorder);
            // a host before this one in the same process leaves its objects and its plug-in's patches
            Engine.Reset();
            // by owner: Harmony finds a patch's method by module id, which every copy of the plug-in shares
            Harmony harmony = new Harmony("raincycler.host");
            foreach (MethodBase original in Harmony.GetAllPatchedMethods()) harmony.Unpatch(original, HarmonyPatchType.All, "local.cyvenor");
            // Dropping the previous host's plug-in infos keeps a GUID registered by an earlier
            // host from looking loaded.
            Chainloader.PluginInfos.Clear();
            LocalUserManager.ClearUsers();
            // Marks the server as active, so code that checks NetworkServer.active behaves as it
            // would on the host. The time scale is also put back to 1 in case an earlier host
            // changed it.
            NetworkServer.active = true;
            Time.timeScale = 1f;

            GameFolder = Path.GetFullPath(gameFolder);
            // The folder must exist before plug-ins load, since their config and plugin paths are
            // created under it.
            LayOutFolder();
            // When requested, the passive skill HUD plug-in is added before RainCycler, so it is
            // already in PluginInfos when RainCycler loads.
            if (withPassiveSkillHud) LoadPlugin(typeof(PassiveSkillHud.PassiveSkillHudPlugin));
            string copy = Path.Combine(Paths.PluginPath, "RainCycler.dll");
            // The copy is overwritten on every run, so the plug-in folder always holds the build
            // next to the running host.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "RainCycler.dll"), copy, true);
            // each host loads its own copy, so nothing of an earlier plug-in's state is shared
            Assembly plugin = new AssemblyLoadContext("BepInEx plugins " + Guid.NewGuid(), false).LoadFromAssemblyPath(copy);
            PluginAssembly = plugin;
            // Every type that derives from BaseUnityPlugin and carries BepInPlugin is loaded. If
            // there are several, Plugin keeps the last one; if there are none, it stays null.
            foreach (Type type in plugin.GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null) Plugin = LoadPlugin(type);
            // If the plug-in assembly has no RainCycler.Swapper type, GetType returns null and
            // this line throws.
            pendingFor = plugin.GetType("RainCycler.Swapper").GetMethod("PendingFor");
            // Content is registered only after the plug-in components have been added.
            GiveContent();
        }

        public List<string> Lines { get { return recorder.Lines; } }
        public string GameFolder { get; }
        public Assembly PluginAssembly { get; }
        public BaseUnityPlugin Plugin { get; }
        public LocalUser User { get; private set; }
        public CharacterMaster Master { get; private set; }
        /// <summary>
        /// Goes through Unity's overloaded bool, so a destroyed master also gives null.
        /// </summary>
        public CharacterBody Body { get { return Master ? Master.GetBody() : null; } }
        public HUD Hud { get; private set; }
        public InputField ChatBox { get; private set; }

        // ================= Game folder and plug-ins =================

        private void LayOutFolder()
        {
            // The root is set before the two Paths directories are created, so they end up inside
            // the game folder.
            Paths.GameRootPath = GameFolder;
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            Application.streamingAssetsPath = Path.Combine(GameFolder, "Risk of Rain 2_Data", "StreamingAssets");
            // Creates the streaming-assets folder tree down to the Windows sound banks.
            string banks = Path.Combine(Application.streamingAssetsPath, "Audio", "GeneratedSoundBanks", "Windows");
            Directory.CreateDirectory(banks);
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<SoundBanksInfo>\n <SoundBanks>\n  <SoundBank Id=\"1\" Language=\"SFX\">\n   <IncludedEvents>\n");
            // These are the eight sound event names the soundbank info file lists.
            string[] events = { "Play_UI_menuClick", "Play_UI_menuHover", "Play_UI_menuCancel", "Play_item_use_laserTurbine_throw",
                "Play_item_proc_crit", "Play_item_use_haunted_laugh", "Play_voidInfestor_spawn", "Play_engi_R_turret_spawn" };
            // Ids are 1000 plus the position, so Play_UI_menuClick is 1000 and
            // Play_engi_R_turret_spawn is 1007.
            for (int i = 0; i < events.Length; i++) xml.Append("    <Event Id=\"" + (1000 + i) + "\" Name=\"" + events[i] + "\"/>\n");
            xml.Append("   </IncludedEvents>\n  </SoundBank>\n </SoundBanks>\n</SoundBanksInfo>\n");
            File.WriteAllText(Path.Combine(banks, "SoundbanksInfo.xml"), xml.ToString());
        }

        private BaseUnityPlugin LoadPlugin(Type type)
        {
            if (!manager) manager = new GameObject("BepInEx_Manager");
            // Adds the plug-in as a component of the shared manager object and reads its metadata
            // from the new instance.
            BaseUnityPlugin instance = (BaseUnityPlugin)manager.AddComponent(type);
            // Plug-ins are registered by GUID, so a second plug-in with the same GUID replaces the
            // first entry.
            Chainloader.PluginInfos[instance.Info.Metadata.GUID] = instance.Info;
            return instance;
        }

        // ================= The game's content =================

        private static Sprite Art(string name)
        {
            // Builds an 8x8 texture and sprite, both named after the asset, so Show can print
            // which sprite an Image displays.
            Texture2D texture = new Texture2D(8, 8) { name = name };
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        private static T Def<T>(string name) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            // The name is what Find, the catalogs and Show use to identify the def.
            def.name = name;
            return def;
        }

        private static SkillDef Skill(string name, string title, string description, float interval, int stock, params string[] keywords)
        {
            SkillDef def = Def<SkillDef>(name);
            def.skillName = name;
            // Tokens come from the uppercased skill name. "FireFirebolt" gives
            // SKILL_FIREFIREBOLT_NAME and SKILL_FIREFIREBOLT_DESC, and their English text is
            // registered at once.
            def.skillNameToken = "SKILL_" + name.ToUpperInvariant() + "_NAME";
            def.skillDescriptionToken = "SKILL_" + name.ToUpperInvariant() + "_DESC";
            Language.SetString(def.skillNameToken, title);
            Language.SetString(def.skillDescriptionToken, description);
            def.keywordTokens = keywords;
            // Each skill's icon is named "tex" plus the skill name, for example texFireFirebolt.
            def.icon = Art("tex" + name);
            def.baseRechargeInterval = interval;
            def.baseMaxStock = stock;
            return def;
        }

        private SkillFamily Family(string name, params object[] variants)
        {
            SkillFamily family = Def<SkillFamily>(name);
            List<SkillFamily.Variant> list = new List<SkillFamily.Variant>();
            foreach (object variant in variants)
            {
                // An UnlockableDef locks the variant just before it. Variant is a struct, so the
                // last entry is copied, changed and written back. An UnlockableDef passed first
                // would index an empty list and throw.
                if (variant is UnlockableDef locked) { SkillFamily.Variant last = list[list.Count - 1]; last.unlockableDef = locked; list[list.Count - 1] = last; }
                else list.Add(new SkillFamily.Variant { skillDef = (SkillDef)variant });
            }
            family.variants = list.ToArray();
            // A family with the same name replaces the earlier one.
            families[name] = family;
            return family;
        }

        private UnlockableDef Unlockable(string name)
        {
            UnlockableDef def = Def<UnlockableDef>(name);
            // Registered by name so the unlock command can grant it.
            unlockables[name] = def;
            return def;
        }

        private static SkinDef Skin(string name, string title, UnlockableDef unlockable)
        {
            SkinDef def = Def<SkinDef>(name);
            def.nameToken = "SKIN_" + name.ToUpperInvariant() + "_NAME";
            Language.SetString(def.nameToken, title);
            def.icon = Art("tex" + name);
            // A null unlockable leaves the skin available without unlocking.
            def.unlockableDef = unlockable;
            return def;
        }

        private void GiveContent()
        {
            Language.SetString("KEYWORD_AGILE", "Agile: the skill can be used while sprinting.");
            // Each family lists its default first. In MageSecondary, the trailing unlockable locks
            // IceBomb, not NovaBomb.
            Family("MagePrimary", Skill("FireFirebolt", "Flame Bolt", "Fire a bolt for 220% damage.", 1.3f, 4),
                Skill("FireLightningBolt", "Plasma Bolt", "Fire a bolt for 220% damage that explodes.", 0.4f, 1));
            Family("MageSecondary", Skill("NovaBomb", "Charged Nano-Bomb", "Charge a nano-bomb that explodes.", 5f, 1),
                Skill("IceBomb", "Cast Nano-Spear", "Launch a piercing nano-spear.", 5f, 1), Unlockable("Skills.Mage.IceBomb"));
            Family("MageUtility", Skill("Wall", "Snapfreeze", "Create a barrier that freezes enemies.", 12f, 1),
                Skill("PyroWall", "Flame Wall", "Create a wall of fire.", 12f, 1, "KEYWORD_AGILE"));
            Family("MageSpecial", Skill("Flamethrower", "Flamethrower", "Burn all enemies in front of you.", 8f, 1),
                Skill("FlyUp", "Ion Surge", "Soar and damage enemies around you.", 8f, 1));
            Family("MageJets", Skill("Hover", "Hover", "Hold Jump to hover.", 0f, 1), Skill("Glide", "Glide", "Hold Jump to glide.", 0f, 1));
            // Only the Lunar skin is locked, behind "Skins.Mage.Alt2".
            skins = new[] { Skin("skinMageDefault", "Default", null), Skin("skinMageAlt", "Chrome", null),
                Skin("skinMageAltColossus", "Lunar", Unlockable("Skins.Mage.Alt2")) };

            // Sets the four skills that the lunar replacement items swap into the primary,
            // secondary, utility and special slots.
            CommonAssets.lunarPrimaryReplacementSkillDef = Skill("LunarPrimaryReplacement", "Hungering Gaze", "Fire a flurry of tracking shards.", 2f, 12);
            CommonAssets.lunarSecondaryReplacementSkillDef = Skill("LunarSecondaryReplacement", "Slicing Maelstrom", "Charge up a projectile that deals damage.", 5f, 1);
            CommonAssets.lunarUtilityReplacementSkillDef = Skill("LunarUtilityReplacement", "Shadowfade", "Fade away, becoming intangible.", 12f, 1);
            CommonAssets.lunarSpecialReplacementSkillDef = Skill("LunarDetonatorSpecialReplacement", "Ruin", "Detonate all Ruin stacks.", 8f, 1);

            List<ItemDef> items = new List<ItemDef>();
            // Catalog item defs are created from these names, with no "bd" prefix.
            foreach (string item in new[] { "LunarPrimaryReplacement", "LunarSecondaryReplacement", "LunarUtilityReplacement",
                "LunarSpecialReplacement", "SlipperyGround", "KnockUpHitEnemies", "Hoof" })
                items.Add(Def<ItemDef>(item));
            ItemCatalog.SetItemDefs(items.ToArray());
            List<BuffDef> buffs = new List<BuffDef>();
            foreach (string buff in new[] { "TearGasBerserk", "Fracture", "Blight", "TeleportOnLowHealthActive", "KnockbackFinGuaranteedCritDebuff",
                "KnockUpHitEnemiesJuggleCount", "KnockUpHitEnemies", "Entangle", "LunarSecondaryRoot", "NanoBug", "NullifyStack",
                "TransferDebuffOnHit", "EliteVoid", "WakeTarget" })
            {
                // Buff defs carry a "bd" prefix. Find also accepts the bare name, so "buff Blight"
                // finds bdBlight.
                BuffDef def = Def<BuffDef>("bd" + buff);
                // Only these four buffs can stack. Show prints the count of stacked buffs as "
                // xN".
                def.canStack = buff == "WakeTarget" || buff == "Blight" || buff == "NullifyStack" || buff == "KnockUpHitEnemiesJuggleCount";
                buffs.Add(def);
            }
            BuffCatalog.SetBuffDefs(buffs.ToArray());
            EquipmentCatalog.SetEquipmentDefs(new[] { Def<EquipmentDef>("GummyClone"), Def<EquipmentDef>("Fruit") });

            GameObject mage = new GameObject("MageBody");
            GameObject heretic = new GameObject("HereticBody");
            // The prefabs stay inactive, so registering them in the catalog does not start them.
            // BuildBody only looks up the MageBody index.
            mage.SetActive(false);
            heretic.SetActive(false);
            BodyCatalog.SetBodyPrefabs(new[] { mage, heretic });

            GameObject critEffect = new GameObject("CritGlassesVoidExecuteEffect", typeof(EffectComponent));
            critEffect.SetActive(false);
            // The effect is registered under its resource path so it can be loaded by that path.
            LegacyResourcesAPI.Add("Prefabs/Effects/CritGlassesVoidExecuteEffect", critEffect);
            GameObject tentabauble = new GameObject("TentabaubleEffect", typeof(EffectComponent));
            tentabauble.SetActive(false);

            // Layer 5 is the one that Box puts every HUD object on.
            LayerMask.layerNames[5] = "UI";
            LayerMask.layerNames[10] = "Ragdoll";
            // A single local user with its own input player and profile. The unlock command grants
            // to this profile.
            User = new LocalUser { inputPlayer = new Rewired.Player(), userProfile = new UserProfile() };
            LocalUserManager.AddUser(User);
            new GameObject("EventSystem", typeof(EventSystem));
            // The chat box is created here and moved under the HUD canvas when the HUD is first
            // built.
            ChatBox = new GameObject("ChatBox", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
        }

        // ================= Run, survivor, HUD =================

        public void NewRun()
        {
            // The old run, master and body are destroyed, but the HUD is kept and pointed at the
            // new master.
            if (runObject) Object.Destroy(runObject);
            if (Master)
            {
                if (Master.bodyInstanceObject) Object.Destroy(Master.bodyInstanceObject);
                Object.Destroy(Master.gameObject);
            }
            runObject = new GameObject("Run", typeof(Run));
            Master = new GameObject("PlayerMaster(Clone)", typeof(Inventory), typeof(CharacterMaster)).GetComponent<CharacterMaster>();
            // The master is tied to the local user, so the user's cached master is this master.
            User.cachedMaster = Master;
            // The HUD is built only once per host.
            if (!Hud) Hud = BuildHud();
            Hud.targetMaster = Master;
        }

        // the survivor's new body for the player's master (a new run when there is none)
        public CharacterBody Spawn()
        {
            if (!Master) NewRun();
            // An existing body is destroyed, so the player's master has at most one body.
            if (Master.bodyInstanceObject) Object.Destroy(Master.bodyInstanceObject);
            return BuildBody(Master, true);
        }

        // a body of the survivor for a master of its own, eg "GummyCloneMaster" for a Goobo Jr. clone
        public CharacterBody SpawnOther(string masterName)
        {
            // This master is not tied to the local user or the HUD, and its body is built as not
            // player-controlled.
            CharacterMaster master = new GameObject(masterName, typeof(Inventory), typeof(CharacterMaster)).GetComponent<CharacterMaster>();
            return BuildBody(master, false);
        }

        private static GenericSkill AddSkill(GameObject body, string name, SkillFamily family)
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.skillName = name;
            // The family is written straight into the backing field.
            skill._skillFamily = family;
            return skill;
        }

        private static Transform Bone(string name, Transform parent, Vector3 at, bool rigid)
        {
            GameObject bone = new GameObject(name);
            bone.transform.SetParent(parent, false);
            bone.transform.localPosition = at;
            // ROOT is not rigid. Each rigid bone gets a kinematic rigidbody and a disabled
            // collider, and Show reports a ragdoll only when one of them becomes non-kinematic.
            if (!rigid) return bone.transform;
            bone.AddComponent<Rigidbody>().isKinematic = true;
            bone.AddComponent<CapsuleCollider>().enabled = false;
            return bone.transform;
        }

        private CharacterBody BuildBody(CharacterMaster master, bool player)
        {
            GameObject gameObject = new GameObject("MageBody(Clone)");
            // The object is built inactive and activated last. Unity delays Awake until
            // activation, so the components see every field already set.
            gameObject.SetActive(false);
            CharacterBody body = gameObject.AddComponent<CharacterBody>();
            // This relies on GiveContent having registered MageBody in the body catalog.
            body.bodyIndex = BodyCatalog.FindBodyIndex("MageBody");
            body.baseNameToken = "MAGE_BODY_NAME";
            body.bodyColor = new Color(0.97f, 0.55f, 0.92f);
            body.isPlayerControlled = player;
            body.master = master;
            gameObject.AddComponent<CharacterMotor>();
            gameObject.AddComponent<HealthComponent>();
            gameObject.AddComponent<InputBankTest>();
            gameObject.AddComponent<EquipmentSlot>();
            gameObject.AddComponent<InteractionDriver>();
            EntityStateMachine bodyMachine = gameObject.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            // Two state machines are added, "Body" running GenericCharacterMain and an empty
            // "Weapon".
            bodyMachine.mainStateType = typeof(EntityStates.GenericCharacterMain);
            gameObject.AddComponent<EntityStateMachine>().customName = "Weapon";
            SkillLocator locator = gameObject.AddComponent<SkillLocator>();
            locator.primary = AddSkill(gameObject, "FirePrimary", families["MagePrimary"]);
            locator.secondary = AddSkill(gameObject, "FireSecondary", families["MageSecondary"]);
            locator.utility = AddSkill(gameObject, "Utility", families["MageUtility"]);
            locator.special = AddSkill(gameObject, "Special", families["MageSpecial"]);
            // Jets is a fifth GenericSkill outside the locator. FindSkillSlot returns None for it,
            // so Show prints it as "row Jets".
            AddSkill(gameObject, "Jets", families["MageJets"]);
            Language.SetString("MAGE_PASSIVE_NAME", "ENV Suit");
            Language.SetString("MAGE_PASSIVE_DESC", "Holding the Jump key causes the Artificer to hover in the air.");
            // The passive shares the KEYWORD_AGILE keyword that GiveContent defines.
            locator.passiveSkill = new SkillLocator.PassiveSkill { enabled = true, skillNameToken = "MAGE_PASSIVE_NAME",
                skillDescriptionToken = "MAGE_PASSIVE_DESC", keywordToken = "KEYWORD_AGILE", icon = Art("texMagePassive") };

            GameObject model = new GameObject("mdlMage");
            model.transform.SetParent(gameObject.transform, false);
            gameObject.AddComponent<ModelLocator>().modelTransform = model.transform;
            // The animator gets three named layers.
            model.AddComponent<Animator>().layerNames = new List<string> { "Base Layer", "Body", "Gesture" };
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            skinController.skins = skins;
            // Every new body starts in the default skin, index 0.
            skinController.currentSkinIndex = 0;
            Transform root = Bone("ROOT", model.transform, Vector3.zero, false);
            // Pelvis sits at height 1, chest at 1.4, head at 1.8, and the arms at x = ±0.3, y =
            // 1.7.
            Transform pelvis = Bone("pelvis", root, new Vector3(0f, 1f, 0f), true);
            Transform chest = Bone("chest", pelvis, new Vector3(0f, 0.4f, 0f), true);
            Bone("head", chest, new Vector3(0f, 0.4f, 0f), true);
            Bone("upperArm.l", chest, new Vector3(-0.3f, 0.3f, 0f), true);
            Bone("upperArm.r", chest, new Vector3(0.3f, 0.3f, 0f), true);
            // Only ROOT and Chest can be found by name through the ChildLocator.
            model.AddComponent<ChildLocator>().transformPairs = new[]
            {
                new ChildLocator.NameTransformPair { name = "ROOT", transform = root },
                new ChildLocator.NameTransformPair { name = "Chest", transform = chest }
            };
            GameObject mesh = new GameObject("MageMesh", typeof(SkinnedMeshRenderer));
            mesh.transform.SetParent(model.transform, false);
            mesh.GetComponent<SkinnedMeshRenderer>().rootBone = root;

            // The master points at this body before activation, so Awake code on the body can
            // already reach it through its master.
            master.bodyInstanceObject = gameObject;
            gameObject.SetActive(true);
            return body;
        }

        private static RectTransform Box(string name, Transform parent, Vector2 anchor, Vector2 size, Vector2 at, params Type[] components)
        {
            List<Type> types = new List<Type> { typeof(RectTransform) };
            types.AddRange(components);
            GameObject gameObject = new GameObject(name, types.ToArray()) { layer = 5 };
            RectTransform box = (RectTransform)gameObject.transform;
            box.SetParent(parent, false);
            // Both anchors sit at one point, so the box has an absolute size and is offset from
            // that point of its parent.
            box.anchorMin = anchor;
            box.anchorMax = anchor;
            box.sizeDelta = size;
            box.anchoredPosition = at;
            return box;
        }

        /// <summary>
        /// Stretches the box over its parent, shrunk by inset on every side. A negative inset grows
        /// it, so IsReadyPanel with -2 covers 60x60 on a 56x56 icon and IconImage with 2 covers
        /// 52x52.
        /// </summary>
        private static RectTransform Fill(string name, Transform parent, float inset, params Type[] components)
        {
            RectTransform box = Box(name, parent, Vector2.zero, Vector2.zero, Vector2.zero, components);
            box.anchorMax = Vector2.one;
            box.offsetMin = new Vector2(inset, inset);
            box.offsetMax = new Vector2(-inset, -inset);
            return box;
        }

        // the game's HUD: a screen-space canvas, the skill bar at the bottom right with four skill icons and the equipment icon
        private HUD BuildHud()
        {
            GameObject canvas = new GameObject("HUDSimple(Clone)", typeof(RectTransform), typeof(Canvas), typeof(HUD)) { layer = 5 };
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            RectTransform screen = (RectTransform)canvas.transform;
            // The canvas is screen-sized and centred on the screen, so world corners read in
            // screen pixels.
            screen.sizeDelta = new Vector2(Screen.width, Screen.height);
            screen.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            ChatBox.transform.SetParent(screen, false);
            // The bar is anchored at the bottom-right corner, 380x80, with its centre 230 px left
            // of and 70 px above that corner.
            RectTransform bar = Box("SkillIconContainer", screen, new Vector2(1f, 0f), new Vector2(380f, 80f), new Vector2(-230f, 70f));
            HUD hud = canvas.GetComponent<HUD>();
            string[] keys = { "M1", "M2", "Shift", "R" };
            hud.skillIcons = new SkillIcon[4];
            for (int i = 0; i < 4; i++)
            {
                // Icon centres are at x = -150, -88, -26 and 36 from the bar's centre, 62 px
                // apart. The equipment icon follows at 110.
                RectTransform root = Box("Skill" + (i + 1) + "Root", bar, new Vector2(0.5f, 0.5f), new Vector2(56f, 56f), new Vector2(-150f + 62f * i, 0f),
                    typeof(Image), typeof(SkillIcon), typeof(TooltipProvider), typeof(Animator));
                SkillIcon icon = root.GetComponent<SkillIcon>();
                icon.iconImage = Fill("IconImage", root, 2f, typeof(Image)).GetComponent<Image>();
                icon.isReadyPanelObject = Fill("IsReadyPanel", root, -2f, typeof(Image)).gameObject;
                icon.cooldownText = Fill("CooldownText", root, 0f, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                icon.stockText = Box("StockText", root, new Vector2(1f, 0f), new Vector2(20f, 20f), Vector2.zero, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                icon.flashPanelObject = Fill("FlashPanel", root, 0f, typeof(Image)).gameObject;
                // The flash panel starts inactive, so ShowObject skips it until something
                // activates it.
                icon.flashPanelObject.SetActive(false);
                icon.cooldownRemapPanel = Fill("CooldownRemapPanel", root, 0f, typeof(RawImage)).GetComponent<RawImage>();
                RectTransform hint = Box("SkillKeyText", root, new Vector2(0.5f, 0f), new Vector2(30f, 18f), new Vector2(0f, -14f),
                    typeof(InputBindingDisplayController), typeof(TextMeshProUGUI));
                // The key labels are fixed text for M1, M2, Shift and R.
                hint.GetComponent<TextMeshProUGUI>().text = keys[i];
                icon.tooltipProvider = root.GetComponent<TooltipProvider>();
                icon.animator = root.GetComponent<Animator>();
                hud.skillIcons[i] = icon;
            }
            RectTransform equipment = Box("EquipmentSlot", bar, new Vector2(0.5f, 0.5f), new Vector2(56f, 56f), new Vector2(110f, 0f),
                typeof(Image), typeof(EquipmentIcon));
            hud.equipmentIcons = new[] { equipment.GetComponent<EquipmentIcon>() };
            return hud;
        }

        // ================= Frames and commands =================

        public void Frames(int count)
        {
            // A count of zero or less runs no frames.
            for (int i = 0; i < count; i++) Engine.RunFrame(FrameSeconds);
        }

        public void Wait(float seconds)
        {
            // The 0.001 keeps rounding error from adding a frame. For 1 s, 60.00000x would round
            // up to 61. 0.01 s gives 0.6, so one frame, and 0 s gives none.
            Frames(Mathf.CeilToInt(seconds / FrameSeconds - 0.001f));
        }

        /// <summary>
        /// Key names are not case sensitive, so "space" parses to KeyCode.Space. An unknown name
        /// throws.
        /// </summary>
        private static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        private static T Find<T>(IEnumerable<T> defs, string name) where T : Object
        {
            foreach (T def in defs)
                if (def && (string.Equals(def.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(def.name, "bd" + name, StringComparison.OrdinalIgnoreCase))) return def;
            throw new ArgumentException("no such thing: " + name);
        }

        /// <summary>
        /// Walks the catalog by index from 0 up to the count.
        /// </summary>
        private static IEnumerable<ItemDef> Items() { for (int i = 0; i < ItemCatalog.itemCount; i++) yield return ItemCatalog.GetItemDef((ItemIndex)i); }

        private static IEnumerable<BuffDef> Buffs() { for (int i = 0; i < BuffCatalog.buffCount; i++) yield return BuffCatalog.GetBuffDef((BuffIndex)i); }

        public GenericSkill Slot(string name)
        {
            int index = Array.IndexOf(SlotNames, name.ToLowerInvariant());
            // A name that is not a slot name is read as a 1-based number, so "2" is secondary. A
            // non-number throws FormatException.
            if (index < 0) index = int.Parse(name, CultureInfo.InvariantCulture) - 1;
            return Body.skillLocator.GetSkill((SkillSlot)index);
        }

        // one command a line; each is followed by a frame, key and click by a second one for the release
        public void Run(string line)
        {
            // Words are split on spaces, and empty pieces are dropped.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # do nothing and run no frame.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            string arg = words.Length > 1 ? words[1] : null;
            // The third word, parsed with the invariant culture, or 0 if it is missing or not a
            // number.
            float number = words.Length > 2 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) ? parsed : 0f;
            switch (words[0].ToLowerInvariant())
            {
                case "stage": SceneManager.LoadScene(arg); break;
                case "run": NewRun(); break;
                case "spawn": Spawn(); break;
                // frames, wait and show return early, so they add no extra frame.
                case "frames": Frames(int.Parse(arg, CultureInfo.InvariantCulture)); return;
                case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return;
                // A key press lasts one frame, and the shared frame after the switch comes after
                // the release.
                case "key": Input.PressKey(Key(arg)); Frames(1); Input.ReleaseKey(Key(arg)); break;
                case "hold": Input.PressKey(Key(arg)); break;
                case "release": Input.ReleaseKey(Key(arg)); break;
                // "mouse 100 200" moves the pointer to (100, 200). Without a third word, y is 0.
                case "mouse": Input.SetMousePosition(new Vector3(float.Parse(arg, CultureInfo.InvariantCulture), number, 0f)); break;
                case "click": Input.PressKey(KeyCode.Mouse0); Frames(1); Input.ReleaseKey(KeyCode.Mouse0); break;
                case "wheel": Input.AddScroll(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                // The count defaults to 1. A given count is cut toward zero, so "give Hoof 2.7"
                // gives 2.
                case "give": Master.inventory.GiveItem(Find(Items(), arg).itemIndex, words.Length > 2 ? (int)number : 1); break;
                case "take": Master.inventory.RemoveItem(Find(Items(), arg).itemIndex, words.Length > 2 ? (int)number : 1); break;
                case "buff":
                    BuffIndex buff = Find(Buffs(), arg).buffIndex;
                    // With a duration the buff is timed. Without one it is added with no time
                    // limit.
                    if (words.Length > 2) Body.AddTimedBuff(buff, number);
                    else Body.AddBuff(buff);
                    break;
                case "equip": Master.inventory.SetEquipmentIndex(EquipmentCatalog.FindEquipmentIndex(arg)); break;
                case "hit":
                    HealthComponent health = Body.healthComponent;
                    float damage = float.Parse(arg, CultureInfo.InvariantCulture);
                    // Damage takes shield first, and health never goes below 0. With shield 30 and
                    // health 100, "hit 50" leaves shield 0 and health 80.
                    float onShield = Mathf.Min(health.shield, damage);
                    health.shield -= onShield;
                    health.health = Mathf.Max(0f, health.health - (damage - onShield));
                    break;
                case "use":
                    GenericSkill skill = Slot(arg);
                    bool fired = skill.ExecuteIfReady();
                    Console.WriteLine("[use] " + Language.GetString(skill.skillNameToken) + (fired ? " fired, stock " + skill.stock : " not ready"));
                    break;
                case "config":
                    // Everything after the key, joined by single spaces, is the value, or an empty
                    // string if nothing follows. "config General Mode a b" sets "a b".
                    string value = words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : "";
                    // Section and key are the second and third words. A missing key throws.
                    Plugin.Config[arg, words[2]].SetSerializedValue(value);
                    break;
                case "unlock": User.userProfile.GrantUnlockable(unlockables[arg]); break;
                case "show": Show(); return;
                default: throw new ArgumentException("unknown command: " + words[0]);
            }
            Frames(1);
        }

        // ================= show =================

        private static string Number(float value) { return value.ToString("0.##", CultureInfo.InvariantCulture); }

        public void Show()
        {
            Console.WriteLine("== scene " + SceneManager.GetActiveScene().name + ", time " + Number(Time.time) + " s" + (RoR2.Run.instance ? "" : ", no run"));
            CharacterBody body = Body;
            if (body)
            {
                Vector3 at = body.transform.position;
                CharacterMotor motor = body.GetComponent<CharacterMotor>();
                Console.WriteLine("survivor " + body.name + " at (" + Number(at.x) + ", " + Number(at.y) + ", " + Number(at.z) + ")"
                    + (motor.isGrounded ? " grounded" : " in the air") + ", health " + Number(body.healthComponent.health));
                // Lists every GenericSkill in component order, including ones outside the locator.
                GenericSkill[] skills = body.GetComponents<GenericSkill>();
                for (int i = 0; i < skills.Length; i++)
                {
                    GenericSkill skill = skills[i];
                    SkillSlot slot = body.skillLocator.FindSkillSlot(skill);
                    // Asks the plug-in for the skill pending for this slot, printed only when it
                    // returns a def.
                    SkillDef pending = (SkillDef)pendingFor.Invoke(null, new object[] { skill });
                    Console.WriteLine("  " + (slot == SkillSlot.None ? "row " + skill.skillName : slot.ToString().ToLowerInvariant()) + ": "
                        + Language.GetString(skill.skillNameToken) + ", stock " + skill.stock + "/" + skill.maxStock
                        + ", recharge " + Number(skill.rechargeStopwatch) + "/" + Number(skill.finalRechargeInterval) + " s"
                        + (pending ? ", pending " + Language.GetString(pending.skillNameToken) : ""));
                }
                Transform model = body.modelLocator.modelTransform;
                ModelSkinController skinController = model.GetComponent<ModelSkinController>();
                int worn = skinController.currentSkinIndex;
                // An index of -1 prints "?" instead of reading the skins array.
                Console.WriteLine("  skin " + worn + " " + (worn >= 0 ? Language.GetString(skinController.skins[worn].nameToken) : "?"));
                List<string> buffs = new List<string>();
                foreach (KeyValuePair<BuffIndex, int> buff in body.activeBuffs)
                    buffs.Add(BuffCatalog.GetBuffDef(buff.Key).name + (buff.Value > 1 ? " x" + buff.Value : ""));
                // Buffs are sorted by ordinal name so the line does not depend on catalog order.
                buffs.Sort(StringComparer.Ordinal);
                Console.WriteLine("  buffs: " + (buffs.Count > 0 ? string.Join(", ", buffs) : "none"));
                Animator animator = model.GetComponent<Animator>();
                Console.WriteLine("  animator " + (animator.enabled ? "on" : "off") + ", speed " + Number(animator.speed)
                    + (animator.lastState != null ? ", played " + animator.lastState + " at " + Number(animator.lastNormalizedTime) : ""));
                int free = 0, all = 0;
                // Counts every rigidbody under the model, inactive ones included, and how many are
                // no longer kinematic.
                foreach (Rigidbody rigidbody in model.GetComponentsInChildren<Rigidbody>(true)) { all++; if (!rigidbody.isKinematic) free++; }
                Console.WriteLine("  ragdoll: " + (free == 0 ? "no" : free + " of " + all + " rigidbodies free"));
                List<string> bones = new List<string>();
                foreach (DynamicBone bone in model.GetComponentsInChildren<DynamicBone>(true)) bones.Add(bone.m_Root ? bone.m_Root.name : "?");
                Console.WriteLine("  floppy bones: " + (bones.Count > 0 ? string.Join(", ", bones) : "none"));
                List<string> particles = new List<string>();
                // Only top-level objects are checked, and only active ones whose ParticleSystem is
                // playing.
                foreach (GameObject root in Engine.Roots)
                    if (root && root.activeSelf && root.GetComponent<ParticleSystem>() && root.GetComponent<ParticleSystem>().isPlaying) particles.Add(root.name);
                if (particles.Count > 0) Console.WriteLine("  particles: " + string.Join(", ", particles));
            }
            else Console.WriteLine("no survivor");
            if (Hud && Hud.skillIcons.Length > 0)
            {
                Console.WriteLine("skill bar:");
                // The first icon's parent is the skill bar, so the whole bar tree is printed.
                ShowObject(Hud.skillIcons[0].transform.parent, 1);
            }
        }

        // the object's screen rectangle, sprite, text and tooltip title, then its active children
        private static void ShowObject(Transform transform, int depth)
        {
            StringBuilder line = new StringBuilder(new string(' ', depth * 2)).Append(transform.name);
            if (transform is RectTransform rect)
            {
                Vector3[] corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                // The bounds are the smallest and largest of the four world corners, so they stay
                // correct under rotation or flipping.
                Vector3 min = Vector3.Min(Vector3.Min(corners[0], corners[1]), Vector3.Min(corners[2], corners[3]));
                Vector3 max = Vector3.Max(Vector3.Max(corners[0], corners[1]), Vector3.Max(corners[2], corners[3]));
                line.Append(" [" + Number(min.x) + "," + Number(min.y) + " - " + Number(max.x) + "," + Number(max.y) + "]");
            }
            Graphic graphic = transform.GetComponent<Graphic>();
            if (graphic && graphic.enabled)
            {
                if (graphic is Image image && image.sprite) line.Append(" sprite " + image.sprite.name);
                if (graphic is TMP_Text text && !string.IsNullOrEmpty(text.text)) line.Append(" text \"" + text.text + "\"");
                // Alpha is printed only when it is visibly below 1.
                if (graphic.color.a < 0.995f) line.Append(" alpha " + Number(graphic.color.a));
            }
            TooltipProvider tooltip = transform.GetComponent<TooltipProvider>();
            if (tooltip && !string.IsNullOrEmpty(tooltip.titleToken)) line.Append(" tooltip \"" + Language.GetString(tooltip.titleToken) + "\"");
            // Only the x scale is checked, and only above 1.
            if (transform.localScale.x > 1.001f) line.Append(" scale " + Number(transform.localScale.x));
            Console.WriteLine(line.ToString());
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i).gameObject.activeSelf) ShowObject(transform.GetChild(i), depth + 1);
        }

        // keeps every printed line for the tests, and echoes it when asked
        private sealed class Recorder : TextWriter
        {
            private readonly TextWriter echo;
            private readonly StringBuilder line = new StringBuilder();

            public Recorder(TextWriter echo) { this.echo = echo; }

            public readonly List<string> Lines = new List<string>();

            public override Encoding Encoding { get { return Encoding.UTF8; } }

            public override void Write(char value)
            {
                // Carriage returns are dropped, so "\r\n" ends one line. Text written without a
                // final newline stays in the buffer and is not in Lines.
                if (value == '\r') return;
                if (value != '\n') { line.Append(value); return; }
                Lines.Add(line.ToString());
                echo?.WriteLine(line.ToString());
                line.Clear();
            }
        }
    }
}
