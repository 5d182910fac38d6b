/*
 * Adds a collapsible Params section under the default XdePosture inspector that lists indices 0
 * through 45, each labelled by casting the index to posture_parameters. A value comes from
 * script.parameters when the list exists and is long enough; otherwise the row shows 0, so a null
 * or short list never causes an index error.
 */
using System;
using UnityEditor;
using UnityEngine;

using xde_types.ergo;
using RalmeTor.Ergo;

namespace XdeEditor.Ergo
{
    [CustomEditor(typeof(XdePosture))]
    public class XdePostureInspector : Editor
    {
        private bool showParams;

        public override void OnInspectorGUI()
        {
            XdePosture script = target as XdePosture;

            DrawDefaultInspector();
            showParams = EditorGUILayout.Foldout(showParams,
                new GUIContent("Params"));
            if (showParams)
            {
                EditorGUI.indentLevel = 1;
                for (int i = 0; i < 46; ++i)
                {
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField(((posture_parameters)i).ToString());
                    if (script.parameters != null && i < script.parameters.Count)
                    {
                        EditorGUILayout.DoubleField(script.parameters[i]);
                    }
                    else
                    {
                        EditorGUILayout.DoubleField(0);
                    }
                    EditorGUILayout.EndHorizontal();
                }
                EditorGUI.indentLevel = 0;
            }
        }
    }
}
