/*
 * Edits the cylindrical joint's hinge and prismatic limits, damping and dry friction through
 * serialized properties, and draws the axis with its limits in the Scene view. OnEnable caches
 * property handles by field name. OnInspectorGUI shows each value field only while its toggle is
 * set, then writes edits back with ApplyModifiedProperties. DrawHandles finds the center and hinge
 * axis in world space, builds a perpendicular tangent with ComputeTangent and rotates it with
 * TangentAtAngle to place the hinge arcs and reference line. Prismatic limits are drawn as points
 * along the axis. Scene drawing is skipped while physics is active.
 */
using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(RalmeTor.Core.XdeCylindricalJoint))]
    [CanEditMultipleObjects]
    public class XdeCylindricalJointInspector : Editor
    {
        /// <summary>
        /// Filled once in OnEnable; each name passed to FindProperty must match a serialized field
        /// name, or the handle is null.
        /// </summary>
        private SerializedProperty useMinHProp, useMaxHProp, useMinPProp, useMaxPProp;
        private SerializedProperty minValueHingeProp, maxValueHingeProp, minValuePrismaticProp, maxValuePrismaticProp;
        private SerializedProperty useDampingProp, rotationDampingProp, translationDampingProp;
        private SerializedProperty useDryFrictionProp, rotationDryFrictionProp, translationDryFrictionProp;

        /// <summary>
        /// Static, so shared by all instances: blue marks the prismatic min disc and red the max,
        /// both at low alpha.
        /// </summary>
        private static Color colorMax = new Color(1, 0, 0, 0.2f);
        private static Color colorMin = new Color(0, 0, 1, 0.2f);

        private void OnEnable()
        {
            useMinHProp = serializedObject.FindProperty("useMinHinge");
            useMaxHProp = serializedObject.FindProperty("useMaxHinge");
            useMinPProp = serializedObject.FindProperty("useMinPrismatic");
            useMaxPProp = serializedObject.FindProperty("useMaxPrismatic");
            minValueHingeProp = serializedObject.FindProperty("minValueHinge");
            maxValueHingeProp = serializedObject.FindProperty("maxValueHinge");
            minValuePrismaticProp = serializedObject.FindProperty("minValuePrismatic");
            maxValuePrismaticProp = serializedObject.FindProperty("maxValuePrismatic");
            useDampingProp = serializedObject.FindProperty("useDamping");
            rotationDampingProp = serializedObject.FindProperty("rotationDamping");
            translationDampingProp = serializedObject.FindProperty("translationDamping");
            useDryFrictionProp = serializedObject.FindProperty("useDryFriction");
            rotationDryFrictionProp = serializedObject.FindProperty("rotationDryFriction");
            translationDryFrictionProp = serializedObject.FindProperty("translationDryFriction");
        }

        /// <summary>
        /// Draws the field one indent level deeper and then restores the level, so the field reads
        /// as a child of the toggle above it.
        /// </summary>
        private void DrawConditional(SerializedProperty property, string label)
        {
            ++EditorGUI.indentLevel;
            EditorGUILayout.PropertyField(property, new GUIContent(label));
            --EditorGUI.indentLevel;
        }


        public override void OnInspectorGUI()
        {
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            base.DrawDefaultInspector();

            // Each value field depends on its toggle's boolValue read in the same frame, so
            // turning a toggle on shows its field at once; with several objects selected,
            // boolValue reflects the first one.
            EditorGUILayout.PropertyField(useMinHProp, new GUIContent("Use Hinge Min Limit"));
            if (useMinHProp.boolValue)
            {
                DrawConditional(minValueHingeProp, "Hinge Min Value");
            }

            EditorGUILayout.PropertyField(useMaxHProp, new GUIContent("Use Hinge Max Limit"));
            if (useMaxHProp.boolValue)
            {
                DrawConditional(maxValueHingeProp, "Hinge Max Value");
            }

            EditorGUILayout.PropertyField(useMinPProp, new GUIContent("Use Prismatic Min Limit"));
            if (useMinPProp.boolValue)
            {
                DrawConditional(minValuePrismaticProp, "Prismatic Min Value");
            }

            EditorGUILayout.PropertyField(useMaxPProp, new GUIContent("Use Prismatic Max Limit"));
            if (useMaxPProp.boolValue)
            {
                DrawConditional(maxValuePrismaticProp, "Prismatic Max Value");
            }

            EditorGUILayout.PropertyField(useDampingProp, new GUIContent("Use Damping"));
            if (useDampingProp.boolValue)
            {
                DrawConditional(rotationDampingProp, "Rotation Damping");
                DrawConditional(translationDampingProp, "Translation Damping");
            }

            EditorGUILayout.PropertyField(useDryFrictionProp, new GUIContent("Use Dry Friction"));
            if (useDryFrictionProp.boolValue)
            {
                DrawConditional(rotationDryFrictionProp, "Rotation Friction");
                DrawConditional(translationDryFrictionProp, "Translation Friction");
            }

            // Writes every change made through the property fields back to all selected joints in
            // one step, with undo.
            serializedObject.ApplyModifiedProperties();
        }

        public void OnSceneGUI()
        {
            if (target == null)
                return;

            if (XdeSceneInspector.IsPhysicActive)
                return;

            var joint = (RalmeTor.Core.XdeCylindricalJoint)target;

            DrawHandles(joint);
        }

        public XdeCylindricalJointInspector()
        {
        }

        /// <summary>
        /// Returns a unit vector perpendicular to iv. Near-zero input yields Vector3.up; otherwise
        /// it uses iv × up, switching to iv × right when iv is parallel to up. Example: for iv =
        /// (0,1,0), the first product is zero and the second is (0,1,0) × (1,0,0) = (0,0,-1).
        /// </summary>
        static Vector3 ComputeTangent(Vector3 iv)
        {
            // Tangent vector
            if (iv.magnitude < 0.0001f)
            {
                return Vector3.up;
            }
            Vector3 tangent = Vector3.Cross(iv, Vector3.up);
            if (tangent.magnitude < 0.0001f)
                tangent = Vector3.Cross(iv, Vector3.right);
            return tangent.normalized;
        }

        /// <summary>
        /// Rotates tangent about dir by angle degrees; with dir as the arc normal, this gives
        /// DrawSolidArc's start vector at that angle.
        /// </summary>
        static Vector3 TangentAtAngle(Vector3 dir, Vector3 tangent, float angle)
        {
            return Quaternion.AngleAxis(angle, dir) * tangent;
        }

        /// <summary>
        /// Works in world space; angles are degrees measured from the ComputeTangent direction.
        /// </summary>
        private void DrawHandles(RalmeTor.Core.XdeCylindricalJoint joint)
        {
            // cylindrical joint transform
            Vector3 pos, dirH;
            var configTransform = joint.configurationTransform;
            if (configTransform == null)
            {
                // cylindrical joint expressed in the parent frame
                xde.unity.math.Displacement p = joint.ParentPosition;
                // cylindrical joint center in the global frame
                if (joint.parentBody != null)
                {
                    // need to scale in case of body scaling (scale not taken into account in Displacement)
                    Vector3 parentScale = joint.parentBody.transform.lossyScale;
                    pos = p * Vector3.Scale(parentScale, joint.center);
                }
                else
                {
                    pos = p * joint.center;
                }
                // hinge axis in the global frame
                dirH = p.rotation * joint.axis;
            }
            else
            {
                // Center and axis are local to the configuration transform, so TransformPoint
                // applies its position, rotation and scale, and TransformDirection applies only
                // its rotation.
                pos = configTransform.TransformPoint(joint.center);
                dirH = configTransform.TransformDirection(joint.axis);
            }

            // no need to continue if the hinge axis is not defined
            if (dirH == Vector3.zero)
                return;

            // Tangent vector
            var tangent = ComputeTangent(dirH);

            // colors have to be defined before Handles calls
            Handles.color = new Color(1, 1, 0, 0.6f);

            var handleSize = HandleUtility.GetHandleSize(pos);
            // Scale variables for visual effect
            float hingeRefAngle = (float)joint.referenceAngle;
            // Limits are shifted by the reference angle, so a limit value v is drawn at v -
            // referenceAngle from the tangent.
            float hingeMinValue = (float)joint.minValueHinge;
            float hingeMaxValue = (float)joint.maxValueHinge;
            // Arc width in degrees used to suggest an unbounded side.
            float step = 40.0f;

            Handles.color = new Color(1, 1, 0, 0.5f);
            // Example: with reference 0, min -30 and max 60, the arc starts at 60 and sweeps -90
            // degrees, covering 60 down to -30.
            if (joint.useMinHinge && joint.useMaxHinge)
            {
                // The tangent reference (the dot) is shown at the max limit
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, hingeMaxValue - hingeRefAngle), -(hingeMaxValue - hingeMinValue), handleSize);
            }
            else if (joint.useMinHinge)
            {
                // The tangent reference (the dot) is shown at the min limit
                var minAngle = hingeMinValue - hingeRefAngle;
                // Min angle is low limit to infinity
                Handles.color = new Color(1, 1, 0, 0.3f);
                // Three arcs of 40, 20 and 20 degrees with falling alpha (0.3, 0.2, 0.1) fade out
                // over 80 degrees past the min limit, toward the allowed side.
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, minAngle), step, handleSize);
                Handles.color = new Color(1, 1, 0, 0.2f);
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, minAngle + 1 * step), 0.5f * step, handleSize);
                Handles.color = new Color(1, 1, 0, 0.1f);
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, minAngle + 1.5f * step), 0.5f * step, handleSize);
            }
            else if (joint.useMaxHinge)
            {
                // The tangent reference (the dot) is shown at the max limit
                var maxAngle = hingeMaxValue - hingeRefAngle;
                // Max angle is high limit to minus infinity
                Handles.color = new Color(1, 1, 0, 0.3f);
                // Mirrors the min case: negative sweeps from the max limit fade out over 80
                // degrees toward lower angles.
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, maxAngle), -step, handleSize);
                Handles.color = new Color(1, 1, 0, 0.2f);
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, maxAngle - 1 * step), -0.5f * step, handleSize);
                Handles.color = new Color(1, 1, 0, 0.1f);
                Handles.DrawSolidArc(pos, dirH, TangentAtAngle(dirH, tangent, maxAngle - 1.5f * step), -0.5f * step, handleSize);
            }

            // Circle around joint axis
            Handles.color = new Color(1, 1, 0, 0.6f);
            // Two rings at 1.3 and 2 handle sizes mark the rotation plane whatever the limits are.
            Handles.DrawWireDisc(pos, dirH, handleSize * 1.3f);
            Handles.DrawWireDisc(pos, dirH, handleSize * 2);

            // prismatic limits inside the rotational plane
            // Scale variables for visual effect
            float prismMinValue = (float)joint.minValuePrismatic;
            // Prismatic limits are taken as world distances along the axis from the center,
            // without the handle-size scaling used elsewhere.
            float prismMaxValue = (float)joint.maxValuePrismatic;
            // Direction
            var dir = dirH.normalized;
            // LookRotation needs only a direction, so the unnormalized dirH serves for the arrow.
            Handles.ArrowHandleCap(0, pos, Quaternion.LookRotation(dirH, Vector3.up), 1.5f * handleSize, EventType.Repaint);
            // Lower and upper segments
            var minPos = pos + dir * prismMinValue;
            var maxPos = pos + dir * prismMaxValue;
            // With both limits, a solid segment joins them. With one, a dotted ray of 6 handle
            // sizes runs from it toward the free side. With none, a dotted line of 3 handle sizes
            // either side of the center marks the axis.
            if (joint.useMinPrismatic && joint.useMaxPrismatic)
            {
                Handles.DrawLine(minPos, maxPos);
            }
            else if (joint.useMinPrismatic)
            {
                Handles.DrawDottedLine(minPos, minPos + dir * 6 * handleSize, 10.0f);
            }
            else if (joint.useMaxPrismatic)
            {
                Handles.DrawDottedLine(maxPos, maxPos - dir * 6 * handleSize, 10.0f);
            }
            else
            {
                Handles.DrawDottedLine(pos - dir * 3 * handleSize, pos + dir * 3 * handleSize, 10.0f);
            }
            // Disc indicators
            if (joint.useMinPrismatic)
            {
                Handles.color = colorMin;
                Handles.DrawSolidDisc(minPos, dirH, handleSize * 0.25f);
            }
            if (joint.useMaxPrismatic)
            {
                Handles.color = colorMax;
                Handles.DrawSolidDisc(maxPos, dirH, handleSize * 0.25f);
            }

            // Indicator displaying hinge reference angle
            Handles.color = new Color(1, 0, 0, 0.8f);
            // Red line at -referenceAngle, 1.2 handle sizes long; under the same v -
            // referenceAngle shift used for the arcs, this is where joint value 0 is drawn.
            Handles.DrawLine(pos, pos + TangentAtAngle(dirH, tangent, -hingeRefAngle) * handleSize * 1.2f);
        }
    }
}
