/*
 * On the server, at most once every 0.1 s of unscaled time, each living body gets the buff paired
 * with any item it holds and loses that buff once the item is gone. The pairs of item name and
 * buff index are found from the catalogs on the first tick where both are filled, and then kept. A
 * set of (body, buff) entries records what this code gave, so only those buffs are taken back.
 * Entries whose body has been destroyed are dropped at the start of each tick.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RainCycler
{
    // A body holding an item whose name is also a buff's carries that buff while it holds the item
    internal static class ItemBuffs
    {
        // item name and buff index, found once the catalogs are filled
        private static List<KeyValuePair<string, object>> pairs;
        private static readonly HashSet<KeyValuePair<CharacterBody, object>> given = new HashSet<KeyValuePair<CharacterBody, object>>();
        private static float next;

        public static void Tick()
        {
            if (!NetworkServer.active || Time.unscaledTime < next) return;
            next = Time.unscaledTime + 0.1f;
            try
            {
                // FindPairs gives null while either catalog is empty, so the search is tried again
                // on later ticks; an empty list, once found, is kept and makes every later tick
                // return here.
                if (pairs == null) pairs = FindPairs();
                if (pairs == null || pairs.Count == 0) return;
                given.RemoveWhere(entry => !entry.Key);
                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                    foreach (KeyValuePair<string, object> pair in pairs)
                    {
                        KeyValuePair<CharacterBody, object> entry = new KeyValuePair<CharacterBody, object>(body, pair.Value);
                        if (Swapper.CountItem(body, pair.Key) > 0)
                        {
                            Swapper.GiveBuff(body, pair.Value);
                            given.Add(entry);
                        }
                        else if (given.Remove(entry)) Swapper.TakeBuff(body, pair.Value);
                    }
                }
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Item buffs failed: " + e.Message); }
        }

        // a buff's name may carry the game's "bd" prefix
        private static List<KeyValuePair<string, object>> FindPairs()
        {
            if (ItemCatalog.itemCount == 0 || BuffCatalog.buffCount == 0) return null;
            List<KeyValuePair<string, object>> found = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef item = ItemCatalog.GetItemDef((ItemIndex)i);
                if (!item || String.IsNullOrEmpty(item.name)) continue;
                string want = item.name.ToLowerInvariant();
                for (int n = 0; n < BuffCatalog.buffCount; n++)
                {
                    BuffDef buff = BuffCatalog.GetBuffDef((BuffIndex)n);
                    if (!buff || String.IsNullOrEmpty(buff.name)) continue;
                    string got = buff.name.ToLowerInvariant();
                    // Names match without regard to case, so an item "Shield" pairs with a buff
                    // named "shield" or "bdShield"; one item can pair with more than one buff.
                    if (got == want || got == "bd" + want) found.Add(new KeyValuePair<string, object>(item.name, buff.buffIndex));
                }
            }
            return found;
        }
    }
}
