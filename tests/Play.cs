/*
 * Helpers the tests share around a Host: Start builds one in a fresh folder and brings the
 * survivor into a stage, and the rest read what the HUD shows, skill names, buffs and model state,
 * or send commands. The assembly attribute runs tests one at a time, as they touch static state
 * such as EventSystem.current and Time.timeScale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RainCycler.Example;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RainCycler.Tests
{
    // starts the example's host as the tests' game, and reads what it shows
    internal static class Play
    {
        public static string NewFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each call names a folder of its
            // own under the temp path.
            return Path.Combine(Path.GetTempPath(), "raincycler-tests", Guid.NewGuid().ToString("N"));
        }

        // a run, a stage and the survivor, past the frames in which its saved choices come back
        public static Host Start(string stage = "bazaar", bool passiveSkillHud = false, string folder = null)
        {
            // A null folder gets a fresh one; passing a folder lets a host reuse saved config.
            Host host = new Host(folder ?? NewFolder(), passiveSkillHud);
            host.Run("run");
            host.Run("stage " + stage);
            host.Run("spawn");
            host.Frames(5);
            return host;
        }

        public static List<Transform> Shown(Host host, string name)
        {
            List<Transform> found = new List<Transform>();
            // Only objects under the skill icons' parent are searched.
            Collect(host.Hud.skillIcons[0].transform.parent, name, found);
            return found;
        }

        private static void Collect(Transform at, string name, List<Transform> found)
        {
            // An inactive object ends the walk for its whole subtree, children included.
            if (!at.gameObject.activeSelf) return;
            if (at.name == name) found.Add(at);
            for (int i = 0; i < at.childCount; i++) Collect(at.GetChild(i), name, found);
        }

        public static string Sprite(Transform at)
        {
            Image image = at.GetComponent<Image>();
            return image && image.sprite ? image.sprite.name : null;
        }

        public static string Title(Transform at)
        {
            // Inactive children count too, and the first tooltip found gives the title token.
            TooltipProvider tooltip = at.GetComponentInChildren<TooltipProvider>(true);
            return tooltip ? Language.GetString(tooltip.titleToken) : null;
        }

        public static List<string> Titles(Host host, string name)
        {
            return Shown(host, name).Select(Title).ToList();
        }

        public static void Point(Host host, Transform at)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)at).GetWorldCorners(corners);
            // Corner 0 is bottom left and 2 top right, so their midpoint is the centre; corners at
            // (10, 20) and (30, 60) send "mouse 20 40".
            host.Run("mouse " + (corners[0].x + corners[2].x) / 2f + " " + (corners[0].y + corners[2].y) / 2f);
        }

        public static bool Said(Host host, string text)
        {
            // Any logged line containing the text counts as a match.
            return host.Lines.Any(line => line.Contains(text));
        }

        public static string Name(GenericSkill skill)
        {
            return Language.GetString(skill.skillNameToken);
        }

        public static bool HasBuff(Host host, string name)
        {
            // Buff names are looked up with a bd prefix.
            return host.Body.HasBuff(BuffCatalog.FindBuffIndex("bd" + name));
        }

        public static int FreeRigidbodies(Host host)
        {
            // Only non-kinematic rigidbodies on the model count, inactive ones included.
            return host.Body.modelLocator.modelTransform.GetComponentsInChildren<Rigidbody>(true).Count(r => !r.isKinematic);
        }

        public static bool Floppy(CharacterBody body)
        {
            return body.modelLocator.modelTransform.GetComponentsInChildren<DynamicBone>(true).Length > 0;
        }

        // picks a candidate in a slot's keyboard menu
        public static void Pick(Host host, string key, int steps)
        {
            host.Run("key " + key);
            // Zero steps sends no wheel turn, so E chooses the entry the menu opened on.
            if (steps != 0) host.Run("wheel " + steps);
            host.Run("key E");
        }
    }
}
