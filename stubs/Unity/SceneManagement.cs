// Stand-in for Unity's UnityEngine.SceneManagement and UnityEngine.Events delegates, for running Rain Cycler without the game.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode
    {
        Single = 0, Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int sceneHandle;
        private readonly string sceneName;

        internal Scene(int handle, string name)
        {
            sceneHandle = handle;
            sceneName = name;
        }

        public int handle => sceneHandle;
        public string name => sceneName ?? string.Empty;
        public bool IsValid() => sceneHandle != 0;

        public static bool operator ==(Scene a, Scene b) => a.sceneHandle == b.sceneHandle;
        public static bool operator !=(Scene a, Scene b) => a.sceneHandle != b.sceneHandle;
        public bool Equals(Scene other) => sceneHandle == other.sceneHandle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => sceneHandle;
    }

    // loading is immediate and unloads nothing: objects stay until destroyed
    public static class SceneManager
    {
        private static int nextHandle = 1;
        private static Scene active = new Scene(nextHandle++, string.Empty);

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Scene previous = active;
            Scene loaded = new Scene(nextHandle++, sceneName);
            if (mode == LoadSceneMode.Single)
            {
                active = loaded;
                Raise(activeSceneChanged, h => ((UnityAction<Scene, Scene>)h)(previous, loaded));
            }
            Raise(sceneLoaded, h => ((UnityAction<Scene, LoadSceneMode>)h)(loaded, mode));
        }

        // each handler on its own: one that throws is logged and the others still run
        private static void Raise(Delegate handlers, Action<Delegate> invoke)
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    invoke(handler);
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }

        internal static void Reset() => active = new Scene(nextHandle++, string.Empty);
    }
}
