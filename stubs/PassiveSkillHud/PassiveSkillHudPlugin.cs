// Stand-in for the PassiveSkillHud mod (ntshtng.PassiveSkillHud): only its "Show passives" setting, which Rain Cycler switches off.
using BepInEx;

namespace PassiveSkillHud
{
    [BepInPlugin("ntshtng.PassiveSkillHud", "PassiveSkillHud", "1.0.0")]
    public class PassiveSkillHudPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("General", "Show passives", true, "Show the survivor's passive on the HUD.");
        }
    }
}
