/*
 * Attaches and removes DynamicBone components on character models, so a body goes limp only while
 * some condition holds. Tick runs at most ten times per second of unscaled time. Each run prunes
 * destroyed bodies through Forget, then walks every body and compares Wanted with whether `bones`
 * already has an entry, adding or removing to match. Wanted and HitUntil also update per-body
 * timing state on each call, so hit and void detection depend on Tick reaching them regularly.
 * Turning the setting off releases every attached component on the next Tick.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace RainCycler {
    internal static class Floppy {
        /// <summary>
        /// Buff names checked by Wanted in this order. Any one present makes the body wanted, and
        /// each is looked up through Swapper.BuffIndexOf on every check.
        /// </summary>
        private static readonly string[] buffs = {
            "TearGasBerserk", "Fracture", "Blight", "TeleportOnLowHealthActive",
            "KnockbackFinGuaranteedCritDebuff", "KnockUpHitEnemiesJuggleCount",
            "KnockUpHitEnemies", "Entangle", "LunarSecondaryRoot",
            "NanoBug", "NullifyStack", "TransferDebuffOnHit"
        };
        /// <summary>
        /// Void-elite tracking per body. voidUntil is the end of the floppy window, hadVoid is the
        /// last sampled EliteVoid state, and firstSeen is the Time.time at which Wanted first
        /// reached its void check for the body.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> voidUntil = new Dictionary<CharacterBody, float>();
        private static readonly Dictionary<CharacterBody, bool> hadVoid = new Dictionary<CharacterBody, bool>();
        private static readonly Dictionary<CharacterBody, float> firstSeen = new Dictionary<CharacterBody, float>();

        /// <summary>
        /// A null value means the body was handled but no root bone was found, which keeps AddBones
        /// from retrying each tick while the body stays wanted.
        /// </summary>
        private static readonly Dictionary<CharacterBody, DynamicBone> bones = new Dictionary<CharacterBody, DynamicBone>();
        /// <summary>
        /// The last health-plus-shield sample and the end of the hit window, both kept by HitUntil.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> lastHealth = new Dictionary<CharacterBody, float>();
        private static readonly Dictionary<CharacterBody, float> hitUntil = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// Unscaled time before which Tick does nothing.
        /// </summary>
        private static float next;

        public static void Tick() {
            // When disabled, only the release work runs, and only if something is still attached.
            if (!RainCyclerPlugin.FloppyEnabled.Value) {
                if (bones.Count > 0) {
                    ReleaseAll();
                }
                return;
            }
            if (Time.unscaledTime < next) {
                return;
            }
            // Using unscaledTime keeps the 0.1 s throttle independent of time scale, so at half
            // speed it still runs ten times per real second.
            next = Time.unscaledTime + 0.1f;
            // One failing body aborts the rest of this pass; the warning is logged and the next
            // pass comes 0.1 s later.
            try {
                Forget();
                var list = CharacterBody.readOnlyInstancesList;
                for (int i = 0; i < list.Count; i++) {
                    var body = list[i];
                    // Bodies without a model locator are skipped, so their entries in bones are
                    // left as they are.
                    if (!body || !body.modelLocator) {
                        continue;
                    }
                    // Dead or fallen bodies are ruled out before Wanted runs, so their timing
                    // state is not updated while they stay that way.
                    bool want = body.healthComponent && body.healthComponent.alive
                        && !Ragdoll.IsFallen(body) && Wanted(body);
                    // A null entry also counts as present, so a body whose root lookup failed is
                    // treated as already handled.
                    bool have = bones.ContainsKey(body);
                    if (want && !have) {
                        AddBones(body);
                    } else if (!want && have) {
                        RemoveBones(body);
                    }
                }
            } catch (System.Exception e) {
                RainCyclerPlugin.Log.LogWarning("Floppy failed: " + e.Message);
            }
        }

        /// <summary>
        /// With no model it records nothing, so the next tick retries; with no root it stores null.
        /// </summary>
        private static void AddBones(CharacterBody body) {
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) {
                return;
            }
            Transform root = TryFindRoot(model.gameObject);
            if (!root) {
                bones[body] = null;
                return;
            }
            var bone = root.gameObject.AddComponent<DynamicBone>();
            bone.m_Root = root;
            // Runs 60 updates per second in normal mode. The damping curve keeps 0.344 at full
            // strength along the whole chain, while the elasticity curve falls from 1 at the root
            // end to 0 at the far end, so the 0.1 elasticity fades out toward the tips.
            bone.m_UpdateRate = 60f;
            bone.m_UpdateMode = DynamicBone.UpdateMode.Normal;
            bone.m_Damping = 0.344f;
            bone.m_DampingDistrib = new AnimationCurve(
                new Keyframe(0f, 1f),
                new Keyframe(1f, 1f));
            bone.m_Elasticity = 0.1f;
            bone.m_ElasticityDistrib = new AnimationCurve(
                new Keyframe(0f, 1f),
                new Keyframe(1f, 0f));
            bones[body] = bone;
        }

        private static void RemoveBones(CharacterBody body) {
            DynamicBone bone;
            // The entry is removed even when the stored component is null or already destroyed.
            if (bones.TryGetValue(body, out bone) && bone) {
                Object.Destroy(bone);
            }
            bones.Remove(body);
        }

        /// <summary>
        /// Prefers ChildLocator children named "Base", then "Root", then "ROOT", and falls back to
        /// the first SkinnedMeshRenderer's rootBone; returns null when none of these exist.
        /// </summary>
        private static Transform TryFindRoot(GameObject model) {
            var locator = model.GetComponentInChildren<ChildLocator>();
            if (locator) {
                Transform t = locator.FindChild("Base");
                if (t) {
                    return t;
                }
                t = locator.FindChild("Root");
                if (t) {
                    return t;
                }
                t = locator.FindChild("ROOT");
                if (t) {
                    return t;
                }
            }
            var mesh = model.GetComponentInChildren<SkinnedMeshRenderer>();
            return mesh ? mesh.rootBone : null;
        }

        private static void ReleaseAll() {
            // Keys are copied because RemoveBones edits the dictionary being enumerated.
            foreach (var body in new List<CharacterBody>(bones.Keys)) {
                RemoveBones(body);
            }
        }

        /// <summary>
        /// Destroyed Unity objects test false but still work as dictionary keys, so they are
        /// collected first and removed afterwards. The void keys are gathered from all three
        /// dictionaries; a body listed twice is harmless because Remove ignores missing keys.
        /// </summary>
        private static void Forget() {
            List<CharacterBody> gone = null;
            foreach (var body in bones.Keys) {
                if (!body) {
                    (gone = gone ?? new List<CharacterBody>()).Add(body);
                }
            }
            if (gone != null) {
                foreach (var body in gone) {
                    bones.Remove(body);
                    lastHealth.Remove(body);
                    hitUntil.Remove(body);
                }
            }
            List<CharacterBody> stale = null;
            foreach (var body in voidUntil.Keys) {
                if (!body) {
                    (stale = stale ?? new List<CharacterBody>()).Add(body);
                }
            }
            foreach (var body in hadVoid.Keys) {
                if (!body) {
                    (stale = stale ?? new List<CharacterBody>()).Add(body);
                }
            }
            foreach (var body in firstSeen.Keys) {
                if (!body) {
                    (stale = stale ?? new List<CharacterBody>()).Add(body);
                }
            }
            if (stale != null) {
                foreach (var body in stale) {
                    voidUntil.Remove(body);
                    hadVoid.Remove(body);
                    firstSeen.Remove(body);
                }
            }
        }

        /// <summary>
        /// Returns at the first condition that holds, so the void tracking at the end only updates
        /// on calls that get that far.
        /// </summary>
        private static bool Wanted(CharacterBody body) {
            var local = LocalUserManager.GetFirstLocalUser();
            bool mine = local != null && local.cachedBody == body;
            foreach (string name in buffs) {
                // For the local player's body, NanoBug is ignored while Time.time is before
                // Swapper.FlashUntil.
                if (name == "NanoBug" && mine && Time.time < Swapper.FlashUntil) {
                    continue;
                }
                if (Swapper.HasBuff(body, Swapper.BuffIndexOf(name))) {
                    return true;
                }
            }
            if (body.inventory) {
                if (Swapper.CountItem(body, "SlipperyGround") > 0) {
                    return true;
                }
                // HitUntil runs only for bodies carrying GummyClone equipment, so health is
                // sampled only for them.
                if (HasGoobo(body) && Time.time < HitUntil(body)) {
                    return true;
                }
            }
            // Combined health fraction under 0.5, for example 40 of 100.
            if (IsGooboClone(body) && body.healthComponent && body.healthComponent.combinedHealthFraction < 0.5f) {
                return true;
            }
            var eliteVoid = Swapper.BuffIndexOf("EliteVoid");
            bool hasVoid = Swapper.HasBuff(body, eliteVoid);
            bool prevVoid;
            // prevVoid stays false when the body has no previous sample.
            hadVoid.TryGetValue(body, out prevVoid);
            hadVoid[body] = hasVoid;
            if (!firstSeen.ContainsKey(body)) {
                firstSeen[body] = Time.time;
            }
            // A void gain counts only after the body has been seen for more than 1.5 s. For
            // example, first seen at 10.0 and gaining EliteVoid at 12.0 gives 2.0 > 1.5, so the
            // body stays wanted until 13.5. A body that is already void when first seen gets no
            // window.
            if (hasVoid && !prevVoid && Time.time - firstSeen[body] > 1.5f) {
                voidUntil[body] = Time.time + 1.5f;
            }
            float until;
            if (voidUntil.TryGetValue(body, out until) && Time.time < until) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares current health plus shield with the previous sample. A drop of more than 0.01,
        /// for example 100 to 90, opens a window: 0.5 s for non-players and float.MaxValue for
        /// players. The first sample has nothing to compare against, so it never counts as a hit.
        /// </summary>
        private static float HitUntil(CharacterBody body) {
            HealthComponent hc = body.healthComponent;
            if (!hc) {
                return 0f;
            }
            float total = hc.health + hc.shield;
            bool player = body.isPlayerControlled;
            float prev;
            if (lastHealth.TryGetValue(body, out prev) && total < prev - 0.01f) {
                hitUntil[body] = player ? float.MaxValue : Time.time + 0.5f;
            }
            float until;
            // A player closes an open window by holding jump. This also applies in the same call
            // that opened it, and the value returned is then 0.
            if (player && hitUntil.TryGetValue(body, out until)
                && until > Time.time && body.inputBank && body.inputBank.jump.down) {
                hitUntil[body] = 0f;
            }
            // Stored after both checks, so the next call compares against this sample.
            lastHealth[body] = total;
            float v;
            return hitUntil.TryGetValue(body, out v) ? v : 0f;
        }

        private static bool HasGoobo(CharacterBody body) {
            EquipmentSlot slot = body.equipmentSlot;
            if (!slot) {
                return false;
            }
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(slot.equipmentIndex);
            // Matches the equipment definition's name exactly.
            return def && def.name == "GummyClone";
        }

        private static bool IsGooboClone(CharacterBody body) {
            CharacterMaster master = body.master;
            // Matches a lowercase substring of the master's object name, so extra text or
            // different casing around it still matches.
            return master && master.name.ToLowerInvariant().Contains("gummyclone");
        }
    }
}
