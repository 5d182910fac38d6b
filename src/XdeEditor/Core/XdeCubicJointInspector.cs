/*
 * Edits the cubic joint's damping and dry friction across a multi-selection and draws the joint
 * frame in the Scene view. OnInspectorGUI reads the displayed values from the first selected joint
 * (target) and draws the fields. When anything changed, it assigns each value that differs to
 * every selected joint, with an undo record. OnSceneGUI hands off to DrawHandles, which draws a
 * dotted cube and three axis arrows at the configuration frame. Scene drawing is skipped, and the
 * controls are greyed out, while XdeSceneInspector.IsPhysicActive is true.
 */
using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(RalmeTor.Core.XdeCubicJoint))]
    [CanEditMultipleObjects]
    public class XdeCubicJointInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            // Greys out every control drawn below, default inspector included, while physics is
            // active, so no edit can be made then.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            base.DrawDefaultInspector();

            // Displayed values come from the primary target only, so with a mixed selection each
            // field shows the first joint's value.
            var joint = (RalmeTor.Core.XdeCubicJoint)target;
            // display damping in multi edit mode
            bool useDampBack = EditorGUILayout.Toggle(new GUIContent("Use Damping"), joint.useDamping);
            // When damping is off, the field is hidden and the current vector is passed through
            // unchanged, so no damping vector is written.
            var linDampBack = useDampBack ? EditorGUILayout.Vector3Field(new GUIContent("  Damping", 
                "Damping coefficient ( Nm/(ms-1) )"), joint.linearDamping) : joint.linearDamping;
            var oldLinDampBack = joint.oldLinearDamping;
            // The deprecated scalar is shown only while it is nonzero; once it is 0, both the
            // field and the warning disappear.
            if (oldLinDampBack != 0)
            {
                oldLinDampBack = useDampBack ? EditorGUILayout.FloatField(new GUIContent("  Old Damping",
                "Deprecated"), joint.oldLinearDamping) : oldLinDampBack;
                EditorGUILayout.HelpBox("Please specify the damping for each axis, then set the old linear damping value to 0.", MessageType.Warning);
            }
            // display friction in multi edit mode
            bool useFricBack = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), joint.useDryFriction);
            var linFricBack = useFricBack ? EditorGUILayout.Vector3Field(new GUIContent("  Friction",
            "Friction coefficient (N)"), joint.linearFriction) : joint.linearFriction;

            // GUI.changed is also set by edits in the default inspector. Each block below compares
            // the new value against the primary target and, only if it differs, assigns it to
            // every selected joint.
            if (GUI.changed)
            {
                if (joint.useDamping != useDampBack)
                {
                    foreach (RalmeTor.Core.XdeCubicJoint j in targets)
                    {
                        // Recording before assigning lets Undo restore each joint separately;
                        // SetDirty marks the object for saving and is skipped in Play mode.
                        Undo.RecordObject(j, "Xde Cubic Joint (" + j.name + ") Change");
                        j.useDamping = useDampBack;

                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(j);
                        }
                    }
                }
                // Example: with damping on, entering (0,2,0) over a primary of (0,0,0) writes
                // (0,2,0) to all selected joints, overwriting any per-joint vectors that differed.
                if (useDampBack && joint.linearDamping != linDampBack)
                {
                    foreach (RalmeTor.Core.XdeCubicJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Cubic Joint (" + j.name + ") Change");
                        j.linearDamping = linDampBack;

                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(j);
                        }
                    }
                }
                if (useDampBack && joint.oldLinearDamping != oldLinDampBack)
                {
                    foreach (RalmeTor.Core.XdeCubicJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Cubic Joint (" + j.name + ") Change");
                        j.oldLinearDamping = oldLinDampBack;

                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(j);
                        }
                    }
                }
                // Friction changes
                if (joint.useDryFriction != useFricBack)
                {
                    foreach (RalmeTor.Core.XdeCubicJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Cubic Joint (" + j.name + ") Change");
                        j.useDryFriction = useFricBack;

                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(j);
                        }
                    }
                }
                if (useFricBack && joint.linearFriction != linFricBack)
                {
                    foreach (RalmeTor.Core.XdeCubicJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Cubic Joint (" + j.name + ") Change");
                        j.linearFriction = linFricBack;

                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(j);
                        }
                    }
                }
            }
        }

        public void OnSceneGUI()
        {
            if (target == null)
                return;

            if (XdeSceneInspector.IsPhysicActive)
                return;

            var joint = (RalmeTor.Core.XdeCubicJoint)target;

            DrawHandles(joint);
        }

        private void DrawHandles(RalmeTor.Core.XdeCubicJoint joint)
        {
            // Falls back to the joint's own transform when no configuration transform is set;
            // TransformDirection ignores scale, so the three directions are unit axes of the
            // frame.
            Transform tr = (joint.configurationTransform != null) ? joint.configurationTransform : joint.transform;
            var pos = tr.position;
            var dirX = tr.TransformDirection(Vector3.right);
            var dirY = tr.TransformDirection(Vector3.up);
            var dirZ = tr.TransformDirection(Vector3.forward);

            Handles.color = new Color(1, 1, 0, 0.6f);
            // GetHandleSize keeps the drawing a constant size on screen at any camera distance;
            // corners sit 1.5 handle sizes along each axis, so a cube edge is 3 handle sizes.
            var size = HandleUtility.GetHandleSize(pos);
            var scale = 1.5f * size;
            // The first four lines trace the +Z face, the next four the -Z face, and the last four
            // join matching corners, giving all 12 edges; each corner is pos + scale*(±X ±Y ±Z),
            // and 10 is the dash size.
            Handles.DrawDottedLine(pos + scale * ( dirX + dirY + dirZ),
                                   pos + scale * (+dirX - dirY + dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (+dirX - dirY + dirZ),
                                   pos + scale * (-dirX - dirY + dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX - dirY + dirZ),
                                   pos + scale * (-dirX + dirY + dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX + dirY + dirZ),
                                   pos + scale * ( dirX + dirY + dirZ), 10);
            Handles.DrawDottedLine(pos + scale * ( dirX + dirY - dirZ),
                                   pos + scale * (+dirX - dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (+dirX - dirY - dirZ),
                                   pos + scale * (-dirX - dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX - dirY - dirZ),
                                   pos + scale * (-dirX + dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX + dirY - dirZ),
                                   pos + scale * ( dirX + dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * ( dirX + dirY + dirZ),
                                   pos + scale * ( dirX + dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * ( dirX - dirY + dirZ),
                                   pos + scale * ( dirX - dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX - dirY + dirZ),
                                   pos + scale * (-dirX - dirY - dirZ), 10);
            Handles.DrawDottedLine(pos + scale * (-dirX + dirY + dirZ),
                                   pos + scale * (-dirX + dirY - dirZ), 10);
            Handles.color = new Color(1, 0, 0, 0.6f);
            // Passing EventType.Repaint draws the caps without turning them into pickable controls.
            Handles.ArrowHandleCap(0, pos, Quaternion.LookRotation(dirX, Vector3.up), 1.5f * size, EventType.Repaint);
            Handles.color = new Color(0, 1, 0, 0.6f);
            Handles.ArrowHandleCap(0, pos, Quaternion.LookRotation(dirY, Vector3.up), 1.5f * size, EventType.Repaint);
            Handles.color = new Color(0, 0, 1, 0.6f);
            Handles.ArrowHandleCap(0, pos, Quaternion.LookRotation(dirZ, Vector3.up), 1.5f * size, EventType.Repaint);
        }
    }
}
