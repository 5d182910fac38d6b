/*
 * Draws a serialized array as a label, an editable size field and one unlabelled field per
 * element. Changes are written back only when something in this block was edited.
 */
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core {
    static class CollisionEditor {
		public static void DrawCollisionGroups (SerializedObject serializedObject, string propertyName, GUIContent cname) {
			var list = serializedObject.FindProperty(propertyName);
			var size = list.FindPropertyRelative("Array.size");

			EditorGUILayout.LabelField(cname);
			EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(size, new GUIContent("size"));
			EditorGUI.indentLevel++;
			int nbGroups = size.intValue;
			SerializedProperty iterator = size;
			// Moves from the size property to the first element. Next(false) skips children, so
			// each call steps to the following element.
			iterator.Next(false);
			for (int i = 0; i < nbGroups; ++i) {
                EditorGUILayout.PropertyField(iterator, GUIContent.none);
                iterator.Next(false);
            }
			EditorGUI.indentLevel--;
			if (EditorGUI.EndChangeCheck()) {
				serializedObject.ApplyModifiedProperties();
			}
		}
	}
}
