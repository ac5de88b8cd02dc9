using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RainCycler
{
    // Notes every skill use for the key hints; a Heresy skill fired by a survivor that has no animation for it is played as a puppet
    internal static class HeresyAnim
    {
        public static void Install()
        {
            try
            {
                Harmony harmony = new Harmony("local.cyvenor");
                MethodInfo target = typeof(GenericSkill).GetMethod("OnExecute",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                harmony.Patch(target, postfix: new HarmonyMethod(typeof(HeresyAnim).GetMethod("Postfix",
                    BindingFlags.Public | BindingFlags.Static)));
                RainCyclerPlugin.Log.LogInfo("Skill use patch installed");
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Skill use patch failed: " + e.Message); }
        }

        public static void Postfix(GenericSkill __instance)
        {
            Swapper.NoteUse(__instance);
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user != null ? user.cachedBody : null;
            // only the Heretic has these animations; HeresyDef is null for it
            if (!body || !__instance || __instance.gameObject != body.gameObject || Ragdoll.IsActive(body)) return;
            SkillDef heresy = Swapper.HeresyDef(body, __instance);
            if (!heresy || __instance.skillDef != heresy || !Ragdoll.Begin(body, true)) return;
            Fx.Laugh(body.gameObject);
            RainCyclerPlugin.Instance.StartCoroutine(EndLater(body));
        }

        private static IEnumerator EndLater(CharacterBody body)
        {
            yield return new WaitForSeconds(1f);
            Ragdoll.End(body);
        }
    }
}
