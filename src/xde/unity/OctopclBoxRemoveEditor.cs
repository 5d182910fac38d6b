/*
 * Inspector for OctopclBoxRemove that draws the default fields, then a "remove" button, and a
 * vacuum button only in one case.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomEditor(typeof(OctopclBoxRemove))]
    public class OctopclBoxRemoveEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclBoxRemove appearance = this.target as OctopclBoxRemove;

            DrawDefaultInspector();

            if (GUILayout.Button("remove"))
            {
                appearance.Remove();
            }

            // The vacuum button appears only when the same GameObject also has an
            // OctopclTreeServer component.
            if (appearance.gameObject.GetComponent<OctopclTreeServer>() != null)
            {
                if (GUILayout.Button("vaccum"))
                {
                    appearance.Vacuum();
                }
            }
        }
    }
}
