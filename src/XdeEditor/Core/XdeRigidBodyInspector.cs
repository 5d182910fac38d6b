/*
 * Draws the inspector for one or more selected rigid bodies: a joint-type picker, the base body
 * editor, the serialized mass, gravity, inertia and persistence fields, and live weight toggles
 * while the simulation runs. OnEnable caches SerializedProperty handles by field name once, and
 * OnInspectorGUI draws from them on every repaint. Most fields are locked while
 * XdeSceneInspector.IsPhysicActive is true, and several sections save and restore GUI.enabled
 * around their own rules. The displayJoints flag carries the picker's open state between repaints.
 * The two EditorAsyncCommand fields drive the background compute and persistence-generation
 * buttons in edit mode.
 */
using UnityEditor;

using RalmeTor.Core;
using UnityEngine;

namespace XdeEditor.Core
{
    /// <summary>
    /// Inspector for XdeRigidBody covering joint creation, mass and inertia, mesh collider
    /// persistence and live weight toggling.
    /// </summary>
    [CustomEditor(typeof(XdeRigidBody))]
    [CanEditMultipleObjects]
    public class XdeRigidBodyInspector : XdeBodyEditor
    {
        private SerializedProperty generatedProp;

        private SerializedProperty weightEnabledOnStartProp;
        private SerializedProperty massProp;
        private SerializedProperty overwriteCOGProp;
        private SerializedProperty centerOfGravityProp;
        private SerializedProperty customMomentsOfInertiaProp;
        private SerializedProperty defineFullInertiaMatrixProp;
        private SerializedProperty momentsOfInertiaProp;
        private SerializedProperty inertiaAxesProp;
        private SerializedProperty inertiaMatrixProp;

        private SerializedProperty compositeOffsetProp;
        private SerializedProperty useMeshColliderPersistenceProp;
        private SerializedProperty deprecatedPersistenceProp;

        /// <summary>
        /// Kept between repaints of this inspector; "Add Joint" sets it to true, and it is reset to
        /// false whenever the first target has at least one joint.
        /// </summary>
        private bool displayJoints = false;

        /// <summary>
        /// Each name passed to FindProperty must match a serialized field on XdeRigidBody; a name
        /// it cannot find leaves that handle null.
        /// </summary>
        void OnEnable()
        {
            generatedProp = serializedObject.FindProperty("generated");

            weightEnabledOnStartProp = serializedObject.FindProperty("weightEnabledOnStart");
            massProp = serializedObject.FindProperty("mass");
            overwriteCOGProp = serializedObject.FindProperty("overwriteCOG");
            centerOfGravityProp = serializedObject.FindProperty("centerOfGravity");
            customMomentsOfInertiaProp = serializedObject.FindProperty("customMomentsOfInertia");
            defineFullInertiaMatrixProp = serializedObject.FindProperty("defineFullInertiaMatrix");
            momentsOfInertiaProp = serializedObject.FindProperty("momentsOfInertia");
            inertiaAxesProp = serializedObject.FindProperty("inertiaAxes");
            inertiaMatrixProp = serializedObject.FindProperty("inertiaMatrix");

            compositeOffsetProp = serializedObject.FindProperty("compositeOffset");
            useMeshColliderPersistenceProp = serializedObject.FindProperty("useMeshColliderPersistence");
            deprecatedPersistenceProp = serializedObject.FindProperty("deprecatedPersistence");
        }

        override public void OnInspectorGUI()
        {
            XdeRigidBody rigidBody = target as XdeRigidBody;

            // The joint type buttons appear only after "Add Joint" is pressed, and each one skips
            // bodies that already carry a joint.
            if (displayJoints)
            {

                // Undo.AddComponent registers each added joint so the addition can be undone. The
                // joint check is made per body, so with a mixed selection only the bodies that
                // have no joint gain one.
                if (GUILayout.Button("Add Free Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeFreeJoint>(wrBody.gameObject);
                        }
                    }
                }
                if (GUILayout.Button("Add Fixed Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeFixedJoint>(wrBody.gameObject);
                        }
                    }

                }
                if (GUILayout.Button("Add Hinge Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeHingeJoint>(wrBody.gameObject);
                        }
                    }
                }
                if (GUILayout.Button("Add Prismatic Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdePrismaticJoint>(wrBody.gameObject);
                        }
                    }
                }
                if (GUILayout.Button("Add Helical Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeHelicalJoint>(wrBody.gameObject);
                        }
                    }
                }
                if (GUILayout.Button("Add Ball Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeBallJoint>(wrBody.gameObject);
                        }
                    }
                }
                if (GUILayout.Button("Add Weldable Joint", XdeEditorStyles.HelperButton))
                {
                    foreach (XdeRigidBody wrBody in targets)
                    {
                        if (wrBody.GetComponent<XdeJoint>() == null)
                        {
                            Undo.AddComponent<XdeWeldableJoint>(wrBody.gameObject);
                        }
                    }
                }
            }

            // Joints are read from the first target only. For example, if the first of two
            // selected bodies has a hinge and the second has none, the picker stays closed for
            // both.
            XdeJoint[] joints = rigidBody.GetComponents<XdeJoint>();
            if (0 == joints.Length)
            {
                if (!displayJoints && GUILayout.Button("Add Joint"))
                {
                    displayJoints = true;
                }
            }
            else
            {
                // Flags every reduced joint when more than one active reduced joint exists on the
                // body, so the conflict shows on each of them.
                if (joints.Length > 1)
                {
                    // Example: an active reduced hinge plus an active reduced ball joint gives a
                    // count of 2, so both are flagged. One active reduced joint plus a disabled
                    // one gives 1, so nothing is flagged.
                    int nReduced = 0;
                    foreach (XdeJoint joint in joints)
                    {
                        if (joint.isActiveAndEnabled && joint.IsReduced)
                        {
                            ++nReduced;
                        }
                    }
                    if (nReduced > 1)
                    {
                        foreach (XdeJoint joint in joints)
                        {
                            // Flags every reduced joint, not only the active ones, yet the count
                            // above includes only active joints.
                            if (joint.IsReduced)
                            {
                                joint.reductionIssue = true;
                            }
                        }
                    }
                }

                // Once the body has a joint, the type picker closes and "Add Joint" is not offered
                // again.
                displayJoints = false;
            }

            // The base body editor is drawn before the simulation lock below is set.
            base.OnInspectorGUI();

            // This field is drawn before BeginChangeCheck, so editing it alone does not trigger
            // ApplyModifiedProperties further down. The edit is applied only if a checked field
            // also changes in the same frame.
            EditorGUILayout.PropertyField(generatedProp);

            bool physicActive = XdeSceneInspector.IsPhysicActive;

            // Simulation lock for the property fields below; individual sections change
            // GUI.enabled and then restore it.
            GUI.enabled = !physicActive;

            EditorGUI.BeginChangeCheck();

            // During simulation this field is hidden, and the Enable/Disable weight buttons at the
            // end of the method take its place.
            if (!XdeSceneInspector.IsPhysicActive)
            {
                EditorGUILayout.PropertyField(weightEnabledOnStartProp, new GUIContent("Has weight", ""));
            }

            EditorGUILayout.PropertyField(massProp, new GUIContent("Mass", ""));
            EditorGUILayout.PropertyField(overwriteCOGProp, new GUIContent("Overwrite COG", "Check to overwrite the value computed from the XdeMeshCollider"));
            // Without the overwrite option, the center of gravity is still shown but read-only, as
            // it is the computed value.
            if (rigidBody.overwriteCOG)
            {
                EditorGUILayout.PropertyField(centerOfGravityProp, new GUIContent("Center Of Gravity", ""));
            }
            else
            {
                // Saving the previous state means the forced greying affects only this field and
                // does not leak into the controls that follow.
                bool prevState = GUI.enabled;
                GUI.enabled = false;

                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(centerOfGravityProp, new GUIContent("Center Of Gravity", ""));
                EditorGUILayout.EndHorizontal();

                GUI.enabled = prevState;
            }

            // Restores the plain simulation lock after the center-of-gravity branch. Without this
            // reset, the custom-inertia toggle would inherit whatever state that branch left.
            GUI.enabled = !physicActive;
            EditorGUILayout.PropertyField(customMomentsOfInertiaProp, new GUIContent("Custom Moments Of Inertia", "Check to overwrite the value computed from the XdeMeshCollider"));

            // Full-matrix and moment fields can be edited only when custom inertia is on and the
            // simulation is stopped.
            GUI.enabled = !physicActive && rigidBody.customMomentsOfInertia;

            // The full-matrix checkbox is locked together with the values, so it cannot be
            // switched while custom inertia is off.
            EditorGUILayout.PropertyField(defineFullInertiaMatrixProp, new GUIContent("Define full inertia matrix", "Check to overwrite the value computed from the XdeMeshCollider"));
            
            // Either moments plus axes or a full matrix is shown, never both.
            if (!rigidBody.defineFullInertiaMatrix)
            {
                EditorGUILayout.PropertyField(momentsOfInertiaProp, new GUIContent("Moments of Inertia"));
                EditorGUILayout.PropertyField(inertiaAxesProp, new GUIContent("Inertia axes"));
            }
            else
            {
                EditorGUILayout.PropertyField(inertiaMatrixProp, new GUIContent("Inertia Matrix"));
            }

            // Drops the custom-inertia condition again, so the compute controls and persistence
            // fields depend only on the simulation state.
            GUI.enabled = !physicActive;
            // In edit mode the computation runs asynchronously through asyncCmd; during simulation
            // a synchronous recompute button is forced enabled.
            if (!physicActive)
            {
                // The lambda captures the first target, so the asynchronous computation runs for
                // that body only, even when several bodies are selected.
                asyncCmd.OnGui(target, new GUIContent("Compute Dynamic Parameters", "Computes center of gravity, inertia moments and axes based on the XdeMeshCollider. This value is only informative and will be recomputed when starting the simulation, if no overwriting option is specified"), () => rigidBody.ComputeDynamicParametersAsync());
            }
            else
            {
                bool prevState = GUI.enabled;
                // This overrides the simulation lock set a few lines above; the previous value is
                // restored right after the button.
                GUI.enabled = true;

                if (GUILayout.Button(new GUIContent("Recompute Dynamic Parameters", "Force the recomputation of center of gravity, inertia moments and axes based on the XdeMeshCollider.")))
                {
                    // This runs synchronously on the first target only, inside the GUI call.
                    rigidBody.ComputeDynamicParameters();
                }
                GUI.enabled = prevState;
            }

            EditorGUILayout.PropertyField(compositeOffsetProp, new GUIContent("Composite Offset"));
            EditorGUILayout.PropertyField(useMeshColliderPersistenceProp, new GUIContent("Mesh Collider Persistence File", "Check to save the generated mesh collider in a file so as to start faster at the next run"));
            // Persistence management is offered only in edit mode. The checkbox above it stays
            // visible but locked during simulation.
            if (!XdeSceneInspector.IsPhysicActive)
            {
                if (rigidBody.useMeshColliderPersistence)
                {
                    EditorGUILayout.PropertyField(deprecatedPersistenceProp, new GUIContent("Deprecated persistence", "The persistence data will be recreated at next play"));

                    EditorGUILayout.BeginHorizontal();

                    // Persistence generation is offered only when a mesh collider exists on this
                    // body or its children.
                    if (rigidBody.GetComponentInChildren<XdeMeshCollider>() != null)
                    {
                        // Like the compute command, generation is started for the first target
                        // only.
                        asyncPersistenceGenerationCmd.OnGui(target, new GUIContent("Generate persistence data", "Generate the persistence data"), () => rigidBody.GenerateCompositePersistenceFileAsync());
                    }

                    // Unlike the generation button, this loop covers every selected body.
                    if (GUILayout.Button("Force persistence recomputation"))
                    {
                        foreach (XdeRigidBody body in targets)
                        {
                            // Marks persistence deprecated for each selected body, so its data is
                            // rebuilt on the next play.
                            body.MarkPersistenceAsDeprecated(true);
                        }
                    }
                    EditorGUILayout.EndHorizontal();
                }
            }

            // Properties are applied before Undo.RecordObject, so the undo snapshot may already
            // hold the new values.
            if (EditorGUI.EndChangeCheck())
            {
                // ApplyModifiedProperties writes the serialized edits to every object in the
                // selection, because the inspector edits them all through one SerializedObject.
                serializedObject.ApplyModifiedProperties();

                // RecordObject and SetDirty receive only the first target, while the serialized
                // edits above cover the whole selection.
                Undo.RecordObject(target, "Change Xde Rigid Body");
                EditorUtility.SetDirty(rigidBody);
            }

            // Weight toggling stays clickable despite the lock, and the button shown follows the
            // first target's state.
            if (physicActive)
            {
                // This runs after the change check ends, so weight toggles are not counted as
                // property edits.
                GUI.enabled = true;
                if (rigidBody.WeightEnabled && GUILayout.Button("Disable weight"))
                {
                    foreach (XdeRigidBody wrTarget in targets)
                    {
                        // EnableWeight is called on every selected body whatever its current
                        // state. Example: if the first body has weight and the second does not,
                        // "Disable weight" is shown and both bodies end up without weight.
                        wrTarget.EnableWeight(false);
                    }
                }
                if (!rigidBody.WeightEnabled && GUILayout.Button("Enable weight"))
                {
                    foreach (XdeRigidBody wrTarget in targets)
                    {
                        wrTarget.EnableWeight(true);
                    }
                }
            }
        }

        /// <summary>
        /// Separate command objects keep the compute and persistence operations tracked
        /// independently.
        /// </summary>
        private EditorAsyncCommand asyncCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncPersistenceGenerationCmd = new EditorAsyncCommand();
    }
}
