/*
 * Drives skill, passive and skin changes through a scripted Host and checks the body, logged
 * lines, buffs and model state after each one. Each test starts a stage with Play.Start. It then
 * feeds text commands to host.Run and menu choices to Play.Pick. Time moves only through the
 * "wait" and "frames" commands, so the asserts placed between them fix when a change lands. The
 * stages are chosen by their rules: "bazaar" serves as the peaceful stage, "golemplains" as an
 * ordinary one and "moon2" as the proud one.
 */
using System.Linq;
using RainCycler.Example;
using UnityEngine;
using Xunit;

namespace RainCycler.Tests
{
    public class ChangeTests
    {
        /// <summary>
        /// The primary is fired before the pick, so a stock of 1 afterwards shows that a change in
        /// a peaceful stage does not spend charges. The config line replaces the swap sound, and
        /// the "[sound]" line proves that setting is read. A y of 0 shows no hop, unlike a skin
        /// change.
        /// </summary>
        [Fact]
        public void SkillChange_InAPeacefulStage_IsFreeAndAnnounced()
        {
            Host host = Play.Start("bazaar");
            host.Run("use primary");
            host.Run("config Sounds SwapEvent Play_UI_menuHover");

            Play.Pick(host, "Alpha1", 1);

            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));
            Assert.Equal(1, host.Body.skillLocator.primary.stock);
            Assert.True(Play.Said(host, "[chat] <color=#ffd24d>Plasma Bolt</color>"));
            Assert.True(Play.Said(host, "[sound] Play_UI_menuHover on MageBody(Clone)"));
            Assert.True(Play.HasBuff(host, "NanoBug"));
            Assert.Equal(0f, host.Body.transform.position.y);
        }

        /// <summary>
        /// The special is fired first, so the pick reports 7.9 s left and is queued behind a
        /// pending icon. At 7.5 s the old skill is still in place; at 8.0 s the change has been
        /// made. The pending icon is gone only one frame later.
        /// </summary>
        [Fact]
        public void SkillChange_OnCooldown_IsQueuedWithAGhostAndMadeWhenReady()
        {
            Host host = Play.Start("golemplains");
            host.Run("use special");

            Play.Pick(host, "Alpha4", 1);
            Assert.True(Play.Said(host, "[chat] <color=#ffd24d>That skill is on cooldown (7.9 s).</color>"));
            Assert.Equal("Flamethrower", Play.Name(host.Body.skillLocator.special));
            Assert.Equal("texFlyUp", Play.Sprite(Assert.Single(Play.Shown(host, "RainCyclerPending"))));

            host.Run("wait 7.5");
            Assert.Equal("Flamethrower", Play.Name(host.Body.skillLocator.special));
            host.Run("wait 0.5");
            Assert.Equal("Ion Surge", Play.Name(host.Body.skillLocator.special));
            Assert.True(Play.Said(host, "Ion Surge</color>"));
            host.Run("frames 1");
            Assert.Empty(Play.Shown(host, "RainCyclerPending"));
        }

        /// <summary>
        /// With nothing on cooldown, Ion Surge arrives with 0 stock, so its charges must recharge.
        /// Plasma Bolt keeps its 1 stock, but picking the next primary at once is refused as on
        /// cooldown. It is still queued and lands as Flame Bolt after 1 s.
        /// </summary>
        [Fact]
        public void SkillChange_WhenReady_EmptiesTheCharges_OrLocksFastSkillsForASecond()
        {
            Host host = Play.Start("golemplains");

            Play.Pick(host, "Alpha4", 1);
            Assert.Equal("Ion Surge", Play.Name(host.Body.skillLocator.special));
            Assert.Equal(0, host.Body.skillLocator.special.stock);

            Play.Pick(host, "Alpha1", 1);
            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));
            Assert.Equal(1, host.Body.skillLocator.primary.stock);
            Play.Pick(host, "Alpha1", 1);
            Assert.True(Play.Said(host, "That skill is on cooldown"));
            host.Run("wait 1");
            Assert.Equal("Flame Bolt", Play.Name(host.Body.skillLocator.primary));
        }

        /// <summary>
        /// Component index 4 is read as the passive slot. Five rigidbodies are set free and the
        /// Animator is switched off while the model lies as a ragdoll. After 1.5 s every rigidbody
        /// is held again and animation resumes.
        /// </summary>
        [Fact]
        public void PassiveChange_DropsTheSurvivorAsARagdollThatGetsBackUp()
        {
            Host host = Play.Start("bazaar");

            Play.Pick(host, "Alpha5", 1);

            Assert.Equal("Glide", Play.Name(host.Body.GetComponents<RoR2.GenericSkill>()[4]));
            Assert.True(Play.Said(host, "[chat] <color=#c0286e>Glide</color>"));
            Assert.True(Play.Said(host, "Passive change sound: Play_item_proc_crit"));
            Assert.True(Play.Said(host, "[effect] TentabaubleEffect"));
            Assert.Equal(5, Play.FreeRigidbodies(host));
            Assert.False(host.Body.modelLocator.modelTransform.GetComponent<Animator>().enabled);
            host.Run("wait 1.5");
            Assert.Equal(0, Play.FreeRigidbodies(host));
            Assert.True(host.Body.modelLocator.modelTransform.GetComponent<Animator>().enabled);
            Assert.True(Play.Said(host, "[effect] CritGlassesVoidExecuteEffect"));
        }

        /// <summary>
        /// With ProudPassiveSeconds at 5, a second pick after 2 s is refused with 5 − 2 = 3 s left
        /// and Glide stays. After 3 more seconds the next pick goes through and steps on to Hover.
        /// </summary>
        [Fact]
        public void PassiveChange_InAProudStage_WaitsProudPassiveSeconds()
        {
            Host host = Play.Start("moon2");
            host.Run("config Rules ProudPassiveSeconds 5");

            Play.Pick(host, "Alpha5", 1);
            host.Run("wait 2");
            Play.Pick(host, "Alpha5", 1);
            Assert.True(Play.Said(host, "Passives can be changed again in 3 s."));
            Assert.Equal("Glide", Play.Name(host.Body.GetComponents<RoR2.GenericSkill>()[4]));

            host.Run("wait 3");
            Play.Pick(host, "Alpha5", 1);
            Assert.Equal("Hover", Play.Name(host.Body.GetComponents<RoR2.GenericSkill>()[4]));
        }

        /// <summary>
        /// Covers the three jump-animation cases. With the default setting, the skin change plays
        /// "Jump" at speed −1. With ReverseJumpAnimation off, it plays "Jump" forwards from
        /// normalized time 0. Two changes inside one jump must still settle back to "Idle" at speed
        /// 1 within 0.5 s.
        /// </summary>
        [Fact]
        public void SkinChange_AppliesTheSkinWithSoundHopBurstAndJump()
        {
            Host host = Play.Start("bazaar");

            Play.Pick(host, "E", 1);
            RoR2.ModelSkinController skins = host.Body.modelLocator.modelTransform.GetComponent<RoR2.ModelSkinController>();
            Animator animator = skins.GetComponent<Animator>();
            Assert.Equal(1, skins.currentSkinIndex);
            Assert.True(Play.Said(host, "[chat] <color=#3ee8c8>Chrome</color>"));
            Assert.True(Play.Said(host, "[sound] Play_item_use_laserTurbine_throw"));
            Assert.True(host.Body.transform.position.y > 0f);
            Assert.True(Play.HasBuff(host, "NanoBug"));
            Assert.Contains(Engine.Roots, root => root.name == "RainCyclerBurst" && root.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(("Jump", -1f), (animator.lastState, animator.speed));

            host.Run("wait 0.5");
            host.Run("config UI ReverseJumpAnimation false");
            host.Run("key E");      // the worn skin closes the menu
            Play.Pick(host, "E", 1);
            Assert.Equal(0, skins.currentSkinIndex);
            Assert.Equal(("Jump", 1f, 0f), (animator.lastState, animator.speed, animator.lastNormalizedTime));

            host.Run("wait 0.5");
            host.Run("config UI ReverseJumpAnimation true");
            for (int i = 0; i < 2; i++)     // two changes within one jump
            {
                host.Run("key E");
                Play.Pick(host, "E", 1);
            }
            host.Run("wait 0.5");
            Assert.Equal(("Idle", 1f), (animator.lastState, animator.speed));
        }

        /// <summary>
        /// The menu is opened in bazaar, and the stage then switches to golemplains before the next
        /// skin is chosen. The refusal shows that the stage is checked when the choice is applied,
        /// not when the menu opens.
        /// </summary>
        [Fact]
        public void SkinChange_OutsidePeacefulStages_IsRefused()
        {
            Host host = Play.Start("bazaar");
            host.Run("key E");
            host.Run("stage golemplains");
            host.Run("wheel 1");
            host.Run("key E");

            Assert.True(Play.Said(host, "Skins can only be changed in peaceful stages."));
            Assert.Equal(0, host.Body.modelLocator.modelTransform.GetComponent<RoR2.ModelSkinController>().currentSkinIndex);
        }

        /// <summary>
        /// Right after "spawn" the new body still has its default primary. Saved skills and the
        /// passive return after two frames and the skin a frame after them, so a check one frame
        /// early would still see the old state.
        /// </summary>
        [Fact]
        public void SavedChoices_ComeBackTwoFramesAfterTheNextBodyStarts()
        {
            Host host = Play.Start("bazaar");
            Play.Pick(host, "Alpha1", 1);
            Play.Pick(host, "Alpha5", 1);
            host.Run("wait 2");
            Play.Pick(host, "E", 1);

            host.Run("spawn");
            Assert.Equal("Flame Bolt", Play.Name(host.Body.skillLocator.primary));
            host.Run("frames 2");
            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));
            Assert.Equal("Glide", Play.Name(host.Body.GetComponents<RoR2.GenericSkill>()[4]));
            host.Run("frames 1");
            Assert.Equal(1, host.Body.modelLocator.modelTransform.GetComponent<RoR2.ModelSkinController>().currentSkinIndex);
        }
    }
}
