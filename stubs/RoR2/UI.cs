// Stand-in for Risk of Rain 2's HUD (RoR2.UI), for running Rain Cycler without the game.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    // follows the target master's body and points the skill icons at its four slots
    public class HUD : MonoBehaviour
    {
        public static event Action<HUD> onHudTargetChangedGlobal;

        public CharacterMaster targetMaster;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public EquipmentIcon[] equipmentIcons = new EquipmentIcon[0];

        public GameObject targetBodyObject { get; private set; }

        private void Update()
        {
            GameObject body = targetMaster ? targetMaster.bodyInstanceObject : null;
            if (!body) body = null;
            if ((object)body != targetBodyObject)
            {
                targetBodyObject = body;
                onHudTargetChangedGlobal?.Invoke(this);
            }
            CharacterBody characterBody = body ? body.GetComponent<CharacterBody>() : null;
            SkillLocator locator = characterBody ? characterBody.skillLocator : null;
            for (int i = 0; i < skillIcons.Length; i++)
            {
                if (!skillIcons[i]) continue;
                skillIcons[i].targetSkill = locator ? locator.GetSkill((SkillSlot)i) : null;
            }
        }
    }

    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public Image iconImage;
        public TooltipProvider tooltipProvider;
        public TextMeshProUGUI cooldownText;
        public TextMeshProUGUI stockText;
        public GameObject flashPanelObject;
        public RawImage cooldownRemapPanel;
        public Animator animator;
        public GameObject isReadyPanelObject;

        /// <summary>
        /// Only the icon, tooltip, stock text, ready panel and cooldown number follow the skill
        /// here; flashPanelObject, cooldownRemapPanel and animator are never touched, whereas the
        /// game's icon also drives them.
        /// </summary>
        private void Update()
        {
            if (!targetSkill) return;
            if (iconImage) iconImage.sprite = targetSkill.icon;
            if (tooltipProvider)
            {
                tooltipProvider.titleToken = targetSkill.skillNameToken;
                tooltipProvider.bodyToken = targetSkill.skillDescriptionToken;
            }
            if (stockText) stockText.text = targetSkill.maxStock > 1 ? targetSkill.stock.ToString() : "";
            bool ready = targetSkill.stock > 0;
            if (isReadyPanelObject) isReadyPanelObject.SetActive(ready);
            if (cooldownText) cooldownText.text = ready ? "" : Mathf.CeilToInt(targetSkill.finalRechargeInterval - targetSkill.rechargeStopwatch).ToString();
        }
    }

    /// <summary>
    /// Has no members here, unlike the game's EquipmentIcon, which shows the held equipment and its
    /// cooldown.
    /// </summary>
    public class EquipmentIcon : MonoBehaviour
    {
    }

    public class TooltipProvider : MonoBehaviour
    {
        public Color titleColor = Color.white;
        public string titleToken = "";
        public string bodyToken = "";
        public string overrideBodyText;
    }

    public class InputBindingDisplayController : MonoBehaviour
    {
    }
}
