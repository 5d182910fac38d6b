/*
 * Custom Unity inspector and scene view for XdeMappedJoint, with multi-object editing. The
 * inspector draws the default fields and offers a button that adds an XdeMappedJointMonitor to
 * each selected object that lacks one. It then shows read-only limit rows: the on/off flags come
 * from the controlling joint when it is a prismatic, hinge or helical joint, and the min/max
 * numbers come from the mapped joint itself. The scene view reads the same flags, computes the
 * mapped value and passes all of it to the static DrawHandles of the hinge or prismatic inspector.
 * Nothing is drawn or editable while physics is active.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeMappedJoint))]
    [CanEditMultipleObjects]
    public class XdeMappedJointInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            // Every control drawn after this line, including the default fields and the monitor
            // button, is greyed out while physics runs.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            DrawDefaultInspector();

            XdeMappedJoint joint = (target as XdeMappedJoint);

            // The button appears only when the primary target has no monitor. The loop below still
            // checks each selected target, so objects that already have a monitor are skipped.
            if (!XdeSceneInspector.IsPhysicActive && joint.gameObject.GetComponent<XdeMappedJointMonitor>() == null)
            {
                GUILayout.Space(10);
                if (GUILayout.Button("Add monitor"))
                {
                    foreach (XdeMappedJoint m in targets)
                    {
                        if (m.GetComponent<XdeMappedJointMonitor>() == null)
                        {
                            Debug.Log("Add monitor to " + m.name);
                            // Adding through Undo lets the user undo the new component in one
                            // step.
                            Undo.AddComponent<XdeMappedJointMonitor>(m.gameObject);
                        }
                    }
                }
            }

            // Without a controlling joint there are no limit flags to show, so the limit rows are
            // not drawn.
            if (joint.controllingJoint == null)
                return;

            // Both flags stay false when the controlling joint is none of the three types checked
            // below. In that case only the two toggles are shown, both off.
            bool useMin = false, useMax = false;
            if (joint.controllingJoint is XdePrismaticJoint)
            {
                XdePrismaticJoint pJoint = joint.controllingJoint as XdePrismaticJoint;
                useMin = pJoint.useMin;
                useMax = pJoint.useMax;
            }
            else if (joint.controllingJoint is XdeHingeJoint)
            {
                XdeHingeJoint rJoint = joint.controllingJoint as XdeHingeJoint;
                useMin = rJoint.useMin;
                useMax = rJoint.useMax;
            }
            else if (joint.controllingJoint is XdeHelicalJoint)
            {
                XdeHelicalJoint hJoint = joint.controllingJoint as XdeHelicalJoint;
                useMin = hJoint.useMin;
                useMax = hJoint.useMax;
            }

            // readonly data from controlling joint
            GUI.enabled = false;
            // The GUI is disabled and the returned values are ignored, so these fields only
            // display values and never write them back.
            EditorGUILayout.Toggle(new GUIContent("Use Min Limit"), useMin);
            if (useMin) EditorGUILayout.FloatField(new GUIContent("  Min"), joint.MinValue);
            EditorGUILayout.Toggle(new GUIContent("Use Max Limit"), useMax);
            if (useMax) EditorGUILayout.FloatField(new GUIContent("  Max"), joint.MaxValue);
        }
        public void OnSceneGUI()
        {
            // Handles are drawn only in edit mode, matching the disabled inspector.
            if (target == null || XdeSceneInspector.IsPhysicActive) return;

            XdeMappedJoint joint = (target as XdeMappedJoint);

            if (joint.controllingJoint == null)
                return;

            bool useMin = false, useMax = false;
            if (joint.controllingJoint is XdeHingeJoint)
            {
                XdeHingeJoint rJoint = joint.controllingJoint as XdeHingeJoint;
                useMin = rJoint.useMin;
                useMax = rJoint.useMax;
            }
            else if (joint.controllingJoint is XdePrismaticJoint)
            {
                XdePrismaticJoint pJoint = joint.controllingJoint as XdePrismaticJoint;
                useMin = pJoint.useMin;
                useMax = pJoint.useMax;
            }
            else if (joint.controllingJoint is XdeHelicalJoint)
            {
                XdeHelicalJoint hJoint = joint.controllingJoint as XdeHelicalJoint;
                useMin = hJoint.useMin;
                useMax = hJoint.useMax;
            }

            float jointMin = joint.MinValue;
            float jointMax = joint.MaxValue;
            float jointValue = joint.InitialValue;

            // Example: ConversionCoeff 2, scale 0.5, referencePosition 1 and offset 0.1 give 2 *
            // 0.5 * 1 + 0.1 = 1.1.
            float mappedJointValue = joint.ConversionCoeff * joint.scale * joint.referencePosition + joint.offset;

            // Rotational mapped joints are drawn as hinges. Every other mapped type falls through
            // to the prismatic drawing.
            if (joint.mappedType == xde_types.core.mapped_joint_type.mj_rotational)
            {
                XdeHingeJointInspector.DrawHandles(joint, joint.configurationTransform, joint.center, joint.axis, useMin, jointMin, useMax, jointMax, mappedJointValue, jointValue);
            }
            else
            {
                XdePrismaticJointInspector.DrawHandles(joint, joint.configurationTransform, joint.center, joint.axis, useMin, jointMin, useMax, jointMax, mappedJointValue, jointValue);
            }
        }
    }
}
