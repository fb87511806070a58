// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): loads are queued and done by the frame loop.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public class SceneManager
    {
        internal static Scene active = new Scene("", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return EngineHost.buildOrder.Count; } }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { Queue(sceneName, LoadSceneMode.Single, null); }

        public static void LoadScene(int sceneBuildIndex) { Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Queue(sceneName, mode, op);
            return op;
        }

        static string NameOf(int index)
        {
            if (index >= 0 && index < EngineHost.buildOrder.Count) return EngineHost.buildOrder[index];
            Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not in the build order");
            return null;
        }

        static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (name != null) EngineHost.loads.Add((name, mode, op, Time.frameCount));
        }

        internal static void Raise(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }

        internal static void Clear() { sceneLoaded = null; active = new Scene("", -1); }
    }
}
