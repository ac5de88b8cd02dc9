/*
 * Checks what building a host does to the mod's config file and log. The first test writes an
 * older config by hand, builds a host on that folder and reads back the saved file: the peaceful
 * list is extended, the user's own values stay and missing entries get defaults. A key is then
 * changed and a second host over the same folder reads it back. The second test starts with
 * PassiveSkillHud loaded and checks its option is off in memory while its own file still says
 * true.
 */
using System.IO;
using BepInEx.Configuration;
using RainCycler.Example;
using Xunit;

namespace RainCycler.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_BindsDefaultsUpgradesOldListsAndInstallsPatches()
        {
            string folder = Play.NewFolder();
            string config = Path.Combine(folder, "BepInEx", "config", "local.cyvenor.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // The peaceful list lacks mysteryspace, the proud list is the user's own, and
            // ChatMessage is a value the user set.
            File.WriteAllText(config, "[Rules]\nPeacefulStages = bazaar,computationalexchange,ss2_voidshop\nProudStages = moon2,moon\n[UI]\nChatMessage = false\n");

            Host host = new Host(folder);

            string saved = File.ReadAllText(config);
            Assert.Contains("PeacefulStages = bazaar,computationalexchange,ss2_voidshop,mysteryspace", saved);
            // The newline after moon proves nothing was appended to the user's own list.
            Assert.Contains("ProudStages = moon2,moon\n", saved.Replace("\r", ""));      // a list of the user's own stays
            Assert.Contains("ChatMessage = false", saved);
            Assert.Contains("ProudPassiveSeconds = 120", saved);
            Assert.Contains("PrimaryKey = Alpha1", saved);
            Assert.True(Play.Said(host, "Item count patch installed on 2 methods"));
            Assert.True(Play.Said(host, "Skill use patch installed"));

            host.Run("config Keys PrimaryKey Q");
            // A second host on the same folder reads what the first one saved, so Q has to come
            // back.
            Host again = new Host(folder);
            Assert.Equal(UnityEngine.KeyCode.Q, again.Plugin.Config["Keys", "PrimaryKey"].BoxedValue);
        }

        [Fact]
        public void PassiveSkillHud_IsSwitchedOffWithoutSavingItsFile()
        {
            Host host = Play.Start(passiveSkillHud: true);

            ConfigFile config = BepInEx.Bootstrap.Chainloader.PluginInfos["ntshtng.PassiveSkillHud"].Instance.Config;
            Assert.True(config.TryGetEntry("General", "Show passives", out ConfigEntry<bool> show));
            Assert.False(show.Value);
            // The file still says true, so the switch was made only in memory.
            Assert.Contains("Show passives = true", File.ReadAllText(config.ConfigFilePath));
            Assert.True(Play.Said(host, "PassiveSkillHud is installed: its passive display was switched off"));
        }
    }
}
