// Stand-in for UnityEngine.SceneManagement: scenes are built in code by builders the host registers by name
// (StandIn.Engine.RegisterScene); a load takes effect at the start of the next frame.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!StandIn.Engine.HasScene(sceneName))
            {
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded: no builder is registered for it.");
            }
            StandIn.Engine.PendingScene = sceneName;
        }

        internal static void SetActive(string name)
        {
            _active = new Scene { name = name };
        }

        internal static void RaiseLoaded() => sceneLoaded?.Invoke(_active, LoadSceneMode.Single);

        internal static void Reset()
        {
            _active = default;
            sceneLoaded = null;
        }
    }
}
