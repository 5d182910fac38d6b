/*
 * Draws a custom Unity inspector for XdePositionBasedManipulator. OnEnable caches serialized
 * properties once, and OnInspectorGUI redraws on every inspector repaint. Most settings go through
 * those properties and ApplyModifiedProperties. The rigid body, device and attach-at-startup
 * values are instead read into locals and written straight to the component after an Undo record,
 * and only when GUI.changed is set. The "Update" buttons appear only while the scene's physics is
 * active and push the current settings into the manipulator's own Update methods.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdePositionBasedManipulator))]
    public class XdePositionBasedManipulatorInspector : Editor
    {
        /// <summary>
        /// Foldout state for the Advanced section; it lives only in this editor instance and is not
        /// saved with the component.
        /// </summary>
        private bool advanced;
        /// <summary>
        /// Each property is looked up by serialized field name in OnEnable; a name that does not
        /// match leaves the field null.
        /// </summary>
        private SerializedProperty autoComputeGainsProp;
        private SerializedProperty autoComputeRotationGainsProp;
        private SerializedProperty baseFrameProp;
        private SerializedProperty computeOffsetOnAttachProp;
        private SerializedProperty enableLeverArmProp;
        private SerializedProperty enableSaturationProp;
        private SerializedProperty ktProp;
        private SerializedProperty krProp;
        private SerializedProperty btProp;
        private SerializedProperty brProp;
        private SerializedProperty observationFrameProp;
        private SerializedProperty offsetProp;
        private SerializedProperty rotationTauProp;
        private SerializedProperty saturationTranslationProp;
        private SerializedProperty saturationRotationProp;
        private SerializedProperty tauProp;
        private SerializedProperty useObservationFrameProp;

        private void OnEnable()
        {
            // The strings must match the manipulator's serialized field names exactly.
            autoComputeGainsProp = serializedObject.FindProperty("autoComputeGains");
            autoComputeRotationGainsProp = serializedObject.FindProperty("autoComputeRotationGains");
            baseFrameProp = serializedObject.FindProperty("baseFrame");
            computeOffsetOnAttachProp = serializedObject.FindProperty("computeOffsetOnAttach");
            enableLeverArmProp = serializedObject.FindProperty("enableLeverArm");
            enableSaturationProp = serializedObject.FindProperty("enableSaturation");
            ktProp = serializedObject.FindProperty("kt");
            krProp = serializedObject.FindProperty("kr");
            btProp = serializedObject.FindProperty("bt");
            brProp = serializedObject.FindProperty("br");
            observationFrameProp = serializedObject.FindProperty("observationFrame");
            offsetProp = serializedObject.FindProperty("offset");
            rotationTauProp = serializedObject.FindProperty("rotationTau");
            saturationTranslationProp = serializedObject.FindProperty("saturationTranslation");
            saturationRotationProp = serializedObject.FindProperty("saturationRotation");
            tauProp = serializedObject.FindProperty("tau");
            useObservationFrameProp = serializedObject.FindProperty("useObservationFrame");
        }
            
        public override void OnInspectorGUI()
        {
            // Pulls the component's current values into the serialized object so the
            // PropertyFields below show them.
            serializedObject.Update();

            // The target object of the inspector
            var manipulator = target as XdePositionBasedManipulator;

            // Errors are only shown; the rest of the inspector is still drawn.
            if (manipulator.targetRigidBody == null)
                EditorGUILayout.HelpBox("NO RIGID BODY", MessageType.Error);

            // A missing observation frame counts only when observer mode is on.
            if (manipulator.useObservationFrame && manipulator.observationFrame == null)
                EditorGUILayout.HelpBox("NO OBSERVATION FRAME", MessageType.Error);

            // The chosen body is kept in a local and written back only in the GUI.changed block at
            // the end.
            var rigidBody = (XdeRigidBody)EditorGUILayout.ObjectField(new GUIContent("Rigid Body"), manipulator.targetRigidBody, typeof(XdeRigidBody), true);

            if (manipulator.device == null)
            {
                EditorGUILayout.HelpBox("Warning - no device", MessageType.Warning);

                // The button assigns the new component at once, and Undo.AddComponent makes that
                // undoable. Because the Device field is drawn after this, it already shows the new
                // component in the same pass.
                if (GUILayout.Button("Add Art", XdeEditorStyles.HelperButton))
                {
                    manipulator.device = Undo.AddComponent<XdeART>(manipulator.gameObject);
                }
            }
                    
            XdePositionDevice device = (XdePositionDevice)EditorGUILayout.ObjectField(new GUIContent("Device"), manipulator.device, typeof(XdePositionDevice), true);

            // Prevent autoAttach option to modify while in play mode.
            GUI.enabled = !Application.isPlaying;
            // GUI.enabled is turned off around this one toggle so it is greyed out in play mode,
            // then turned back on so the later controls stay editable.
            bool autoAttach = EditorGUILayout.Toggle("Attach at startup", manipulator.autoAttach);
            GUI.enabled = true;

            advanced = EditorGUILayout.Foldout(advanced, new GUIContent("Advanced"));

            if (advanced)
            {
                GUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(autoComputeGainsProp, new GUIContent("Auto compute gains"));

                // Branches on the component's flag, not the serialized property, so an edit made
                // in this same pass is not seen yet; serialized changes are applied only at the
                // end.
                if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                {
                    if (manipulator.autoComputeGains)
                        manipulator.UpdateTau();
                    else
                        manipulator.UpdateGains();
                }

                GUILayout.EndHorizontal();
                
                // The indent is set to 1 and back to 0 rather than incremented, which assumes the
                // inspector starts at indent 0.
                EditorGUI.indentLevel = 1;

                // Visibility depends on the component's field, so toggling the checkbox above
                // swaps Tau for Kt/Bt on a later repaint.
                if (manipulator.autoComputeGains)
                {
                    EditorGUILayout.PropertyField(tauProp, new GUIContent("Tau"));
                }
                else
                {
                    EditorGUILayout.PropertyField(ktProp, new GUIContent("Kt"));
                    EditorGUILayout.PropertyField(btProp, new GUIContent("Bt"));
                }

                EditorGUI.indentLevel = 0;

                EditorGUILayout.PropertyField(autoComputeRotationGainsProp, new GUIContent("Auto compute rotation gains"));

                // Rotation gains appear only when they are not auto-computed. Which pair is shown
                // follows the translation mode: rotationTau when autoComputeGains is on, otherwise
                // Kr and Br.
                if (!manipulator.autoComputeRotationGains)
                {
                    EditorGUI.indentLevel = 1;
                    
                    if (manipulator.autoComputeGains)
                    {
                        EditorGUILayout.PropertyField(rotationTauProp, new GUIContent("Rotation tau"));
                    }
                    else
                    {
                        EditorGUILayout.PropertyField(krProp, new GUIContent("Kr"));
                        EditorGUILayout.PropertyField(brProp, new GUIContent("Br"));
                    }

                    EditorGUI.indentLevel = 0;
                }
                
                EditorGUILayout.PropertyField(baseFrameProp, new GUIContent("Base Ref"));
                EditorGUILayout.PropertyField(enableLeverArmProp, new GUIContent("Lever arm"));
                EditorGUILayout.PropertyField(useObservationFrameProp, new GUIContent("Observer Mode"));

                if (manipulator.useObservationFrame)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(observationFrameProp, new GUIContent("Camera Ref"));
                    EditorGUI.indentLevel = 0;
                }

                GUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(computeOffsetOnAttachProp, new GUIContent("Offset on Attach"));

                // Recomputes the device offset on demand while physics runs.
                if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    manipulator.UpdateDeviceOffset();

                GUILayout.EndHorizontal();

                // A manual offset is shown only when it is not computed on attach.
                if (!manipulator.computeOffsetOnAttach)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(offsetProp, new GUIContent("Offset"));
                    EditorGUI.indentLevel = 0; 
                }
                
                GUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(enableSaturationProp, new GUIContent("Use Saturation"));

                // Pushes the saturation settings to the manipulator while physics runs.
                if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    manipulator.UpdateSaturation();

                GUILayout.EndHorizontal();

                if (manipulator.enableSaturation)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(saturationTranslationProp, new GUIContent("Translation"));
                    EditorGUILayout.PropertyField(saturationRotationProp, new GUIContent("Rotation"));
                    EditorGUI.indentLevel = 0; 
                }
            }

            // GUI.changed is also set by the foldout or by any button click, so this block can run
            // with nothing new in the three locals; the comparisons below then write nothing.
            if (GUI.changed)
            {
                // Applied only when something changed, and before the direct field writes so it
                // cannot overwrite them.
                serializedObject.ApplyModifiedProperties();

                // The record must come before the direct writes so they can be undone; each field
                // is assigned only when it differs.
                Undo.RecordObject(manipulator, "Edit Position Based Manipulator");

                if (manipulator.targetRigidBody != rigidBody)
                    manipulator.targetRigidBody = rigidBody;

                if (manipulator.device != device)
                    manipulator.device = device;

                if (manipulator.autoAttach != autoAttach)
                    manipulator.autoAttach = autoAttach;
            }
        }
    }
}
