// Stand-in for the engine's SceneManager over the scene names the host registers (EngineHost.RegisterScene):
// loading switches the active scene, destroys what DontDestroyOnLoad didn't keep, builds the scene
// through the host's builder, sends OnLevelWasLoaded and raises sceneUnloaded and sceneLoaded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public int buildIndex => handle;
        public string name => handle >= 0 && handle < EngineHost.sceneNames.Count ? EngineHost.sceneNames[handle] : (handle == EngineHost.DontDestroySceneHandle ? "DontDestroyOnLoad" : "");
        public bool IsValid() => handle >= 0 && handle < EngineHost.sceneNames.Count || handle == EngineHost.DontDestroySceneHandle;
        public bool isLoaded => IsValid();
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineHost.LiveObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static int sceneCountInBuildSettings => EngineHost.sceneNames.Count;

        public static Scene GetActiveScene() => new Scene(EngineHost.ActiveSceneHandle);
        public static Scene GetSceneByName(string name) => new Scene(IndexOf(name));
        /// <summary>
        /// Any registered index gives a valid Scene here, loaded or not; the engine returns a valid
        /// Scene only for a scene that is currently loaded.
        /// </summary>
        public static Scene GetSceneByBuildIndex(int index) => new Scene(index);

        static int IndexOf(string name)
        {
            int i = EngineHost.sceneNames.IndexOf(name);
            return i >= 0 ? i : -2;
        }

        public static void LoadScene(int sceneBuildIndex) => EngineHost.LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName)
        {
            int i = IndexOf(sceneName);
            if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            EngineHost.LoadScene(i);
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= EngineHost.sceneNames.Count) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings"); return null; }
            var op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            EngineHost.loads.Add(op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = IndexOf(sceneName);
            if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return null; }
            return LoadSceneAsync(i);
        }

        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        /// <summary>
        /// Every load is reported with LoadSceneMode.Single.
        /// </summary>
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
    }

    public static class SceneUtility
    {
        /// A registered scene's path, as the build settings would give it; "" past the end.
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < EngineHost.sceneNames.Count ? "Assets/Scenes/" + EngineHost.sceneNames[buildIndex] + ".unity" : "";
    }
}
