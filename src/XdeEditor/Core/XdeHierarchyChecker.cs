/*
 * Registers editor callbacks once when the editor loads. When the editor is fully back in edit
 * mode, the play-mode callback clears the deprecated-persistence mark on every rigid body found.
 * Each hierarchy change asks the mesh colliders under the selected objects to correct their
 * persistence files, but only when server settings and a scene instance exist.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    [InitializeOnLoad]
    public class XdeHierarchyChecker
    {
        static XdeHierarchyChecker()
        {
            EditorApplication.hierarchyChanged += OnHierarchyChangedCallback;
            EditorApplication.playModeStateChanged += MarkAllPersistenceAsUptodate;
        }

        private static void MarkAllPersistenceAsUptodate(PlayModeStateChange p_stateChange)
        {
            // playModeStateChanged fires on several transitions; this check limits the reset to
            // when the editor is neither playing nor about to change mode.
            if (!EditorApplication.isPlayingOrWillChangePlaymode && !EditorApplication.isPlaying)
            {
                RalmeTor.Core.XdeRigidBody[] l_rigidBodies = Object.FindObjectsByType<RalmeTor.Core.XdeRigidBody>(FindObjectsSortMode.InstanceID);
                foreach (RalmeTor.Core.XdeRigidBody l_rigidBody in l_rigidBodies)
                {
                    l_rigidBody.MarkPersistenceAsDeprecated(false);
                }
            }
        }

        private static void OnHierarchyChangedCallback()
        {
            // Only selected objects and their children are processed, so an empty selection ends
            // the callback here.
            if (Selection.gameObjects.Length == 0)
            {
                return;
            }

            XdeEditor.Network.ServerSettings serverSettings = XdeEditor.Network.ServerSettings.GetServerSettings();
            if (serverSettings == null)
                return;

            RalmeTor.Core.XdeScene sceneInstance = RalmeTor.Core.XdeScene.Instance;
            if (sceneInstance == null)
                return;

            for (int l_selectedObjectIndex = 0; l_selectedObjectIndex < Selection.gameObjects.Length; ++l_selectedObjectIndex)
            {
                GameObject l_selectedObject = Selection.gameObjects[l_selectedObjectIndex];

                RalmeTor.Core.XdeMeshCollider[] l_MeshColliders = l_selectedObject.GetComponentsInChildren<RalmeTor.Core.XdeMeshCollider>();

                foreach (RalmeTor.Core.XdeMeshCollider l_collider in l_MeshColliders)
                {
                    l_collider.CorrectPersistenceFile();
                }
            }
        }
    }
}
