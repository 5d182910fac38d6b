/*
 * Draws an editor inspector for a skeleton tracker component in two parts. CustomOnInspectorGUI
 * takes the joint-name choices and device preset names from its caller and stores them in static
 * fields. It then draws the default fields, a device preset picker and a collapsible Advanced
 * section; the section's fields go through serializedObject, while its Update buttons call the
 * tracker directly. The nested PairIntStringDrawer draws each PairIntString as one row and reads
 * the same static choices, so its popup lists whatever CustomOnInspectorGUI stored last.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSkeletonTracker))]
    abstract public class XdeSkeletonTrackerInspector : Editor
    {
        /// <summary>
        /// Index into devicePresets chosen in the popup; it lives on this editor instance only and
        /// is not saved in the tracker.
        /// </summary>
        private int devicePresetIndex = 0;
        /// <summary>
        /// Preset type parsed from the popup's current entry on each pass; the button reads the
        /// value stored by the previous pass, because the popup is drawn after the button.
        /// </summary>
        private XdeSkeletonDevice.SkeletonDeviceType devicePresetType;
        /// <summary>
        /// Foldout states, kept per editor instance so the sections stay open or closed between
        /// repaints.
        /// </summary>
        private bool showAdvanced = false;
        private bool showUntrackedBones = false;
        private bool showOffsets = false;

        /// <summary>
        /// Static so that the nested drawer, which has no reference to this editor, can read the
        /// joint names last passed in.
        /// </summary>
        static string[] choices = new string[0];
        static string[] devicePresets = new string[0];

        /// <summary>
        /// Draws the full inspector from the given joint names and preset names. It replaces the
        /// static arrays first, so any PairIntString fields drawn during this pass use the same
        /// choices.
        /// </summary>
        public void CustomOnInspectorGUI(string[] _choices, string[] _devicePresets)
        {
            choices = _choices;
            devicePresets = _devicePresets;
            XdeSkeletonTracker tracker = target as XdeSkeletonTracker;
            
            DrawDefaultInspector();

            // Refreshes the serialized copy so the FindProperty fields below show the tracker's
            // current values; the edits are written back by ApplyModifiedProperties at the end.
            serializedObject.Update();

            // Device presets
            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Set Device Preset"))
            {
                tracker.UpdateBoneMapping(devicePresetType);
            }
            // The preset name is parsed by Enum.Parse into SkeletonDeviceType, so each entry must
            // match an enum member's name exactly.
            devicePresetIndex = EditorGUILayout.Popup(devicePresetIndex, devicePresets);
            devicePresetType = (XdeSkeletonDevice.SkeletonDeviceType)Enum.Parse(typeof(XdeSkeletonDevice.SkeletonDeviceType), devicePresets[devicePresetIndex]);
            EditorGUILayout.EndHorizontal();

            showAdvanced = EditorGUILayout.Foldout(showAdvanced, new GUIContent("Advanced"));
            if (showAdvanced)
            {
                EditorGUILayout.PropertyField(serializedObject.FindProperty("autoAttach"));
                EditorGUILayout.PropertyField(serializedObject.FindProperty("calibBaseFrame"));

                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(serializedObject.FindProperty("useColocation"));
                // Calls the tracker directly, not through serializedObject, so it runs against the
                // values the tracker held before this pass's property edits are applied at the
                // end.
                if (GUILayout.Button("Update"))
                {
                    tracker.UpdateColocation();
                }
                EditorGUILayout.EndHorizontal();
                // Indents the fields that belong to the toggle above; the level goes back to 0
                // once the group is done.
                EditorGUI.indentLevel = 1;
                EditorGUILayout.PropertyField(serializedObject.FindProperty("targetOffset"));
                showOffsets = EditorGUILayout.Foldout(showOffsets, new GUIContent("Custom Offsets"));
                if (showOffsets)
                {
                    EditorGUI.indentLevel = 2;
                    var customOffsets = serializedObject.FindProperty("customTargetOffsets");
                    for (int i = 0; i < customOffsets.arraySize; i++)
                    {
                        var item = customOffsets.GetArrayElementAtIndex(i);
                        EditorGUILayout.BeginHorizontal();
                        EditorGUILayout.PropertyField(item.FindPropertyRelative("index"));
                        // Deletion waits until both rows are drawn, so the disp field is still
                        // drawn from the element fetched at the top of this iteration.
                        bool deleteElement = false;
                        if (GUILayout.Button("X"))
                        {
                            deleteElement = true;
                        }
                        EditorGUILayout.EndHorizontal();
                        EditorGUILayout.BeginHorizontal();
                        EditorGUILayout.PropertyField(item.FindPropertyRelative("disp"));
                        EditorGUILayout.EndHorizontal();
                        if (deleteElement)
                        {
                            customOffsets.DeleteArrayElementAtIndex(i);
                        }
                    }
                    EditorGUILayout.BeginHorizontal();
                    // The empty label takes up the left part of the row, which pushes the add
                    // button to the right.
                    EditorGUILayout.LabelField("");
                    if (GUILayout.Button("Add Custom Offset"))
                    {
                        // Appends one element at the end of the custom offset array; no starting
                        // values are set for it here.
                        customOffsets.InsertArrayElementAtIndex(customOffsets.arraySize);
                    }
                    EditorGUILayout.EndHorizontal();
                }
                EditorGUI.indentLevel = 0;

                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(serializedObject.FindProperty("useTaus"));
                if (GUILayout.Button("Update"))
                {
                    tracker.UpdateTaus();
                }
                EditorGUILayout.EndHorizontal();
                EditorGUI.indentLevel = 1;
                EditorGUILayout.PropertyField(serializedObject.FindProperty("transTau"));
                EditorGUILayout.PropertyField(serializedObject.FindProperty("rotTau"));
                EditorGUI.indentLevel = 0;

                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(serializedObject.FindProperty("useSaturation"));
                if (GUILayout.Button("Update"))
                {
                    tracker.UpdateSaturation();
                }
                EditorGUILayout.EndHorizontal();
                EditorGUI.indentLevel = 1;
                EditorGUILayout.PropertyField(serializedObject.FindProperty("transSaturation"));
                EditorGUILayout.PropertyField(serializedObject.FindProperty("rotSaturation"));
                EditorGUI.indentLevel = 0;

                EditorGUILayout.PropertyField(serializedObject.FindProperty("resetOnDetach"));

                showUntrackedBones = EditorGUILayout.Foldout(showUntrackedBones, new GUIContent("Untracked bones gains"));
                if (showUntrackedBones)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.BeginHorizontal();
                    // Only the label shown changes; the serialized field name stays
                    // usePredefinedUntrackedBoneGains.
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("usePredefinedUntrackedBoneGains"), new GUIContent("Use Predefined Gains"));
                    if (GUILayout.Button("Update"))
                    {
                        tracker.UpdateUntrackedBoneGains();
                    }
                    EditorGUILayout.EndHorizontal();
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("defaultUntrackedBoneGain"), new GUIContent("Default Gain"));
                    var untrackedBoneGains = serializedObject.FindProperty("customUntrackedBoneGains");
                    for (int i = 0; i < untrackedBoneGains.arraySize; i++)
                    {
                        var customGain = untrackedBoneGains.GetArrayElementAtIndex(i);
                        EditorGUILayout.BeginHorizontal();
                        // FindIndex returns -1 when the stored name is not among choices, and
                        // Mathf.Max turns that into 0. For example, a stored name missing from
                        // choices shows the first choice.
                        int selectedIndex = EditorGUILayout.Popup(Mathf.Max(0, Array.FindIndex(choices, (x => x == customGain.FindPropertyRelative("name").stringValue))), choices);
                        // The chosen entry is written back on every pass, so an unknown name is
                        // replaced by choices[0] even if the user never touches the popup.
                        customGain.FindPropertyRelative("name").stringValue = choices[selectedIndex];
                        EditorGUILayout.PropertyField(customGain.FindPropertyRelative("gain"), GUIContent.none);
                        if (GUILayout.Button("X"))
                        {
                            untrackedBoneGains.DeleteArrayElementAtIndex(i);
                        }
                        EditorGUILayout.EndHorizontal();
                    }
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("Add Bone"))
                    {
                        untrackedBoneGains.InsertArrayElementAtIndex(untrackedBoneGains.arraySize);
                        // Gives the appended entry a fixed starting name and a gain of 1. The name
                        // only shows as itself if it is in choices; otherwise the popup above
                        // falls back to the first choice.
                        untrackedBoneGains.GetArrayElementAtIndex(untrackedBoneGains.arraySize - 1).FindPropertyRelative("name").stringValue = "Waist";
                        untrackedBoneGains.GetArrayElementAtIndex(untrackedBoneGains.arraySize - 1).FindPropertyRelative("gain").doubleValue = 1;
                    }
                    EditorGUILayout.EndHorizontal();
                    EditorGUI.indentLevel = 0;
                }
            }

            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Draws a PairIntString on one line: an enable toggle and an index field, each 40 pixels
        /// wide, followed by a joint-name popup filling the rest of the width.
        /// </summary>
        [CustomPropertyDrawer(typeof(XdeSkeletonTracker.PairIntString))]
        public class PairIntStringDrawer : PropertyDrawer
        {
            public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
            {
                // Fixed single-line height that matches the 16-pixel-tall rects below plus one
                // pixel of spacing.
                return 17f;
            }

            public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
            {
                EditorGUI.BeginProperty(position, label, property);
                int selectedIndex = 0;
                // PrefixLabel draws the label and returns the space left to its right, which is
                // then split into the three controls.
                position = EditorGUI.PrefixLabel(position, GUIUtility.GetControlID(FocusType.Passive), label);
                var indentation = 0f;
                float itemWidth = 40;
                var pos1 = new Rect(position.x + indentation, position.y, itemWidth, 16);
                var pos2 = new Rect(position.x + itemWidth + indentation, position.y, itemWidth, 16);
                // The popup takes what remains after the two fixed controls. For example, 200
                // pixels left after the label gives the toggle 0–40, the index 40–80 and the popup
                // 120 pixels.
                var pos3 = new Rect(position.x + 2 * itemWidth + indentation, position.y, position.width - 2 * itemWidth, 16);
                EditorGUI.PropertyField(pos1, property.FindPropertyRelative("enable"), GUIContent.none);
                EditorGUI.PropertyField(pos2, property.FindPropertyRelative("index"), GUIContent.none);

                string jointName = property.FindPropertyRelative("name").stringValue;
                selectedIndex = EditorGUI.Popup(pos3, Mathf.Max(0, Array.FindIndex(choices, (x => x == jointName))), choices);
                property.FindPropertyRelative("name").stringValue = choices[selectedIndex];
                EditorGUI.EndProperty();
            }
        }
    }

}
