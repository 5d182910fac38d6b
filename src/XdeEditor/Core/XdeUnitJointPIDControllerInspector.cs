/*
 * Draws the inspector for one or more joint PID controllers. The first selected controller's
 * values are copied into locals and shown through fields chosen by its coupling mode. After any
 * GUI change, each local is compared with that first controller. Every value that differs is
 * written to each selected controller whose own value differs, with one undo record and a dirty
 * flag per controller. While physics runs, buttons send the stored targets and gains to the
 * running controllers or switch control on and off. The mode and start activation can be changed
 * only while physics is inactive.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;



namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeUnitJointPIDController))]
    [CanEditMultipleObjects]
    public class XdeUnitJointPIDControllerInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            // target is the first selected controller. Its values fill the fields and serve as the
            // baseline for detecting edits across all targets.
            XdeUnitJointPIDController script = (XdeUnitJointPIDController)target;
            // The warning is shown when the joint reduction mode is NOT_REDUCED, since its text
            // says the joint must be reduced.
            if (script.targetJoint != null && script.targetJoint.reductionMode == ReductionMode.NOT_REDUCED)
            {
                EditorGUILayout.LabelField(new GUIContent("Target Joint must be reduced!"), (XdeEditorStyles.WarningStyle));
            }

            // The default fields are drawn first, and the mode-dependent fields appear below them.
            DrawDefaultInspector();

            xde_types.core.coupling_mode xdeMode = xde_types.core.coupling_mode.PROPORTIONAL;

            GUI.enabled = !XdeSceneInspector.IsPhysicActive;
            // The popup is disabled while physics runs, and the write below has the same guard, so
            // a mode change only takes effect in edit mode.
            xdeMode = (xde_types.core.coupling_mode)EditorGUILayout.EnumPopup("Mode", script.mode);
            GUI.enabled = true;

            // Each local starts as the first target's value. A field that is not drawn therefore
            // keeps that value and is not treated as changed below.
            double desiredPosition = script.desiredPosition;
            double desiredVelocity = script.desiredVelocity;
            double initialDesiredPosition = script.initialDesiredPosition;

            double derivedGain = script.derivedGain;
            double proportionalGain = script.proportionalGain;

            bool enableIntegralControl = script.enableIntegralControl;
            double integralGain = script.integralGain;

            bool enableIntegralTermLowerBound = script.enableIntegralTermLowerBound;
            double integralTermLowerBound = script.integralTermLowerBound;

            bool enableIntegralTermUpperBound = script.enableIntegralTermUpperBound;
            double integralTermUpperBound = script.integralTermUpperBound;

            // The switch uses the stored mode, not the popup result, so the fields for a newly
            // chosen mode appear on the next redraw. For example, COMMANDED shows only Desired
            // Velocity and Derived Gain, while desiredPosition and proportionalGain keep their
            // stored values. Modes with no case draw no extra fields.
            switch (script.mode)
            {
                case xde_types.core.coupling_mode.COMMANDED:
                    desiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", desiredVelocity);
                    derivedGain = EditorGUILayout.DoubleField("Derived Gain", derivedGain);
                    break;

                case xde_types.core.coupling_mode.PROPORTIONAL:
                    desiredPosition = EditorGUILayout.DoubleField("Desired Position", desiredPosition);
                    proportionalGain = EditorGUILayout.DoubleField("Proportional Gain", proportionalGain);
                    break;

                case xde_types.core.coupling_mode.PROPORTIONAL_AND_COMMANDED:
                    desiredPosition = EditorGUILayout.DoubleField("Desired Position", desiredPosition);
                    desiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", desiredVelocity);
                    proportionalGain = EditorGUILayout.DoubleField("Proportional Gain", proportionalGain);
                    derivedGain = EditorGUILayout.DoubleField("Derived Gain", derivedGain);
                    break;

                case xde_types.core.coupling_mode.PROPORTIONAL_SINE_WAVE:
                    initialDesiredPosition = EditorGUILayout.DoubleField("Initial Desired Position", initialDesiredPosition);
                    desiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", desiredVelocity);
                    proportionalGain = EditorGUILayout.DoubleField("Proportional Gain", proportionalGain);
                    derivedGain = EditorGUILayout.DoubleField("Derived Gain", derivedGain);
                    break;
            }

            enableIntegralControl = EditorGUILayout.Toggle(new GUIContent("Enable Integral Control"), enableIntegralControl);
            // The integral gain and bound fields are drawn only while integral control is on. When
            // hidden, they keep their stored values.
            if (enableIntegralControl)
            {
                integralGain = EditorGUILayout.DoubleField("Integral Gain", integralGain);
                enableIntegralTermLowerBound = EditorGUILayout.Toggle(new GUIContent("Enable Integral Term Lower Bound"), enableIntegralTermLowerBound);
                if (enableIntegralTermLowerBound)
                {
                    integralTermLowerBound = EditorGUILayout.DoubleField("Integral Term Lower Bound", integralTermLowerBound);
                }
                enableIntegralTermUpperBound = EditorGUILayout.Toggle(new GUIContent("Enable Integral Term Upper Bound"), enableIntegralTermUpperBound);
                if (enableIntegralTermUpperBound)
                {
                    integralTermUpperBound = EditorGUILayout.DoubleField("Integral Term Upper Bound", integralTermUpperBound);
                }
            }

            // While physics is active, the toggle is not drawn and the local is false. The write
            // below checks the same condition, so the stored enableOnStart is not touched.
            bool enableOnStart = !XdeSceneInspector.IsPhysicActive && EditorGUILayout.Toggle(new GUIContent("Activate At Start"), script.enableOnStart);

            // GUI.changed is set by any control edited in this draw, including the default
            // inspector fields, so each value is compared separately below.
            if (GUI.changed)
            {
                // An edit is detected by comparing with the first target only. Once an edit is
                // found, every target whose own value differs is updated, so a mixed selection
                // ends up with the edited value.
                if (!XdeSceneInspector.IsPhysicActive && script.mode != xdeMode)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.mode != xdeMode)
                        {
                            // The undo record is taken before the assignment so that undo restores
                            // the old value. SetDirty marks the object as modified so it gets
                            // saved.
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") Change");
                            t.mode = xdeMode;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }
                // Doubles are compared with exact equality, so any change to the typed value
                // counts as an edit. The same compare-then-propagate pattern repeats for each
                // field below.
                if (script.desiredPosition != desiredPosition)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.desiredPosition != desiredPosition)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") desired position change");
                            t.desiredPosition = desiredPosition;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.desiredVelocity != desiredVelocity)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.desiredVelocity != desiredVelocity)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") desired velocity change");
                            t.desiredVelocity = desiredVelocity;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.proportionalGain != proportionalGain)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.proportionalGain != proportionalGain)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") proportional gain change");
                            t.proportionalGain = proportionalGain;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.derivedGain != derivedGain)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.derivedGain != derivedGain)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") derived gain change");
                            t.derivedGain = derivedGain;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.initialDesiredPosition != initialDesiredPosition)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.initialDesiredPosition != initialDesiredPosition)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") initialDesiredPosition change");
                            t.initialDesiredPosition = initialDesiredPosition;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.enableIntegralControl != enableIntegralControl)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.enableIntegralControl != enableIntegralControl)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") enableIntegralControl change");
                            t.enableIntegralControl = enableIntegralControl;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.integralGain != integralGain)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.integralGain != integralGain)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") integral gain change");
                            t.integralGain = integralGain;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.enableIntegralTermLowerBound != enableIntegralTermLowerBound)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.enableIntegralTermLowerBound != enableIntegralTermLowerBound)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") enableIntegralTermLowerBound change");
                            t.enableIntegralTermLowerBound = enableIntegralTermLowerBound;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.integralTermLowerBound != integralTermLowerBound)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.integralTermLowerBound != integralTermLowerBound)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") integralTermLowerBound change");
                            t.integralTermLowerBound = integralTermLowerBound;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.enableIntegralTermUpperBound != enableIntegralTermUpperBound)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.enableIntegralTermUpperBound != enableIntegralTermUpperBound)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") enableIntegralTermUpperBound change");
                            t.enableIntegralTermUpperBound = enableIntegralTermUpperBound;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                if (script.integralTermUpperBound != integralTermUpperBound)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.integralTermUpperBound != integralTermUpperBound)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") integralTermUpperBound change");
                            t.integralTermUpperBound = integralTermUpperBound;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }

                // This guard matches the toggle at the top. While physics is active the local is
                // forced to false, and without the guard that false would overwrite the stored
                // setting.
                if (!XdeSceneInspector.IsPhysicActive && script.enableOnStart != enableOnStart)
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        if (t.enableOnStart != enableOnStart)
                        {
                            Undo.RecordObject(t, "Xde Unit Joint PID Controller (" + t.name + ") enableOnStart change");
                            t.enableOnStart = enableOnStart;
                            EditorUtility.SetDirty(t);
                        }
                    }
                }
            }

            // The runtime buttons appear only while physics runs. They use each target's own
            // stored values, not the locals edited above.
            if (XdeSceneInspector.IsPhysicActive)
            {
                if (GUILayout.Button("Send desired value"))
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        // Sends the desiredPosition and desiredVelocity stored on each controller,
                        // so values edited in this same draw are included because the writes above
                        // have already run.
                        t.Write(t.desiredPosition, t.desiredVelocity);
                    }
                }

                if (GUILayout.Button("Update gains"))
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        // Sends the proportional, derived and integral gains together in a single
                        // call per controller.
                        t.SetGains(t.proportionalGain, t.derivedGain, t.integralGain);
                    }
                }

                // The first target's ControlEnabled decides which of the two buttons appears.
                // Clicking it applies the same state to every selected target.
                if (script.ControlEnabled && GUILayout.Button("Disable control"))
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        t.EnableControl(false);
                    }
                }

                if (!script.ControlEnabled && GUILayout.Button("Enable control"))
                {
                    foreach (XdeUnitJointPIDController t in this.targets)
                    {
                        t.EnableControl(true);
                    }
                }

                // Whether the integral buttons appear depends on the first target's
                // enableIntegralControl.
                if (script.enableIntegralControl)
                {
                    if (GUILayout.Button("Reset integral term"))
                    {
                        foreach (XdeUnitJointPIDController t in this.targets)
                        {
                            // Passes 0 to ResetIntegralTerm on each selected target.
                            t.ResetIntegralTerm(0);
                        }
                    }

                    if (GUILayout.Button("Pause integral control"))
                    {
                        foreach (XdeUnitJointPIDController t in this.targets)
                        {
                            t.PauseIntegralControl();
                        }
                    }

                    if (GUILayout.Button("Resume integral control"))
                    {
                        foreach (XdeUnitJointPIDController t in this.targets)
                        {
                            t.ResumeIntegralControl();
                        }
                    }
                }
            }
        }
    }
}
