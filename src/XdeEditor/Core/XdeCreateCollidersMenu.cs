/*
 * Adds a GameObject/Xde menu entry at priority 10 that passes its MenuCommand to
 * XdeCreateColliders.CreateCustomGameObject.
 */
using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core {
    public class XdeCreateCollidersMenu {

        [MenuItem("GameObject/Xde/Create Default Colliders", false, 10)]
        static void CreateCustomGameObject(MenuCommand menuCommand) {
            XdeCreateColliders.CreateCustomGameObject(menuCommand);
        }
    }
}
