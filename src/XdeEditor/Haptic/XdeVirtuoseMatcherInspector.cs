/*
 * Provides inspector support for XdeVirtuoseMatcher. A property drawer lets each callback entry
 * pick its trigger from the XdeVirtuose.Button enum. The custom editor shows the device field
 * above the inherited callback list.
 */
using System;
using UnityEngine;
using UnityEditor;
using UnityEditorInternal;
using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Haptic;

namespace XdeEditor.Haptic
{
        [CustomPropertyDrawer (typeof(XdeVirtuoseMatcher.XdeVirtuoseCallback))]
        public class XdeVirtuoseInteractionDrawer : XdeDeviceCallbackInteractionDrawer
        {
                /// <summary>
                /// Width of the button popup drawn at the left edge of each callback row.
                /// </summary>
                public override float KeyWidth { get { return 75f; } }

                public override void OnGUI (Rect position, SerializedProperty property, GUIContent label)
                {
                        // buttonCode is stored as an int. It is cast to the Button enum for the
                        // popup and back to an int to store, so the drawer edits the serialized
                        // value directly.
                        int buttonCode = property.FindPropertyRelative ("buttonCode").intValue;
                        buttonCode = (Int32)(XdeVirtuose.Button)EditorGUI.EnumPopup(new Rect(position.xMin, position.y, KeyWidth, EditorGUIUtility.singleLineHeight), new GUIContent(""), (XdeVirtuose.Button)buttonCode);
                        property.FindPropertyRelative("buttonCode").intValue = buttonCode;
                        // The base drawer renders the rest of the row after the popup.
                        base.OnGUI (position, property, label);
                }
        }

        [CustomEditor (typeof(XdeVirtuoseMatcher))]
        public class XdeVirtuoseMatcherInspector : XdeDeviceMatcherInspector
        {
                private SerializedProperty deviceProp;

                void OnEnable ()
                {
                        base.OnEnable ();
                        this.deviceProp = serializedObject.FindProperty ("device");
                        // Runs for every selected matcher in a multi-object selection, and sets
                        // the caller's methodIndex to -2 on each callback every time the inspector
                        // is enabled.
                        foreach (UnityEngine.Object ctarget in this.targets) {
                                XdeVirtuoseMatcher m = ctarget as XdeVirtuoseMatcher;
                                if (m.callbacks != null) {
                                        foreach (XdeVirtuoseMatcher.XdeVirtuoseCallback c in m.callbacks) {
                                                c.caller.methodIndex = -2;
                                        }
                                }
                        }
                }

                public override void OnInspectorGUI ()
                {
                        // Update pulls the current object values before drawing.
                        // ApplyModifiedProperties at the end commits any edits from the device
                        // field and the list.
                        serializedObject.Update ();
                        EditorGUILayout.PropertyField(deviceProp);
                        EditorGUILayout.BeginVertical ();
                        list.DoLayoutList ();
                        EditorGUILayout.EndVertical ();
                        serializedObject.ApplyModifiedProperties ();
                }
        }
}
