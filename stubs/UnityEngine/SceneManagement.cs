// Stand-in for Unity: scenes by name (SceneManager, Scene, LoadSceneMode); Engine.Step does the loading.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal readonly int handle;
        private readonly string sceneName;

        internal Scene(string name, int handle)
        {
            sceneName = name;
            this.handle = handle;
        }

        public string name => sceneName;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneName, Engine.ActiveSceneHandle);

        /// The load happens at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            if (Engine.CheckScene(sceneName))
            {
                Engine.pendingScene = sceneName;
            }
        }

        /// Progress climbs to 0.9 over three frames, holds there while allowSceneActivation is false,
        /// then the scene loads as LoadScene does.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.CheckScene(sceneName))
            {
                return null;
            }

            AsyncOperation operation = new AsyncOperation { sceneName = sceneName };
            Engine.pendingAsync.Add(operation);
            return operation;
        }

        internal static void RaiseSceneLoaded(Scene scene)
        {
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void ResetEvents()
        {
            sceneLoaded = null;
        }
    }
}
