/*
 * Adds start and stop buttons for XdeVisualField below its default inspector, shown only in play
 * mode; IsComputing decides which one appears, so a single button switches between the two states.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Ergo;

namespace XdeEditor.Ergo
{
    [CustomEditor(typeof(XdeVisualField))]
    public class XdeVisualFieldInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeVisualField script = target as XdeVisualField;

            DrawDefaultInspector();

            serializedObject.Update();

            // Outside play mode, only the default fields are drawn.
            if (Application.isPlaying)
            {
                EditorGUILayout.BeginHorizontal();
                if (!script.IsComputing && GUILayout.Button("Start Computing"))
                {
                    script.StartComputing();
                }

                if (script.IsComputing && GUILayout.Button("Stop Computing"))
                {
                    script.StopComputing();
                }
                EditorGUILayout.EndHorizontal();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
