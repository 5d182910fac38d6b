// Stand-in for the Unity engine: UnityEngine.SceneManagement (Scene, SceneManager; scenes hold root objects in order).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool isLoaded = true;
        public bool isDirty;
        public bool isDontDestroyOnLoad;
        public bool isSubScene;
        public readonly List<GameObject> roots = new List<GameObject>();

        public void AddRoot(GameObject go)
        {
            go.m_Scene = this;
            if (!roots.Contains(go)) roots.Add(go);
            isDirty = true;
        }
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneData Data => SceneManager.Lookup(m_Handle);

        public int handle => m_Handle;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool isSubScene { get => Data?.isSubScene ?? false; set { if (Data != null) Data.isSubScene = value; } }
        public int rootCount => Data?.roots.Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.roots.Where(g => !g.m_Destroyed).ToArray() ?? Array.Empty<GameObject>();
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static int s_NextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetScenes(); }

        internal static SceneData NewSceneData(string name, string path)
        {
            return new SceneData { handle = ++s_NextHandle, name = name, path = path };
        }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_DontDestroy = null;
            // Each reset starts from one loaded scene, SampleScene at build index 0, and makes it
            // active. In Unity the first scene comes from the project's build settings.
            s_Active = NewSceneData("SampleScene", "Assets/Scenes/SampleScene.unity");
            s_Active.buildIndex = 0;
            s_Scenes.Add(s_Active);
        }

        internal static SceneData Lookup(int handle)
        {
            foreach (SceneData s in s_Scenes) if (s.handle == handle) return s;
            if (s_DontDestroy != null && s_DontDestroy.handle == handle) return s_DontDestroy;
            return null;
        }

        internal static SceneData GetActiveSceneData() => s_Active;

        internal static SceneData GetDontDestroyOnLoadScene()
        {
            if (s_DontDestroy == null)
            {
                s_DontDestroy = NewSceneData("DontDestroyOnLoad", string.Empty);
                s_DontDestroy.isDontDestroyOnLoad = true;
            }
            return s_DontDestroy;
        }

        internal static IEnumerable<SceneData> LoadedSceneData()
        {
            foreach (SceneData s in s_Scenes.ToArray()) yield return s;
            if (s_DontDestroy != null) yield return s_DontDestroy;
        }

        // Every object of the loaded scenes in hierarchy order (pre-order), the inactive ones only if asked.
        internal static IEnumerable<GameObject> AllSceneObjects(bool includeInactive)
        {
            foreach (SceneData s in LoadedSceneData().ToList())
                foreach (GameObject root in s.roots.ToArray())
                {
                    if (root.m_Destroyed) continue;
                    foreach (GameObject g in root.SelfAndDescendants(includeInactive)) yield return g;
                }
        }

        internal static void RaiseSceneLoaded(SceneData s, LoadSceneMode mode) => sceneLoaded?.Invoke(new Scene(s.handle), mode);

        public static int sceneCount => s_Scenes.Count;
        /// <summary>
        /// The count comes from the loaded scenes' highest build index plus one, never below 1.
        /// Unity counts the scenes listed in the build settings.
        /// </summary>
        public static int sceneCountInBuildSettings => Math.Max(1, s_Scenes.Max(s => s.buildIndex) + 1);

        public static Scene GetActiveScene() => new Scene(s_Active.handle);
        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.isLoaded || d.isDontDestroyOnLoad) return false;
            Scene old = GetActiveScene();
            s_Active = d;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);

        public static Scene CreateScene(string sceneName)
        {
            SceneData d = NewSceneData(sceneName, string.Empty);
            s_Scenes.Add(d);
            return new Scene(d.handle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            SceneData existing = s_Scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex);
            LoadSceneInternal(existing?.name ?? ("Scene" + sceneBuildIndex), mode, sceneBuildIndex);
        }
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneInternal(sceneName, mode, -1);

        /// <summary>
        /// Any name loads here, and sceneLoaded is raised before the call returns. Unity refuses a
        /// scene missing from the build settings and finishes LoadScene in the next frame.
        /// </summary>
        static Scene LoadSceneInternal(string sceneName, LoadSceneMode mode, int buildIndex)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(sceneName ?? string.Empty);
            string path = sceneName != null && sceneName.EndsWith(".unity") ? sceneName : "Assets/Scenes/" + name + ".unity";
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Scenes.ToList()) UnloadData(old);
            SceneData d = NewSceneData(name, path);
            d.buildIndex = buildIndex;
            s_Scenes.Add(d);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Scenes.Contains(s_Active))
            {
                Scene old = s_Active != null ? new Scene(s_Active.handle) : default;
                s_Active = d;
                activeSceneChanged?.Invoke(old, new Scene(d.handle));
            }
            Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(d.handle), mode);
            return new Scene(d.handle);
        }

        static void UnloadData(SceneData d)
        {
            foreach (GameObject root in d.roots.ToArray()) Object.DestroyImmediate(root);
            d.isLoaded = false;
            s_Scenes.Remove(d);
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }

        static AsyncOperation Done()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            if (d != null && !d.isDontDestroyOnLoad) UnloadData(d);
            // Unloading the last scene here resets to SampleScene, and the operation is already
            // complete. Unity refuses to unload the last loaded scene.
            if (s_Scenes.Count == 0) ResetScenes();
            else if (!s_Scenes.Contains(s_Active)) s_Active = s_Scenes[0];
            return Done();
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData d = scene.Data;
            // A child object is ignored silently here, whereas Unity rejects moving an object that
            // is not a root.
            if (go == null || d == null || go.transform.parent != null) return;
            go.MoveToScene(d);
        }
    }
}
