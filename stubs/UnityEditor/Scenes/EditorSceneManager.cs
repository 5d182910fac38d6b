// Stand-in for the Unity editor: EditorSceneManager (scenes as object trees: saving keeps a copy of the tree by path and writes a
// file listing it; opening a scene saved in this run brings its tree back), PrefabStage (no prefab is open for editing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor.SceneManagement
{
    public enum OpenSceneMode { Single = 0, Additive = 1, AdditiveWithoutLoading = 2 }
    public enum NewSceneSetup { EmptyScene = 0, DefaultGameObjects = 1 }
    public enum NewSceneMode { Single = 0, Additive = 1 }

    public sealed class EditorSceneManager
    {
        public delegate void SceneOpenedCallback(Scene scene, OpenSceneMode mode);
        public delegate void NewSceneCreatedCallback(Scene scene, NewSceneSetup setup, NewSceneMode mode);
        public delegate void SceneSavedCallback(Scene scene);

        public static event SceneOpenedCallback sceneOpened;
        public static event NewSceneCreatedCallback newSceneCreated;
        public static event SceneSavedCallback sceneSaved;
        public static event Action<Scene, Scene> activeSceneChangedInEditMode;

        // path -> copies of the root objects as saved
        static readonly Dictionary<string, List<GameObject>> s_Saved = new Dictionary<string, List<GameObject>>();

        public static Scene GetActiveScene() => SceneManager.GetActiveScene();

        public static bool MarkSceneDirty(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null) return false;
            d.isDirty = true;
            return true;
        }

        /// <summary>
        /// Nothing is asked or saved here and the result is always true, whereas Unity prompts to
        /// save the modified scenes and returns false if the user cancels.
        /// </summary>
        public static bool SaveCurrentModifiedScenesIfUserWantsTo() => true;

        public static bool SaveScene(Scene scene) => SaveScene(scene, scene.path, false);
        public static bool SaveScene(Scene scene, string dstScenePath) => SaveScene(scene, dstScenePath, false);

        public static bool SaveScene(Scene scene, string dstScenePath, bool saveAsCopy)
        {
            SceneData d = scene.Data;
            if (d == null) return false;
            string path = AssetDatabase.Normalize(string.IsNullOrEmpty(dstScenePath) ? d.path : dstScenePath);
            if (string.IsNullOrEmpty(path)) return false;
            if (s_Saved.TryGetValue(path, out List<GameObject> old)) foreach (GameObject g in old) Object.DestroyImmediate(g);
            s_Saved[path] = scene.GetRootGameObjects().Select(g => Prefabs.DetachedCopy(g, g.name)).ToList();
            string full = AssetDatabase.FullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            // The file written is only a header and an indented list of object names with their
            // component type names, not Unity's serialized scene YAML, so reopening depends on the
            // copy kept in s_Saved.
            var sb = new StringBuilder("%YAML 1.1 (Unity editor stand-in: scene kept in memory)\n");
            foreach (GameObject g in scene.GetRootGameObjects()) Describe(sb, g.transform, 0);
            File.WriteAllText(full, sb.ToString());
            if (!saveAsCopy)
            {
                d.path = path;
                d.name = Path.GetFileNameWithoutExtension(path);
                d.isDirty = false;
            }
            Raise(sceneSaved, scene);
            return true;
        }

        static void Describe(StringBuilder sb, Transform t, int depth)
        {
            sb.Append(' ', depth * 2).Append("- ").Append(t.name).Append(" [").Append(string.Join(", ", t.GetComponents<Component>().Select(c => c.GetType().Name))).Append("]\n");
            for (int i = 0; i < t.childCount; i++) Describe(sb, t.GetChild(i), depth + 1);
        }

        public static Scene OpenScene(string scenePath) => OpenScene(scenePath, OpenSceneMode.Single);

        public static Scene OpenScene(string scenePath, OpenSceneMode mode)
        {
            string path = AssetDatabase.Normalize(scenePath);
            if (!s_Saved.ContainsKey(path) && !File.Exists(AssetDatabase.FullPath(path)))
                throw new ArgumentException("Scene file not found: '" + scenePath + "'.");
            Scene old = SceneManager.GetActiveScene();
            Scene scene = SceneManager.CreateScene(Path.GetFileNameWithoutExtension(path));
            scene.Data.path = path;
            // A scene file that is on disk but was not saved during this run opens with no
            // objects, whereas Unity loads the objects stored in the file.
            if (s_Saved.TryGetValue(path, out List<GameObject> roots))
                foreach (GameObject g in roots)
                {
                    GameObject copy = Object.Instantiate(g);
                    copy.name = g.name;
                    foreach (MonoBehaviour mb in copy.GetComponentsInChildren<MonoBehaviour>(true)) // read back from the file
                    {
                        Cloner.InitSerializedFields(mb);
                        (mb as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                    }
                    SceneManager.MoveGameObjectToScene(copy, scene);
                }
            else Console.WriteLine("OpenScene: " + path + " was not saved in this run; it opens empty");
            if (mode == OpenSceneMode.Single)
            {
                SceneManager.SetActiveScene(scene);
                for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
                {
                    Scene s = SceneManager.GetSceneAt(i);
                    if (s != scene) SceneManager.UnloadSceneAsync(s);
                }
                Raise(activeSceneChangedInEditMode, old, scene);
            }
            Raise(sceneOpened, scene, mode);
            EditorApplication.MarkHierarchyChanged();
            return scene;
        }

        public static bool CloseScene(Scene scene, bool removeScene)
        {
            // removeScene is ignored and the scene is unloaded either way, whereas Unity, given
            // false, keeps the scene listed in the Hierarchy as unloaded.
            if (!scene.IsValid() || SceneManager.sceneCount <= 1) return false;
            SceneManager.UnloadSceneAsync(scene);
            EditorApplication.MarkHierarchyChanged();
            return true;
        }

        // A new empty scene (default objects are not made) replaces the open ones (Single) or is added (Additive).
        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode)
        {
            Scene old = SceneManager.GetActiveScene();
            Scene scene = SceneManager.CreateScene("Untitled");
            if (mode == NewSceneMode.Single)
            {
                SceneManager.SetActiveScene(scene);
                for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
                {
                    Scene s = SceneManager.GetSceneAt(i);
                    if (s != scene) SceneManager.UnloadSceneAsync(s);
                }
            }
            Raise(newSceneCreated, scene, setup, mode);
            if (mode == NewSceneMode.Single) Raise(activeSceneChangedInEditMode, old, scene);
            EditorApplication.MarkHierarchyChanged();
            return scene;
        }

        // Each handler of a scene event runs; one that throws is logged and the others still run, as the editor does.
        static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (Delegate h in handlers.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Reset()
        {
            foreach (List<GameObject> roots in s_Saved.Values) foreach (GameObject g in roots) if (g != null) Object.DestroyImmediate(g);
            s_Saved.Clear();
        }
    }

    public class PreviewSceneStage : ScriptableObject
    {
        public Scene scene { get; internal set; }
    }

    // The prefab being edited in prefab mode; prefab mode is never open here.
    public class PrefabStage : PreviewSceneStage
    {
        public static event Action<PrefabStage> prefabStageClosing;
        public string assetPath { get; internal set; }
        public GameObject prefabContentsRoot { get; internal set; }

        public bool IsPartOfPrefabContents(GameObject gameObject) =>
            gameObject != null && prefabContentsRoot != null && gameObject.transform.IsChildOf(prefabContentsRoot.transform);
    }

    public static class PrefabStageUtility
    {
        public static PrefabStage GetCurrentPrefabStage() => null;
        public static PrefabStage GetPrefabStage(GameObject gameObject) => null;
    }
}
