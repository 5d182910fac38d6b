/*
 * Draws a multi-object inspector for a PD controller bound to a serial hinge joint, showing
 * per-hinge gains and targets for the controller's coupling mode. Values are read from the primary
 * selected controller and edited in locals. When GUI.changed is set, they are copied to every
 * selected controller, limited to the hinges both joints have. In Edit mode the mode and start
 * activation can be set; in Play mode, buttons instead switch control live and push desired values
 * through Write.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using xde_types;
using xde_types.core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSerialHingePDController))]
    [CanEditMultipleObjects]
    public class XdeSerialHingePDControllerInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            // Default fields come first; the joint, mode and per-hinge fields below are drawn by
            // hand.
            DrawDefaultInspector();
            
            var constraint = target as XdeSerialHingePDController;
            
            // allowSceneObjects is true, so joints in the open scene can be picked.
            XdeSerialHinge targetJoint = (XdeSerialHinge) EditorGUILayout.ObjectField("Joint", constraint.targetJoint,
                typeof(XdeSerialHinge), true);
            // A different joint is assigned only to the primary target, and ResetParameters is
            // called on it at once, outside the multi-target copy below.
            if (targetJoint != constraint.targetJoint)
            {
                constraint.targetJoint = targetJoint;
                constraint.ResetParameters();
            }
            
            // The mode popup is disabled in Play mode; the chosen mode is applied to the selected
            // controllers only in Edit mode.
            coupling_mode newMode = 0;
            GUI.enabled = !Application.isPlaying;
            newMode = (coupling_mode) EditorGUILayout.EnumPopup("Mode", constraint.mode);
            GUI.enabled = true;
            
            // Per-hinge values are taken from the primary target and edited by index in the loop
            // below.
            var newDesiredPosition = constraint.desiredPosition;
            var newDesiredVelocity = constraint.desiredVelocity;
            var newInitDesiredPosition = constraint.initialDesiredPosition;
            var newDerivedGain = constraint.derivedGain;
            var newProportionalGain = constraint.proportionalGain;
            var newControlEnabled = constraint.ControlEnabled;
            var newWholeControlEnabled = constraint.IsWholeControlEnabled();

            // Without a joint there are no hinges to list, so the method ends here before any
            // value is copied to the selected controllers.
            if (constraint.targetJoint == null)
            {
                EditorGUILayout.LabelField("Please indicate a serial hinge joint");
                return;
            }
            
            // One block per hinge of the primary target's joint; index i of each value collection
            // belongs to hinge i.
            for (int index = 0; index < constraint.targetJoint.GetNumHinge(); index++)
            {
                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.LabelField("Joint " + index);
                // In Play mode each hinge gets a button that switches its control on the primary
                // target; which button shows depends on the hinge's current state.
                if (Application.isPlaying)
                {
                    if (constraint.IsControlEnabled(index) && GUILayout.Button("Disable control"))
                    {
                        constraint.SetControlEnabled(index, false);
                    }
                    if (!constraint.IsControlEnabled(index) && GUILayout.Button("Enable control"))
                    {
                        constraint.SetControlEnabled(index, true);
                    }
                }
                EditorGUILayout.EndHorizontal();
                EditorGUI.indentLevel = 1;
                
                // Switches on the mode stored on the primary target, not the popup's new value, so
                // a mode change alters the fields shown only on a later repaint. The sine-wave
                // mode edits the initial desired position instead of the desired position.
                switch (constraint.mode)
                {
                    case coupling_mode.COMMANDED:
                        newDesiredVelocity[index] =
                            EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity[index]);
                        newDerivedGain[index] =
                            EditorGUILayout.DoubleField("Derived Gain", newDerivedGain[index]);
                        break;
                    case coupling_mode.PROPORTIONAL:
                        newDesiredPosition[index] =
                            EditorGUILayout.DoubleField("Desired Position", newDesiredPosition[index]);
                        newProportionalGain[index] =
                            EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain[index]);
                        break;
                    case coupling_mode.PROPORTIONAL_AND_COMMANDED:
                        newDesiredPosition[index] =
                            EditorGUILayout.DoubleField("Desired Position", newDesiredPosition[index]);
                        newDesiredVelocity[index] =
                            EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity[index]);
                        newProportionalGain[index] =
                            EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain[index]);
                        newDerivedGain[index] =
                            EditorGUILayout.DoubleField("Derived Gain", newDerivedGain[index]);
                        break;
                    case coupling_mode.PROPORTIONAL_SINE_WAVE:
                        newInitDesiredPosition[index] =
                            EditorGUILayout.DoubleField("Initial Desired Position", newInitDesiredPosition[index]);
                        newDesiredVelocity[index] =
                            EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity[index]);
                        newProportionalGain[index] =
                            EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain[index]);
                        newDerivedGain[index] =
                            EditorGUILayout.DoubleField("Derived Gain", newDerivedGain[index]);
                        break;
                }

                // In Edit mode the start activation is read straight from the primary target and
                // applied to every target in the copy below.
                if (!Application.isPlaying)
                {
                    newControlEnabled[index] = EditorGUILayout.Toggle(
                        new GUIContent("Activate At Start"), constraint.IsControlEnabled(index));
                }
                EditorGUI.indentLevel = 0;
            }

            if (!Application.isPlaying)
            {
                newWholeControlEnabled = EditorGUILayout.Toggle("Activate Control At Start", constraint.IsWholeControlEnabled());
            }

            // GUI.changed covers every control drawn above, including the default inspector
            // fields.
            if (GUI.changed)
            {
                foreach (XdeSerialHingePDController myTarget in targets)
                {
                    // One undo record per selected controller, taken before any of its values
                    // change.
                    Undo.RecordObject (myTarget, "Xde Serial Hinge PD Controller (" + myTarget.name + ") Change" );
                    if (!Application.isPlaying && myTarget.mode != newMode)
                    {
                        myTarget.mode = newMode;
                    }

                    // Loops over the hinges shared by this target's joint and the primary target's
                    // joint; a target without a joint gets no per-hinge values.
                    int numHinge = myTarget.targetJoint == null ? 0
                        : Mathf.Min(myTarget.targetJoint.GetNumHinge(), constraint.targetJoint.GetNumHinge());
                    for (int index = 0; index < numHinge; index++)
                    {
                        // Every value that differs from the edited one is copied, so each selected
                        // controller ends up with the primary's per-hinge settings for the hinges
                        // they share.
                        if (myTarget.desiredPosition[index] != newDesiredPosition[index])
                        {
                            myTarget.desiredPosition[index] = newDesiredPosition[index];
                        }
                        if (myTarget.desiredVelocity[index] != newDesiredVelocity[index])
                        {
                            myTarget.desiredVelocity[index] = newDesiredVelocity[index];
                        }
                        if (myTarget.proportionalGain[index] != newProportionalGain[index])
                        {
                            myTarget.proportionalGain[index] = newProportionalGain[index];
                        }
                        if (myTarget.derivedGain[index] != newDerivedGain[index])
                        {
                            myTarget.derivedGain[index] = newDerivedGain[index];
                        }
                        if (myTarget.initialDesiredPosition[index] != newInitDesiredPosition[index])
                        {
                            myTarget.initialDesiredPosition[index] = newInitDesiredPosition[index];
                        }
                        // Start activation is copied to each selected target.
                        if (!Application.isPlaying && myTarget.IsControlEnabled(index) != newControlEnabled[index])
                        {
                            myTarget.SetControlEnabled(index, newControlEnabled[index]);
                        }
                    }

                    // Whole-control start activation is written only in Edit mode.
                    if (!Application.isPlaying && myTarget.IsWholeControlEnabled() != newWholeControlEnabled)
                    {
                        myTarget.SetWholeControlEnabled(newWholeControlEnabled);
                    }
                    
                    // Flags each controller as modified so the edit is saved.
                    EditorUtility.SetDirty(myTarget);
                }
            }

            // Play-mode actions: Write is called on every selected controller, while the
            // whole-control buttons act only on the primary target.
            if (Application.isPlaying)
            {
                if (GUILayout.Button("send desired positions"))
                {
                    foreach (var t in targets)
                    {
                        ((XdeSerialHingePDController) t).Write();
                    }
                }

                if (constraint.IsWholeControlEnabled() && GUILayout.Button("Disable whole control"))
                {
                    constraint.SetWholeControlEnabled(false);
                }

                if (!constraint.IsWholeControlEnabled() && GUILayout.Button("Enable whole control"))
                {
                    constraint.SetWholeControlEnabled(true);
                }
            }
        }
    }
}
