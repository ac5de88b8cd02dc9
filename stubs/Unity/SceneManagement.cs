// Stand-in for Unity's UnityEngine.SceneManagement and UnityEngine.Events delegates, for running Rain Cycler without the game.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name) => sceneName = name;

        public string name => sceneName ?? string.Empty;
    }

    // loading is immediate and unloads nothing: objects stay until destroyed
    public static class SceneManager
    {
        private static Scene active = new Scene(string.Empty);

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => active;

        // each handler on its own: one that throws is logged and the others still run
        public static void LoadScene(string sceneName)
        {
            Scene previous = active;
            Scene loaded = new Scene(sceneName);
            active = loaded;
            if (activeSceneChanged == null) return;
            foreach (UnityAction<Scene, Scene> handler in activeSceneChanged.GetInvocationList())
            {
                try
                {
                    handler(previous, loaded);
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }

        internal static void Reset() => active = new Scene(string.Empty);
    }
}
