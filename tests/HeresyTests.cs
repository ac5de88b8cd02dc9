/*
 * Tests the plug-in's handling of the Heresy items: the Heresy skill is offered first in its slot,
 * swapping away adds debuffs, and a lost item's skill is kept. It also covers which item counts
 * callers see and what a new run clears. Slot ownership is read through reflection on
 * GenericSkill's private override list.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RainCycler.Example;
using RoR2;
using Xunit;

namespace RainCycler.Tests
{
    public class HeresyTests
    {
        // a shop asking for the count
        private static class ShopTerminal
        {
            /// <summary>
            /// NoInlining keeps Count as its own frame on the call stack. The test expects it to
            /// get 0 where a direct GetItemCount call gets 1.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static int Count(Inventory inventory, ItemIndex item) { return inventory.GetItemCount(item); }
        }

        // who holds the slot's overrides: the game's body or the plug-in
        private static string[] OverrideSources(GenericSkill skill)
        {
            // Reads the private skillOverrides list, then each entry's public "source" field. A
            // CharacterBody source is reported as "game" and anything else as "plug-in".
            IEnumerable list = (IEnumerable)typeof(GenericSkill).GetField("skillOverrides", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(skill);
            return list.Cast<object>().Select(o => o.GetType().GetField("source").GetValue(o) is CharacterBody ? "game" : "plug-in").ToArray();
        }

        // the Heresy item is given, then lost: the slot keeps its Heresy skill
        private static Host KeptSecondary()
        {
            // Each half-second wait lets the give and then the take be handled before the next
            // step.
            Host host = Play.Start("golemplains");
            host.Run("give LunarSecondaryReplacement");
            host.Run("wait 0.5");
            host.Run("take LunarSecondaryReplacement");
            host.Run("wait 0.5");
            return host;
        }

        /// <summary>
        /// The slot's current Heresy skill is listed first, so wheel 1 lands on Flame Bolt. Moving
        /// off Heresy adds WakeTarget and TransferDebuffOnHit. Picking −1 returns to Hungering Gaze
        /// and removes both.
        /// </summary>
        [Fact]
        public void HeresySlot_OffersItFirst_AwayAddsDebuffs_BackTakesThemOff()
        {
            Host host = Play.Start("bazaar");
            host.Run("give LunarPrimaryReplacement");
            Assert.Equal("Hungering Gaze", Play.Name(host.Body.skillLocator.primary));

            host.Run("key Alpha1");
            Assert.Equal(new[] { "Hungering Gaze", "Flame Bolt", "Plasma Bolt" }, Play.Titles(host, "RainCyclerOption"));
            host.Run("wheel 1");
            host.Run("key E");
            Assert.Equal("Flame Bolt", Play.Name(host.Body.skillLocator.primary));
            Assert.True(Play.HasBuff(host, "WakeTarget"));
            Assert.True(Play.HasBuff(host, "TransferDebuffOnHit"));
            host.Run("wait 0.5");
            Assert.Equal("Flame Bolt", Play.Name(host.Body.skillLocator.primary));

            Play.Pick(host, "Alpha1", -1);
            Assert.Equal("Hungering Gaze", Play.Name(host.Body.skillLocator.primary));
            Assert.False(Play.HasBuff(host, "WakeTarget"));
            Assert.False(Play.HasBuff(host, "TransferDebuffOnHit"));
        }

        /// <summary>
        /// The kept skill starts with 0 stock and a 10 s interval, double its normal 5 s. After one
        /// recharge it has 1 stock, the interval is 5 s again and WakeTarget is gone. Regaining the
        /// item swaps the plug-in's single override for the game's.
        /// </summary>
        [Fact]
        public void LostHeresyItem_KeepsTheSkillWithOneDoubleRecharge_RegainingHandsItBack()
        {
            Host host = KeptSecondary();
            GenericSkill secondary = host.Body.skillLocator.secondary;

            Assert.Equal("Slicing Maelstrom", Play.Name(secondary));
            Assert.Equal(0, secondary.stock);
            Assert.Equal(10f, secondary.finalRechargeInterval);
            Assert.True(Play.HasBuff(host, "WakeTarget"));
            host.Run("wait 10");
            Assert.Equal(1, secondary.stock);
            Assert.Equal(5f, secondary.finalRechargeInterval);
            Assert.False(Play.HasBuff(host, "WakeTarget"));

            Assert.Equal(new[] { "plug-in" }, OverrideSources(secondary));
            host.Run("give LunarSecondaryReplacement");
            host.Run("wait 0.5");
            Assert.Equal("Slicing Maelstrom", Play.Name(secondary));
            Assert.Equal(new[] { "game" }, OverrideSources(secondary));
        }

        /// <summary>
        /// With the skill kept, the item counts as 1 by index and by definition. It counts as 0
        /// through the shop path and 0 for a Heresy item never held.
        /// </summary>
        [Fact]
        public void ItemCount_ReportsAKeptHeresyItemToAskersButNotToShops()
        {
            Host host = KeptSecondary();
            ItemIndex item = ItemCatalog.FindItemIndex("LunarSecondaryReplacement");

            Assert.Equal(1, host.Master.inventory.GetItemCount(item));
            Assert.Equal(1, host.Master.inventory.GetItemCount(ItemCatalog.GetItemDef(item)));
            Assert.Equal(0, ShopTerminal.Count(host.Master.inventory, item));
            Assert.Equal(0, host.Master.inventory.GetItemCount(ItemCatalog.FindItemIndex("LunarUtilityReplacement")));
        }

        /// <summary>
        /// The kept skill returns on the next body. Starting a new run drops it back to Charged
        /// Nano-Bomb without WakeTarget. It also clears the proud-stage passive wait, so the
        /// passive pick right after is not refused.
        /// </summary>
        [Fact]
        public void KeptHeresy_ReturnsOnTheNextBody_AndANewRunClearsItAndThePassiveWait()
        {
            Host host = KeptSecondary();
            host.Run("spawn");
            host.Run("wait 0.5");
            Assert.Equal("Slicing Maelstrom", Play.Name(host.Body.skillLocator.secondary));

            host.Run("stage moon2");
            Play.Pick(host, "Alpha5", 1);
            host.Run("run");
            host.Run("spawn");
            host.Run("wait 2");
            Assert.Equal("Charged Nano-Bomb", Play.Name(host.Body.skillLocator.secondary));
            Assert.False(Play.HasBuff(host, "WakeTarget"));
            Play.Pick(host, "Alpha5", 1);
            Assert.False(Play.Said(host, "Passives can be changed again"));
        }
    }
}
