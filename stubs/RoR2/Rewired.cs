// Stand-in for Rewired (the game's input library), for running Rain Cycler without the game.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public class ActionElementMap
    {
        public ActionElementMap(string elementIdentifierName)
        {
            this.elementIdentifierName = elementIdentifierName;
        }

        public string elementIdentifierName { get; }
    }

    // a player's actions, each bound to a keyboard key (the game's defaults)
    public class Player
    {
        private readonly Dictionary<string, KeyCode> keyboard = new Dictionary<string, KeyCode>
        {
            { "Interact", KeyCode.E }, { "Info", KeyCode.Tab }, { "Jump", KeyCode.Space }
        };

        public Player() { controllers = new ControllerHelper(this); }

        public ControllerHelper controllers { get; }

        public bool GetButton(string actionName) { return keyboard.TryGetValue(actionName, out KeyCode key) && Input.GetKey(key); }

        public bool GetButtonDown(string actionName) { return keyboard.TryGetValue(actionName, out KeyCode key) && Input.GetKeyDown(key); }

        public class ControllerHelper
        {
            internal ControllerHelper(Player player) { maps = new MapHelper(player); }

            public MapHelper maps { get; }

            public class MapHelper
            {
                private readonly Player player;

                internal MapHelper(Player player) { this.player = player; }

                /// <summary>
                /// skipDisabledMaps is ignored and only the keyboard is mapped, so any other
                /// controller type gives null; Rewired looks through the player's actual maps.
                /// </summary>
                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
                {
                    if (controllerType != ControllerType.Keyboard || !player.keyboard.TryGetValue(actionName, out KeyCode key)) return null;
                    return new ActionElementMap(key.ToString());
                }
            }
        }
    }
}
