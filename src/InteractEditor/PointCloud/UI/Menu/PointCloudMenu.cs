/*
 * Adds editor menu entries for point clouds: building physics for selected point clouds, importing
 * a point cloud file, opening the box editing tool, creating a scene object from an existing
 * database, and setting up intersection checks between meshes and a point cloud. Each entry works
 * on the current selection or on a file picked in a dialog. The two GameObject-menu entries that
 * add objects or components first require a valid license.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;
using xde.unity;
using InteractEditor.PointCloud;
using UnityEngine.SceneManagement;
using Interact.PointCloud;

namespace InteractEditor.PointCloud.UI.Menu {
    public class PointCloudMenu {

        [MenuItem("INTERACT/Physics/Physicalize Point Cloud", false, 1004)]
        [MenuItem("GameObject/INTERACT/Physics/Physicalize Point Cloud", false, 1004)]
        static void PhysicalizePointCloud() {
            // Runs convex decomposition once for each selected object that has either point cloud
            // component; other objects are skipped without a message.
            foreach (UnityEngine.GameObject go in Selection.gameObjects) {
                if (IsPointCloud(go)) {
                    ConvexDecomposition.Compute(go);
                }
            }
        }
        
        static bool IsPointCloud(UnityEngine.GameObject p_gameObject) {
            // Unity objects convert to true when present and not destroyed, so either component is
            // enough.
            return p_gameObject.GetComponent<OctopclTree>() || p_gameObject.GetComponent<OctopclTreeServer>();
        }

        [MenuItem("INTERACT/Import/Point Cloud", false, 1002)]
        public async static void ImportPointCloudLarge() {

            string filter = "Point Cloud files; *.e57; *.ptx; *.pts; *.las; *.db";

            // Open file dialog to get path(s) to files
            string path;
            // Vérifier si l'utilisateur a sélectionné un fichier
            if (!string.IsNullOrEmpty(path = EditorUtility.OpenFilePanel("Select File", "", filter))) {
                // Regular expression to match accented characters
                Regex accentRegex = new Regex(@"[ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõöùúûüýþÿ]");
                // Only the file name, without folder or extension, is tested against the listed
                // accented letters. A name without them is loaded as a GameObject point cloud;
                // cancelling the dialog returns an empty string and does nothing.
                if (!accentRegex.IsMatch(Path.GetFileNameWithoutExtension(path))) {
                    PointCloudLoader.LoadFile(new PointCloudSettings() {
                        m_filePath = path,
                        m_type = PclType.GameObject
                    }, true);
                }
                else {
                    Debug.LogError($"Import failed: file path '{path}' contains unsupported characters. " +
                                    "Please rename the file to contain only alphanumeric characters, underscores, and hyphens.");
                }
            }
        }

        [MenuItem("INTERACT/Graphics/Edit PointCloud", false, 1005)]
        [MenuItem("GameObject/INTERACT/Graphics/Edit PointCloud", false, 1005)]
        public async static void CutCropPcl() {
            // Opens the box tool only if the active object has a server point cloud component;
            // PointCloudTools then does its own point cloud lookup.
            if (Selection.activeGameObject == null) {
                EditorUtility.DisplayDialog("[Point Cloud]", "Please select a point cloud to edit.", "ok");
                return;
            }

            if (Selection.activeGameObject.GetComponent<OctopclTreeServer>() != null) {
                PointCloudTools.Activate();
            }
            else {
                EditorUtility.DisplayDialog("[Point Cloud]", "The selected object is not a point cloud.", "ok");
            }
        }

        [MenuItem("GameObject/INTERACT/Point Cloud/Import existing database", false, 1)]
        static async void CreateNewPointCloud() {
            if (!await InteractEditorUtility.ValidateLicense()) {
                return;
            }

            PointCloudSettings defaultSettings = new PointCloudSettings();
            string             filter          = "Database files; *.db";

            // Open file dialog to get path(s) to files
            string path  = EditorUtility.OpenFilePanel("Select Database", "", filter);
            // An empty path means the dialog was cancelled, so nothing is created.
            if (path.Length != 0) {
                defaultSettings.m_filePath = path;
            }
            else {
                return;
            }

            Undo.SetCurrentGroupName("Create new Point Cloud");

            // Creates one undoable object named after the database file, carrying server tree,
            // appearance, collider and manager components. File path and budgets come from new
            // default settings, Initialize runs before LoadFile, and the material is updated after
            // loading.
            UnityEngine.GameObject        GO            = new UnityEngine.GameObject(Path.GetFileNameWithoutExtension(defaultSettings.m_filePath));
            Undo.RegisterCreatedObjectUndo(GO, "Create new Pointer Cloud");
            OctopclTreeServer octopcl       = Undo.AddComponent<OctopclTreeServer>(GO);
            OctopclAppearance octopclAppears= Undo.AddComponent<OctopclAppearance>(GO);
            OctopclTreeCollider collider = Undo.AddComponent<OctopclTreeCollider>(GO);
            PointCloudManager pointCloudManager = Undo.AddComponent<PointCloudManager>(GO);
            
            octopcl.filePath        = defaultSettings.m_filePath;
            octopcl.pointBudget     = defaultSettings.m_pointBudget;
            octopcl.pointBudgetMem  = defaultSettings.m_pointBudgetMem;
            octopclAppears.appearance = Appearance.Servertree; // Set the point cloud type

            octopcl.Initialize();
            octopcl.LoadFile();
            octopclAppears.UpdateMaterial();

            EdlRendererFeatureSetup.PromptIfMissing();
        }

        [MenuItem("GameObject/INTERACT/Point Cloud/Check intersection", false, 2)]
        static async void CheckPclIntersection() {
            if (!await InteractEditorUtility.ValidateLicense()) {
                return;
            }

            Undo.SetCurrentGroupName("Check PCL Intersection");

            OctopclRaycastScene[] raycastScenes = UnityEngine.Object.FindObjectsByType<OctopclRaycastScene>(FindObjectsSortMode.None);
            // With no raycast scene object nothing is changed; otherwise the first one found
            // receives a collision scene component if it lacks one.
            if (raycastScenes.Length == 0) {
                return;
            }
            else {
                if (raycastScenes[0].gameObject.GetComponent<OctopclCollisionScene>() == null) {
                    Undo.AddComponent<OctopclCollisionScene>(raycastScenes[0].gameObject);
                }
            }

            foreach (var selection in Selection.gameObjects) {

                MeshFilter[] meshFilters = selection.GetComponentsInChildren<MeshFilter>();
                foreach (var meshFilter in meshFilters) {
                    // Meshes that already have the collider are skipped, so running this again
                    // adds no duplicate components; each new collider renderer is linked to the
                    // collider added with it.
                    if (meshFilter.gameObject.GetComponent<OctopclMeshCollider>() == null) {
                        var meshColliderRenderer = Undo.AddComponent<MeshColliderRenderer>(meshFilter.gameObject);
                        meshColliderRenderer.m_meshCollider = Undo.AddComponent<OctopclMeshCollider>(meshFilter.gameObject);
                    }
                }
            }
        }
    }
}
