// Stand-in for Unity's player loop (Engine, the host's hooks) and Screen, Application, Debug, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // not a Unity class: the host runs frames and resets the world through it
    public static class Engine
    {
        internal static readonly SortedDictionary<int, Object> registry = new SortedDictionary<int, Object>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();

        // slack for comparing accumulated frame times with a due time
        internal const double TimeEpsilon = 1e-6;

        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>
        /// Unity's loop also has FixedUpdate and physics steps; this one runs only Start, Update,
        /// coroutines, LateUpdate and destroys, over the behaviours present when the frame began.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in snapshot)
            {
                if (!behaviour.CanStart) continue;
                behaviour.started = true;
                Magic.Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in snapshot)
            {
                if (behaviour.CanUpdate) Magic.Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in snapshot) behaviour.ResumeCoroutines();
            foreach (MonoBehaviour behaviour in snapshot)
            {
                if (behaviour.CanUpdate) Magic.Call(behaviour, "LateUpdate");
            }
            RunDestroys();
            Input.EndFrame();
        }

        // plain Destroy calls, and delayed ones whose time has come; those made meanwhile are included
        private static void RunDestroys()
        {
            double now = Time.now + TimeEpsilon;
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].Value > now) continue;
                Object target = pendingDestroys[i].Key;
                pendingDestroys.RemoveAt(i--);
                target.DestroyNow();
            }
        }

        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray()) root.DestroyNow();
            foreach (Object leftover in new List<Object>(registry.Values)) leftover.DestroyNow();
            registry.Clear();
            roots.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            Time.Reset();
            Input.Clear();
            SceneManager.Reset();
            EventSystem.ClearAll();
        }

        internal static void Report(Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless the host sets them; Unity's are read-only and follow the
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        private static string streamingAssetsPathValue;

        /// <summary>
        /// Settable here, with a default under the working directory; Unity's is read-only.
        /// </summary>
        public static string streamingAssetsPath { get { return streamingAssetsPathValue ?? Path.Combine(Directory.GetCurrentDirectory(), "Risk of Rain 2_Data", "StreamingAssets"); } set { streamingAssetsPathValue = value; } }
    }

    // prints as BepInEx's console shows Unity's log
    public static class Debug
    {
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Error", exception);
        private static void Write(string level, object message) => Console.WriteLine("[" + level.PadRight(7) + ": Unity Log] " + message);
    }
}
