/*
 * Inspector and scene view for XdePointOnLineJoint, with multi-object editing. The inspector adds
 * toggles for the prismatic min and max limits and shows each limit value only when its toggle is
 * on. In edit mode the scene view resolves the world center and axis, either from the
 * configuration transform or from the parent pose. It then draws an arrow, a line segment that
 * shows which limits apply, coloured discs at the active limits and three wire discs around the
 * center.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdePointOnLineJoint))]
    [CanEditMultipleObjects]
    public class XdePointOnLineJointInspector : Editor
    {
        // Define colors for min and max axes handles
        static Color colorMax = new Color(1, 0, 0, 0.2f);  // Red for max
        static Color colorMin = new Color(0, 0, 1, 0.2f);  // Blue for min

        // Helper function to draw a property with indent
        void DrawConditional(string property, string label)
        {
            EditorGUI.indentLevel++;
            EditorGUILayout.PropertyField(serializedObject.FindProperty(property), new GUIContent(label));
            EditorGUI.indentLevel--;
        }
        public override void OnInspectorGUI()
        {
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            DrawDefaultInspector();

            // These names must match the joint's serialized fields. If they do not, FindProperty
            // yields null and drawing the field fails.
            SerializedProperty isMinSlider    = serializedObject.FindProperty("useMinPrismatic");
            SerializedProperty isMaxSlider    = serializedObject.FindProperty("useMaxPrismatic");

            EditorGUILayout.PropertyField(isMinSlider, new GUIContent("Use Prismatic Min Limit"));
            if (isMinSlider.boolValue)
                DrawConditional("minValuePrismatic", "Prismatic Min Value");

            EditorGUILayout.PropertyField(isMaxSlider, new GUIContent("Use Prismatic Max Limit"));
            if (isMaxSlider.boolValue)
                DrawConditional("maxValuePrismatic", "Prismatic Max Value");

            // Writes the toggle and limit edits back to every selected joint.
            serializedObject.ApplyModifiedProperties();
        }

        public void OnSceneGUI()
        {
            if (target == null || XdeSceneInspector.IsPhysicActive) return;

            XdePointOnLineJoint joint = target as XdePointOnLineJoint;

            DrawHandles(joint);
        }

        /// <summary>
        /// Takes the cross product with world up. If the axis is parallel to up, it uses world
        /// right instead. Example: (0,2,0) crossed with up is zero, and crossed with right gives
        /// (0,0,-2), which normalizes to (0,0,-1).
        /// </summary>
        static Vector3 ComputeTangent(Vector3 iv)
        {
            if (iv.magnitude < 0.0001f)
                return Vector3.up; // Default tangent if axis is zero

            Vector3 tang = Vector3.Cross(iv, Vector3.up);
            if (tang.magnitude < 0.0001f)
                tang = Vector3.Cross(iv, Vector3.right);

            return tang.normalized;
        }

        /// <summary>
        /// Rotates the tangent about dir by angle degrees, since Quaternion.AngleAxis takes
        /// degrees.
        /// </summary>
        static Vector3 TangentAtAngle(Vector3 dir, Vector3 tangent, float angle)
        {
            Quaternion rotation = Quaternion.AngleAxis((float)angle, dir);
            return rotation * tangent;
        }

        private void DrawHandles(XdePointOnLineJoint joint)
        {
            Vector3 center;
            Vector3 axis;

            // Without a configuration transform, the center is placed with the parent pose. When a
            // parent body exists, the local center is first multiplied component-wise by that
            // body's world scale.
            if (joint.configurationTransform == null)
            {
                var parentPosition = joint.ParentPosition; 
                if (joint.parentBody != null)
                {
                    center = parentPosition* Vector3.Scale( joint.parentBody.transform.lossyScale,  joint.center);
                }
                else
                {
                    center = parentPosition * joint.center;
                }

                axis = parentPosition.rotation * joint.axis;
            }
            else
            {
                center = joint.configurationTransform.TransformPoint(joint.center);
                axis = joint.configurationTransform.TransformDirection(joint.axis);
            }

            // A zero axis gives no usable direction for the arrow or the line, so nothing is
            // drawn.
            if (axis == Vector3.zero)
                return;

            Vector3 tangent = ComputeTangent(axis);

            Handles.color = new Color(1f, 1f, 0f, 0.6f); // Yellow
            float size = HandleUtility.GetHandleSize(center);
            double referencePosition = joint.referencePosition;
            float minPrismatic = (float)joint.minValuePrismatic;
            float maxPrismatic = (float)joint.maxValuePrismatic;

            // Draw an arrow from the hinge center in the direction of the world axis.
            Vector3 direction = axis.normalized;
            Handles.ArrowHandleCap(0, center, Quaternion.LookRotation(axis, Vector3.up), 1.5f * size, EventType.Repaint);


            // Limit offsets are in world units along the normalized axis and are not scaled by the
            // handle size. Example: a min of -0.2 places minPoint 0.2 units behind the center.
            Vector3 minPoint = center + direction * minPrismatic;
            Vector3 maxPoint = center + direction * maxPrismatic;

            // Main axis line
            // line [hmin, hmax]
            if (joint.useMinPrismatic && joint.useMaxPrismatic)
            {
                Handles.DrawLine(minPoint, maxPoint);
            }
            else if (joint.useMinPrismatic)
            {
                Handles.DrawDottedLine(minPoint, minPoint + 6.0f * size * direction, 10f);
            }
            else if (joint.useMaxPrismatic)
            {
                Handles.DrawDottedLine(maxPoint, maxPoint - 6.0f * size * direction, 10f);
            }
            else
            {
                Handles.DrawDottedLine(center - direction * 3f*size, center + direction * 3f * size, 10f);
            }

            // Draw discs at Min and Max heights
            if (joint.useMinPrismatic)
            {
                // The limit discs use translucent blue for min and red for max.
                Handles.color = colorMin;
                Handles.DrawSolidDisc(minPoint, axis, size * 0.25f);
            }
            if (joint.useMaxPrismatic)
            {
                Handles.color = colorMax;
                Handles.DrawSolidDisc(maxPoint, axis, size * 0.25f);
            }

            // These three discs use whichever colour was set last: max red, min blue or the yellow
            // set earlier.
            Handles.DrawWireDisc(center, new Vector3(1, 0, 0), HandleUtility.GetHandleSize(center) * 0.5f);
            Handles.DrawWireDisc(center, new Vector3(0, 1, 0), HandleUtility.GetHandleSize(center) * 0.5f);
            Handles.DrawWireDisc(center, new Vector3(0, 0, 1), HandleUtility.GetHandleSize(center) * 0.5f);
        }
    }
}
