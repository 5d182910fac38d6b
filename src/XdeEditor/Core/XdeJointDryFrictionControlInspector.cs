/*
 * Inspector for XdeJointDryFrictionControl. It warns when the target joint is NOT_REDUCED and
 * draws the default fields. When the primary target has autoBrakeMode set, it adds an auto-brake
 * friction limit field. While physics is active in play mode, it offers buttons to send the
 * desired velocity or switch control on or off.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeJointDryFrictionControl))]
    [CanEditMultipleObjects]
    public class XdeJointDryFrictionControlInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeJointDryFrictionControl control = this.target as XdeJointDryFrictionControl;

            if (control.targetJoint != null && control.targetJoint.reductionMode == ReductionMode.NOT_REDUCED)
            {
                EditorGUILayout.LabelField(new GUIContent("Target Joint must be reduced!"), XdeEditorStyles.WarningStyle);
            }

            base.DrawDefaultInspector();

            if(control.autoBrakeMode)
            {
                EditorGUI.BeginChangeCheck();
                double friction = EditorGUILayout.DoubleField("Auto Brake Friction Limit", control.autoBrakeFrictionLimit);
                // The new limit goes to every selected control that also has autoBrakeMode and a
                // different limit, each with its own undo record and dirty flag. Controls without
                // autoBrakeMode are skipped.
                if (EditorGUI.EndChangeCheck())
                {
                    foreach(XdeJointDryFrictionControl control_j in targets) {
                        if(control_j.autoBrakeMode && control_j.autoBrakeFrictionLimit != friction) {
                            Undo.RecordObject(control_j, "Xde Joint Dry Friction Control (" + control_j.name + ") Change");
                            control_j.autoBrakeFrictionLimit = friction;
                            EditorUtility.SetDirty(control_j);
                        }
                    }
                }
            }

            // Unlike the friction field, these buttons act on the primary target only.
            if(XdeSceneInspector.IsPhysicActive) {
                if(Application.isPlaying && GUILayout.Button("Send desired Velocity")) control.WriteDesiredVelocity(control.desiredVelocity);
                if(Application.isPlaying && control.ControlEnabled && GUILayout.Button("Disable Control")) control.EnableControl(false);
                if(Application.isPlaying && !control.ControlEnabled && GUILayout.Button("Enable Control")) control.EnableControl(true);
            }
        }
    }
}
