/*
 * Inspector for OpenVRButtonMatcher that edits userId and type together under one undo step, and
 * shows the m_callbacks array as a reorderable list drawn through OpenVRButtonCallbackDrawer.
 * Matches the Flystick inspector, with these two fields in place of id and the joystick values.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core.Device;

namespace XdeEditor.Core.Device
{
    [CustomEditor(typeof(OpenVRButtonMatcher))]
    public class OpenVRButtonMatcherInspector : Editor
    {
        ReorderableList list;

        public void DrawKeyMatchCallback(Rect rect, int index, bool isActive, bool isFocused)
        {
            // To use arbitrary UI drawing functions for a property GUI, get the SerializedProperty using the reorderable list and then draw it using EditorGUI.PropertyField.

            SerializedProperty element = list.serializedProperty.GetArrayElementAtIndex(index);
            EditorGUI.PropertyField(rect, element);
        }

        void OnEnable()
        {

            foreach (UnityEngine.Object o in targets)
            {
                if ((o as OpenVRButtonMatcher).m_callbacks != null)
                {
                    foreach (OpenVRButtonMatcher.OpenVRButtonCallback c in (o as OpenVRButtonMatcher).m_callbacks)
                    {
                        // Every callback of every selected matcher gets methodIndex -2 when the
                        // inspector opens; matchers with a null list are skipped.
                        c.cbMatch.methodIndex = -2;
                    }
                }
            }

            // The flags make the list not draggable, show a header, and show the add and remove
            // buttons.
            list = new ReorderableList(serializedObject, serializedObject.FindProperty("m_callbacks"), false, true, true, true);
            list.elementHeight = 76f;

            list.drawElementCallback = DrawKeyMatchCallback;
        }

        public override void OnInspectorGUI()
        {
            OpenVRButtonMatcher krs = target as OpenVRButtonMatcher;
            // One change check covers both fields, so a change to either writes both under a
            // single undo record.
            EditorGUI.BeginChangeCheck();
            int userId = EditorGUILayout.IntField("User Id", krs.userId);
            OpenVRButtonMatcher.OpenVRType type = (OpenVRButtonMatcher.OpenVRType)EditorGUILayout.EnumPopup("Type", krs.type);
            if (EditorGUI.EndChangeCheck())
            {
                Undo.RecordObject(krs, "Edit OpenVR Button Matcher");
                krs.userId = userId;
                krs.type = type;
                EditorUtility.SetDirty(krs);
            }
            // Update must come before the list is drawn, and Apply after it, so that list edits
            // reach the object.
            serializedObject.Update();
            list.DoLayoutList();
            serializedObject.ApplyModifiedProperties();
        }
    }
}
