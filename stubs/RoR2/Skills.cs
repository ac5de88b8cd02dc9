// Stand-in for Risk of Rain 2's skills (GenericSkill, SkillLocator, SkillDef, SkillFamily), for running Rain Cycler without the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef
        {
            get { return defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null; }
        }
    }
}

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Replacement,
            Contextual,
            Network
        }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public int stock;
        public int maxStock = 1;
        public float finalRechargeInterval;
        public float rechargeStopwatch;
        private List<SkillOverride> skillOverrides = new List<SkillOverride>();

        public SkillFamily skillFamily { get { return _skillFamily; } }
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public Sprite icon { get { return skillDef ? skillDef.icon : null; } }
        public string skillNameToken { get { return skillDef ? skillDef.skillNameToken : ""; } }
        public string skillDescriptionToken { get { return skillDef ? skillDef.skillDescriptionToken : ""; } }

        private void Awake()
        {
            if (!baseSkill && _skillFamily) SetBaseSkill(_skillFamily.defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef newBaseSkill)
        {
            baseSkill = newBaseSkill;
            UpdateSkill();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride existing in skillOverrides)
                if (existing.source == source && existing.skillDef == skillDef && existing.priority == priority) return;
            skillOverrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            UpdateSkill();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int removed = skillOverrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (removed > 0) UpdateSkill();
        }

        // the highest priority override wins, the latest set on a tie; the base skill without one
        private void UpdateSkill()
        {
            SkillDef wanted = baseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            bool overridden = false;
            foreach (SkillOverride o in skillOverrides)
            {
                if (overridden && o.priority < best) continue;
                wanted = o.skillDef;
                best = o.priority;
                overridden = true;
            }
            if (wanted == skillDef) return;
            skillDef = wanted;
            RecalculateValues();
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public void RecalculateValues()
        {
            // Copies the skill def's base values as they are; the game's version also applies the
            // body's bonus stock and cooldown scaling.
            if (!skillDef) return;
            maxStock = skillDef.baseMaxStock;
            finalRechargeInterval = skillDef.baseRechargeInterval;
            stock = Mathf.Min(stock, maxStock);
        }

        // the charges come back over time
        private void Update()
        {
            if (!skillDef) return;
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            if (finalRechargeInterval <= 0f) { stock = maxStock; return; }
            // Counts render-frame time here; the game runs the recharge from FixedUpdate with the
            // fixed time step.
            rechargeStopwatch += Time.deltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
        }

        public bool ExecuteIfReady()
        {
            // Stock alone decides here; the game also asks the skill def whether it can run now,
            // for example against its state machine.
            if (!skillDef || stock < skillDef.requiredStock) return false;
            OnExecute();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnExecute()
        {
            // Only spends stock; the game's OnExecute also puts the skill's entity state on its
            // state machine.
            stock -= skillDef.stockToConsume;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent) return SkillSlot.None;
            if (skillComponent == primary) return SkillSlot.Primary;
            if (skillComponent == secondary) return SkillSlot.Secondary;
            if (skillComponent == utility) return SkillSlot.Utility;
            if (skillComponent == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
