/*
 * Multi-object inspector for wire interactions. The button sets restLength on every selected wire
 * to the value returned by ComputeMinimalRestLength, recording each wire for undo and marking it
 * dirty.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.EFlexible;

namespace XdeEditor.EFlexible {
    /// <summary>
    /// The three force fields are redrawn after the default inspector with labels in newtons.
    /// </summary>
    [CustomEditor(typeof(XdeWireInteraction))]
    [CanEditMultipleObjects]
    public class WireInteractionInspector : Editor {

        SerializedProperty axialStiffnessProp;
        SerializedProperty minimumBreakingForceProp;
        SerializedProperty safeWorkingLoadProp;


        void OnEnable() {
            // The names must match serialized fields of XdeWireInteraction, or the PropertyField
            // calls get null properties.
            axialStiffnessProp = serializedObject.FindProperty("axialStiffness");
            minimumBreakingForceProp = serializedObject.FindProperty("minimumBreakingForce");
            safeWorkingLoadProp = serializedObject.FindProperty("safeWorkingLoad");
        }

        public override void OnInspectorGUI() {
            DrawDefaultInspector();
            EditorGUILayout.PropertyField(axialStiffnessProp, new GUIContent("Axial stiffness (N)"));
            EditorGUILayout.PropertyField(minimumBreakingForceProp, new GUIContent("Minimum Breaking Force (N)"));
            EditorGUILayout.PropertyField(safeWorkingLoadProp, new GUIContent("Safe Working Load (N)"));
            // restLength is assigned on the component directly, not through a serialized property.
            if (GUILayout.Button("Compute minimal rest length")) {
                // Loops over targets rather than target, so with several wires selected each gets
                // its own computed length.
                foreach (Object o in targets) {
                    XdeWireInteraction wire = (XdeWireInteraction)o;
                    // Recording before the assignment lets the change be undone; SetDirty then
                    // marks the wire to be saved.
                    Undo.RecordObject(wire, "Compute minimal rest length");
                    wire.restLength = wire.ComputeMinimalRestLength();
                    EditorUtility.SetDirty(wire);
                }
            }
            // Writes back edits from the three force fields. No serializedObject.Update call
            // precedes them in this method.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
