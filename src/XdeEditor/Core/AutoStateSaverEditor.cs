using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// custom editor for various settings
    /// </summary>
    [CustomEditor(typeof(XdeAutoStateSaver))]
    public class AutoStateSaverEditor : Editor
    {
        /// <summary>
        /// The overwriting of the gui is necessary to add a button to right a nice browser
        /// to the save folder.
        /// the rest is displayed bu the default inspector.
        /// </summary>
        public override void OnInspectorGUI()
        {
            SerializedProperty saveFolder = serializedObject.FindProperty("saveFolder");
            if (GUILayout.Button("Pick Save Folder "))
            {
                // The panel returns an empty string, not null, when cancelled, so the check below
                // treats an empty result as a cancel and keeps the folder.
                string  bathpath = EditorUtility.OpenFolderPanel("Select save folder", "", "Saves");

                if (!string.IsNullOrEmpty(bathpath))
                {
                    Debug.Log("OK");
                    saveFolder.stringValue = bathpath;
                }
            }

            // Applied before DrawDefaultInspector so the picked folder is visible in the default
            // fields this frame.
            serializedObject.ApplyModifiedProperties();

            // Draws every serialized field, saveFolder included, below the button.
            base.DrawDefaultInspector();

            if (GUILayout.Button("Load Last Save"))
            {
                (target as XdeAutoStateSaver).LoadLastSave();
            }

            serializedObject.ApplyModifiedProperties();
        }

    }
}
