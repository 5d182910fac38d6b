/*
 * Draws the inspector for a single velocity-based manipulator. It first reports a missing body,
 * observation frame or device and offers buttons that add or link the missing components. It then
 * shows the fields and writes back only the values that changed, under one undo record. A new body
 * is requested through SetTargetRigidBody, which can keep the current body; in that case an error
 * stays visible for a fixed number of redraws. The device and start-up attachment are locked while
 * physics runs, but the attached body remains editable.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{

    /// <summary>
    /// inspector settings for the XdeVelocityBasedManipulator class
    /// </summary>
    [CustomEditor(typeof(XdeVelocityBasedManipulator))]
    public class XdeVelocityBasedManipulatorInspector : Editor
    {
        /// <summary>
        /// The label and tooltip are reused for the body field on every draw.
        /// </summary>
        private GUIContent targetRigidBodyGUI = new GUIContent("Attached body", "RigidBody attached / to be attached at the next call of Attach");
        /// <summary>
        /// Number of redraws left during which the detach error is shown. It is set to 15 when a
        /// body change is refused.
        /// </summary>
        private int detachMessagetCountdown;

        /// <summary>
        /// Inspector Draw Callback
        /// </summary>
        public override void OnInspectorGUI()
        {
            var script = target as XdeVelocityBasedManipulator;

            if (script.targetRigidBody == null)
            {
                EditorGUILayout.Separator();
                EditorGUILayout.HelpBox("No RigidBody", MessageType.Error);
                EditorGUILayout.Separator();

                var body = script.gameObject.GetComponent<XdeRigidBody>();

                if (body != null)
                {
                    if (GUILayout.Button("Associate current RigidBody", XdeEditorStyles.ButtonErrorStyle))
                    {
                        script.targetRigidBody = body;
                    }
                }
                else
                {
                    if (!XdeSceneInspector.IsPhysicActive && GUILayout.Button("Create a RigidBody here", XdeEditorStyles.ButtonErrorStyle))
                    {
                        script.targetRigidBody = Undo.AddComponent<XdeRigidBody>(script.gameObject);
                    }
                }
            }

            if (script.useObservationFrame && script.observationFrame == null)
            {
                EditorGUILayout.HelpBox("NO OBSERVATION FRAME", MessageType.Error);
            }

            if (script.device == null)
            {
                // A velocity device already on the same GameObject is linked automatically, with
                // no button press.
                if (script.GetComponent<XdeVelocityDevice>())
                {
                    script.device = script.GetComponent<XdeVelocityDevice>();
                }
                else
                {
                    EditorGUILayout.HelpBox("No Device", MessageType.Warning);

                    // The second button is drawn only when the first was not clicked during this
                    // draw.
                    if (GUILayout.Button("Add Spacemouse", XdeEditorStyles.HelperButton))
                    {
                        script.device = Undo.AddComponent<XdeSpaceMouse>(script.gameObject);
                    }
                    else if (GUILayout.Button("Add Input Axis based velocity", XdeEditorStyles.HelperButton))
                    {
                        // The input-axis option adds two components: a provider, which becomes the
                        // device, and an input component.
                        script.device = Undo.AddComponent<XdeVelocityProvider>(script.gameObject);
                        Undo.AddComponent<XdeVelocityInput>(script.gameObject);
                    }
                }
            }

            if (detachMessagetCountdown > 0)
            {
                EditorGUILayout.HelpBox("You must detach the current body first.", MessageType.Error);
                // Decremented once per draw, so the message disappears after 15 inspector redraws.
                detachMessagetCountdown--;
            }

            // Drawn before GUI.enabled is changed, so the body can still be swapped while physics
            // runs.
            var targetRigidBody = (XdeRigidBody)EditorGUILayout.ObjectField(targetRigidBodyGUI, script.targetRigidBody, typeof(XdeRigidBody), true);

            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            var device = (XdeVelocityDevice)EditorGUILayout.ObjectField(new GUIContent("Device"), script.device, typeof(XdeVelocityDevice), true);

            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            var autoAttach = EditorGUILayout.Toggle("Attach at startup", script.autoAttach);

            GUI.enabled = true;

            var tau = EditorGUILayout.DoubleField("Tau", script.tau);

            var useObservationFrame = EditorGUILayout.Toggle("Observer Mode", script.useObservationFrame);

            var observationFrame = (Transform)EditorGUILayout.ObjectField(
                new GUIContent("Camera Ref"), script.observationFrame, typeof(Transform), true);

            if (GUI.changed)
            {
                // A single undo record covers the whole edit and is taken before any field is
                // assigned.
                Undo.RecordObject(target, "XdeVelocityBasedManipulator Change");

                // A device change is ignored while physics is active, matching the disabled field
                // above.
                if (!XdeSceneInspector.IsPhysicActive && script.device != device)
                {
                    script.device = device;
                }

                if (script.TargetRigidBody != targetRigidBody)
                {
                    script.SetTargetRigidBody(targetRigidBody);

                    // SetTargetRigidBody can keep the current body, so reading the property again
                    // shows whether the request was accepted. A refusal starts the 15-draw
                    // countdown, and an acceptance clears it.
                    if (script.TargetRigidBody != targetRigidBody)
                    {
                        detachMessagetCountdown = 15;
                    }
                    else
                    {
                        detachMessagetCountdown = 0;
                    }
                }

                if (autoAttach != script.autoAttach)
                {
                    script.autoAttach = autoAttach;
                }

                if (script.tau != tau)
                {
                    script.tau = tau;
                }

                if (script.useObservationFrame != useObservationFrame)
                {
                    script.useObservationFrame = useObservationFrame;
                }

                if (script.observationFrame != observationFrame)
                {
                    script.observationFrame = observationFrame;
                }

                EditorUtility.SetDirty(target);
            }
        }
    }
}
