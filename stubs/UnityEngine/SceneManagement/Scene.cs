// Stand-in for Unity's UnityEngine.SceneManagement.Scene and LoadSceneMode: a handle on a scene record kept by SceneManager.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        internal SceneManager.SceneData Data => SceneManager.Get(m_Handle);
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        /// <summary>
        /// The path is built from the name alone, so a scene always reports
        /// Assets/Scenes/&lt;name&gt;.unity, where Unity gives the scene file's real path.
        /// </summary>
        public string path => Data?.name == null ? "" : Data.handle < 0 ? "" : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => Data == null || Data.handle < 0 ? -1 : SceneManager.buildScenes.IndexOf(Data.name);
        public bool isLoaded => Data != null && Data.loaded;
        public bool isDirty => false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            GetRootGameObjects(l);
            return l.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.m_SceneHandle == m_Handle && go.transform.parent == null) rootGameObjects.Add(go);
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name;
    }
}
