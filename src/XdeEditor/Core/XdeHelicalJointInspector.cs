/*
 * Provides the Unity inspector and scene-view drawing for helical joint components. OnInspectorGUI
 * draws the default fields and then custom controls for the limits, damping and dry friction. It
 * clamps the edited values against each other and, when the GUI reports a change, writes them to
 * every selected target with undo recorded. In play mode it adds weld and limit-refresh buttons
 * that call into the joints; in edit mode the static addHelperButtons offers to add control and
 * monitor components. OnSceneGUI passes the joint's fields to the static DrawHandles, which draws
 * the axis, the discs and coloured markers offset along the axis by the lead.
 */
using UnityEditor;
using UnityEngine;
using System;
using xde.unity.math;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(RalmeTor.Core.XdeHelicalJoint))]
    [CanEditMultipleObjects]
    public class XdeHelicalJointInspector : Editor
    {
        /// <summary>
        /// Fetched once in OnEnable and reused on every repaint by DisplayJointTolerance.
        /// </summary>
        private SerializedProperty[] toleranceProperties;
        /// <summary>
        /// Fold-out state of the tolerance section, passed by ref so DisplayJointTolerance can
        /// toggle it between repaints.
        /// </summary>
        bool expandTolerance;

        void OnEnable()
        {
            this.toleranceProperties = XdeJointEditor.GetJointToleranceProperties(this.serializedObject);
        }

        public override void OnInspectorGUI()
        {
            // Default fields are drawn disabled while physics is active; GUI.enabled is restored
            // right after so the custom controls below stay editable.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;
            DrawDefaultInspector();
            GUI.enabled = true;

            // Displayed values are read from the first target only, while the writes below loop
            // over all targets of a multi-object selection.
            RalmeTor.Core.XdeHelicalJoint joint = target as RalmeTor.Core.XdeHelicalJoint;

            if (XsmEditorSettings.EditorSettings.diplaySpecificSolverTolerances)
            {
                XdeJointEditor.DisplayJointTolerance(this.toleranceProperties, ref this.expandTolerance);
            }

            // useMin
            bool bMin = EditorGUILayout.Toggle(new GUIContent("Use Min Limit"), joint.useMin);
            // min stays 0 when the limit is off; the write below also requires bMin, so this 0 is
            // never stored.
            float min = 0;
            if (bMin)
            {
                min = EditorGUILayout.FloatField("  Min", joint.minValue);

            }

            // useMax
            bool bMax = EditorGUILayout.Toggle(new GUIContent("Use Max Limit"), joint.useMax);
            float max = 0;
            if (bMax)
            {
                max = EditorGUILayout.FloatField("  Max", joint.maxValue);
                // With both limits on, a max entered below min is raised to min, e.g. min 10 and
                // max 5 give max 10.
                if (bMin && max < min)
                {
                    UnityEngine.Debug.LogWarning("The max limit must be bigger than the lower bound");
                    max = Math.Max(max, min);
                }
            }

            // initialValue
            if (bMin && joint.initialAngle < min)
            {
                // initialAngle is clamped into the enabled bounds on the displayed joint only,
                // e.g. min 0, max 90 and an initial angle of 120 ends at 90 through the second
                // check.
                Debug.LogWarning("The initial value must be superior or equal to the min bound");
                joint.initialAngle = min;
            }
            if (bMax && joint.initialAngle > max)
            {
                Debug.LogWarning("The initial value must be inferior or equal to the max bound");
                joint.initialAngle = max;
            }

            // useDamping
            bool bDamping = EditorGUILayout.Toggle(new GUIContent("Use Damping"), joint.useDamping);
            // When damping is off the field is hidden and 0 is returned; the write below also
            // requires bDamping, so the stored coefficient is kept.
            float damping = bDamping ? EditorGUILayout.FloatField(new GUIContent("  Damping", "Damping coefficient ( Nm/(rad s-1) )"), joint.damping) : 0;

            // useFriction & dryFriction

            if (joint.useFriction)
            {
                // The deprecated useFriction flag is only reported here; this inspector never
                // changes it.
                EditorGUILayout.LabelField(new GUIContent("Use Friction is deprecated and replaced by useDryFriction, use CheckScene to fix this"), RalmeTor.Core.XdeEditorStyles.WarningStyle);
            }

            bool bDryFriction = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), joint.useDryFriction);
            float dryFriction = bDryFriction ? EditorGUILayout.FloatField(new GUIContent(" Dry Friction", "Friction coefficient (Nm)"), joint.dryFriction) : 0;

            // GUI.changed covers every control drawn in this call, so each block compares against
            // the first target and writes only the fields that differ.
            if (GUI.changed)
            {
                // useMin
                if (joint.useMin != bMin)
                {
                    // Each joint is recorded for undo before assignment and marked dirty outside
                    // play mode so the change is saved with the scene.
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.useMin = bMin;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }
                // Bounds are written only while their limit is enabled, so turning a limit off
                // keeps the stored bound.
                if (bMin && joint.minValue != min)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.minValue = min;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }

                // useMax
                if (joint.useMax != bMax)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.useMax = bMax;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }
                if (bMax && joint.maxValue != max)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.maxValue = max;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }

                // useDamping
                if (joint.useDamping != bDamping)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.useDamping = bDamping;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }
                // Same pattern as the limits: the coefficient is written only while damping is
                // enabled.
                if (bDamping && joint.damping != damping)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.damping = damping;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }

                // useDryFriction
                if (joint.useDryFriction != bDryFriction)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.useDryFriction = bDryFriction;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }
                // Same pattern for the dry friction coefficient, written only while dry friction
                // is enabled.
                if (bDryFriction && joint.dryFriction != dryFriction)
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Helical Joint (" + j.name + ") Change");
                        j.dryFriction = dryFriction;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }

            }


            // In play mode these buttons pass each joint's stored flags and bounds to its setter
            // methods.
            if (Application.isPlaying)
            {
                // The first target's Welded state decides which button is shown, but the action is
                // applied to every target.
                if (joint.Welded && GUILayout.Button("Unweld"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.Weld(false);
                    }
                }
                if (!joint.Welded && GUILayout.Button("Weld"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.Weld(true);
                    }
                }

                if (GUILayout.Button("Update lower joint limit activation"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.SetUseMin(j.useMin);
                    }
                }
                if (GUILayout.Button("Update upper joint limit activation"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.SetUseMax(j.useMax);
                    }
                }

                if (GUILayout.Button("Update lower joint limit values"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.SetMinValue(j.minValue);
                    }
                }

                if (GUILayout.Button("Update upper joint limit values"))
                {
                    foreach (RalmeTor.Core.XdeHelicalJoint j in targets)
                    {
                        j.SetMaxValue(j.maxValue);
                    }
                }

            }
            else
            {
                // In edit mode the helper buttons act on the first target's GameObject only.
                addHelperButtons(joint.gameObject);
            }
        }

        /// <summary>
        /// The three control buttons appear only when the GameObject has none of the PD controller,
        /// effort or dry friction control components; the monitor button appears only when no
        /// monitor exists. Components are added through Undo so each addition can be undone.
        /// </summary>
        public static void addHelperButtons(GameObject gameObject)
        {
            if (gameObject.GetComponent<RalmeTor.Core.XdeUnitJointPDController>() == null &&
                gameObject.GetComponent<RalmeTor.Core.XdeJointEffort>() == null &&
                gameObject.GetComponent<RalmeTor.Core.XdeJointDryFrictionControl>() == null)
            {
                GUILayout.Space(10);
                if (GUILayout.Button(new GUIContent("Add PD Coupling", "Add spring-like control of joint")))
                {
                    Undo.AddComponent<RalmeTor.Core.XdeUnitJointPDController>(gameObject);
                }
                if (GUILayout.Button(new GUIContent("Add Joint Effort", "Add motor-like control of joint")))
                {
                    Undo.AddComponent<RalmeTor.Core.XdeJointEffort>(gameObject);
                }
                if (GUILayout.Button("Add Dry Friction Control"))
                {
                    Undo.AddComponent<RalmeTor.Core.XdeJointDryFrictionControl>(gameObject);
                }

            }

            if (gameObject.GetComponent<RalmeTor.Core.Monitoring.XdeUnitJointMonitor>() == null)
            {
                GUILayout.Space(10);
                if (GUILayout.Button("Add monitor"))
                {
                    Undo.AddComponent<RalmeTor.Core.Monitoring.XdeUnitJointMonitor>(gameObject);
                }
            }

        }

        //===============================
        //============ SCENE ============
        //===============================

        static Vector3 ComputeTangentialComponent(Vector3 direction, Vector3 v)
        {
            // Removes the part of v along direction, which must be unit length, e.g. direction
            // (0,1,0) and v (2,3,0) give (2,0,0), normalized to (1,0,0); a v parallel to the axis
            // gives the zero vector.
            float scalarProduct = Vector3.Dot(direction, v);
            return (v - direction * scalarProduct).normalized;
        }

        /// <summary>
        /// Returns early without a child body. h is the axial shift per degree: each angle is
        /// multiplied by h to place its marker along the axis, e.g. h 0.01 puts a 90 degree bound
        /// 0.9 units along it.
        /// </summary>
        public static void DrawHandles(RalmeTor.Core.XdeJoint joint, Transform configurationTransform, Vector3 jointCenter, Vector3 jointAxis, bool jointUseMin, float jointMinValue, bool jointUseMax, float jointMaxValue, double h, double jointReferenceAngle, double jointInitialAngle)
        {
            if (joint.childBody == null)
            {
                return;
            }

            Vector3 jointWorldPosition;
            Vector3 jointWorldAxis;
            // Without a configuration transform, the frame comes from ParentPosition, with the
            // center scaled by the parent body's lossy scale when a parent exists; otherwise the
            // transform converts the point and the direction.
            if (configurationTransform == null)
            {
                Displacement ParentPosition = joint.ParentPosition;

                if (joint.parentBody != null)
                {
                    jointWorldPosition = ParentPosition * Vector3.Scale(joint.parentBody.transform.lossyScale, jointCenter);
                } else
                {
                    jointWorldPosition = ParentPosition * jointCenter;
                }
                jointWorldAxis = ParentPosition.rotation * jointAxis;
            }
            else
            {
                jointWorldPosition = configurationTransform.TransformPoint(jointCenter);
                jointWorldAxis = configurationTransform.TransformDirection(jointAxis);
            }

            Handles.color = new Color(1, 1, 0, 0.6f);

            // GetHandleSize keeps the gizmo at a constant screen size; all radii and segment
            // lengths below are multiples of it.
            float handleSize = HandleUtility.GetHandleSize(jointWorldPosition);
            HandleHelper.DrawAxis(jointWorldPosition, jointWorldAxis, handleSize, 30);
            Handles.DrawWireDisc(jointWorldPosition, jointWorldAxis, handleSize * 1.3f);
            Handles.DrawWireDisc(jointWorldPosition, jointWorldAxis, handleSize * 2f);

            // Limit and angle markers are drawn only outside play mode; in play mode only the axis
            // and the two discs appear.
            if (!Application.isPlaying)
            {
                // Normalized because ComputeTangentialComponent and the axial offsets assume a
                // unit axis.
                jointWorldAxis.Normalize();
                // The zero-angle direction is the child's position projected onto the plane
                // perpendicular to the axis.
                Vector3 dirToChild = joint.childBody.transform.position - jointWorldPosition;
                Vector3 tangentialToAxis = ComputeTangentialComponent(jointWorldAxis, dirToChild);

                // The following situation only occurs if the child of the joint is positionned on the joint axis, with respect to the parent.
                if (tangentialToAxis == Vector3.zero)
                {
                    // Fallback is world up, or world right when the axis itself points along up.
                    tangentialToAxis = Vector3.up;

                    if (ComputeTangentialComponent(jointWorldAxis, tangentialToAxis) == Vector3.zero)
                    {
                        tangentialToAxis = Vector3.right;
                    }
                }

                // Marker segments have the inner disc's radius of 1.3 handle sizes.
                Vector3 segmentBase = tangentialToAxis * handleSize * 1.3f;

                if (jointUseMax)
                {
                    Handles.color = new Color(1, 0, 0, 0.2f);

                    // Each marker runs from the axis point at angle times h to the base direction
                    // rotated about the axis by angle minus reference angle; red marks max.
                    Handles.DrawLine(jointWorldPosition + jointWorldAxis * jointMaxValue * (float)h, Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle), jointWorldAxis) * segmentBase + jointWorldPosition + jointWorldAxis * jointMaxValue * (float)h);
                }

                if (jointUseMin)
                {
                    // Blue marks the min limit, built the same way as the max marker.
                    Handles.color = new Color(0, 0, 1, 0.2f);

                    Handles.DrawLine(jointWorldPosition + jointWorldAxis * jointMinValue * (float)h, Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle), jointWorldAxis) * segmentBase + jointWorldPosition + jointWorldAxis * jointMinValue * (float)h);
                }

                // Green marks the initial angle; unlike the limits, its axial offset uses initial
                // minus reference angle times h.
                Handles.color = new Color(0, 1, 0, 0.2f);
                Handles.DrawLine(jointWorldPosition + jointWorldAxis * (float)((jointInitialAngle - jointReferenceAngle) * h), Quaternion.AngleAxis((float)(jointInitialAngle - jointReferenceAngle), jointWorldAxis) * segmentBase + jointWorldPosition + jointWorldAxis * (float)((jointInitialAngle - jointReferenceAngle) * h));

                Handles.color = new Color(1, 1, 0, 0.2f);
                // The reference marker is not rotated but is offset by reference angle times h
                // along the axis.
                Handles.DrawLine(jointWorldPosition + jointWorldAxis * (float)(jointReferenceAngle * h), Quaternion.AngleAxis((float)0, jointWorldAxis) * segmentBase + jointWorldPosition + jointWorldAxis * (float)(jointReferenceAngle * h));

                // Degrees of fading arc drawn past a single enabled limit.
                const int angleSpan = 60;

                Handles.color = new Color(1, 1, 1, 0.2f);
                const int arcSubdivisions = 20;
                // With both limits, max minus min is split into 20 wedges, e.g. min 0, max 100 and
                // reference 0 give 5 degree wedges rotated to 0, 5, ..., 95. The axial offset
                // divides by 19, so the last wedge sits at max times h.
                if (jointUseMin & jointUseMax)
                {
                    for (int i = 0; i < arcSubdivisions; ++i)
                    {
                        float startAngle = jointMinValue + i / (float)(arcSubdivisions - 1f) * (jointMaxValue - jointMinValue)
                            - (float)jointReferenceAngle;
                        float nullFromAngle = jointMinValue + i / (float)arcSubdivisions * (jointMaxValue - jointMinValue)
                            - (float)jointReferenceAngle;

                        Handles.DrawSolidArc(jointWorldPosition + jointWorldAxis * startAngle * (float)h, jointWorldAxis,
                            Quaternion.AngleAxis(nullFromAngle, jointWorldAxis) * tangentialToAxis, (jointMaxValue - jointMinValue) / arcSubdivisions, handleSize);
                    }
                }
                else
                {
                    if (jointUseMin)
                    {
                        const int subdivisons = 8;

                        for (int i = 0; i < subdivisons; ++i)
                        {
                            // Start angles step by 7.5 degrees over 60 degrees past min. Colour is
                            // set after each draw, so alpha goes 0.2, 0.2, 0.175 and on down to
                            // 0.05 for the eighth wedge.
                            float fromAngle = jointMinValue - (float)jointReferenceAngle + angleSpan * ((float)i / (float)subdivisons);

                            Handles.DrawSolidArc(jointWorldPosition + jointWorldAxis * fromAngle * (float)h, jointWorldAxis,
                                Quaternion.AngleAxis(fromAngle, jointWorldAxis) * tangentialToAxis, angleSpan / subdivisons, handleSize);
                            Handles.color = new Color(1, 1, 1, (subdivisons - i) / (float)subdivisons * 0.2f);
                        }
                    }
                    else if (jointUseMax)
                    {
                        const int subdivisons = 8;

                        for (int i = 0; i < subdivisons; ++i)
                        {
                            // Mirror of the min case: steps back from max and sweeps with a
                            // negative angle.
                            float fromAngle = jointMaxValue - (float)jointReferenceAngle - angleSpan * ((float)i / (float)subdivisons);

                            Handles.DrawSolidArc(jointWorldPosition + jointWorldAxis * fromAngle * (float)h, jointWorldAxis,
                                Quaternion.AngleAxis(fromAngle, jointWorldAxis) * tangentialToAxis, -angleSpan / subdivisons, handleSize);
                            Handles.color = new Color(1, 1, 1, (subdivisons - i) / (float)subdivisons * 0.2f);
                        }
                    }
                }
            }
        }

        //draw the asset in the scene
        public void OnSceneGUI()
        {
            // Nothing is drawn while physics is active.
            if (this.target == null || XdeSceneInspector.IsPhysicActive)
            {
                return;
            }

            var joint = this.target as RalmeTor.Core.XdeHelicalJoint;
            if (!joint.isActiveAndEnabled)
            {
                return;
            }

            // lead divided by 360000 gives the per-degree axial step h, e.g. lead 36000 gives h
            // 0.1.
            DrawHandles(joint, joint.configurationTransform, joint.center, joint.axis, joint.useMin, joint.minValue, joint.useMax, joint.maxValue, joint.lead / 360000d, joint.referenceAngle, joint.initialAngle);
        }
    }

}
