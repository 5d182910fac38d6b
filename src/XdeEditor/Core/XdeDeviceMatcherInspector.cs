/*
 * Base inspector for device matchers: a "device" field followed by a reorderable list of the
 * "callbacks" array, with each element drawn by that element type's property drawer.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

namespace XdeEditor.Core
{
    public class XdeDeviceMatcherInspector : Editor
    {
        protected ReorderableList list;

        public void DrawButtonCallback(Rect rect, int index, bool isActive, bool isFocused)
        {
            SerializedProperty element = list.serializedProperty.GetArrayElementAtIndex(index);
            EditorGUI.PropertyField(rect, element);
        }

        public void DrawButtonHeaderCallback(Rect rect)
        {
            EditorGUI.LabelField(rect, "Callback ()");
        }

        /// <summary>
        /// Protected so that subclasses that hide it can still build the list through
        /// base.OnEnable.
        /// </summary>
        protected void OnEnable()
        {
            // The four flags turn on dragging, the header, and the add and remove buttons.
            list = new ReorderableList(serializedObject, serializedObject.FindProperty("callbacks"),
                                                true, true, true, true);

            list.drawElementCallback = DrawButtonCallback;
            list.drawHeaderCallback = DrawButtonHeaderCallback;

            // Five lines per element fit the callback drawer's layout: one key row, a 2-pixel gap
            // and a three-line caller field.
            list.elementHeight = EditorGUIUtility.singleLineHeight * 5;
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            EditorGUILayout.PropertyField(serializedObject.FindProperty("device"), new GUIContent("Device"));
            EditorGUILayout.BeginVertical();
            list.DoLayoutList();
            EditorGUILayout.EndVertical();
            serializedObject.ApplyModifiedProperties();
        }
    }
}
