using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using HarmonyLib;
using RoR2;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RainCycler
{
    // Makes the target inventory report one of each listed item it does not hold, except when a shop, a shrine or the like asks
    internal static class ItemCountFix
    {
        // the item indices to report
        public static readonly HashSet<int> Items = new HashSet<int>();
        // the inventory whose counts are answered
        public static Inventory Target;
        // set while the real count is wanted
        [ThreadStatic] public static bool Bypass;
        private static readonly string[] shopWords = { "cost", "purchase", "shrine", "cleans", "scrap", "duplicat",
            "cauldron", "shop", "terminal", "transfer", "steal", "inventoryui", "itemtake" };

        public static void Clear() { Target = null; Items.Clear(); }

        // patches every item count method of the inventory with the Postfix
        public static void Install()
        {
            // If patching fails, only a warning is logged and every count stays real.
            try
            {
                Harmony harmony = new Harmony("local.cyvenor");
                HarmonyMethod post = new HarmonyMethod(typeof(ItemCountFix).GetMethod("Postfix",
                    BindingFlags.Public | BindingFlags.Static));
                int count = 0;
                foreach (MethodInfo method in typeof(Inventory).GetMethods(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // every GetItemCount overload taking an ItemIndex or an ItemDef first
                    if (!method.Name.StartsWith("GetItemCount") || method.ReturnType != typeof(int)) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0) continue;
                    // Only the first parameter is checked; an overload with any other first type
                    // is left unpatched.
                    if (parameters[0].ParameterType != typeof(ItemIndex) && parameters[0].ParameterType != typeof(ItemDef)) continue;
                    harmony.Patch(method, postfix: post);
                    count++;
                }
                RainCyclerPlugin.Log.LogInfo("Item count patch installed on " + count + " methods");
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Item count patch failed: " + e.Message); }
        }

        // every count read from the target inventory: one for a listed item it lacks, unless a shop or a shrine is the one asking
        public static void Postfix(Inventory __instance, object[] __args, ref int __result)
        {
            // Owned items pass through unchanged, so only a count of zero becomes one. Bypass is
            // per thread, so one thread reading real counts leaves the others faked.
            if (Bypass || __result > 0 || Items.Count == 0 || __instance != Target) return;
            if (__args == null || __args.Length == 0) return;
            int id = -1;
            // The ItemDef test also skips a destroyed Unity object, not just null.
            if (__args[0] is ItemIndex index) id = (int)index;
            else if (__args[0] is ItemDef def && def) id = (int)def.itemIndex;
            else return;
            if (id < 0 || !Items.Contains(id)) return;
            // a shop, a shrine or a cauldron counts what is actually owned
            if (AskedByAShop()) return;
            __result = 1;
        }

        // who called: its stack holds a shop, a shrine or a cauldron
        private static bool AskedByAShop()
        {
            try
            {
                // Skipping two frames starts the search above this method and Postfix, so their
                // own names are never matched.
                StackFrame[] frames = new StackTrace(2, false).GetFrames();
                if (frames == null) return false;
                foreach (StackFrame frame in frames)
                {
                    MethodBase method = frame.GetMethod();
                    Type type = method != null ? method.DeclaringType : null;
                    if (type == null) continue;
                    // Matching is by substring of the lowercased type name, so stems like
                    // "duplicat" and "cleans" also cover longer names.
                    string name = (type.FullName ?? type.Name).ToLowerInvariant();
                    foreach (string word in shopWords)
                        if (name.Contains(word)) return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
