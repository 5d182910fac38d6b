/*
 * Resolves editor operations against whatever the user is currently editing: the open prefab stage
 * if there is one, otherwise the regular scenes. Both helpers query PrefabStageUtility first and
 * branch on the result.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace InteractEditor
{
    public static class PrefabStageEditorUtility
    {
        #region Public Methods
        
        public static void MarkCurrentSceneDirty()
        {
            var l_currentPrefabStage = PrefabStageUtility.GetCurrentPrefabStage();
            
            if (l_currentPrefabStage != null)
            {
                EditorSceneManager.MarkSceneDirty(l_currentPrefabStage.scene);
            }
            else
            {
            
                EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
            }
        }
        
        public static T[] FindComponentsInCurrentStage<T>() where T : Component
        {
            var l_currentPrefabStage = PrefabStageUtility.GetCurrentPrefabStage();
            
            if (l_currentPrefabStage != null)
            {
                // If we are in a prefab stage, we need to find the components in the prefab contents
                List<T> l_components = new List<T>();
                // Searching from the stage scene's roots keeps results inside the prefab being
                // edited, and GetComponentsInChildren without arguments skips inactive objects.
                GameObject[] l_rootGameObjects = l_currentPrefabStage.scene.GetRootGameObjects();
                foreach (var l_gameObject in l_rootGameObjects)
                {
                    l_components.AddRange(l_gameObject.GetComponentsInChildren<T>());
                }

                return l_components.ToArray();
            }
            else
            {
                // Outside a prefab stage this searches all loaded scenes in no set order, and it
                // also skips inactive objects.
                return Object.FindObjectsByType<T>(FindObjectsSortMode.None);
            }
        }
        
        #endregion
    }
}
