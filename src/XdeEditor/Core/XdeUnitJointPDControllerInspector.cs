/*
 * Multi-object inspector for XdeUnitJointPDController. After the default fields, it shows a mode
 * popup and only the setpoint and gain fields that the first selected object's mode uses. It edits
 * local copies and, when something changed, writes each value that differs from the first object
 * to every selected object that differs, recording undo and marking it dirty. Mode and
 * activate-at-start are locked while XdeSceneInspector.IsPhysicActive is true. In that state,
 * buttons send values and gains and switch control on or off for all selected objects.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using xde_types.core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeUnitJointPDController))]
    [CanEditMultipleObjects]
    public class XdeUnitJointPDControllerInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            // The first selected object; its values decide which fields are shown and serve as the
            // reference for detecting a change.
            XdeUnitJointPDController script = target as XdeUnitJointPDController;
            // The warning is shown when reductionMode is NOT_REDUCED, as its text says the joint must be reduced.
            if (script.targetJoint != null && script.targetJoint.reductionMode == ReductionMode.NOT_REDUCED)
            {
				EditorGUILayout.LabelField(new GUIContent("Target Joint must be reduced!"), XdeEditorStyles.WarningStyle);
			}
            DrawDefaultInspector();

            coupling_mode newMode = default(coupling_mode);
            // Greys out the mode popup while physics runs; a disabled popup keeps returning
            // script.mode, so no mode change is seen.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;
            newMode = (coupling_mode)EditorGUILayout.EnumPopup("Mode", script.mode);
            // Turns the GUI back on so the fields below stay editable during physics.
            GUI.enabled = true;

            // Copies start at the first object's values, so a field that is not shown or not
            // edited compares equal and is not written to any object.
            double newDesiredPosition = script.desiredPosition;
            double newDesiredVelocity = script.desiredVelocity;
            double newInitialDesiredPosition = script.initialDesiredPosition;
            double newDerivedGain = script.derivedGain;
            double newProportionalGain = script.proportionalGain;
            bool newEnableOnActivate;

            // Switches on the stored mode, not newMode, so after a mode change the new mode's
            // fields appear on the next pass. For example, PROPORTIONAL shows only desired
            // position and proportional gain.
            switch (script.mode)
            {
                case coupling_mode.COMMANDED:
                    newDesiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity);
                    newDerivedGain = EditorGUILayout.DoubleField("Derived Gain", newDerivedGain);
                    break;
                case coupling_mode.PROPORTIONAL:
                    newDesiredPosition = EditorGUILayout.DoubleField("Desired Position", newDesiredPosition);
                    newProportionalGain = EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain);
                    break;
                case coupling_mode.PROPORTIONAL_AND_COMMANDED:
                    newDesiredPosition = EditorGUILayout.DoubleField("Desired Position", newDesiredPosition);
                    newDesiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity);
                    newProportionalGain = EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain);
                    newDerivedGain = EditorGUILayout.DoubleField("Derived Gain", newDerivedGain);
                    break;
                case coupling_mode.PROPORTIONAL_SINE_WAVE:
                    newInitialDesiredPosition = EditorGUILayout.DoubleField("Initial Desired Position", newInitialDesiredPosition);
                    newDesiredVelocity = EditorGUILayout.DoubleField("Desired Velocity", newDesiredVelocity);
                    newProportionalGain = EditorGUILayout.DoubleField("Proportional Gain", newProportionalGain);
                    newDerivedGain = EditorGUILayout.DoubleField("Derived Gain", newDerivedGain);
                    break;
            }

            // When physics is active the toggle is not drawn and the result is false; the
            // write-back below uses the same condition, so that false is never stored.
            newEnableOnActivate = !XdeSceneInspector.IsPhysicActive && EditorGUILayout.Toggle(new GUIContent("Activate At Start"), script.enableOnStart);

            // GUI.changed is also set by edits in the default inspector above, so these
            // comparisons can run while every copy is still unchanged.
            if (GUI.changed)
            {
                if (!XdeSceneInspector.IsPhysicActive && script.mode != newMode)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        // Objects that already hold the new value are skipped, so they get no undo
                        // entry.
                        if (obj.mode != newMode)
                        {
                            // Recorded before the assignment so undo restores the old value;
                            // SetDirty marks the object for saving.
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") mode change");
                            obj.mode = newMode;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                // Exact comparison against the first object only. For example, with gains of 2 and
                // 5 selected and the first at 2, typing 5 updates only the object at 2, and typing
                // 3 updates both.
                if (script.desiredPosition != newDesiredPosition)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.desiredPosition != newDesiredPosition)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") desired position change");
                            obj.desiredPosition = newDesiredPosition;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                if (script.desiredVelocity != newDesiredVelocity)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.desiredVelocity != newDesiredVelocity)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") desired velocity change");
                            obj.desiredVelocity = newDesiredVelocity;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                if (script.proportionalGain != newProportionalGain)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.proportionalGain != newProportionalGain)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") proportional gain change");
                            obj.proportionalGain = newProportionalGain;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                if (script.derivedGain != newDerivedGain)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.derivedGain != newDerivedGain)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") derived gain change");
                            obj.derivedGain = newDerivedGain;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                if (script.initialDesiredPosition != newInitialDesiredPosition)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.initialDesiredPosition != newInitialDesiredPosition)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") initial desired position change");
                            obj.initialDesiredPosition = newInitialDesiredPosition;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }

                if (!XdeSceneInspector.IsPhysicActive && script.enableOnStart != newEnableOnActivate)
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        if (obj.enableOnStart != newEnableOnActivate)
                        {
                            Undo.RecordObject(obj, "Xde Unit Joint PD Controller (" + obj.name + ") initial enable on start");
                            obj.enableOnStart = newEnableOnActivate;
                            EditorUtility.SetDirty(obj);
                        }
                    }
                }
            }

            // Runtime actions are shown only while physics is active and apply to every selected
            // object.
            if (XdeSceneInspector.IsPhysicActive)
            {
                if (GUILayout.Button("Send desired value"))
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        // Sends each object's own stored values, which already include any edit
                        // written above in this pass.
                        obj.Write(obj.desiredPosition, obj.desiredVelocity);
                    }
                }

                if (GUILayout.Button("Update gains"))
                {
                    foreach (XdeUnitJointPDController obj in targets)
                    {
                        obj.SetGains(obj.proportionalGain, obj.derivedGain);
                    }
                }

                // Which button appears depends only on the first object's ControlEnabled, yet the
                // click applies to all selected objects.
                if (script.ControlEnabled)
                {
                    if (GUILayout.Button("Disable control"))
                    {
                        foreach (Object obj in targets)
                        {
                            ((XdeUnitJointPDController)obj).EnableControl(false);
                        }
                    }
                }
                if (!script.ControlEnabled)
                {
                    if (GUILayout.Button("Enable control"))
                    {
                        foreach (Object obj in targets)
                        {
                            ((XdeUnitJointPDController)obj).EnableControl(true);
                        }
                    }
                }
            }
        }
    }

}
