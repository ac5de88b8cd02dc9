/*
 * Turns the configured keys and the player's Interact binding into input checks and short labels.
 * It also offers guards that tell a caller when a key press should be ignored: a selected text
 * field, or a paused game. The skill and passive keys read the plugin's config entries on every
 * call, so a changed setting takes effect at once. The Interact key name is cached for three
 * seconds in two static fields shared by all callers, and it falls back to E whenever the binding
 * cannot be read.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RoR2;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RainCycler
{
    // Which key opens which menu
    internal static class Keys
    {
        public static KeyCode Skill(int index)
        {
            // The clamp maps an out-of-range index to the nearest slot: -1 gives the primary key
            // and 7 gives the special key. SkillKeys must therefore hold at least four entries.
            return RainCyclerPlugin.SkillKeys[Mathf.Clamp(index, 0, 3)].Value;
        }

        public static KeyCode Passive { get { return RainCyclerPlugin.PassiveKey.Value; } }

        // a short label for a key
        public static string Label(KeyCode key)
        {
            string name = key.ToString();
            // Examples: Alpha3 becomes "3", Keypad7 becomes "Num7" and Mouse1 becomes "M1". Any
            // other key name is returned unchanged.
            if (name.StartsWith("Alpha")) return name.Substring(5);
            if (name.StartsWith("Keypad")) return "Num" + name.Substring(6);
            if (name.StartsWith("Mouse")) return "M" + name.Substring(5);
            return name;
        }

        // the player's Interact button, E when the input player cannot be read
        public static bool InteractDown(LocalUser user)
        {
            try
            {
                // A null user, a missing input player or any exception from reading the button
                // falls through to the raw keyboard E.
                if (user != null && user.inputPlayer != null) return user.inputPlayer.GetButtonDown("Interact");
            }
            catch (Exception) { }
            return Input.GetKeyDown(KeyCode.E);
        }

        /// <summary>
        /// Null until the first lookup; it then always holds a name, "E" at the least.
        /// </summary>
        private static string interactName;
        /// <summary>
        /// Unscaled time after which the cached name is looked up again, so a paused game does not
        /// freeze the cache.
        /// </summary>
        private static float interactCheck;

        // the keyboard key the player has Interact bound to, looked up at most every three seconds
        public static string InteractName(LocalUser user)
        {
            if (interactName != null && Time.unscaledTime < interactCheck) return interactName;
            // The deadline and the E fallback are set before the lookup, so a failing lookup also
            // waits three seconds before retrying.
            interactCheck = Time.unscaledTime + 3f;
            interactName = "E";
            try
            {
                Rewired.Player player = user != null ? user.inputPlayer : null;
                if (player == null) return interactName;
                // Reached through reflection as player.controllers.maps. A missing property at
                // either step yields null and keeps E.
                object controllers = player.GetType().GetProperty("controllers")?.GetValue(player, null);
                object maps = controllers?.GetType().GetProperty("maps")?.GetValue(controllers, null);
                if (maps == null) return interactName;
                // Only the first public overload that takes three parameters, an enum and then a
                // string, is tried; both outcomes leave the loop. If that enum has no Keyboard
                // member, Enum.Parse throws and the catch keeps E.
                foreach (MethodInfo candidate in maps.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (candidate.Name != "GetFirstElementMapWithAction") continue;
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (parameters.Length != 3 || !parameters[0].ParameterType.IsEnum) continue;
                    if (parameters[1].ParameterType != typeof(string)) continue;
                    object keyboard = Enum.Parse(parameters[0].ParameterType, "Keyboard");
                    object element = candidate.Invoke(maps, new object[] { keyboard, "Interact", true });
                    string key = element?.GetType().GetProperty("elementIdentifierName")?.GetValue(element, null) as string;
                    // An empty or missing element name keeps E.
                    if (string.IsNullOrEmpty(key)) break;
                    interactName = key;
                    break;
                }
            }
            catch (Exception) { }
            return interactName;
        }

        // a field, a chat box, anything taking text: the key belongs to it
        public static bool Typing()
        {
            try
            {
                GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
                if (selected)
                {
                    // The TextMeshPro field is matched by its type name, given as a string.
                    if (selected.GetComponent<InputField>() || selected.GetComponent("TMP_InputField") != null) return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        // the game is paused
        public static bool Paused()
        {
            // Any time scale at or below 0.001 counts as paused; slow motion above that counts as
            // running.
            try { return Time.timeScale <= 0.001f; }
            catch (Exception) { return false; }
        }

        // the body's interaction driver has something to interact with in sight
        public static bool InteractableTargeted(CharacterBody body)
        {
            try
            {
                InteractionDriver driver = body ? body.GetComponent<InteractionDriver>() : null;
                if (!driver) return false;
                // True when the driver finds a best interactable object. A missing body or driver,
                // or an exception, gives false.
                return driver.FindBestInteractableObject() != null;
            }
            catch (Exception) { return false; }
        }
    }
}
