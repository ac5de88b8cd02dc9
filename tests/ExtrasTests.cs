/*
 * Checks the plug-in's hints and side effects: glowing rows with a spiral, slot-key labels,
 * springy bones under listed buffs and items, sound fallbacks, the Heresy puppet, and buffs
 * granted by same-named items. Each test drives a Host from a stage start and asserts on what
 * Play.Shown finds, on logged lines, or on Play.Floppy.
 */
using System.IO;
using System.Linq;
using RainCycler.Example;
using RoR2;
using TMPro;
using UnityEngine;
using Xunit;

namespace RainCycler.Tests
{
    public class ExtrasTests
    {
        /// <summary>
        /// Builds "parentName labelText" for each RainCyclerKey whose text alpha is above 0.5, so
        /// labels that have faded out count as hidden. The order follows Play.Shown.
        /// </summary>
        private static string[] Labels(Host host)
        {
            return Play.Shown(host, "RainCyclerKey").Where(k => k.GetComponentInChildren<TMP_Text>().color.a > 0.5f)
                .Select(k => k.parent.name + " " + k.GetComponentInChildren<TMP_Text>().text).ToArray();
        }

        /// <summary>
        /// The first visit to a peaceful stage shows a single spiral and labels the passive row
        /// with key 5. Pointing at the row clears the spiral. Coming back to bazaar later in the
        /// run does not bring it back.
        /// </summary>
        [Fact]
        public void FirstPeacefulStage_GlowsRowsWithAlternativesUntilHovered()
        {
            Host host = Play.Start("bazaar");
            host.Run("wait 0.5");
            Transform jets = Play.Shown(host, "PassiveSkillIcon")[1];

            Assert.Single(Play.Shown(host, "RainCyclerSpiral"));
            Assert.Contains("PassiveSkillIcon 5", Labels(host));
            Play.Point(host, jets);
            Assert.Empty(Play.Shown(host, "RainCyclerSpiral"));

            host.Run("stage golemplains");
            host.Run("stage bazaar");
            Assert.Empty(Play.Shown(host, "RainCyclerSpiral"));
        }

        /// <summary>
        /// In the proud stage the spiral is still shown at 9.5 s and gone at 10.5 s, which brackets
        /// the ten-second glow.
        /// </summary>
        [Fact]
        public void ProudStage_GlowsForTenSeconds()
        {
            Host host = Play.Start("moon2");
            host.Run("wait 9.5");
            Assert.Single(Play.Shown(host, "RainCyclerSpiral"));
            host.Run("wait 1");
            Assert.Empty(Play.Shown(host, "RainCyclerSpiral"));
        }

        /// <summary>
        /// No labels exist before the first interact. Half a second after E, all four skill rows
        /// carry their keys in order. Firing the secondary swells only its label above 1.5 while
        /// the primary's stays at 1. By 7.5 s after E all labels have faded.
        /// </summary>
        [Fact]
        public void FirstInteractOfARun_ShowsTheSlotKeysForSevenSeconds_SwellingOnUse()
        {
            Host host = Play.Start("golemplains");
            Assert.Empty(Labels(host));

            host.Run("key E");
            host.Run("wait 0.5");
            Assert.Equal(new[] { "Skill1Root 1", "Skill2Root 2", "Skill3Root 3", "Skill4Root 4" }, Labels(host));
            host.Run("use secondary");
            Transform[] labels = Play.Shown(host, "RainCyclerKey").ToArray();
            Assert.True(labels[1].localScale.x > 1.5f);
            Assert.Equal(1f, labels[0].localScale.x);

            host.Run("wait 7");
            Assert.Empty(Labels(host));
        }

        /// <summary>
        /// A DynamicBone rooted at "ROOT" shows the model went floppy. Blight given with 1 no
        /// longer leaves it floppy 1.2 s later. Turning Floppy off releases the bones at once,
        /// without waiting a frame.
        /// </summary>
        [Fact]
        public void Floppy_ListedBuffsGiveSpringyBones_TurningItOffReleasesAll()
        {
            Host host = Play.Start("golemplains");
            host.Run("buff Blight 1");
            host.Run("wait 0.2");
            Assert.Equal("ROOT", host.Body.modelLocator.modelTransform.GetComponentInChildren<DynamicBone>().m_Root.name);
            host.Run("wait 1");
            Assert.False(Play.Floppy(host.Body));

            host.Run("buff Entangle");
            host.Run("wait 0.2");
            Assert.True(Play.Floppy(host.Body));
            host.Run("config Floppy Enabled false");
            Assert.False(Play.Floppy(host.Body));
        }

        /// <summary>
        /// The item sets floppiness only while held. After a hit with GummyClone equipped, the
        /// player stays floppy until a jump. A clone turns floppy once its health is set to 40.
        /// EliteVoid's floppiness ends within 1.7 s.
        /// </summary>
        [Fact]
        public void Floppy_SlipperyGroundHitGooboHolderGooboCloneAndNewVoid()
        {
            Host host = Play.Start("golemplains");
            host.Run("give SlipperyGround");
            host.Run("wait 0.2");
            Assert.True(Play.Floppy(host.Body));
            host.Run("take SlipperyGround");
            host.Run("wait 0.2");
            Assert.False(Play.Floppy(host.Body));

            host.Run("equip GummyClone");
            host.Run("wait 0.2");
            host.Run("hit 10");
            host.Run("wait 1");
            Assert.True(Play.Floppy(host.Body));      // a player stays floppy until it jumps
            host.Run("hold Space");
            host.Run("wait 0.2");
            host.Run("release Space");
            Assert.False(Play.Floppy(host.Body));

            CharacterBody clone = host.SpawnOther("GummyCloneMaster(Clone)");
            host.Run("wait 0.2");
            Assert.False(Play.Floppy(clone));
            clone.healthComponent.health = 40f;
            host.Run("wait 0.2");
            Assert.True(Play.Floppy(clone));

            host.Run("buff EliteVoid");
            host.Run("wait 0.2");
            Assert.True(Play.Floppy(host.Body));
            host.Run("wait 1.5");
            Assert.False(Play.Floppy(host.Body));
        }

        /// <summary>
        /// Starts in a new folder whose sound bank lists only two events. The passive sound falls
        /// back to Play_UI_menuClick. The skin sound's "_throw" event is absent and only "_loop"
        /// exists, so the skin change is announced without any laserTurbine sound.
        /// </summary>
        [Fact]
        public void Sounds_AGuessWhereTheListHasNone_SilenceWhereNothingWorks()
        {
            Host host = new Host(Play.NewFolder());
            string bank = Path.Combine(Application.streamingAssetsPath, "Audio", "GeneratedSoundBanks", "Windows", "SoundbanksInfo.xml");
            File.WriteAllText(bank, "<SoundBanksInfo><Event Id=\"1\" Name=\"Play_UI_menuClick\"/><Event Id=\"2\" Name=\"Play_item_use_laserTurbine_loop\"/></SoundBanksInfo>");
            host.Run("run");
            host.Run("stage bazaar");
            host.Run("spawn");
            host.Run("frames 5");

            Play.Pick(host, "Alpha5", 1);
            Assert.True(Play.Said(host, "Passive change sound: Play_UI_menuClick"));
            host.Run("wait 2");
            Play.Pick(host, "E", 1);
            Assert.True(Play.Said(host, "Chrome"));
            Assert.False(Play.Said(host, "laserTurbine"));
        }

        /// <summary>
        /// The primary frees no rigidbodies until the Heresy item is given. Four are then freed,
        /// one fewer than a passive change, because the top one stays pinned. A second use during
        /// the puppet adds no second laugh, and everything is held again after 1 s.
        /// </summary>
        [Fact]
        public void HeresySkill_FiredByTheSurvivor_PlaysAsAPuppetWithALaughForASecond()
        {
            Host host = Play.Start("golemplains");
            host.Run("use primary");
            Assert.Equal(0, Play.FreeRigidbodies(host));

            host.Run("give LunarPrimaryReplacement");
            host.Run("use primary");
            Assert.Equal(4, Play.FreeRigidbodies(host));        // the top one pinned to the model
            host.Run("use primary");
            Assert.Single(host.Lines, line => line.StartsWith("[sound] Play_item_use_haunted_laugh"));
            host.Run("wait 1");
            Assert.Equal(0, Play.FreeRigidbodies(host));
        }

        [Fact]
        public void ItemBuffs_AnItemNamedLikeABuffGivesItWhileHeld()
        {
            Host host = Play.Start("golemplains");
            host.Run("give KnockUpHitEnemies");
            host.Run("wait 0.2");
            Assert.True(Play.HasBuff(host, "KnockUpHitEnemies"));
            host.Run("take KnockUpHitEnemies");
            host.Run("wait 0.2");
            Assert.False(Play.HasBuff(host, "KnockUpHitEnemies"));
        }
    }
}
