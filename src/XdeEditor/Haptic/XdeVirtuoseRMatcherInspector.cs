/*
 * Provides inspector support for XdeRaptorMatcher. A property drawer lets each callback entry pick
 * its trigger from the XdeRaptor.Button enum. The custom editor shows the device field above the
 * inherited callback list.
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
        // the class, not the haptic SDK's namespace of the same name
        using XdeRaptor = RalmeTor.Haptic.XdeRaptor;
        [CustomPropertyDrawer (typeof(XdeRaptorMatcher.XdeRaptorCallback))]
        public class XdeVirtuoseRInteractionDrawer : XdeDeviceCallbackInteractionDrawer
        {
                /// <summary>
                /// Width of the button popup at the left of each callback row, wider than the 75
                /// used for XdeVirtuose callbacks.
                /// </summary>
                public override float KeyWidth { get { return 130f; } }

                public override void OnGUI (Rect position, SerializedProperty property, GUIContent label)
                {
                        // The int buttonCode is cast to XdeRaptor.Button for the popup and back to
                        // an int before it is stored in the serialized property.
                        int buttonCode = property.FindPropertyRelative ("buttonCode").intValue;
                        buttonCode = (Int32)(XdeRaptor.Button)EditorGUI.EnumPopup(new Rect(position.xMin, position.y, KeyWidth, EditorGUIUtility.singleLineHeight), new GUIContent(""), (XdeRaptor.Button)buttonCode);
                        property.FindPropertyRelative("buttonCode").intValue = buttonCode;
                        // The base drawer renders the remainder of the row after the popup.
                        base.OnGUI (position, property, label);
                }
        }

        [CustomEditor (typeof(XdeRaptorMatcher))]
        public class XdeVirtuoseRMatcherInspector : XdeDeviceMatcherInspector
        {
                void OnEnable ()
                {
                        base.OnEnable ();
                        // Sets the caller's methodIndex to -2 on every callback of every selected
                        // matcher each time the inspector is enabled; a matcher with null
                        // callbacks is skipped.
                        foreach (UnityEngine.Object ctarget in this.targets) {
                                XdeRaptorMatcher m = ctarget as XdeRaptorMatcher;
                                if (m.callbacks != null) {
                                        foreach (XdeRaptorMatcher.XdeRaptorCallback c in m.callbacks) {
                                                c.caller.methodIndex = -2;
                                        }
                                }
                        }
                }

                public override void OnInspectorGUI ()
                {
                        // Refreshes from the objects before drawing and commits edits afterwards.
                        // The device property is looked up on each repaint rather than cached.
                        serializedObject.Update ();
                        EditorGUILayout.PropertyField(serializedObject.FindProperty ("device"));
                        EditorGUILayout.BeginVertical ();
                        list.DoLayoutList ();
                        EditorGUILayout.EndVertical ();
                        serializedObject.ApplyModifiedProperties ();
                }
        }
}
