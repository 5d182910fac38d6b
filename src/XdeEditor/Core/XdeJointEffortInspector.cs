/*
 * Inspector for XdeJointEffort that warns when the target joint is NOT_REDUCED and draws the
 * default fields. In play mode it adds an "Update Effort" button that writes each target's
 * serialized effort value to it.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeJointEffort))]
    public class XdeJointEffortInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeJointEffort effort = this.target as XdeJointEffort;

            if (effort.targetJoint != null && effort.targetJoint.reductionMode == ReductionMode.NOT_REDUCED)
            {
                EditorGUILayout.LabelField(new GUIContent("Target Joint must be reduced!"), XdeEditorStyles.WarningStyle);
            }

            base.DrawDefaultInspector();

            if (Application.isPlaying && GUILayout.Button("Update Effort")) {
                foreach(Object target_i in targets) {
                    XdeJointEffort effort_i = (XdeJointEffort)target_i;
                    effort_i.WriteEffort(effort_i.effort);
                }
            }
        }
    }
}
