/*
 * Editor layout helper that draws a label at the current label width beside a compact button. The
 * supplied action runs only on the frame the button is clicked.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.UI
{
    internal static class EditorGUILayoutUtils
    {
        public static void LabelledButton(string p_label, string p_button, string p_tooltip, Action p_action)
        {
            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.LabelField(p_label, GUILayout.Width(EditorGUIUtility.labelWidth));
            if (GUILayout.Button(new GUIContent(p_button, p_tooltip), GUILayout.ExpandWidth(false)))
            {
                p_action.Invoke();
            }
            EditorGUILayout.EndHorizontal();
        }
    }
}
