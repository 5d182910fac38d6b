// Stand-in for the Unity editor: UnityEditorInternal (ReorderableList drawing through its callbacks, ComponentUtility).
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.Host;

namespace UnityEditorInternal
{
    /// <summary>
    /// ReorderableList draws a serialized array by index through its callbacks, and
    /// ComponentUtility keeps one copied component's type and snapshot for pasting.
    /// </summary>
    public class ReorderableList
    {
        public delegate void ElementCallbackDelegate(Rect rect, int index, bool isActive, bool isFocused);
        public delegate void HeaderCallbackDelegate(Rect rect);

        readonly bool m_DisplayHeader, m_DisplayAdd, m_DisplayRemove;

        public SerializedProperty serializedProperty { get; set; }
        public float elementHeight { get; set; } = 21f;
        int index = -1;
        public ElementCallbackDelegate drawElementCallback;
        public HeaderCallbackDelegate drawHeaderCallback;

        /// <summary>
        /// draggable and serializedObject are ignored here, so elements cannot be dragged to
        /// reorder as they can in Unity.
        /// </summary>
        public ReorderableList(SerializedObject serializedObject, SerializedProperty elements, bool draggable, bool displayHeader, bool displayAddButton, bool displayRemoveButton)
        {
            serializedProperty = elements;
            m_DisplayHeader = displayHeader;
            m_DisplayAdd = displayAddButton;
            m_DisplayRemove = displayRemoveButton;
        }

        // The header, each element once (through the callbacks, else as property fields), then the + and - buttons.
        public void DoLayoutList()
        {
            float y = 0f;
            if (m_DisplayHeader)
            {
                if (drawHeaderCallback != null) drawHeaderCallback(new Rect(0f, y, EditorGUIUtility.currentViewWidth, EditorGUIUtility.singleLineHeight));
                else GuiHost.Label(serializedProperty.displayName);
                y += EditorGUIUtility.singleLineHeight;
            }
            int count = serializedProperty.arraySize;
            for (int i = 0; i < count; i++, y += elementHeight)
            {
                var rect = new Rect(0f, y, EditorGUIUtility.currentViewWidth, elementHeight);
                // isFocused repeats isActive, and only + and - move the selection, whereas Unity
                // selects an element on click.
                if (drawElementCallback != null) drawElementCallback(rect, i, i == index, i == index);
                else EditorGUI.PropertyField(rect, serializedProperty.GetArrayElementAtIndex(i), true);
            }
            if (m_DisplayAdd && GuiHost.Button("+", "Add to the list"))
            {
                serializedProperty.InsertArrayElementAtIndex(serializedProperty.arraySize);
                index = serializedProperty.arraySize - 1;
            }
            if (m_DisplayRemove && serializedProperty.arraySize > 0 && GuiHost.Button("-", "Remove selection from the list"))
            {
                int i = index >= 0 && index < serializedProperty.arraySize ? index : serializedProperty.arraySize - 1;
                serializedProperty.DeleteArrayElementAtIndex(i);
                index = Math.Min(i, serializedProperty.arraySize - 1);
            }
        }
    }

    public sealed class ComponentUtility
    {
        static Type s_CopiedType;
        static UndoSnapshot s_Copied;

        public static bool MoveComponentUp(Component component)
        {
            if (component == null || component is Transform) return false;
            var list = component.gameObject.m_Components;
            int i = list.IndexOf(component);
            if (i <= 1) return false;
            list[i] = list[i - 1];
            list[i - 1] = component;
            return true;
        }

        public static bool CopyComponent(Component component)
        {
            if (component == null) return false;
            s_CopiedType = component.GetType();
            s_Copied = UndoSnapshot.Take(component);
            return true;
        }

        public static bool PasteComponentAsNew(GameObject go)
        {
            if (go == null || s_CopiedType == null) return false;
            Component c = go.AddComponent(s_CopiedType);
            if (c == null) return false;
            s_Copied.RestoreFieldsTo(c);
            return true;
        }
    }
}
