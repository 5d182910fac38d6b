/*
 * Custom multi-object inspector and scene drawing for XdeRectangularJoint. OnInspectorGUI draws
 * the serialized fields, then damping and dry-friction controls seeded from the first selected
 * joint. After any change, each value that differs from that joint is written to every selected
 * joint with an undo record. OnSceneGUI draws the joint's X/Y frame unless physics is active.
 */
using RalmeTor.Core;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeRectangularJoint))]
    [CanEditMultipleObjects]
    public class XdeRectangularJointInspector : Editor
    {
        override public void OnInspectorGUI()
        {
            // Every control below is greyed out while XdeSceneInspector.IsPhysicActive is true.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            DrawDefaultInspector();
            XdeRectangularJoint rectJoint = target as XdeRectangularJoint;

            bool wrUseDamping = EditorGUILayout.Toggle(new GUIContent("Use Damping"), rectJoint.useDamping);

            // With damping off, the vector field is hidden and the stored value passes through
            // unchanged, so the later comparison finds no difference and nothing is written.
            Vector2 wrLinearDamping = wrUseDamping ? EditorGUILayout.Vector2Field(new GUIContent("  Damping", "Damping coefficient ( Nm/(ms-1) )"), rectJoint.linearDamping) : rectJoint.linearDamping;
            float wrOldLinearDamping = rectJoint.oldLinearDamping;
            // The deprecated single damping value is shown only while it is nonzero; entering 0
            // writes 0 to every selected joint and hides the field and its warning on the next
            // repaint.
            if (wrOldLinearDamping != 0.0f)
            {
                wrOldLinearDamping = wrUseDamping ? EditorGUILayout.FloatField(new GUIContent("  Old Damping", "Deprecated"), rectJoint.oldLinearDamping) : wrOldLinearDamping;
                EditorGUILayout.HelpBox("Please specify the damping for each axis, then set the old linear damping value to 0.", MessageType.Warning);
            }

            bool wrUseFriction = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), rectJoint.useDryFriction);

            Vector2 wrLinearFriction = wrUseFriction ? EditorGUILayout.Vector2Field(new GUIContent("  Friction", "Friction coefficient (N)"), rectJoint.linearFriction) : rectJoint.linearFriction;

            // GUI.changed is also set by edits made in DrawDefaultInspector, so each block
            // compares against the first joint's current value and writes only the fields that
            // really differ.
            if (GUI.changed)
            {
                if (rectJoint.useDamping != wrUseDamping)
                {
                    // Each write is preceded by Undo.RecordObject on that joint so it can be
                    // undone; SetDirty, which marks the object for saving, runs only outside play
                    // mode.
                    foreach (XdeRectangularJoint wrRectJoint in targets)
                    {
                        Undo.RecordObject(wrRectJoint, "Xde Rectangular Joint (" + wrRectJoint.name + ") Change");
                        wrRectJoint.useDamping = wrUseDamping;
                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(wrRectJoint);
                        }
                    }
                }

                if (wrUseDamping && rectJoint.linearDamping != wrLinearDamping)
                {
                    foreach (XdeRectangularJoint wrRectJoint in targets)
                    {
                        Undo.RecordObject(wrRectJoint, "Xde Rectangular Joint (" + wrRectJoint.name + ") Change");
                        wrRectJoint.linearDamping = wrLinearDamping;
                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(wrRectJoint);
                        }
                    }
                }

                if (wrUseDamping && rectJoint.oldLinearDamping != wrOldLinearDamping)
                {
                    foreach (XdeRectangularJoint wrRectJoint in targets)
                    {
                        Undo.RecordObject(wrRectJoint, "Xde Rectangular Joint (" + wrRectJoint.name + ") Change");
                        wrRectJoint.oldLinearDamping = wrOldLinearDamping;
                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(wrRectJoint);
                        }
                    }
                }

                // Friction follows the damping pattern: the toggle is written whenever it differs
                // from the first joint, the vector only while friction is enabled.
                if (rectJoint.useDryFriction != wrUseFriction)
                {
                    foreach (XdeRectangularJoint wrRectJoint in targets)
                    {
                        Undo.RecordObject(wrRectJoint, "Xde Rectangular Joint (" + wrRectJoint.name + ") Change");
                        wrRectJoint.useDryFriction = wrUseFriction;
                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(wrRectJoint);
                        }
                    }
                }

                if (wrUseFriction && rectJoint.linearFriction != wrLinearFriction)
                {
                    foreach (XdeRectangularJoint wrRectJoint in targets)
                    {
                        Undo.RecordObject(wrRectJoint, "Xde Rectangular Joint (" + wrRectJoint.name + ") Change");
                        wrRectJoint.linearFriction = wrLinearFriction;
                        if (!Application.isPlaying)
                        {
                            EditorUtility.SetDirty(wrRectJoint);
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

            XdeRectangularJoint joint = target as XdeRectangularJoint;

            DrawHandles(joint);
        }

        private void DrawHandles(XdeRectangularJoint joint)
        {
            // Handles follow configurationTransform when one is set, else the joint's own
            // transform; refX and refY are that frame's local X and Y axes expressed in world
            // space.
            Transform transformRef = (joint.configurationTransform != null) ? joint.configurationTransform : joint.transform;
            Vector3 jointPos = transformRef.position;
            Vector3 refX = transformRef.TransformDirection(Vector3.right);
            Vector3 refY = transformRef.TransformDirection(Vector3.up);

            Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.6f);
            // GetHandleSize scales with camera distance, keeping the drawing a steady size on
            // screen. Example: a handle size of 2 gives hs = 3, so the corners lie at ±3 along
            // refX and refY and the square is 6 units across, centred on the joint.
            float handleSize = HandleUtility.GetHandleSize(jointPos);
            float hs = 1.5f * handleSize;

            // The four segments walk the corners +X+Y, +X−Y, −X−Y, −X+Y and back to the start,
            // closing the square.
            Handles.DrawDottedLine(jointPos + hs * (refX + refY), jointPos + hs * (refX - refY), 10.0f);
            Handles.DrawDottedLine(jointPos + hs * (refX - refY), jointPos + hs * (-refX - refY), 10.0f);
            Handles.DrawDottedLine(jointPos + hs * (-refX - refY), jointPos + hs * (-refX + refY), 10.0f);
            Handles.DrawDottedLine(jointPos + hs * (-refX + refY), jointPos + hs * (refX + refY), 10.0f);

            Handles.color = new Color(1.0f, 0.0f, 0.0f, 0.6f);
            // The red arrow points along refX and the green one along refY, each hs long so it
            // reaches the middle of a square side; the Repaint event type makes the caps
            // draw-only.
            Handles.ArrowHandleCap(0, jointPos, Quaternion.LookRotation(refX, Vector3.up), 1.5f * handleSize, EventType.Repaint);

            Handles.color = new Color(0.0f, 1.0f, 0.0f, 0.6f);
            Handles.ArrowHandleCap(0, jointPos, Quaternion.LookRotation(refY, Vector3.up), 1.5f * handleSize, EventType.Repaint);
        }
    }
}
