/*
 * Lets a local player swap skill variants, skins and Heresy-replaced skills on their body. Each
 * swap is gated by stage type (peaceful or proud, matched against the active scene name), by live
 * cooldowns and by a proud-stage timer for passives. Commit takes a skill choice; a change blocked
 * by cooldown waits in pending until Frame drains it through ProcessPending, and accepted variants
 * go into chosen, which ApplySaved replays on spawn together with the skin held in skinChosen.
 * Slots held by a Heresy item are tracked as HeresySlot entries that Tick moves between held, away
 * and cleansed states, while Frame re-asserts their override, charges and interval. Game members
 * are reached through reflection helpers that log and fall back instead of throwing, and ResetRun
 * and EnsureBody clear the per-run and per-body state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Navigation;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace RainCycler
{
    // Applies the chosen skills to local players.
    internal static class Swapper
    {
        /// <summary>
        /// DeclaredOnly makes each lookup see only the members introduced at that level, so the
        /// loops that walk BaseType by hand reach inherited private fields and properties that a
        /// flattened lookup would miss.
        /// </summary>
        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public |
            BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Set by NanoFlash to 1.4 s past the current game time, including when no hop or buff
        /// follows.
        /// </summary>
        public static float FlashUntil;

        // ================= Helpers =================

        private const BindingFlags Any =
            BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.Instance;

        /// <summary>
        /// The body the Heresy state belongs to; EnsureBody compares it by reference and clears the
        /// slot table when another body arrives.
        /// </summary>
        private static CharacterBody heresyBody;
        /// <summary>
        /// Override priority enum value resolved once by Priority and reused; ResetRun does not
        /// clear it.
        /// </summary>
        private static object priority;
        /// <summary>
        /// Counts the WakeTarget stacks added through AddWake, so RemoveWake never takes off more
        /// than were added here.
        /// </summary>
        private static int wakeStacks;
        /// <summary>
        /// Keeps the full buff-name dump in FindBuff to at most one per process.
        /// </summary>
        private static bool allBuffsLogged;
        // Cached resolution of CharacterBody.HasBuff(BuffIndex) — found once by parameter type so
        // later checks don't scan every method of the class again.
        private static MethodInfo hasBuffMethod;

        // Source object for the skill overrides this class sets.
        private static readonly object Owner = new object();

        /// <summary>
        /// Walks from the runtime type up to object, testing a field and then a readable property
        /// at each level, and converts the first match with Convert.ChangeType. A missing member
        /// gives the fallback silently; a failed read or conversion is logged and also gives the
        /// fallback. For example, Get(s, "stock", -1) returns -1 when no such member exists, which
        /// OnCooldown uses to skip the charge check.
        /// </summary>
        private static T Get<T>(object o, string name, T fallback)
        {
            try
            {
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(name, Declared);
                    if (f != null) return (T)Convert.ChangeType(f.GetValue(o), typeof(T));
                    PropertyInfo p = t.GetProperty(name, Declared);
                    if (p != null && p.CanRead) return (T)Convert.ChangeType(p.GetValue(o, null), typeof(T));
                }
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Could not read '" + name + "': " + ex.Message); }
            return fallback;
        }

        /// <summary>
        /// Nullable targets are unwrapped first, so an int can be written into an int? member.
        /// Values that are null or already of the target type pass unchanged, an enum target
        /// accepts its underlying number through Enum.ToObject, and anything else goes through
        /// Convert.ChangeType, whose failure Set catches.
        /// </summary>
        private static object Coerce(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || t.IsInstanceOfType(value)) return value;
            if (t.IsEnum) return Enum.ToObject(t, value);
            return Convert.ChangeType(value, t);
        }

        /// <summary>
        /// Same walk as Get. A property without a setter does not end the search, which continues
        /// into base types. Returns true on the first successful write and false when nothing
        /// writable was found or the write threw.
        /// </summary>
        private static bool Set(object o, string name, object value)
        {
            try
            {
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(name, Declared);
                    if (f != null) { f.SetValue(o, Coerce(value, f.FieldType)); return true; }
                    PropertyInfo p = t.GetProperty(name, Declared);
                    if (p != null && p.CanWrite) { p.SetValue(o, Coerce(value, p.PropertyType), null); return true; }
                }
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Could not write '" + name + "': " + ex.Message); }
            return false;
        }

        // RoR2 ships a couple of methods twice (two overloads, one taking an extra
        // bool), which makes a plain name lookup throw "ambiguous match". Pick the
        // overload whose parameters match the arguments we pass.
        private static MethodInfo FindMethod(Type type, string name, int argCount, object[] args)
        {
            // Derived types are searched before base types and the first overload whose parameter
            // count matches and whose parameter types accept each non-null argument wins. Null
            // arguments, or a null args array as Priority passes, match any parameter type. For
            // example, Call(cm, "ForceUnground", 0.1f) only matches a one-parameter overload that
            // accepts a float.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != argCount) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        if (args == null || args[i] == null) continue;
                        if (!ps[i].ParameterType.IsInstanceOfType(args[i])) ok = false;
                    }
                    if (ok) return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false without logging when no overload fits, which lets callers such as
        /// NanoFlash try another signature. An exception thrown inside the invoked method is caught
        /// and logged here too, so the caller sees only false.
        /// </summary>
        private static bool Call(object o, string name, params object[] args)
        {
            try
            {
                MethodInfo m = FindMethod(o.GetType(), name, args.Length, args);
                if (m == null) return false;
                m.Invoke(o, args);
                return true;
            }
            catch (Exception ex)
            {
                RainCyclerPlugin.Log.LogWarning("Call '" + name + "' failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Thin wrappers for other classes; a missing or unreadable member reads as 0 and a failed
        /// write is ignored.
        /// </summary>
        internal static float GetFloatMember(object o, string name) { return Get(o, name, 0f); }
        internal static void SetFloatMember(object o, string name, float value) { Set(o, name, value); }
        /// <summary>
        /// Case-insensitive substring test of the active scene name against a comma-separated list,
        /// with blank entries skipped. An empty list or scene name gives false. For example, the
        /// list "bazaar, moon" matches a scene named "moon2" through the entry "moon".
        /// </summary>
        private static bool Matches(string list)
        {
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (String.IsNullOrEmpty(scene) || String.IsNullOrEmpty(list)) return false;
            scene = scene.ToLowerInvariant();
            foreach (string raw in list.Split(','))
            {
                string part = raw.Trim().ToLowerInvariant();
                if (part.Length > 0 && scene.Contains(part)) return true;
            }
            return false;
        }

        public static bool IsPeaceful()
        {
            return Matches(RainCyclerPlugin.PeacefulStages.Value);
        }

        /// <summary>
        /// Peaceful takes precedence, so a scene that matches both lists counts only as peaceful.
        /// </summary>
        public static bool IsProud()
        {
            return !IsPeaceful() && Matches(RainCyclerPlugin.ProudStages.Value);
        }
        public static bool PassivesOpen() { return IsPeaceful() || IsProud(); }
        /// <summary>
        /// Starts far in the past so the first proud-stage change is not timed. It uses unscaled
        /// time, so pausing or slow motion does not stretch the lock, and ResetRun restores this
        /// value.
        /// </summary>
        private static float lastPassiveChange = -100000f;

        /// <summary>
        /// Outside proud stages this is always 0. For example, with ProudPassiveSeconds at 60, a
        /// change at unscaled time 100 and a current time of 130, it returns 30.
        /// </summary>
        public static float PassiveLockRemaining()
        {
            if (!IsProud()) return 0f;
            return Mathf.Max(0f, lastPassiveChange + RainCyclerPlugin.ProudPassiveSeconds.Value
                - Time.unscaledTime);
        }

        // ================= Menu =================

        private static readonly Dictionary<long, int> chosen = new Dictionary<long, int>();
        /// <summary>
        /// Checks the user's "Info" input action and ignores any error from it, then falls back to
        /// the Tab key for every user, so Tab counts as held even when the input mapping says
        /// otherwise.
        /// </summary>
        public static bool ScoreboardHeld(RoR2.LocalUser user)
        {
            try { if (user != null && user.inputPlayer != null && user.inputPlayer.GetButton("Info")) return true; }
            catch (Exception) { }
            return Input.GetKey(KeyCode.Tab);
        }

        /// <summary>
        /// A variant with no unlockable is always available; a locked variant needs a profile that
        /// has it, so a null profile treats it as locked.
        /// </summary>
        public static bool IsUnlocked(LocalUser user, SkillFamily.Variant v)
        {
            return v.unlockableDef == null || (user.userProfile != null && user.userProfile.HasUnlockable(v.unlockableDef));
        }

        /// <summary>
        /// Packs the body index above bit 8 and the component slot index into the low 8 bits; the
        /// chosen and kept tables use this key. For example, body index 5 and slot 2 give (5
        /// &lt;&lt; 8) | 2 = 1282.
        /// </summary>
        private static long Key(CharacterBody body, int slot) { return ((long)body.bodyIndex << 8) | (uint)slot; }

        /// <summary>
        /// Adds a local chat line wrapped in a color tag, and only when the ChatMessage setting is
        /// on.
        /// </summary>
        public static void Say(string text, string color = "#ffd24d")
        {
            if (!RainCyclerPlugin.ChatMessage.Value) return;
            RoR2.Chat.AddMessage("<color=" + color + ">" + text + "</color>");
        }

        /// <summary>
        /// Returns "?" for a missing def; otherwise the localized name of its token.
        /// </summary>
        private static string NameOf(SkillDef def)
        {
            if (!def) return "?";
            return RoR2.Language.GetString(def.skillNameToken);
        }

        // ================= Cooldown locking =================
        // Skill changes are blocked while the slot is cooling down (peaceful stages bypass the
        // lock). A change made on cooldown is queued and applied once the skill is ready.

        private static readonly Dictionary<GenericSkill, float> lockUntil = new Dictionary<GenericSkill, float>();
        /// <summary>
        /// Holds at most one queued def per slot, so a later request on cooldown replaces an
        /// earlier one.
        /// </summary>
        private static readonly Dictionary<GenericSkill, SkillDef> pending = new Dictionary<GenericSkill, SkillDef>();
        /// <summary>
        /// Reports the larger of the explicit lock in lockUntil and the recharge time still missing
        /// when stock is below its maximum. For example, with an interval of 8, a stopwatch at 3
        /// and 1 of 2 charges, the result is 5 s. Anything at or under 0.01 s counts as ready.
        /// </summary>
        public static bool OnCooldown(GenericSkill s, out float remaining)
        {
            remaining = 0f;
            float until;
            if (lockUntil.TryGetValue(s, out until) && Time.time < until)
                remaining = until - Time.time;
            // A missing charge also counts: the time left is what the recharge still needs.
            int stock = Get(s, "stock", -1);
            int max = Get(s, "maxStock", -1);
            float interval = Get(s, "finalRechargeInterval", 0f);
            if (stock >= 0 && max >= 0 && stock < max && interval > 0.01f)
            {
                // The recharge stopwatch holds the time already accumulated toward the next
                // charge.
                float sinceCharge = Get(s, "rechargeStopwatch", 0f);
                remaining = Mathf.Max(remaining, interval - sinceCharge);
            }
            return remaining > 0.01f;
        }

        // Passives are locked outside peaceful and proud stages and while the proud timer runs;
        // they are never blocked by the live cooldown above.
        public static bool IsLocked(GenericSkill s, bool passiveRow)
        {
            if (IsPeaceful()) return false;
            // A passive is locked everywhere except proud stages, and on proud stages until
            // PassiveLockRemaining reaches zero.
            if (passiveRow) return !IsProud() || PassiveLockRemaining() > 0f;
            float remaining;
            return OnCooldown(s, out remaining);
        }

        // Refresh what the game computed from the NEW skill and empty its charges; skills with a
        // recharge under 0.5 s get a one second lock instead.
        private static void ApplyPostSwapCooldown(GenericSkill s, SkillDef def)
        {
            // RecalculateValues runs first so finalRechargeInterval reflects the new skill, and
            // baseRechargeInterval is used only when that member cannot be read. For example, an
            // interval of 6 empties the stock and resets the stopwatch, giving a full 6 s wait; an
            // interval of 0.3 writes a lock one second ahead that OnCooldown reports instead.
            Call(s, "RecalculateValues");
            float interval = Get(s, "finalRechargeInterval", def ? def.baseRechargeInterval : 0f);
            if (interval >= 0.5f) { Set(s, "stock", 0); Set(s, "rechargeStopwatch", 0f); return; }
            lockUntil[s] = Time.time + 1f;
        }

        /// <summary>
        /// Returns the slot's Heresy skill first (not for the passive row), then the unlocked
        /// variants in family order, without duplicates. The list is empty when the skill or its
        /// family is missing.
        /// </summary>
        public static List<SkillDef> GetOptions(LocalUser user, CharacterBody body, GenericSkill skill, bool passiveRow)
        {
            List<SkillDef> list = new List<SkillDef>();
            if (!skill || !skill.skillFamily) return list;
            // A slot held by a Heresy skill offers that skill first.
            if (!passiveRow)
            {
                SkillDef heresyNative = HeresyDef(body, skill);
                if (heresyNative) list.Add(heresyNative);
            }
            foreach (SkillFamily.Variant v in skill.skillFamily.variants)
            {
                if (v.skillDef && IsUnlocked(user, v) && !list.Contains(v.skillDef)) list.Add(v.skillDef);
            }
            return list;
        }

        /// <summary>
        /// Gives null for a destroyed or null skill as well as for a slot with nothing queued.
        /// </summary>
        public static SkillDef PendingFor(GenericSkill skill)
        {
            SkillDef p;
            return skill && pending.TryGetValue(skill, out p) ? p : null;
        }

        /// <summary>
        /// The first pass only collects the entries that are ready to resolve: a destroyed slot, a
        /// slot on another body, a slot that already holds the queued def, a peaceful stage or an
        /// ended cooldown. The second pass removes them and commits only those still valid, with
        /// queued set so Commit neither queues again nor applies a post-swap cooldown. Collecting
        /// first is needed because Commit also removes entries from pending. Entries dropped for
        /// another body or a missing user are discarded without being applied.
        /// </summary>
        private static void ProcessPending(CharacterBody body)
        {
            List<GenericSkill> drop = null;
            foreach (KeyValuePair<GenericSkill, SkillDef> kv in pending)
            {
                GenericSkill s = kv.Key;
                if (!s || s.gameObject != body.gameObject || s.skillDef == kv.Value || IsPeaceful() || !OnCooldown(s, out _))
                {
                    if (drop == null) drop = new List<GenericSkill>();
                    drop.Add(s);
                }
            }
            if (drop == null) return;
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            foreach (GenericSkill s in drop)
            {
                SkillDef def;
                if (!pending.TryGetValue(s, out def)) continue;
                pending.Remove(s);
                if (s && user != null && s.gameObject == body.gameObject && s.skillDef != def)
                    Commit(user, body, s, def, false, true);
            }
        }

        /// <summary>
        /// The checks run in order. Choosing the current def only cancels a queued request.
        /// Passives outside peaceful stages need a proud stage and an expired timer. A normal slot
        /// on cooldown is queued instead of changed. After the effects play, Heresy slots branch
        /// off to CommitHeresy; other slots get the new base skill, a recorded variant index and,
        /// unless the stage is peaceful or the call came from the queue, an emptied recharge.
        /// </summary>
        public static void Commit(LocalUser user, CharacterBody body, GenericSkill skill, SkillDef def, bool passiveRow,
            bool queued = false)
        {
            if (!skill || !def) return;
            if (def == skill.skillDef) { pending.Remove(skill); return; }
            bool peaceful = IsPeaceful();
            if (passiveRow && !peaceful)
            {
                if (!IsProud()) { Say("Passives can only be changed in peaceful stages."); return; }
                float passiveRemaining = PassiveLockRemaining();
                if (passiveRemaining > 0f)
                {
                    Say("Passives can be changed again in " + Mathf.CeilToInt(passiveRemaining) + " s."); return;
                }
                // The proud timer starts here, before the swap itself is applied.
                lastPassiveChange = Time.unscaledTime;
            }
            float remaining;
            // Queued commits skip this check because ProcessPending calls them only once the
            // cooldown has ended.
            if (!passiveRow && !peaceful && !queued && OnCooldown(skill, out remaining))
            {
                pending[skill] = def;
                Say("That skill is on cooldown (" + remaining.ToString("0.0") + " s).");
                return;
            }
            pending.Remove(skill);
            if (passiveRow) Fx.Crit(body.gameObject);
            else Fx.Engi(body.gameObject);
            if (passiveRow) Ragdoll.FakeDeath(body, 1.5f);
            else NanoFlash(body, false);
            // Heresy slots return here before the chosen table is updated, so ApplySaved does not
            // replay them on spawn.
            if (!passiveRow && HeresyDef(body, skill)) { CommitHeresy(body, skill, def, peaceful); return; }
            skill.SetBaseSkill(def);
            // Remember the chosen variant per character and slot so it is applied again on spawn.
            int slot = Array.IndexOf(body.GetComponents<GenericSkill>(), skill);
            // The slot number is the skill's index among the body's GenericSkill components, the
            // same order ApplySaved iterates. For example, picking variant 1 on the third
            // component stores chosen[Key(body, 2)] = 1. A def that is not in the family leaves
            // chosen unchanged.
            if (slot >= 0 && skill.skillFamily != null)
            {
                SkillFamily.Variant[] variants = skill.skillFamily.variants;
                for (int i = 0; i < variants.Length; i++)
                    if (variants[i].skillDef == def) { chosen[Key(body, slot)] = i; break; }
            }
            // Peaceful and queued commits leave the charges as they are.
            if (!peaceful && !queued) ApplyPostSwapCooldown(skill, def);
            Say(NameOf(def), passiveRow ? "#c0286e" : "#ffd24d");
        }

        /// <summary>
        /// Replays the recorded variant for each component index when the index is still in the
        /// family's range and the variant is still unlocked for this user; other slots are left
        /// alone. The skin is then applied the same way.
        /// </summary>
        public static void ApplySaved(LocalUser user, CharacterBody body)
        {
            GenericSkill[] all = body.GetComponents<GenericSkill>();
            for (int i = 0; i < all.Length; i++)
            {
                int idx;
                if (!chosen.TryGetValue(Key(body, i), out idx) || !all[i].skillFamily) continue;
                SkillFamily.Variant[] variants = all[i].skillFamily.variants;
                if (idx < 0 || idx >= variants.Length) continue;
                SkillFamily.Variant v = variants[idx];
                if (v.skillDef && IsUnlocked(user, v)) all[i].SetBaseSkill(v.skillDef);
            }
            ApplySavedSkin(user, body);
        }

        // An optional tiny hop plus a short NanoBug buff to mark the change.
        public static void NanoFlash(CharacterBody body, bool hop, bool buff = true)
        {
            // Any failure here is logged and swallowed, so the swap that called it still goes on.
            try
            {
                if (!body) return;
                FlashUntil = Time.time + 1.4f;
                Component motor = body.GetComponent("CharacterMotor");
                // The hop needs the hop flag, a motor, authority over the body and a grounded
                // motor; horizontal velocity is kept and vertical speed is raised to at least 3.
                if (hop && motor != null && body.hasEffectiveAuthority && Get(motor, "isGrounded", false))
                {
                    Vector3 v = Get(motor, "velocity", Vector3.zero);
                    v.y = Mathf.Max(v.y, 3f);
                    Set(motor, "velocity", v);
                    // The inner motor is read through a property named "Motor" on the component's
                    // runtime type; null when it is absent.
                    object cm = motor.GetType().GetProperty("Motor", Any)
                        ?.GetValue(motor, null);
                    // The one-float overload is tried first and the parameterless one only when
                    // that overload is not found.
                    if (cm != null && !Call(cm, "ForceUnground", 0.1f)) Call(cm, "ForceUnground");
                }
                // Buffs are only given where a server is active.
                if (!buff || !NetworkServer.active) return;
                object nano = FindBuff("NanoBug");
                if (nano == null) return;
                // A timed buff is preferred; when that call fails, one plain stack is added and a
                // coroutine on the plugin removes it 1.2 s later.
                if (!Call(body, "AddTimedBuff", nano, 1.2f)
                    && Call(body, "AddBuff", nano))
                    RainCyclerPlugin.Instance.StartCoroutine(RemoveLater(body, nano, 1.2f));
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("NanoBug failed: " + ex.Message); }
        }

        /// <summary>
        /// WaitForSeconds uses scaled game time. The stack is not removed if the body is gone by
        /// then.
        /// </summary>
        private static IEnumerator RemoveLater(CharacterBody body, object idx, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (body) Call(body, "RemoveBuff", idx);
        }

        // ================= Skins (peaceful stages only) =================

        // Skill changes work through GenericSkill.SetBaseSkill while skins need the model controller,
        // so they are tracked separately: one worn skin per character, applied on every spawn.
        private static readonly Dictionary<int, int> skinChosen = new Dictionary<int, int>();

        /// <summary>
        /// Reads the controller from the model transform; null when the body, its model locator or
        /// the model is missing.
        /// </summary>
        public static ModelSkinController SkinController(CharacterBody body)
        {
            if (!body || !body.modelLocator) return null;
            Transform model = body.modelLocator.modelTransform;
            return model ? model.GetComponent<ModelSkinController>() : null;
        }

        /// <summary>
        /// The recorded choice, keyed by body index only, wins; otherwise the controller's
        /// currentSkinIndex is used, then the body's skinIndex, then 0.
        /// </summary>
        public static int CurrentSkin(CharacterBody body, ModelSkinController controller)
        {
            int chosen;
            if (skinChosen.TryGetValue((int)body.bodyIndex, out chosen)) return chosen;
            int idx = Get(controller, "currentSkinIndex", -1);
            if (idx < 0) idx = Get(body, "skinIndex", 0);
            return idx;
        }

        /// <summary>
        /// Returns indices into controller.skins. Null entries are skipped, and skins with an
        /// unlockable need a profile that has it. For example, skins [default, locked and not
        /// owned, null] give [0].
        /// </summary>
        public static List<int> UnlockedSkins(LocalUser user, ModelSkinController controller)
        {
            List<int> list = new List<int>();
            SkinDef[] skins = controller ? controller.skins : null;
            if (skins == null) return list;
            for (int i = 0; i < skins.Length; i++)
            {
                SkinDef s = skins[i];
                if (!s) continue;
                if (s.unlockableDef != null && (user.userProfile == null || !user.userProfile.HasUnlockable(s.unlockableDef))) continue;
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// The index is recorded only after the range checks pass. A failed apply inside
        /// ApplySkinSafe is logged but still leaves the choice recorded and the effects played.
        /// </summary>
        public static void CommitSkin(CharacterBody body, int index)
        {
            if (!IsPeaceful()) { Say("Skins can only be changed in peaceful stages."); return; }
            ModelSkinController controller = SkinController(body);
            if (!controller || controller.skins == null || index < 0 || index >= controller.skins.Length) return;
            ApplySkinSafe(controller, index);
            skinChosen[(int)body.bodyIndex] = index;
            Say(RoR2.Language.GetString(controller.skins[index].nameToken), "#3ee8c8");
            Fx.Disc(body.gameObject);
            NanoFlash(body, true);
            Fx.Burst(body);
            Fx.JumpAnimation(body);
        }

        // Applies the skin through ModelSkinController.ApplySkinAsync, run as a coroutine.
        private static void ApplySkinSafe(ModelSkinController controller, int index)
        {
            try
            {
                // The lookup is by name alone; a missing or ambiguous method ends the attempt, and
                // the ambiguous case is logged through the catch below.
                MethodInfo async = typeof(ModelSkinController).GetMethod("ApplySkinAsync", Any);
                if (async == null)
                {
                    RainCyclerPlugin.Log.LogWarning("ApplySkinAsync not found; skin not changed.");
                    return;
                }
                ParameterInfo[] ps = async.GetParameters();
                // The skin index fills the first parameter; every other parameter gets its
                // declared default, an enum parameter without a default gets the value 0, and any
                // other parameter without one gets null.
                object[] args = new object[ps.Length];
                args[0] = index;
                for (int i = 1; i < ps.Length; i++)
                {
                    ParameterInfo p = ps[i];
                    object d = p.HasDefaultValue ? p.DefaultValue : null;
                    if (p.ParameterType.IsEnum) d = Enum.ToObject(p.ParameterType, d ?? 0);
                    args[i] = d;
                }
                // The method returns an iterator that does nothing until it is started as a
                // coroutine on the plugin.
                IEnumerator routine = async.Invoke(controller, args) as IEnumerator;
                if (routine != null) RainCyclerPlugin.Instance.StartCoroutine(routine);
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Skin change failed: " + ex.Message); }
        }

        /// <summary>
        /// Reapplies the character's recorded skin only while it is still unlocked for this user.
        /// </summary>
        private static void ApplySavedSkin(LocalUser user, CharacterBody body)
        {
            int saved;
            if (!skinChosen.TryGetValue((int)body.bodyIndex, out saved)) return;
            ModelSkinController controller = SkinController(body);
            if (!controller) return;
            if (!UnlockedSkins(user, controller).Contains(saved)) return;
            ApplySkinSafe(controller, saved);
        }

        /// <summary>
        /// Clears the per-run state. The chosen and skinChosen tables, the buff caches, lastUse and
        /// the cached priority all persist across runs.
        /// </summary>
        public static void ResetRun()
        {
            kept.Clear();
            heresySlots.Clear();
            lockUntil.Clear();
            pending.Clear();
            lastPassiveChange = -100000f;
            heresyBody = null;
            wakeStacks = 0;
            ItemCountFix.Clear();
        }

        /// <summary>
        /// Cast to object so the comparison is by reference and ignores Unity's destroyed-object
        /// equality. A new body clears the slot table, the wake count and ItemCountFix, while kept
        /// and lockUntil survive so Tick can restore slots on the new body.
        /// </summary>
        private static void EnsureBody(CharacterBody body)
        {
            if ((object)heresyBody == (object)body) return;
            heresySlots.Clear();
            wakeStacks = 0;
            heresyBody = body;
            ItemCountFix.Clear();
        }

        // ================= Heresy skill slots =================
        // A slot whose skill was replaced by a Heresy item can be swapped to any of the
        // slot's own skill family variants. While such a choice is active the Heresy
        // overrides are stripped and our own override holds the chosen skill.

        private static bool IsHeretic(CharacterBody body)
        {
            // Heretic bodies are left out of all Heresy slot handling.
            BodyIndex idx = BodyCatalog.FindBodyIndex("HereticBody");
            return idx != BodyIndex.None && body.bodyIndex == idx;
        }

        /// <summary>
        /// Maps the four main slots to their Heresy item names; any other slot yields null and is
        /// ignored by Tick.
        /// </summary>
        private static string HeresyItemName(CharacterBody body, GenericSkill skill)
        {
            if (!body.skillLocator) return null;
            SkillSlot slot = body.skillLocator.FindSkillSlot(skill);
            if (slot == SkillSlot.Primary) return "LunarPrimaryReplacement";
            if (slot == SkillSlot.Secondary) return "LunarSecondaryReplacement";
            if (slot == SkillSlot.Utility) return "LunarUtilityReplacement";
            if (slot == SkillSlot.Special) return "LunarSpecialReplacement";
            return null;
        }

        /// <summary>
        /// An unknown item name or a missing inventory counts as 0. Bypass is reset in the finally
        /// block even when the read throws.
        /// </summary>
        private static int ItemCount(CharacterBody body, string itemName)
        {
            if (itemName == null || !body || !body.inventory) return 0;
            ItemIndex idx = ItemCatalog.FindItemIndex(itemName);
            if (idx == ItemIndex.None) return 0;
            // Read the real count, without the adjustment ItemCountFix applies.
            ItemCountFix.Bypass = true;
            try { return body.inventory.GetItemCount(idx); }
            finally { ItemCountFix.Bypass = false; }
        }

        // The slot's Heresy skill, or null when the slot is not held by one.
        internal static SkillDef HeresyDef(CharacterBody body, GenericSkill skill)
        {
            // A tracked slot answers from its record, even after the item is gone. Otherwise the
            // slot counts as Heresy-held only while the matching item is owned and the current
            // skill differs from the base skill; that current skill is then returned.
            if (!body || !skill || IsHeretic(body)) return null;
            EnsureBody(body);
            HeresySlot h;
            if (heresySlots.TryGetValue(skill, out h)) return h.HeresyDef;
            string item = HeresyItemName(body, skill);
            if (item == null || ItemCount(body, item) <= 0) return null;
            SkillDef def = skill.skillDef;
            return def != null && def != skill.baseSkill ? def : null;
        }

        // Returns the tracked state of a slot, creating it on first use.
        private static HeresySlot GetSlot(CharacterBody body, GenericSkill skill, SkillDef heresyDef)
        {
            // The charge count and interval are captured once, when the slot is first tracked,
            // with defaults of 1 and 0 when they cannot be read.
            EnsureBody(body);
            HeresySlot h;
            if (heresySlots.TryGetValue(skill, out h)) return h;
            h = new HeresySlot { Skill = skill, Item = HeresyItemName(body, skill), HeresyDef = heresyDef,
                MaxStock = Get(skill, "maxStock", 1), Interval = Get(skill, "finalRechargeInterval", 0f) };
            heresySlots[skill] = h;
            return h;
        }

        /// <summary>
        /// Resolves the enum type of the third parameter of the three-parameter SetSkillOverride
        /// and picks the first of the preferred names that it defines. A success is cached; when
        /// nothing is found, null is returned and later calls try again.
        /// </summary>
        private static object Priority(GenericSkill skill)
        {
            if (priority != null) return priority;
            try
            {
                MethodInfo m = FindMethod(typeof(GenericSkill), "SetSkillOverride", 3, null);
                if (m == null) return null;
                Type enumType = m.GetParameters()[2].ParameterType;
                string[] preferred = { "Upgrade", "Contextual", "Replacement" };
                foreach (string name in preferred)
                    if (Enum.IsDefined(enumType, name)) { priority = Enum.Parse(enumType, name); break; }
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Priority lookup failed: " + ex.Message); }
            return priority;
        }

        /// <summary>
        /// The previous override from Owner is removed before the new one is set, so at most one of
        /// ours is active per slot. OwnerDef records the new def only when the call succeeded, and
        /// a null def just clears it. Without a known priority nothing changes.
        /// </summary>
        private static void SetOwner(HeresySlot h, SkillDef def)
        {
            if (!h.Skill) return;
            object p = Priority(h.Skill);
            if (p == null) return;
            if (h.OwnerDef) Call(h.Skill, "UnsetSkillOverride", Owner, h.OwnerDef, p);
            h.OwnerDef = null;
            if (def && Call(h.Skill, "SetSkillOverride", Owner, def, p)) h.OwnerDef = def;
        }

        // Removes the Heresy skill overrides set by other sources, keeping ours.
        private static void StripNative(HeresySlot h)
        {
            try
            {
                // Uses the first field on GenericSkill whose name contains "override" and whose
                // type is enumerable.
                FieldInfo listField = null;
                foreach (FieldInfo f in typeof(GenericSkill).GetFields(Any))
                {
                    string n = f.Name.ToLowerInvariant();
                    if (n.Contains("override") && typeof(IEnumerable).IsAssignableFrom(f.FieldType))
                    { listField = f; break; }
                }
                if (listField == null)
                {
                    RainCyclerPlugin.Log.LogWarning("No override list found on GenericSkill.");
                    return;
                }
                // Collect first so the list isn't modified while enumerating.
                IEnumerable en = listField.GetValue(h.Skill) as IEnumerable;
                if (en == null) return;
                List<object> items = new List<object>();
                foreach (object o in en) items.Add(o);
                foreach (object o in items)
                {
                    // Entries are read by field name; those without a source or priority, or for a
                    // def other than the slot's Heresy skill, are skipped, and the ones whose
                    // source is Owner stay in place.
                    Type t = o.GetType();
                    object src = t.GetField("source", Any)?.GetValue(o);
                    SkillDef def = t.GetField("skillDef", Any)?.GetValue(o) as SkillDef;
                    object prio = t.GetField("priority", Any)?.GetValue(o);
                    if (src == null || prio == null || def != h.HeresyDef) continue;
                    if (src != Owner) Call(h.Skill, "UnsetSkillOverride", src, def, prio);
                }
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Strip failed: " + ex.Message); }
        }

        /// <summary>
        /// Choosing the Heresy skill ends the away state, removes the away debuffs and points our
        /// override back at it. Choosing any other variant records it as AwayDef, sets it as the
        /// base skill and holds it with our override; Frame keeps re-asserting that choice later.
        /// </summary>
        private static void CommitHeresy(CharacterBody body, GenericSkill skill, SkillDef def, bool peaceful)
        {
            HeresySlot h = GetSlot(body, skill, HeresyDef(body, skill));
            RainCyclerPlugin.Log.LogInfo("Heresy slot " + NameOf(h.HeresyDef) + " -> " + NameOf(def)
                + " (cleansed=" + h.Cleansed + ", away=" + (h.AwayDef != null) + ")");
            if (def == h.HeresyDef)
            {
                h.AwayDef = null;
                ClearAwayDebuffs(body, h);
                SetOwner(h, h.HeresyDef);
                RefreshFix(body);
                if (!peaceful) ApplyPostSwapCooldown(skill, def);
                return;
            }
            h.AwayDef = def;
            // While the item is still owned, the native overrides are removed and each away debuff
            // is added at most once per slot, tracked by its flag.
            if (!h.Cleansed)
            {
                StripNative(h);
                if (!h.WakeOn) h.WakeOn = AddWake(body);
                if (!h.TransferOn) h.TransferOn = AddNamed(body, "TransferDebuffOnHit");
            }
            skill.SetBaseSkill(def);
            SetOwner(h, def);
            RefreshFix(body);
            // Only a warning; Frame retries the override later.
            if (skill.skillDef != def)
                RainCyclerPlugin.Log.LogWarning("Heresy slot: the skill is still " + NameOf(skill.skillDef)
                    + " after switching to " + NameOf(def) + ".");
            if (!peaceful) ApplyPostSwapCooldown(skill, def);
        }

        // ================= Debuffs and effects =================

        internal static void PlayEffect(CharacterBody body, bool silent = false)
        {
            // Without silent, the effect is spawned through EffectManager and sent to clients when
            // the server is active. With silent, a local copy is created at the body's center,
            // scaled to its radius (at least 0.5) and destroyed after 3 s.
            try
            {
                GameObject fx = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/CritGlassesVoidExecuteEffect");
                if (!fx || !body) return;
                if (!silent)
                {
                    EffectData data = new EffectData { origin = body.corePosition, scale = body.radius };
                    RoR2.EffectManager.SpawnEffect(fx, data, NetworkServer.active);
                    return;
                }
                GameObject o = UnityEngine.Object.Instantiate(fx, body.corePosition,
                    Quaternion.identity);
                o.transform.localScale = Vector3.one * Mathf.Max(0.5f, body.radius);
                UnityEngine.Object.Destroy(o, 3f);
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Effect failed: " + ex.Message); }
        }

        /// <summary>
        /// Zero when the motor has no readable velocity member.
        /// </summary>
        internal static Vector3 ReadVelocity(Component motor)
        {
            return Get(motor, "velocity", Vector3.zero);
        }

        // ================= Slot state =================
        // After the Heresy item is gone, a single-charge slot recharges once at double
        // interval before returning to its normal pace.

        private sealed class HeresySlot
        {
            /// <summary>
            /// The tracked skill component; this class also keys heresySlots by it.
            /// </summary>
            public GenericSkill Skill;
            /// <summary>
            /// Heresy item name for the slot, from HeresyItemName; null for other slots, which
            /// RefreshFix skips.
            /// </summary>
            public string Item;
            public SkillDef HeresyDef;
            /// <summary>
            /// The variant picked away from the Heresy skill; null while the slot is on its Heresy
            /// skill.
            /// </summary>
            public SkillDef AwayDef;
            /// <summary>
            /// The def our own override currently holds, so SetOwner can remove exactly that
            /// override later.
            /// </summary>
            public SkillDef OwnerDef;
            /// <summary>
            /// Set once the item is gone while the slot is tracked; Tick clears it again when the
            /// item returns.
            /// </summary>
            public bool Cleansed;
            /// <summary>
            /// Charge count and interval that Frame enforces on a cleansed slot that is back on its
            /// Heresy skill.
            /// </summary>
            public int MaxStock;
            public float Interval;
            /// <summary>
            /// While set, Frame doubles the interval; it ends once 0.3 s have passed since
            /// DoubleStart and the stock is full again.
            /// </summary>
            public bool DoubleActive;
            public float DoubleStart;
            /// <summary>
            /// Earliest time of the next re-assert, throttling Frame to one try per 0.1 s per slot.
            /// </summary>
            public float NextFix;
            /// <summary>
            /// Whether this slot added the WakeTarget or TransferDebuffOnHit buff, so each is
            /// removed only once.
            /// </summary>
            public bool WakeOn;
            public bool TransferOn;
        }

        // A slot's Heresy skill and charges, remembered per character and slot for this run.
        private sealed class Kept
        {
            /// <summary>
            /// The Heresy skill together with the charge values last seen while it was active, used
            /// to rebuild the slot on a later body.
            /// </summary>
            public SkillDef Def;
            public int MaxStock;
            public float Interval;
        }

        /// <summary>
        /// Cleared whenever EnsureBody sees a different body.
        /// </summary>
        private static readonly Dictionary<GenericSkill, HeresySlot> heresySlots = new Dictionary<GenericSkill, HeresySlot>();
        /// <summary>
        /// Keyed by Key(body, component index), so it survives new bodies of the same character;
        /// ResetRun clears it.
        /// </summary>
        private static readonly Dictionary<long, Kept> kept = new Dictionary<long, Kept>();
        /// <summary>
        /// Both found and missing buff names are cached for the whole process.
        /// </summary>
        private static readonly Dictionary<string, object> buffCache = new Dictionary<string, object>();
        private static readonly HashSet<string> buffMissing = new HashSet<string>();
        /// <summary>
        /// Unscaled time of each slot's last recorded use.
        /// </summary>
        private static readonly Dictionary<GenericSkill, float> lastUse = new Dictionary<GenericSkill, float>();

        /// <summary>
        /// Records only skills on the current body of the first local user.
        /// </summary>
        public static void NoteUse(GenericSkill skill)
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user != null ? user.cachedBody : null;
            if (body && skill && skill.gameObject == body.gameObject) lastUse[skill] = Time.unscaledTime;
        }

        /// <summary>
        /// Gives 999 for a skill that is null, destroyed or never recorded.
        /// </summary>
        public static float SecondsSinceUse(GenericSkill skill)
        {
            float t;
            return skill && lastUse.TryGetValue(skill, out t) ? Time.unscaledTime - t : 999f;
        }

        internal static object BuffIndexOf(string name) { return FindBuff(name); }
        /// <summary>
        /// The overload is found by matching its single parameter type to the runtime type of the
        /// first index passed, which is BuffIndex for values from FindBuff, and later calls reuse
        /// it. Any error gives false.
        /// </summary>
        internal static bool HasBuff(CharacterBody body, object index)
        {
            if (!body || index == null) return false;
            try
            {
                // Locate once by the buff-index parameter type; the fast HasBuff(BuffIndex) overload.
                if (hasBuffMethod == null)
                {
                    foreach (MethodInfo m in typeof(CharacterBody).GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name == "HasBuff" && ps.Length == 1 && ps[0].ParameterType == index.GetType())
                        { hasBuffMethod = m; break; }
                    }
                }
                return hasBuffMethod != null && (bool)hasBuffMethod.Invoke(body, new object[] { index });
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Adds a stack every time, unlike GiveBuff, which adds only when the buff is absent, and
        /// TakeBuff, which removes one stack only when present.
        /// </summary>
        internal static void AddStack(CharacterBody body, object index)
        {
            if (body && index != null) Call(body, "AddBuff", index);
        }

        internal static void GiveBuff(CharacterBody body, object index)
        {
            if (body && index != null && !HasBuff(body, index)) Call(body, "AddBuff", index);
        }

        internal static void TakeBuff(CharacterBody body, object index)
        {
            if (body && index != null && HasBuff(body, index)) Call(body, "RemoveBuff", index);
        }

        internal static int CountItem(CharacterBody body, string itemName)
        {
            return body && body.inventory ? ItemCount(body, itemName) : 0;
        }

        internal static bool CallOn(object o, string name, params object[] args) { return Call(o, name, args); }
        internal static bool SetOn(object o, string name, object value) { return Set(o, name, value); }

        /// <summary>
        /// Hits and misses are both cached, so each name is scanned at most once unless the scan
        /// throws. A name matches the def name exactly or with "bd" in front, ignoring case; for
        /// example, "NanoBug" finds a def named "bdNanoBug". A miss logs loaded names that contain
        /// the first four letters of the request and, once per process, every buff name.
        /// </summary>
        private static object FindBuff(string name)
        {
            object cached;
            if (buffCache.TryGetValue(name, out cached)) return cached;
            if (buffMissing.Contains(name)) return null;
            try
            {
                // Match the buff def's name, with or without the "bd" prefix, case-insensitively.
                string want = name.ToLowerInvariant();
                for (int n = 0; n < BuffCatalog.buffCount; n++)
                {
                    BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)n);
                    if (!def || String.IsNullOrEmpty(def.name)) continue;
                    string got = def.name.ToLowerInvariant();
                    if (got != want && got != "bd" + want) continue;
                    buffCache[name] = def.buffIndex;
                    return def.buffIndex;
                }
                buffMissing.Add(name);
                // Log what is actually loaded so a wrong name is diagnosable.
                List<string> near = new List<string>();
                string stem = want.Substring(0, Math.Min(4, want.Length));
                for (int n = 0; n < BuffCatalog.buffCount; n++)
                {
                    BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)n);
                    if (def && def.name != null && def.name.ToLowerInvariant().Contains(stem)) near.Add(def.name);
                }
                // One dump of every loaded buff name: lets a wrong name be matched by eye.
                if (!allBuffsLogged)
                {
                    allBuffsLogged = true;
                    List<string> all = new List<string>();
                    for (int n = 0; n < BuffCatalog.buffCount; n++)
                    {
                        BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)n);
                        if (def) all.Add(def.name);
                    }
                    RainCyclerPlugin.Log.LogInfo("All buff names: " + String.Join(", ", all.ToArray()));
                }
                RainCyclerPlugin.Log.LogWarning("Buff '" + name + "' not found. Buffs starting like it: "
                    + String.Join(", ", near.ToArray()));
            }
            catch (Exception ex) { RainCyclerPlugin.Log.LogWarning("Buff lookup failed: " + ex.Message); }
            return null;
        }

        /// <summary>
        /// Server only; the result feeds the WakeOn and TransferOn flags, so a failed add is not
        /// later removed.
        /// </summary>
        private static bool AddNamed(CharacterBody body, string name)
        {
            if (!NetworkServer.active || !body) return false;
            object buff = FindBuff(name);
            return buff != null && Call(body, "AddBuff", buff);
        }

        private static void RemoveNamed(CharacterBody body, string name)
        {
            if (!NetworkServer.active || !body) return;
            object buff = FindBuff(name);
            if (buff != null) Call(body, "RemoveBuff", buff);
        }

        /// <summary>
        /// The stack is counted only after a successful add.
        /// </summary>
        private static bool AddWake(CharacterBody body)
        {
            if (!AddNamed(body, "WakeTarget")) return false;
            wakeStacks++;
            PlayEffect(body, true);
            Fx.Infestor(body.gameObject);
            return true;
        }

        /// <summary>
        /// Does nothing once the counted stacks are used up.
        /// </summary>
        private static void RemoveWake(CharacterBody body)
        {
            if (!NetworkServer.active || !body || wakeStacks <= 0) return;
            RemoveNamed(body, "WakeTarget");
            wakeStacks--;
            PlayEffect(body, false);
        }

        /// <summary>
        /// Each flag is cleared before its buff is removed, so a second call removes nothing more.
        /// </summary>
        private static void ClearAwayDebuffs(CharacterBody body, HeresySlot h)
        {
            if (h.WakeOn) { h.WakeOn = false; RemoveWake(body); }
            if (h.TransferOn) { h.TransferOn = false; RemoveNamed(body, "TransferDebuffOnHit"); }
        }
        // Points ItemCountFix at the body's inventory and lists the Heresy items of
        // cleansed slots that are back on their Heresy skill.
        private static void RefreshFix(CharacterBody body)
        {
            // Rebuilds the list from scratch, taking the item index of each cleansed slot that is
            // currently back on its Heresy skill.
            ItemCountFix.Target = body.inventory;
            ItemCountFix.Items.Clear();
            foreach (HeresySlot h in heresySlots.Values)
            {
                if (!h.Cleansed || h.AwayDef != null || h.Item == null) continue;
                ItemIndex idx = ItemCatalog.FindItemIndex(h.Item);
                if (idx != ItemIndex.None)
                    ItemCountFix.Items.Add((int)idx);
            }
        }

        /// <summary>
        /// A slot still on an away variant only loses its debuffs. A slot on its Heresy skill is
        /// held by our override again, with at least the def's base charge count. With several
        /// charges it is refilled at once. A single charge is emptied and starts a doubled recharge
        /// marked by a Wake stack; for example, Interval 5 means Frame enforces 10 s until the
        /// charge is back.
        /// </summary>
        private static void BecomeCleansed(CharacterBody body, HeresySlot h)
        {
            h.Cleansed = true;
            ClearAwayDebuffs(body, h);
            if (h.AwayDef != null) { RefreshFix(body); return; }
            SetOwner(h, h.HeresyDef);
            h.MaxStock = Math.Max(h.MaxStock, h.HeresyDef ? h.HeresyDef.baseMaxStock : 1);
            Set(h.Skill, "maxStock", h.MaxStock);
            RefreshFix(body);
            if (h.MaxStock > 1)
            {
                Set(h.Skill, "stock", h.MaxStock);
                return;
            }
            Set(h.Skill, "stock", 0);
            Set(h.Skill, "rechargeStopwatch", 0f);
            h.DoubleActive = true;
            h.DoubleStart = Time.time;
            AddWake(body);
        }

        /// <summary>
        /// Pending swaps are drained first, then every tracked slot is checked. An away slot whose
        /// skill is not the chosen variant gets our override again (after native overrides are
        /// removed while the item is still owned). A cleansed slot on its Heresy skill gets its
        /// override, charge count and interval restored whenever they drift.
        /// </summary>
        public static void Frame(CharacterBody body)
        {
            if (pending.Count > 0) ProcessPending(body);
            EnsureBody(body);
            if (heresySlots.Count == 0) return;
            foreach (HeresySlot h in heresySlots.Values)
            {
                if (!h.Skill) continue;
                if (h.AwayDef != null)
                {
                    // The setting method can lose to a native one set later in the same frame.
                    if (h.Skill.skillDef != h.AwayDef && Time.time >= h.NextFix)
                    {
                        h.NextFix = Time.time + 0.1f;
                        if (!h.Cleansed) StripNative(h);
                        SetOwner(h, h.AwayDef);
                    }
                    continue;
                }
                if (!h.Cleansed) continue;
                // A cleansed slot keeps its Heresy skill through our own override.
                if (h.Skill.skillDef != h.HeresyDef && Time.time >= h.NextFix)
                {
                    h.NextFix = Time.time + 0.1f;
                    SetOwner(h, h.HeresyDef);
                }
                // Keep the remembered charge count and recharge interval.
                if (Get(h.Skill, "maxStock", h.MaxStock) != h.MaxStock) Set(h.Skill, "maxStock", h.MaxStock);
                float want = h.DoubleActive ? h.Interval * 2f : h.Interval;
                if (Mathf.Abs(Get(h.Skill, "finalRechargeInterval", want) - want) > 0.001f)
                    Set(h.Skill, "finalRechargeInterval", want);
                // The doubled recharge ends, and its Wake stack is removed, only after 0.3 s have
                // passed and the stock has reached the remembered maximum.
                if (h.DoubleActive && Time.time >= h.DoubleStart + 0.3f
                    && Get(h.Skill, "stock", 0) >= h.MaxStock)
                {
                    h.DoubleActive = false;
                    RemoveWake(body);
                }
            }
        }

        public static void Tick(CharacterBody body)
        {
            EnsureBody(body);
            // A respawn throws the body away.
            List<GenericSkill> dropLocks = null;
            // The test uses Unity's destroyed-object check, so locks on components of a discarded
            // body are removed.
            foreach (GenericSkill g in lockUntil.Keys) if (!g) { if (dropLocks == null) dropLocks = new List<GenericSkill>(); dropLocks.Add(g); }
            if (dropLocks != null) foreach (GenericSkill g in dropLocks) lockUntil.Remove(g);
            // Lock pruning runs even for Heretic bodies, which skip all the slot handling below.
            if (IsHeretic(body) || !body.skillLocator) return;
            GenericSkill[] all = body.GetComponents<GenericSkill>();
            for (int i = 0; i < all.Length; i++)
            {
                GenericSkill s = all[i];
                string item = HeresyItemName(body, s);
                if (item == null) continue;
                // The Heresy item count is the single source of truth, no matter which
                // combination of items and artifact are driving it.
                int count = ItemCount(body, item);
                HeresySlot h;
                heresySlots.TryGetValue(s, out h);
                // While the item is owned, a cleansed slot reverts to held; a slot that is not on
                // an away variant is untracked entirely, with our override removed.
                if (count > 0)
                {
                    if (h != null && h.Cleansed)
                    {
                        if (h.DoubleActive) { h.DoubleActive = false; RemoveWake(body); }
                        h.Cleansed = false; // The Heresy skill is active again.
                        if (h.AwayDef == null)
                        {
                            SetOwner(h, null);
                            heresySlots.Remove(s);
                        }
                        RefreshFix(body);
                        continue;
                    }
                    // A slot that is not tracked yet starts being tracked once its skill differs
                    // from the base skill.
                    if (h == null && s.skillDef != null && s.skillDef != s.baseSkill) h = GetSlot(body, s, s.skillDef);
                    // While held on its Heresy skill, the live charge count and interval are
                    // refreshed and copied into kept for later bodies.
                    if (h != null && h.AwayDef == null && s.skillDef == h.HeresyDef)
                    {
                        h.MaxStock = Get(s, "maxStock", h.MaxStock);
                        h.Interval = Get(s, "finalRechargeInterval", h.Interval);
                        kept[Key(body, i)] = new Kept { Def = h.HeresyDef, MaxStock = h.MaxStock, Interval = h.Interval };
                    }
                    continue;
                }
                // Item gone on a tracked slot: it becomes cleansed once, and later ticks skip it
                // until the item returns.
                if (h != null)
                {
                    if (!h.Cleansed) BecomeCleansed(body, h);
                    continue;
                }
                // No Heresy item and no tracked slot: restore a remembered Heresy skill
                // as a cleansed slot.
                Kept k;
                // Neither item nor tracking: a kept entry rebuilds the slot as cleansed, with at
                // least the def's base charges, and holds the Heresy skill through our override.
                if (kept.TryGetValue(Key(body, i), out k) && k.Def)
                {
                    h = GetSlot(body, s, k.Def);
                    h.MaxStock = Math.Max(k.MaxStock, k.Def.baseMaxStock);
                    h.Interval = k.Interval;
                    h.Cleansed = true;
                    SetOwner(h, k.Def);
                    RefreshFix(body);
                }
            }
        }
    }
}
