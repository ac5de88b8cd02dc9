/*
 * Drives a started game through text commands on the host and checks the HUD parts the mod adds:
 * passive icons over the skill bar, a skin button on peaceful stages, and mouse and keyboard menus
 * that choose a slot's skill. Each test starts its own host on a stage, sends key presses, pointer
 * moves, clicks or config changes, then reads the active transforms under the skill bar's parent
 * through Play. Menus are found by object name and told apart by their tooltip titles. A pick is
 * confirmed by reading the name of the survivor's primary skill.
 */
using System.Linq;
using RainCycler.Example;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace RainCycler.Tests
{
    public class HudTests
    {
        [Fact]
        public void PassiveIcons_StandOverTheBarWithTooltips_AndGoWhenTurnedOff()
        {
            Host host = Play.Start("golemplains");

            // Titles come back in hierarchy order, so the suit icon is listed first and is the one
            // index 0 takes next.
            Assert.Equal(new[] { "ENV Suit", "Hover" }, Play.Titles(host, "PassiveSkillIcon"));
            Transform suit = Play.Shown(host, "PassiveSkillIcon")[0];
            Assert.Equal("RainCyclerDisc", Play.Sprite(suit));
            Assert.Contains("Agile", suit.GetComponentInChildren<TooltipProvider>(true).overrideBodyText);
            // A larger world y than the first skill icon means the passive icon sits above the
            // bar.
            Assert.True(((RectTransform)suit).position.y > host.Hud.skillIcons[0].transform.position.y);

            host.Run("config UI ShowPassives false");
            // Shown skips inactive objects, so this passes whether the icons are switched off or
            // removed.
            Assert.Empty(Play.Shown(host, "PassiveSkillIcon"));
        }

        [Fact]
        public void SkinButton_StandsInPeacefulStagesWithTheWornSkinSpiralAndInteractKey()
        {
            Host host = Play.Start("bazaar");

            Transform button = Assert.Single(Play.Shown(host, "RainCyclerSkin"));
            Assert.Equal("Default", Play.Title(button));
            // Of all visible Text objects, only the one inside the button is kept; Single throws
            // unless exactly one key label hangs under it.
            Assert.Equal("E", Play.Shown(host, "Text").Select(t => t.GetComponent<TMPro.TMP_Text>()).Single(t => t.transform.IsChildOf(button)).text);
            Assert.Single(Play.Shown(host, "RainCyclerSkinSpiral"));

            host.Run("stage golemplains");
            // Twenty frames are stepped after the stage change before the HUD is read again.
            host.Frames(20);
            Assert.Empty(Play.Shown(host, "RainCyclerSkin"));
        }

        [Fact]
        public void MouseMenu_OpensOverTheHoveredSlot_AndAClickPicks()
        {
            Host host = Play.Start("bazaar");
            // Tab is held before pointing, which is when hovering a slot opens its menu.
            host.Run("hold Tab");
            Play.Point(host, host.Hud.skillIcons[0].transform);

            Transform option = Assert.Single(Play.Shown(host, "RainCyclerOption"));
            Assert.Equal("Plasma Bolt", Play.Title(option));
            // The menu opens above the hovered slot, checked by world y as for the passive icons.
            Assert.True(option.position.y > host.Hud.skillIcons[0].transform.position.y);

            Play.Point(host, option);
            host.Run("click");
            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));
        }

        [Fact]
        public void MouseMenu_WheelBrowsesOnlyWithUseWheel()
        {
            Host host = Play.Start("bazaar");
            // With this item the primary menu lists two entries, which gives the wheel somewhere
            // to move.
            host.Run("give LunarPrimaryReplacement");
            host.Run("config Input UseMouseWheel false");
            host.Run("hold Tab");
            Play.Point(host, host.Hud.skillIcons[0].transform);
            Assert.Equal(new[] { "Flame Bolt", "Plasma Bolt" }, Play.Titles(host, "RainCyclerOption"));
            host.Run("wheel 1");
            host.Run("click");
            // With UseMouseWheel off the wheel step was ignored, so the click settles on the first
            // entry.
            Assert.Equal("Flame Bolt", Play.Name(host.Body.skillLocator.primary));

            host.Run("config Input UseMouseWheel true");
            // The pointer is moved away and back onto the slot before the wheel is tried again.
            host.Run("mouse 0 0");
            Play.Point(host, host.Hud.skillIcons[0].transform);
            host.Run("wheel 1");
            host.Run("click");
            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));     // the second of Hungering Gaze, Plasma Bolt
        }

        [Fact]
        public void KeyboardMenus_KeysOpenWheelMovesInteractPicks()
        {
            Host host = Play.Start("bazaar");

            // Alpha4 opens the fourth slot's menu, Alpha5 the passive one and E the skin one;
            // Titles lists a menu's entries.
            host.Run("key Alpha4");
            Assert.Equal(new[] { "Flamethrower", "Ion Surge" }, Play.Titles(host, "RainCyclerOption"));
            host.Run("key Alpha1");          // another key switches
            Assert.Equal(new[] { "Flame Bolt", "Plasma Bolt" }, Play.Titles(host, "RainCyclerOption"));
            host.Run("key Alpha1");          // the same key closes
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));

            // Pick presses the slot key, turns the wheel one step from the first entry to the
            // second, then presses E, which both chooses and closes the menu.
            Play.Pick(host, "Alpha1", 1);
            Assert.Equal("Plasma Bolt", Play.Name(host.Body.skillLocator.primary));
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));

            host.Run("key Alpha5");
            Assert.Equal(new[] { "Hover", "Glide" }, Play.Titles(host, "RainCyclerOption"));
            host.Run("key Alpha5");
            // With no menu open, E opens the skin menu rather than choosing.
            host.Run("key E");
            Assert.Equal(new[] { "Default", "Chrome" }, Play.Titles(host, "RainCyclerOption"));
        }

        [Fact]
        public void KeyboardMenus_StayShutWhileTypingPausedDeadOrAimingAtSomething()
        {
            Host host = Play.Start("bazaar");

            // Selecting the chat box stands for typing in it.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(host.ChatBox.gameObject);
            host.Run("key Alpha1");
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            // Any interactable in sight makes E an interaction, so the skin menu must not open.
            host.Body.GetComponent<InteractionDriver>().currentInteractable = host.Hud.gameObject;
            host.Run("key E");
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));

            // A zero time scale stands for the paused game; it is put back so the next steps run.
            Time.timeScale = 0f;
            host.Run("key Alpha1");
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));
            Time.timeScale = 1f;

            // A thousand damage kills the survivor before the key is tried.
            host.Run("hit 1000");
            host.Run("key Alpha1");
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));
        }

        [Fact]
        public void PassiveMenu_OpensOnlyWherePassivesAreOpen()
        {
            Host host = Play.Start("golemplains");
            // On this stage no skin button shows, and neither the key nor pointing at the second
            // passive icon opens a passive menu.
            host.Run("key Alpha5");
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));
            host.Run("hold Tab");
            Play.Point(host, Play.Shown(host, "PassiveSkillIcon")[1]);
            Assert.Empty(Play.Shown(host, "RainCyclerOption"));
        }
    }
}
