/*
 * Inspector for ArtFlystickMatcher that shows an editable id with undo, two read-only joystick
 * values, and the m_callbacks array as a reorderable list. Each element of the list is drawn by
 * ArtFlystickCallbackDrawer through PropertyField.
 */
using System;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core.Device;

namespace XdeEditor.Core.Device
{
    [CustomEditor(typeof(ArtFlystickMatcher))]
    public class ArtFlystickMatcherInspector : Editor
    {
        ReorderableList list;

        public void DrawKeyMatchCallback(Rect rect, int index, bool isActive, bool isFocused)
        {
            // To use arbitrary UI drawing functions for a property GUI, get the SerializedProperty using the reorderable list and then draw it using EditorGUI.PropertyField.

            SerializedProperty element = list.serializedProperty.GetArrayElementAtIndex(index);
            // PropertyField hands the element to the custom drawer registered for the callback
            // type.
            EditorGUI.PropertyField(rect, element);
        }

        void OnEnable()
        {

            foreach (UnityEngine.Object o in targets)
            {
                if ((o as ArtFlystickMatcher).m_callbacks != null)
                {
                    foreach (ArtFlystickMatcher.ArtFlystickCallback c in (o as ArtFlystickMatcher).m_callbacks)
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
            // 76 pixels leaves room for the drawer's two rows.
            list.elementHeight = 76f;

            list.drawElementCallback = DrawKeyMatchCallback;
        }

        public override void OnInspectorGUI()
        {
            ArtFlystickMatcher krs = target as ArtFlystickMatcher;
            int newId = EditorGUILayout.IntField("Id", krs.id);
            // Only the first target is edited here, so a multi-selection does not share this id.
            if (newId != krs.id)
            {
                Undo.RecordObject(krs, "Change Id");
                krs.id = newId;
                EditorUtility.SetDirty(krs);
            }
            // Disabled fields only display the joystick values; the unchanged values are written
            // back.
            GUI.enabled = false;
            krs.joystickX = EditorGUILayout.FloatField("Joystick X", krs.joystickX);
            krs.joystickY = EditorGUILayout.FloatField("Joystick Y", krs.joystickY);
            GUI.enabled = true;
            // Update must come before the list is drawn, and Apply after it, so that list edits,
            // reorders, adds and removes reach the object.
            serializedObject.Update();
            list.DoLayoutList();            
            serializedObject.ApplyModifiedProperties();
        }
    }
}
