/*
 * Inspector for OctopclRaycastScene that adds a button which asks the component for an estimated
 * resolution.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomEditor(typeof(OctopclRaycastScene))]
    public class OctopclRaycastSceneEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclRaycastScene appearance = this.target as OctopclRaycastScene;

            DrawDefaultInspector();

            if (GUILayout.Button("Estimate Resolution"))
            {
                // The estimate overwrites whatever value is currently in the resolution field.
                appearance.resolution = appearance.estimateResolution();
            }
        }
    }
}
