/*
 * Adds a menu entry that places an unpacked teleport anchor prefab in the open scene. The anchor
 * sits ten units along world Z, turned back toward the origin, and is then selected and framed in
 * the scene view.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;

namespace InteractEditor.Immersion
{
    /// <summary>
    /// Menu for locomotion functions in INTERACT.
    /// </summary>
    internal static class LocomotionMenu
    {
        #region [Options]

        /// <summary>
        /// Menu priority, which sets this item's place among the INTERACT menu entries.
        /// </summary>
        private const int OFFSET        = 2002;
        private const string MAIN_MENU  = "INTERACT/Locomotion/";

        #endregion

        #region [Menu Functions]

        /// <summary>
        /// Add anchor teleport prefab in simulation and place it in front of the player.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Teleport Anchor", false, OFFSET)]
        public static void AddTeleportAnchor()
        {
            Vector3 pos = new Vector3(0, 0.0f, 10);
            
            const string anchorAssetPath = "Assets/INTERACT/01_IMMERSION/Content/XRITK/Anchor/TeleportAnchor.prefab";
            GameObject anchor = (GameObject) PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>(anchorAssetPath));
            // Unpacking completely leaves a plain scene object with no link to the prefab asset.
            PrefabUtility.UnpackPrefabInstance(anchor, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);

            anchor.transform.position = pos;
            // A 180 degree yaw turns the anchor's forward axis to negative Z, facing back toward
            // the origin.
            anchor.transform.rotation = Quaternion.Euler(0f, 180.0f, 0f);

            Undo.RegisterCreatedObjectUndo(anchor, "Add Teleport Anchor");
            EditorSceneManager.MarkSceneDirty(anchor.scene);
            Selection.activeGameObject = anchor;

            SceneView sceneView = SceneView.lastActiveSceneView;
            // When no scene view exists, the anchor is still created and selected; only the
            // framing is skipped.
            if (!sceneView) return;
                
            sceneView.FrameSelected();
        }

        #endregion
    }
}
