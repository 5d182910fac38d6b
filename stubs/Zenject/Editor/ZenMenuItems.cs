// Replaces the menu item of Zenject's editor that puts a scene context in the open scene.
using UnityEditor;
using UnityEngine;

namespace Zenject.Internal
{
    public static class ZenMenuItems
    {
        /// <summary>A new root object "SceneContext" carrying a SceneContext, selected, as Zenject's editor makes it.</summary>
        [MenuItem("GameObject/Zenject/Scene Context", false, 9)]
        public static void CreateSceneContext(MenuCommand menuCommand)
        {
            var gameObject = new GameObject("SceneContext");
            gameObject.AddComponent<SceneContext>();
            Undo.RegisterCreatedObjectUndo(gameObject, "Create SceneContext");
            Selection.activeGameObject = gameObject;
        }
    }
}
