// Stand-in for Risk of Rain 2's content (defs and catalogs the host fills), for running Rain Cycler without the game.
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public enum ItemIndex { None = -1 }

    public enum BuffIndex { None = -1 }

    public enum EquipmentIndex { None = -1 }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool canStack;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public static class ItemCatalog
    {
        private static ItemDef[] itemDefs = new ItemDef[0];

        public static int itemCount { get { return itemDefs.Length; } }

        public static void SetItemDefs(ItemDef[] newItemDefs)
        {
            itemDefs = newItemDefs;
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            return itemIndex >= 0 && (int)itemIndex < itemDefs.Length ? itemDefs[(int)itemIndex] : null;
        }

        public static ItemIndex FindItemIndex(string itemName)
        {
            foreach (ItemDef def in itemDefs) if (def.name == itemName) return def.itemIndex;
            return ItemIndex.None;
        }
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = new BuffDef[0];

        public static int buffCount { get { return buffDefs.Length; } }

        public static void SetBuffDefs(BuffDef[] newBuffDefs)
        {
            buffDefs = newBuffDefs;
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            return buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
        }

        public static BuffIndex FindBuffIndex(string buffName)
        {
            foreach (BuffDef def in buffDefs) if (def.name == buffName) return def.buffIndex;
            return BuffIndex.None;
        }
    }

    public static class EquipmentCatalog
    {
        private static EquipmentDef[] equipmentDefs = new EquipmentDef[0];

        public static void SetEquipmentDefs(EquipmentDef[] newEquipmentDefs)
        {
            equipmentDefs = newEquipmentDefs;
            for (int i = 0; i < equipmentDefs.Length; i++) equipmentDefs[i].equipmentIndex = (EquipmentIndex)i;
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex)
        {
            return equipmentIndex >= 0 && (int)equipmentIndex < equipmentDefs.Length ? equipmentDefs[(int)equipmentIndex] : null;
        }

        public static EquipmentIndex FindEquipmentIndex(string equipmentName)
        {
            foreach (EquipmentDef def in equipmentDefs) if (def.name == equipmentName) return def.equipmentIndex;
            return EquipmentIndex.None;
        }
    }

    // bodies are known by their prefab's name
    public static class BodyCatalog
    {
        private static readonly List<string> bodyNames = new List<string>();

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyNames.Clear();
            foreach (GameObject prefab in newBodyPrefabs) bodyNames.Add(prefab.name);
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int index = bodyNames.IndexOf(bodyName);
            return index < 0 ? BodyIndex.None : (BodyIndex)index;
        }
    }

    // the Heresy skills that the game puts over a slot while its item is held
    public static class CommonAssets
    {
        public static SkillDef lunarPrimaryReplacementSkillDef;
        public static SkillDef lunarSecondaryReplacementSkillDef;
        public static SkillDef lunarUtilityReplacementSkillDef;
        public static SkillDef lunarSpecialReplacementSkillDef;
    }
}

namespace RoR2.ContentManagement
{
    public enum AsyncReferenceHandleUnloadType
    {
        Preload,
        AtWillUnload,
        OnSceneUnload
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>
    /// Empty in this stub, unlike the game's BaseAI, which is the component that picks targets and
    /// skills for an AI-controlled master.
    /// </summary>
    public class BaseAI : MonoBehaviour
    {
    }
}

namespace RoR2.Navigation
{
    /// <summary>
    /// Holds no nodes here, unlike the game's NodeGraph, which stores the navigation nodes and
    /// links that AI pathing reads.
    /// </summary>
    public class NodeGraph : ScriptableObject
    {
    }
}
