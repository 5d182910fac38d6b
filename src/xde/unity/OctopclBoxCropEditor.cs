/*
 * Inspector for OctopclBoxCrop that draws the serialized fields and adds an "export" button, which
 * exports under the GameObject's name with a "_crop" suffix.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomEditor(typeof(OctopclBoxCrop))]
    public class OctopclBoxCropEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclBoxCrop appearance = this.target as OctopclBoxCrop;
            OctopclTreeServer tree = appearance.gameObject.GetComponent< OctopclTreeServer >();

            DrawDefaultInspector();

            if (GUILayout.Button("export"))
            {
                // The export name comes from the GameObject, so an object named Scan exports as
                // Scan_crop.
                appearance.Export(appearance.gameObject.name + "_crop");
            }
        }
    }
}
