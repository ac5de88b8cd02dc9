// Stand-in for Risk of Rain 2's game services (run, local user, chat, language, sound, effects, resources), for running Rain Cycler without the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RoR2
{
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;

        private void Awake() { instance = this; }

        private void Start() { onRunStartGlobal?.Invoke(this); }

        private void OnDestroy() { if (instance == this) instance = null; }
    }

    public class UserProfile
    {
        private readonly HashSet<UnlockableDef> unlockables = new HashSet<UnlockableDef>();

        public bool HasUnlockable(UnlockableDef unlockableDef) { return unlockableDef && unlockables.Contains(unlockableDef); }

        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef) unlockables.Add(unlockableDef); }
    }

    public class LocalUser
    {
        public Rewired.Player inputPlayer;
        public UserProfile userProfile;
        public CharacterMaster cachedMaster;

        public CharacterBody cachedBody { get { return cachedMaster ? cachedMaster.GetBody() : null; } }
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() { return localUsersList.Count > 0 ? localUsersList[0] : null; }

        public static void AddUser(LocalUser user) { localUsersList.Add(user); }

        public static void ClearUsers() { localUsersList.Clear(); }
    }

    public static class Chat
    {
        /// <summary>
        /// Only prints to the console; the game adds the message to the in-game chat.
        /// </summary>
        public static void AddMessage(string message) { Console.WriteLine("[chat] " + message); }
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string currentLanguageName { get; set; } = "en";

        public static string GetString(string token)
        {
            return token != null && strings.TryGetValue(token, out string text) ? text : token;
        }

        public static void SetString(string token, string text) { strings[token] = text; }
    }

    public static class Util
    {
        private static string bankPath;
        private static HashSet<string> bankEvents;
        private static uint lastPlayingId;

        // an event the sound bank list does not hold plays nothing and answers 0
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            // Only prints; the game hands the event to its sound engine and answers with that
            // engine's playing id.
            if (string.IsNullOrEmpty(soundString) || !gameObject || !BankEvents().Contains(soundString)) return 0u;
            Console.WriteLine("[sound] " + soundString + " on " + gameObject.name);
            return ++lastPlayingId;
        }

        private static HashSet<string> BankEvents()
        {
            string path = Path.Combine(Application.streamingAssetsPath, "Audio", "GeneratedSoundBanks", "Windows", "SoundbanksInfo.xml");
            if (bankEvents != null && path == bankPath) return bankEvents;
            bankPath = path;
            bankEvents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(path))
                foreach (Match match in Regex.Matches(File.ReadAllText(path), "<Event [^>]*Name=\"([^\"]+)\""))
                    bankEvents.Add(match.Groups[1].Value);
            return bankEvents;
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // Ignores transmit and instantiates nothing; the game spawns the prefab and, with
            // transmit set, sends it to the other players.
            if (!effectPrefab || effectData == null) return;
            Vector3 at = effectData.origin;
            Console.WriteLine("[effect] " + effectPrefab.name + " at (" + at.x.ToString("0.##") + ", " + at.y.ToString("0.##") + ", "
                + at.z.ToString("0.##") + ") scale " + effectData.scale.ToString("0.##"));
        }
    }

    // the game's assets by path
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            // Finds only assets given to Add; the game loads from its built-in resources.
            return assets.TryGetValue(path, out UnityEngine.Object asset) ? asset as T : null;
        }

        public static void Add(string path, UnityEngine.Object asset) { assets[path] = asset; }
    }
}
