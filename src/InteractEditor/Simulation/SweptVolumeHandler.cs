/*
 * Records an XdeSweptVolume's trajectory in play mode, outlining the Game and Scene views in red
 * meanwhile. On stop it computes the volume and saves it as a mesh asset and a prefab under the
 * export folder. The scene is not changed during play. Instead a Request is queued, and the prefab
 * is instantiated under the same parent once the editor is back in edit mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEditor.SceneManagement;
using XdeEditor.Core;
using RalmeTor.Core;
using Debug = UnityEngine.Debug;

namespace InteractEditor.Simulation
{
    public static class SweptVolumeHandler
    {
        const string EXPORT_PATH = "Assets/INTERACT_DATA/SweptVolumes";
        const string MATERIAL_PATH = EXPORT_PATH + "/SweptMaterial.mat";

        /// <summary>
        /// Pending prefab placements. CreatePrefab fills the list during play mode, and
        /// ApplyRequests drains it on entering edit mode.
        /// </summary>
        static readonly List<Request> s_requests = new List<Request>();

        /// <summary>
        /// Keeps a direct parent reference plus the parent's scene path and hierarchy path. The
        /// reference is used while it still resolves; the paths are used when it does not.
        /// </summary>
        struct Request
        {
            public Transform parent;
            public string prefab;
            public string parentScene;
            public string parentPath;
        }

        /// <summary>
        /// A static constructor runs on first use of the class, so the play-mode hook is registered
        /// once the inspector or a recording touches it.
        /// </summary>
        static SweptVolumeHandler()
        {
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
        }
        /// <summary>
        /// Finds views by type name. It adds a 5-pixel red border when recording and sets the
        /// widths back to 0 otherwise; the colours stay set but are invisible at zero width.
        /// </summary>
        private static void DisplayRecordMode(bool p_isRecording)
        {
            if (p_isRecording)
            {
                foreach (var window in Resources.FindObjectsOfTypeAll<EditorWindow>())
                {
                    if (window.GetType().Name == "GameView" || window.GetType().Name == "SceneView")
                    {
                        window.rootVisualElement.style.borderBottomColor = Color.red;
                        window.rootVisualElement.style.borderTopColor = Color.red;
                        window.rootVisualElement.style.borderRightColor = Color.red;
                        window.rootVisualElement.style.borderLeftColor = Color.red;

                        window.rootVisualElement.style.borderBottomWidth = 5f;
                        window.rootVisualElement.style.borderTopWidth = 5f;
                        window.rootVisualElement.style.borderRightWidth = 5f;
                        window.rootVisualElement.style.borderLeftWidth = 5f;
                    }
                }
            }
            else
            {
                foreach (var window in Resources.FindObjectsOfTypeAll<EditorWindow>())
                {
                    if (window.GetType().Name == "GameView" || window.GetType().Name == "SceneView")
                    {
                        window.rootVisualElement.style.borderBottomWidth = 0f;
                        window.rootVisualElement.style.borderTopWidth = 0f;
                        window.rootVisualElement.style.borderRightWidth = 0f;
                        window.rootVisualElement.style.borderLeftWidth = 0f;
                    }
                }
            }
        }

        internal static void Record(XdeSweptVolume p_sweptVolume, bool p_append = false)
        {
            p_sweptVolume.LaunchTrajectoryRecording(p_append);
            DisplayRecordMode(true);
        }

        /// <summary>
        /// Clears the border, then awaits the stop and the volume computation before any asset
        /// work, because the mesh saved below is read from sweptVolumeMeshFilter afterwards.
        /// </summary>
        internal static async void SaveRecord(XdeSweptVolume p_sweptVolume)
        {
            DisplayRecordMode(false);

            await p_sweptVolume.StopTrajectoryRecordingAsync();
            await p_sweptVolume.ComputeTrajectorySweptVolumeAsync();

            // The folder must exist before FetchSweptMaterial or CreateAsset write into it.
            if (!Directory.Exists(EXPORT_PATH))
                Directory.CreateDirectory(EXPORT_PATH);

            p_sweptVolume.sweptVolumeMeshRenderer.sharedMaterial = FetchSweptMaterial();
            p_sweptVolume.meshName = p_sweptVolume.target.name;

            // Removes every character that is invalid in file names or paths. For example, a
            // target named "Arm/Tool" becomes "ArmTool", so the name can be used in the asset file
            // name.
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            foreach (var c in invalidChars)
            {
                p_sweptVolume.meshName = p_sweptVolume.meshName.Replace(c.ToString(), "");
            }

            // The timestamp prefix gives each save its own file names for the same part, down to
            // the second.
            var fileName = $"{DateTime.Now:yyyyMMdd_hhmmss_}{p_sweptVolume.meshName}";

            // 32-bit indices let the mesh hold more than 65,535 vertices.
            var mesh = new Mesh
            {
                name = fileName,                
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };

            // raw copy for byte safety
            mesh.vertices = p_sweptVolume.sweptVolumeMeshFilter.mesh.vertices;
            mesh.triangles = p_sweptVolume.sweptVolumeMeshFilter.mesh.triangles;
            mesh.normals = p_sweptVolume.sweptVolumeMeshFilter.mesh.normals;
            mesh.uv = p_sweptVolume.sweptVolumeMeshFilter.mesh.uv;
 
            var meshPath = Path.Combine(EXPORT_PATH, fileName + ".asset");
            var prefabPath = Path.Combine(EXPORT_PATH, fileName + ".prefab");

            AssetDatabase.CreateAsset(mesh, meshPath);
            AssetDatabase.SaveAssets();    
            p_sweptVolume.sweptVolumeMeshFilter.mesh = mesh;

            CreatePrefab(p_sweptVolume.transform, mesh, prefabPath);
        }
        /// <summary>
        /// Any play-mode transition clears the border, so leaving play mode mid-recording leaves no
        /// red outline. Queued prefabs are placed only once edit mode is entered, when scene
        /// changes persist.
        /// </summary>
        static void OnPlayModeStateChanged(PlayModeStateChange p_state)
        {
            DisplayRecordMode(false);
            if (p_state == PlayModeStateChange.EnteredEditMode)
                ApplyRequests();
        }
        /// <summary>
        /// Builds a temporary object carrying the mesh and the swept material, saves it as a prefab
        /// asset and queues its placement under p_parent. It then destroys the temporary object so
        /// that only the asset remains.
        /// </summary>
        static void CreatePrefab(Transform p_parent, Mesh p_mesh, string p_path)
        {
            var go = new GameObject(Path.GetFileNameWithoutExtension(p_path));
            var meshFilter = Undo.AddComponent<MeshFilter>(go);
            meshFilter.mesh = p_mesh;
            Undo.AddComponent<MeshRenderer>(go).sharedMaterial = FetchSweptMaterial();
            PrefabUtility.SaveAsPrefabAsset(go, p_path);

            // The scene path and hierarchy path are captured now, while p_parent is still alive,
            // for use after play mode ends.
            s_requests.Add(new Request
            {
                parent = p_parent,
                prefab = p_path,
                parentScene = p_parent.gameObject.scene.path,
                parentPath = GetHierarchyPath(p_parent)
            });
            Undo.DestroyObjectImmediate(go);
            Debug.Log("[SweptVolumeHandler] Mesh loaded");
        }
        static void ApplyRequests()
        {
            foreach (var request in s_requests)
            {
                // Unity's null check treats a destroyed play-mode Transform as null, so the saved
                // paths are used to look up the edit-mode counterpart. If that also fails, parent
                // is null and the prefab is instantiated without a parent.
                var parent = request.parent != null ? request.parent : FindEditParent(request);
                PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>(request.prefab), parent);
            }
            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
            s_requests.Clear();
        }

        /// <summary>
        /// Builds a slash-separated path from the root down. For example, Tool under Arm under
        /// Robot gives "Robot/Arm/Tool".
        /// </summary>
        static string GetHierarchyPath(Transform p_transform)
        {
            var path = p_transform.name;
            for (var t = p_transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        static Transform FindEditParent(Request p_request)
        {
            if (string.IsNullOrEmpty(p_request.parentPath))
                return null;
            var scene = SceneManager.GetSceneByPath(p_request.parentScene);
            if (!scene.IsValid() || !scene.isLoaded)
                return null;
            // For "Robot/Arm/Tool", rootName is "Robot" and "Arm/Tool" is searched below it; a
            // path without a slash resolves to the root itself. Roots sharing the name are tried
            // in turn until one contains the rest.
            var slash = p_request.parentPath.IndexOf('/');
            var rootName = slash < 0 ? p_request.parentPath : p_request.parentPath.Substring(0, slash);
            foreach (var root in scene.GetRootGameObjects())
            {
                if (root.name != rootName)
                    continue;
                if (slash < 0)
                    return root.transform;
                var found = root.transform.Find(p_request.parentPath.Substring(slash + 1));
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Loads the shared material asset, or creates it once as blue at 0.5 alpha when absent.
        /// Both the volume renderer and the prefab use the same asset.
        /// </summary>
        static Material FetchSweptMaterial()
        {
            var mat = AssetDatabase.LoadAssetAtPath<Material>(MATERIAL_PATH);
            if (!mat)
            {
                mat = new Material(UnityEngine.Shader.Find("Transparent/Diffuse"))
                {
                    color = new Color(0, 0, 1, 0.5f)
                };
                AssetDatabase.CreateAsset(mat, MATERIAL_PATH);
                AssetDatabase.SaveAssets();
            }

            return mat;
        }

        /// <summary>
        /// Recording is allowed only in play mode while physics is active.
        /// </summary>
        public static bool CanRecord() {
            return Application.isPlaying && XdeSceneInspector.IsPhysicActive;
        }
    }
}
