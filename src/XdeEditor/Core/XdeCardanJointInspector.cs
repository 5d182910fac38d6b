/*
 * Draws the inspector and the scene gizmos for Cardan joints. OnEnable caches the serialized
 * properties by name, and OnInspectorGUI then draws the default inspector followed by six toggles,
 * each of which reveals an indented value field when it is on; all of this is locked while physics
 * runs. When the simulation is stopped, OnSceneGUI calls DrawHandles, which derives two world axes
 * from the joint axis and the configuration transform (or the joint's own transform). For each
 * axis it draws the limit arcs, two rings, an arrow, a dotted axis line and a red reference
 * marker, yellow for axis U and cyan for axis V.
 */
using UnityEngine;
using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Inspector for universal (Cardan) joints with optional per-axis limits, damping and dry
    /// friction.
    /// </summary>
    [CustomEditor(typeof(XdeCardanJoint))]
    [CanEditMultipleObjects]
    public class XdeCardanJointInspector : Editor
    {

        /// <summary>
        /// Each toggle below pairs with the value field of the same axis and bound in the next
        /// group; the toggle decides whether that value is drawn at all.
        /// </summary>
        SerializedProperty useMinUProp;
        SerializedProperty useMaxUProp;
        SerializedProperty useMinVProp;
        SerializedProperty useMaxVProp;

        SerializedProperty minValueUProp;
        SerializedProperty maxValueUProp;
        SerializedProperty minValueVProp;
        SerializedProperty maxValueVProp;

        SerializedProperty useDampingProp;
        SerializedProperty dampingProp;
        SerializedProperty useDryFrictionProp;
        SerializedProperty dryFrictionProp;

        /// <summary>
        /// The property names must match the serialized field names on XdeCardanJoint, because
        /// FindProperty returns null for an unknown name and the matching PropertyField call would
        /// then fail.
        /// </summary>
        void OnEnable()
        {

            useMinUProp = serializedObject.FindProperty("useMinU");
            useMaxUProp = serializedObject.FindProperty("useMaxU");
            useMinVProp = serializedObject.FindProperty("useMinV");
            useMaxVProp = serializedObject.FindProperty("useMaxV");

            minValueUProp = serializedObject.FindProperty("minValueU");
            maxValueUProp = serializedObject.FindProperty("maxValueU");
            minValueVProp = serializedObject.FindProperty("minValueV");
            maxValueVProp = serializedObject.FindProperty("maxValueV");

            useDampingProp = serializedObject.FindProperty("useDamping");
            dampingProp = serializedObject.FindProperty("damping");
            useDryFrictionProp = serializedObject.FindProperty("useDryFriction");
            dryFrictionProp = serializedObject.FindProperty("dryFriction");
        }
        /// <summary>
        /// Indents a dependent field under its toggle; the indent level is restored afterwards so
        /// later fields are unaffected.
        /// </summary>
        void DrawConditional(SerializedProperty property, string label)
        {
            EditorGUI.indentLevel += 1;
            EditorGUILayout.PropertyField(property, new GUIContent(label));
            EditorGUI.indentLevel -= 1;
        }


        public override void OnInspectorGUI()
        {


            // Every control drawn after this line, the default inspector included, is disabled
            // while the physics simulation is active.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            base.DrawDefaultInspector();

            EditorGUILayout.PropertyField(useMinUProp, new GUIContent("Use Axis U Min Limit"));
            // Each limit value is shown only when its toggle is on, so unused limits stay hidden.
            if (useMinUProp.boolValue == true)
            {
                DrawConditional(minValueUProp, "Axis U Min Value");
            }

            EditorGUILayout.PropertyField(useMaxUProp, new GUIContent("Use Axis U Max Limit"));
            if (useMaxUProp.boolValue == true)
            {
                DrawConditional(maxValueUProp, "Axis U Max Value");
            }

            EditorGUILayout.PropertyField(useMinVProp, new GUIContent("Use Axis V Min Limit"));
            if (useMinVProp.boolValue == true)
            {
                DrawConditional(minValueVProp, "Axis V Min Value");
            }

            EditorGUILayout.PropertyField(useMaxVProp, new GUIContent("Use Axis V Max Limit"));
            if (useMaxVProp.boolValue == true)
            {
                DrawConditional(maxValueVProp, "Axis V Max Value");
            }

            EditorGUILayout.PropertyField(useDampingProp, new GUIContent("Use Damping"));
            if (useDampingProp.boolValue == true)
            {
                DrawConditional(dampingProp, "Damping");
            }

            EditorGUILayout.PropertyField(useDryFrictionProp, new GUIContent("Use Dry Friction"));
            if (useDryFrictionProp.boolValue == true)
            {
                DrawConditional(dryFrictionProp, "Friction");
            }


            // Writes the edited values back to every selected joint, because the class allows
            // multi-object editing.
            serializedObject.ApplyModifiedProperties();

        }

        public void OnSceneGUI()
        {
            // Gizmos are drawn only while the simulation is stopped, unlike the ball joint.
            if (target == null || XdeSceneInspector.IsPhysicActive)
                return;

            XdeCardanJoint t = (target as XdeCardanJoint);

            DrawHandles(t);
        }


        /// <summary>
        /// Returns a unit vector perpendicular to iv, crossing with up, or with right when iv is
        /// parallel to up. A near-zero input gives up.
        /// </summary>
        static Vector3 ComputeTangent(Vector3 iv)
        {
            if (iv.magnitude < 0.0001f)
            {
                return Vector3.up;
            }
            else
            {
                Vector3 tangent = Vector3.Cross(iv, Vector3.up);
                if (tangent.magnitude < 0.0001f)
                {
                    tangent = Vector3.Cross(iv, Vector3.right);
                }
                return tangent.normalized;
            }
        }

        /// <summary>
        /// Rotates the tangent by angle, in degrees, around dir.
        /// </summary>
        static Vector3 TangentAtAngle(Vector3 dir, Vector3 tangent, float angle)
        {
            return Quaternion.AngleAxis(angle, dir) * tangent;
        }

        /// <summary>
        /// Both axes share the same origin, handle size and zero direction, so only the axis, the
        /// limit values and the colour differ between the two halves.
        /// </summary>
        private void DrawHandles(XdeCardanJoint joint)
        {
            // The joint's own transform is used when there is no configuration transform.
            Transform cm = (joint.configurationTransform != null) ? joint.configurationTransform : joint.transform;

            Vector3 position = cm.position;

            Vector3 axis = joint.axis;

            Vector3 nvalref = Vector3.forward;
            Vector3 nhref = Vector3.up;

            Vector3 nv, nh, nr;
            // The forward and up vectors are passed as reference directions; the vectors that come
            // back are in the local space of cm and are turned into world directions just below.
            XdeJointEditor.ComputeLocalAxes(axis, nvalref, nhref, out nr, out nv, out nh);

            Vector3 v = cm.TransformDirection(nv);
            Vector3 h = cm.TransformDirection(nh);

            // The transform's forward direction is the zero-angle direction for the arcs and
            // reference lines on both axes.
            Vector3 tangentv = cm.TransformDirection(Vector3.forward);

            Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.6f);

            // Every radius and length below is a multiple of this size, so the gizmo keeps a
            // constant screen size at any zoom.
            float sizedisk = HandleUtility.GetHandleSize(position);

            // Limits and reference angles are used as degrees by the arc drawing, and limits are
            // drawn relative to the reference angle.
            float radref = (float)joint.referenceAngles.x;
            float radmin = (float)joint.minValueU;
            float radmax = (float)joint.maxValueU;

            Vector3 va = v.normalized;

            // The pitch sets how far, in degrees, the faded arcs reach past a single limit: a
            // 40-degree band followed by two 20-degree bands, 80 degrees in all.
            float gradientPitch = 40;

            // Gradient arcs for axis U limits
            Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.3f);
            // With both limits a single arc spans the allowed range. Example: ref 0, min -30, max
            // 60 starts at 60 and sweeps -90 back to -30.
            if (joint.useMinU && joint.useMaxU)
            {
                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, (radmax - radref)), -(radmax - radmin), sizedisk);
            }
            else if (joint.useMinU)
            {
                // Only a minimum is set, so the fade runs from the limit toward increasing angles.
                // Example: ref 0 and min -30 give a band from -30 to 10 at alpha 0.3, one from 10
                // to 30 at 0.2 and one from 30 to 50 at 0.1.
                float radPlus = radmin - radref;

                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radPlus), gradientPitch, sizedisk);

                Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.2f);
                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radPlus + 1.0f * gradientPitch), 0.5f * gradientPitch, sizedisk);

                Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.1f);
                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radPlus + 1.5f * gradientPitch), 0.5f * gradientPitch, sizedisk);
            }
            else if (joint.useMaxU)
            {

                // Only a maximum is set, so the fade runs toward decreasing angles through
                // negative sweeps. Example: ref 0 and max 60 give bands 60 to 20, then 20 to 0,
                // then 0 to -20, each more transparent.
                float radminus = radmax - radref;

                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radminus), -gradientPitch, sizedisk);

                Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.2f);
                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radminus - 1.0f * gradientPitch), -0.5f * gradientPitch, sizedisk);

                Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.1f);
                Handles.DrawSolidArc(position, va, TangentAtAngle(va, tangentv, radminus - 1.5f * gradientPitch), -0.5f * gradientPitch, sizedisk);
            }

            Handles.color = new Color(1.0f, 1.0f, 0.0f, 0.6f);
            // Two wire rings at 1.3 and 2 handle sizes mark the plane of rotation around the axis.
            Handles.DrawWireDisc(position, va, sizedisk * 1.3f);
            Handles.DrawWireDisc(position, va, sizedisk * 2.0f);

            // Passing EventType.Repaint makes the arrow cap draw only and not register as a
            // pickable handle.
            Handles.ArrowHandleCap(
                0,
                position,
                Quaternion.LookRotation(va, Vector3.up),
                sizedisk * 1.5f,
                EventType.Repaint);

            // The dotted line spans three handle sizes on each side of the center, and 10 is the
            // dash size in screen space.
            Handles.DrawDottedLine(position - va * 3.0f * sizedisk, position + va * 3.0f * sizedisk, 10.0f);

            Handles.color = new Color(1.0f, 0.0f, 0.0f, 0.8f);
            // The red line marks the current reference angle on this axis.
            Handles.DrawLine(position, position + TangentAtAngle(va, tangentv, -radref) * sizedisk * 1.2f);

            // The same drawing is repeated for axis V in cyan, reusing the variables.
            radref = (float)joint.referenceAngles.y;
            radmin = (float)joint.minValueV;
            radmax = (float)joint.maxValueV;

            // Axis V is drawn from the world direction computed from the local vector nh. Its zero
            // direction is still the transform's forward vector, shared with axis U.
            Vector3 vh = h.normalized;

            Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.3f);
            // This block follows the same three cases as axis U: one arc for two limits, a fade
            // upward from a lone minimum, and a fade downward from a lone maximum.
            if (joint.useMinV && joint.useMaxV)
            {
                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, (radmax - radref)), -(radmax - radmin), sizedisk);
            }
            else if (joint.useMinV)
            {
                float radPlus = radmin - radref;

                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radPlus), gradientPitch, sizedisk);

                Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.2f);
                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radPlus + 1.0f * gradientPitch), 0.5f * gradientPitch, sizedisk);

                Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.1f);
                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radPlus + 1.5f * gradientPitch), 0.5f * gradientPitch, sizedisk);
            }
            else if (joint.useMaxV)
            {

                float radminus = radmax - radref;

                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radminus), -gradientPitch, sizedisk);

                Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.2f);
                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radminus - 1.0f * gradientPitch), -0.5f * gradientPitch, sizedisk);

                Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.1f);
                Handles.DrawSolidArc(position, vh, TangentAtAngle(vh, tangentv, radminus - 1.5f * gradientPitch), -0.5f * gradientPitch, sizedisk);
            }

            Handles.color = new Color(0.0f, 1.0f, 1.0f, 0.6f);
            Handles.DrawWireDisc(position, vh, sizedisk * 1.3f);
            Handles.DrawWireDisc(position, vh, sizedisk * 2.0f);

            Handles.ArrowHandleCap(
                0,
                position,
                Quaternion.LookRotation(vh, Vector3.up),
                sizedisk * 1.5f,
                EventType.Repaint);

            Handles.DrawDottedLine(position - vh * 3.0f * sizedisk, position + vh * 3.0f * sizedisk, 10.0f);

            // Like the axis U marker, this line sits at the negated reference angle. Example:
            // referenceAngles.y of 15 puts it at -15 degrees from the forward direction.
            Handles.color = new Color(1.0f, 0.0f, 0.0f, 0.8f);
            Handles.DrawLine(position, position + TangentAtAngle(vh, tangentv, -radref) * sizedisk * 1.2f);

        }
    }
}
