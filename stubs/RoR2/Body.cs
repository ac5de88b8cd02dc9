// Stand-in for Risk of Rain 2's characters (body, master, inventory, health, motor, model), for running Rain Cycler without the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EntityStates;
using KinematicCharacterController;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instancesList.AsReadOnly();
        public static event Action<CharacterBody> onBodyStartGlobal;

        private sealed class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        private readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private Inventory subscribed;

        public BodyIndex bodyIndex = BodyIndex.None;
        public string baseNameToken;
        public Color bodyColor = Color.white;
        public float radius = 1f;
        public bool isPlayerControlled;
        public int skinIndex;
        public CharacterMaster master;

        /// <summary>
        /// In this stub authority is only whether a server is running, so on a host every body has
        /// it and on a client none does, unlike the game, which decides it from who controls the
        /// body over the network.
        /// </summary>
        public bool hasEffectiveAuthority { get { return NetworkServer.active; } }
        public Inventory inventory { get { return master ? master.inventory : null; } }
        public SkillLocator skillLocator { get { return GetComponent<SkillLocator>(); } }
        public ModelLocator modelLocator { get { return GetComponent<ModelLocator>(); } }
        public HealthComponent healthComponent { get { return GetComponent<HealthComponent>(); } }
        public InputBankTest inputBank { get { return GetComponent<InputBankTest>(); } }
        public EquipmentSlot equipmentSlot { get { return GetComponent<EquipmentSlot>(); } }
        public Vector3 corePosition { get { return transform.position; } }

        private void Awake()
        {
            // In this stub bodies join the list on Awake and leave it when destroyed, so a
            // disabled body stays listed, unlike the game, which adds and removes them as they are
            // enabled and disabled.
            instancesList.Add(this);
        }

        private void Start()
        {
            subscribed = inventory;
            if (subscribed) subscribed.onInventoryChanged += OnInventoryChanged;
            OnInventoryChanged();
            onBodyStartGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
            if (subscribed) subscribed.onInventoryChanged -= OnInventoryChanged;
        }

        // the Heresy items put their skill over the slot while held
        private void OnInventoryChanged()
        {
            SkillLocator locator = skillLocator;
            if (!locator || !inventory) return;
            ReplaceSkillIfItemPresent(locator.primary, "LunarPrimaryReplacement", CommonAssets.lunarPrimaryReplacementSkillDef);
            ReplaceSkillIfItemPresent(locator.secondary, "LunarSecondaryReplacement", CommonAssets.lunarSecondaryReplacementSkillDef);
            ReplaceSkillIfItemPresent(locator.utility, "LunarUtilityReplacement", CommonAssets.lunarUtilityReplacementSkillDef);
            ReplaceSkillIfItemPresent(locator.special, "LunarSpecialReplacement", CommonAssets.lunarSpecialReplacementSkillDef);
        }

        private void ReplaceSkillIfItemPresent(GenericSkill skill, string itemName, SkillDef skillDef)
        {
            if (!skill || !skillDef) return;
            if (inventory.GetItemCount(ItemCatalog.FindItemIndex(itemName)) > 0)
                skill.SetSkillOverride(this, skillDef, GenericSkill.SkillOverridePriority.Replacement);
            else
                skill.UnsetSkillOverride(this, skillDef, GenericSkill.SkillOverridePriority.Replacement);
        }

        public int GetBuffCount(BuffIndex buffType)
        {
            buffs.TryGetValue(buffType, out int count);
            return count;
        }

        public bool HasBuff(BuffIndex buffType) { return GetBuffCount(buffType) > 0; }

        public void AddBuff(BuffIndex buffType)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffType);
            if (!def || (!def.canStack && HasBuff(buffType))) return;
            buffs[buffType] = GetBuffCount(buffType) + 1;
        }

        public void RemoveBuff(BuffIndex buffType)
        {
            int count = GetBuffCount(buffType);
            if (count <= 1) buffs.Remove(buffType);
            else buffs[buffType] = count - 1;
        }

        // a buff that cannot stack gets its timer refreshed
        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffType);
            if (!def) return;
            if (!def.canStack)
            {
                foreach (TimedBuff timed in timedBuffs)
                    if (timed.buffIndex == buffType) { timed.timer = Mathf.Max(timed.timer, duration); return; }
                if (HasBuff(buffType)) return;
            }
            AddBuff(buffType);
            timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration });
        }

        public IEnumerable<KeyValuePair<BuffIndex, int>> activeBuffs { get { return buffs; } }

        private void Update()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                timedBuffs[i].timer -= Time.deltaTime;
                if (timedBuffs[i].timer > 0f) continue;
                BuffIndex expired = timedBuffs[i].buffIndex;
                timedBuffs.RemoveAt(i);
                RemoveBuff(expired);
            }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyInstanceObject;

        public Inventory inventory { get { return GetComponent<Inventory>(); } }

        public CharacterBody GetBody()
        {
            return bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        }
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> itemStacks = new Dictionary<ItemIndex, int>();

        public event Action onInventoryChanged;

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetItemCount(ItemIndex itemIndex)
        {
            itemStacks.TryGetValue(itemIndex, out int count);
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetItemCount(ItemDef itemDef)
        {
            return GetItemCount(itemDef ? itemDef.itemIndex : ItemIndex.None);
        }

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if (itemIndex == ItemIndex.None || count <= 0) return;
            itemStacks[itemIndex] = GetItemCount(itemIndex) + count;
            onInventoryChanged?.Invoke();
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            int held = GetItemCount(itemIndex);
            if (held <= 0 || count <= 0) return;
            if (held <= count) itemStacks.Remove(itemIndex);
            else itemStacks[itemIndex] = held - count;
            onInventoryChanged?.Invoke();
        }

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex)
        {
            currentEquipmentIndex = newEquipmentIndex;
            onInventoryChanged?.Invoke();
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public float shield;
        public float fullHealth = 100f;
        public float fullShield;

        public bool alive { get { return health > 0f; } }
        public float combinedHealthFraction { get { return (health + shield) / Mathf.Max(1f, fullHealth + fullShield); } }
    }

    public struct ButtonState
    {
        public bool down;
    }

    // the player's buttons, read from the local user's input each frame
    public class InputBankTest : MonoBehaviour
    {
        public ButtonState jump;

        /// <summary>
        /// In this stub the bank polls the first local user's Jump button itself, and only when it
        /// sits on that user's body, unlike the game, where the controlling player or AI fills the
        /// bank.
        /// </summary>
        private void Update()
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            if (user != null && user.inputPlayer != null && user.cachedBody && user.cachedBody.gameObject == gameObject)
                jump.down = user.inputPlayer.GetButton("Jump");
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public EquipmentIndex equipmentIndex
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body && body.inventory ? body.inventory.currentEquipmentIndex : EquipmentIndex.None;
            }
        }
    }

    // moves the body by its velocity, with gravity, over a floor at height zero
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public bool isGrounded = true;
        internal float ungroundTimer;

        public CharacterMotor() { Motor = new KinematicCharacterMotor(this); }

        public KinematicCharacterMotor Motor { get; private set; }

        private void Update()
        {
            ungroundTimer -= Time.deltaTime;
            if (isGrounded && velocity.y <= 0f) { velocity = Vector3.zero; return; }
            isGrounded = false;
            // This stub applies a fixed gravity of 30 and lands the body on a floor at height
            // zero, with nothing else to collide with, unlike the game, which moves bodies through
            // its kinematic character physics against the level.
            velocity.y -= 30f * Time.deltaTime;
            Vector3 position = transform.position + velocity * Time.deltaTime;
            if (position.y <= 0f && velocity.y <= 0f && ungroundTimer <= 0f)
            {
                position.y = 0f;
                velocity = Vector3.zero;
                isGrounded = true;
            }
            transform.position = position;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName)
        {
            foreach (NameTransformPair pair in transformPairs) if (pair.name == childName) return pair.transform;
            return null;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        // the skin's assets load over a frame, then it is worn
        public IEnumerator ApplySkinAsync(int skinIndex, AsyncReferenceHandleUnloadType unloadType = AsyncReferenceHandleUnloadType.AtWillUnload)
        {
            // In this stub a valid index is only recorded after one frame and no meshes or
            // materials change, unlike the game, which loads the skin's assets and applies them to
            // the model.
            if (skinIndex < 0 || skinIndex >= skins.Length) yield break;
            yield return null;
            currentSkinIndex = skinIndex;
        }
    }

    public class InteractionDriver : MonoBehaviour
    {
        // what the body aims at
        public GameObject currentInteractable;

        public GameObject FindBestInteractableObject()
        {
            // In this stub the result is whatever was assigned to currentInteractable, if it is
            // active, unlike the game, which searches for the best interactable near the body's
            // aim.
            return currentInteractable && currentInteractable.activeInHierarchy ? currentInteractable : null;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public Type mainStateType = typeof(Idle);
        public EntityState state;

        public void SetNextState(EntityState newNextState)
        {
            // In this stub the new state replaces the current one at once, with no exit or enter
            // calls, unlike the game, which queues it and switches on a later update, running the
            // old state's exit and the new state's enter.
            newNextState.outer = this;
            state = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState((EntityState)Activator.CreateInstance(mainStateType));
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        private readonly RoR2.CharacterMotor owner;

        public KinematicCharacterMotor(RoR2.CharacterMotor owner) { this.owner = owner; }

        // the motor stays off the ground for a while, whatever it stands on
        public void ForceUnground(float time = 0.1f)
        {
            owner.isGrounded = false;
            owner.ungroundTimer = time;
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
    }

    public class Idle : EntityState
    {
    }

    public class GenericCharacterMain : EntityState
    {
    }
}
