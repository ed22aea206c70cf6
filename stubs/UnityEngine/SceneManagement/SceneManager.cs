// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager and SceneUtility. No scene files exist: loading a scene
// switches the active scene's name, destroys the previous scene's objects (single mode, DontDestroyOnLoad objects stay),
// lets sceneBuilder build the new scene's objects, and raises the scene events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData { public int handle; public string name; public bool loaded = true; }

        internal const int DontDestroyOnLoadHandle = -1;
        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static int s_NextHandle = 1;
        internal static int ActiveHandle { get; private set; }

        /// <summary>Hook that builds a scene's objects when it loads (set by the start program or tests).</summary>
        public static Action<Scene> sceneBuilder;
        /// <summary>Build-settings scene list, by name.</summary>
        public static readonly List<string> buildScenes = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetScenes(); }

        internal static SceneData Get(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return s_DontDestroy;
            return s_Scenes.Find(s => s.handle == handle);
        }
        static readonly SceneData s_DontDestroy = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad" };

        internal static void ResetScenes()
        {
            sceneBuilder = null;
            buildScenes.Clear();
            s_Scenes.Clear();
            var first = new SceneData { handle = s_NextHandle++, name = "Untitled" };
            s_Scenes.Add(first);
            ActiveHandle = first.handle;
        }

        public static int sceneCount => s_Scenes.Count;
        public static int sceneCountInBuildSettings => buildScenes.Count;
        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = GetActiveScene();
            ActiveHandle = scene.handle;
            if (old != scene) EngineLoop.Raise(activeSceneChanged, old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);
        public static Scene GetSceneByName(string name)
        {
            SceneData d = s_Scenes.Find(s => s.name == name);
            return new Scene(d?.handle ?? 0);
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < buildScenes.Count ? GetSceneByName(buildScenes[buildIndex]) : new Scene(0);

        static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= buildScenes.Count)
                throw new ArgumentException("SceneManager.LoadScene: scene with build index " + buildIndex + " is not in the build settings");
            return buildScenes[buildIndex];
        }
        static string NameOfPath(string sceneName)
        {
            if (sceneName == null) return "";
            string n = sceneName.Replace('\\', '/');
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            return n.EndsWith(".unity") ? n.Substring(0, n.Length - 6) : n;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadNow(NameOfPath(sceneName), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        /// <summary>
        /// The load finishes in a single frame once allowSceneActivation is true, and progress is
        /// set only to 0.9 while activation is held, where Unity loads over several frames with
        /// progress rising gradually.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            string name = NameOfPath(sceneName);
            void Attempt()
            {
                if (!op.allowSceneActivation) { op.m_Progress = 0.9f; EngineLoop.OnNextFrame(Attempt); return; }
                LoadNow(name, mode);
                op.Complete();
            }
            EngineLoop.OnNextFrame(Attempt);
            return op;
        }

        /// <summary>
        /// Any name is accepted without a check against buildScenes, where Unity reports an error
        /// for a scene that is not in the build settings.
        /// </summary>
        static void LoadNow(string name, LoadSceneMode mode)
        {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_Scenes.ToArray()) Unload(d);
            }
            var data = new SceneData { handle = s_NextHandle++, name = name };
            s_Scenes.Add(data);
            var scene = new Scene(data.handle);
            int previousActive = ActiveHandle;
            ActiveHandle = data.handle;
            if (mode == LoadSceneMode.Single) Time.s_LevelLoadTime = Time.time;
            try { sceneBuilder?.Invoke(scene); }
            finally { if (mode == LoadSceneMode.Additive) ActiveHandle = previousActive; }
            if (mode == LoadSceneMode.Single) EngineLoop.Raise(activeSceneChanged, old, scene);
            EngineLoop.Raise(sceneLoaded, scene, mode);
        }

        static void Unload(SceneData d)
        {
            var scene = new Scene(d.handle);
            foreach (GameObject go in scene.GetRootGameObjects()) go.DestroyNow();
            d.loaded = false;
            s_Scenes.Remove(d);
            EngineLoop.Raise(sceneUnloaded, scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(NameOfPath(sceneName)));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || d.handle < 0 || s_Scenes.Count <= 1) throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            EngineLoop.OnNextFrame(() =>
            {
                Unload(d);
                if (ActiveHandle == d.handle && s_Scenes.Count > 0) SetActiveScene(new Scene(s_Scenes[0].handle));
                op.Complete();
            });
            return op;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < SceneManager.buildScenes.Count ? "Assets/Scenes/" + SceneManager.buildScenes[buildIndex] + ".unity" : "";
    }
}
