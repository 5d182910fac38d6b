/*
 * Unity inspector for XdeSweptVolume components. When the object has no SweptVolumeTrajectory
 * component, it draws a tinted warning block whose button selects the recorder window prefab and
 * deletes the inspected object with undo support. The button that opens the recorder window is
 * drawn in every case.
 */
using UnityEngine;

using UnityEditor;
using UnityEngine;
using Interact;
using RalmeTor.Core;

namespace InteractEditor
{
    [CustomEditor(typeof(XdeSweptVolume))]
    public class SweptVolumeInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            if((target as XdeSweptVolume).GetComponent<SweptVolumeTrajectory>() == null)
            {
                // BeginVertical returns the group's rect, so the translucent amber fill covers the
                // whole warning block; it is closed by the EndVertical below.
                EditorGUI.DrawRect(EditorGUILayout.BeginVertical(), new Color(1.0f, 0.8f, 0.0f, 0.25f));
                EditorGUILayout.Space(5);
                EditorGUILayout.BeginHorizontal();

                GUILayout.Label(EditorGUIUtility.IconContent("console.warnicon"), GUILayout.Width(20), GUILayout.Height(20));
                var lbStyle = new GUIStyle(EditorStyles.wordWrappedLabel);
                EditorGUILayout.LabelField("Your Swept Volume set-up seems incomplete, as it lacks SweptVolumeTrajectory script.\nWe recommend using INTERACT > Physics > Record swept volume to properly set it up.", EditorStyles.wordWrappedLabel);


                if (GUILayout.Button("Fix"))
                {
                    Selection.activeObject = SweptVolumeRecorderAPI.LoadSVRWindowPrefab();
                    // Deleting through Undo lets the user revert the removal.
                    Undo.DestroyObjectImmediate((target as XdeSweptVolume).gameObject);
                }


                EditorGUILayout.EndHorizontal();
                EditorGUILayout.Space(5);

                EditorGUILayout.EndVertical();
            }


            // Drawn whether or not the warning appears.
            if (GUILayout.Button("Open Swept Volume Recorder Window"))
            {
                SweptVolumeRecorderWindow.OpenWindow();
            }
        }
    }
}
