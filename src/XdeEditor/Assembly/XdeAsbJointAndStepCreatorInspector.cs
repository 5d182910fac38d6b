/*
 * Custom Unity inspector for XdeAsbJointAndStepCreator components that edits their settings and
 * runs their creation, deletion and placement actions. OnEnable caches the inspected target and a
 * SerializedProperty for each edited field, and OnInspectorGUI draws those fields, showing only
 * the ones that apply to the current joint type. Current values are read from the target's own
 * fields, new values are written into the serialized properties, and ApplyModifiedProperties at
 * the end of each pass commits them. Buttons act on every editable selected creator, while labels,
 * keypoint counts and saved-position state come from the target alone.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Multi-object editing is enabled, but the buttons gather their own list from Selection
    /// instead of using the editor's targets array.
    /// </summary>
    [CustomEditor(typeof(XdeAsbJointAndStepCreator))]
    [CanEditMultipleObjects]
    public class XdeAsbJointAndStepCreatorInspector : Editor
    {
        /// <summary>
        /// Inspected component. Each GUI pass reads its current field values to choose which
        /// controls to show. With several objects selected, it decides the layout for all of them.
        /// </summary>
        private XdeAsbJointAndStepCreator stepCreator;
        private SerializedProperty slidingLengthProp;
        private SerializedProperty threadLeadProp;
        private SerializedProperty supportProp;
        private SerializedProperty createAssemblyStepsProp;
        private SerializedProperty createStepsDependenciesProp;
        private SerializedProperty createCubeOnKeyPointsProp;
        private SerializedProperty ballJointLimitProp;
        private SerializedProperty ballJointCenterOffsetProp;
        private SerializedProperty scenarioProp;
        private SerializedProperty interestPointProp;

        private SerializedProperty jointTypeProp;
        private SerializedProperty stepTypeProp;
        private SerializedProperty slidingAxisProp;
        private SerializedProperty positionAtStartProp;

        /// <summary>
        /// Popup labels are indexed by the underlying enum value. Each popup stores the chosen
        /// index straight into an int property, so the order of these arrays must match the enum
        /// declarations.
        /// </summary>
        private string[] slidingAxis = new string[] { "X", "-X", "Y", "-Y", "Z", "-Z" };

        private string[] jointType = new string[] { "Fixed", "Prismatic", "Cylindrical", "Screw", "Prismatic on ball", "Cylindrical on ball" };
        private string[] stepType = new string[] { "Assembling", "Disassembling", "Assembling and disassembling", "Disassembling and assembling" };

        private string[] positionAtStart = new string[] { "Assembled position", "Storage position", "None" };

        /// <summary>
        /// SelectDefaultSettings runs on the target every time the inspector is enabled, before any
        /// property lookup.
        /// </summary>
        private void OnEnable()
        {
            stepCreator = target as XdeAsbJointAndStepCreator;
            stepCreator.SelectDefaultSettings();

            // The strings passed to FindProperty must match the serialized field names exactly. A
            // mismatch yields null, and the first GUI pass that uses that property then fails.
            supportProp = serializedObject.FindProperty("support");
            slidingLengthProp = serializedObject.FindProperty("slidingLength");
            createAssemblyStepsProp = serializedObject.FindProperty("createAssemblySteps");
            createStepsDependenciesProp = serializedObject.FindProperty("createStepsDependencies");
            createCubeOnKeyPointsProp = serializedObject.FindProperty("createCubeOnKeyPoints");
            threadLeadProp = serializedObject.FindProperty("threadLead");

            ballJointLimitProp = serializedObject.FindProperty("ballJointLimit");
            ballJointCenterOffsetProp = serializedObject.FindProperty("ballJointCenterOffset");

            scenarioProp = serializedObject.FindProperty("scenario");
            interestPointProp = serializedObject.FindProperty("interestPoint");

            jointTypeProp = serializedObject.FindProperty("jointType");
            stepTypeProp = serializedObject.FindProperty("stepType");
            slidingAxisProp = serializedObject.FindProperty("slidingAxis");
            positionAtStartProp = serializedObject.FindProperty("positionAtStart");

        }

        public override void OnInspectorGUI()
        {
            // Action targets are rebuilt from the editable selection on every GUI pass, so each
            // button applies to every selected creator and not only to the inspected one.
            XdeAsbJointAndStepCreator[] stepCreators = Selection.GetFiltered<XdeAsbJointAndStepCreator>(SelectionMode.Editable);
            // When exactly one object is selected, the action list is forced to the inspected
            // target so that a single click affects the object whose values are shown.
            if (stepCreators.Length == 1 && stepCreators[0] != stepCreator)
            {
                // Avoid a strange behavior where target is not equal to the selected object
                stepCreators[0] = stepCreator;
            }

            // Until the target's part exists, a button is offered that creates the rigid body on
            // every selected creator.
            if (!stepCreator.IsPartCreated())
            {
                if (GUILayout.Button("Create assembly part"))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.CreateRigidBody();
                    }
                }
            }

            // Each popup is seeded from the target's live field, cast to an int, and its result is
            // written back every pass. It only reaches the component once ApplyModifiedProperties
            // runs at the end.
            jointTypeProp.intValue = EditorGUILayout.Popup(new GUIContent("Joint type"), (int)stepCreator.jointType, jointType, GUILayout.ExpandWidth(true));
            stepTypeProp.intValue = EditorGUILayout.Popup(new GUIContent("Steps type"), (int)stepCreator.stepType, stepType, GUILayout.ExpandWidth(true));

            GUILayout.BeginHorizontal();
            String typeLabel = "";
            // The combined step types take the verb of the step they start with. For example,
            // AssemblingAndDisassembling with Prismatic shows "Sliding fit", and
            // DisassemblingAndAssembling with Screw shows "Unscrewing".
            if (stepCreator.stepType == XdeAsbJointAndStepCreator.StepType.Assembling || stepCreator.stepType == XdeAsbJointAndStepCreator.StepType.AssemblingAndDisassembling)
            {
                EditorGUILayout.LabelField("Assembling type ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.4f));
                switch (stepCreator.jointType)
                {
                    case XdeAsbJointAndStepCreator.JointType.Fixed:
                        typeLabel = "Placing"; break;
                    case XdeAsbJointAndStepCreator.JointType.Prismatic:
                        typeLabel = "Sliding fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.Cylindrical:
                        typeLabel = "Sliding fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.Screw:
                        typeLabel = "Screwdriving"; break;
                    case XdeAsbJointAndStepCreator.JointType.PrismaticOnBall:
                        typeLabel = "Loose running fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.CylindricalOnBall:
                        typeLabel = "Loose running fit"; break;
                }
            }
            else if (stepCreator.stepType == XdeAsbJointAndStepCreator.StepType.Disassembling || stepCreator.stepType == XdeAsbJointAndStepCreator.StepType.DisassemblingAndAssembling)
            {
                EditorGUILayout.LabelField("Disassembling type ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.4f));
                switch (stepCreator.jointType)
                {
                    case XdeAsbJointAndStepCreator.JointType.Fixed:
                        typeLabel = "Removing"; break;
                    case XdeAsbJointAndStepCreator.JointType.Prismatic:
                        typeLabel = "Dismounting sliding fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.Cylindrical:
                        typeLabel = "Dismounting sliding fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.Screw:
                        typeLabel = "Unscrewing"; break;
                    case XdeAsbJointAndStepCreator.JointType.PrismaticOnBall:
                        typeLabel = "Demounting loose running fit"; break;
                    case XdeAsbJointAndStepCreator.JointType.CylindricalOnBall:
                        typeLabel = "Demounting loose running fit"; break;
                }
            }
            // When the step type matches neither branch, typeLabel stays empty and only a blank
            // label is drawn.
            EditorGUILayout.LabelField(typeLabel);
            GUILayout.EndHorizontal();
            // Every joint type except Fixed uses the same slidingLength property. Only its label
            // changes, to a threading length for Screw.
            if (stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.Screw)
            {
                EditorGUILayout.PropertyField(slidingLengthProp, new GUIContent("Screw threading length", "In meter"), true);
            }
            else if (stepCreator.jointType != XdeAsbJointAndStepCreator.JointType.Fixed)
            {
                EditorGUILayout.PropertyField(slidingLengthProp, new GUIContent("Sliding fit length", "In meter"), true);
            }
            if (stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.Screw)
            {
                EditorGUILayout.PropertyField(threadLeadProp, new GUIContent("Screw thread lead", "In meter per round"), true);
            }
            // The ball cone limit and the centre offset apply only to the two on-ball joint types.
            if (stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.CylindricalOnBall || stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.PrismaticOnBall)
            {
                EditorGUILayout.PropertyField(ballJointLimitProp, new GUIContent("Ball joint limit", "Cone limit in degree"), true);
            }
            if (stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.CylindricalOnBall || stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.PrismaticOnBall)
            {
                EditorGUILayout.PropertyField(ballJointCenterOffsetProp, new GUIContent("Ball joint center offset", "in meter"), true);
            }
            // Fixed joints have no motion axis, so the axis popup is hidden for them. A Screw uses
            // the same slidingAxis property under a different label.
            if (stepCreator.jointType != XdeAsbJointAndStepCreator.JointType.Fixed)
            {
                string label;
                if (stepCreator.jointType == XdeAsbJointAndStepCreator.JointType.Screw)
                {
                    label = "Screw axis ";
                }
                else
                {
                    label = "Sliding axis ";
                }
                slidingAxisProp.intValue = EditorGUILayout.Popup(new GUIContent(label, "Local axis oriented toward the insertion direction"), (int)stepCreator.slidingAxis, slidingAxis, GUILayout.ExpandWidth(true));
            }

            EditorGUILayout.PropertyField(supportProp, new GUIContent("Support", "Body that receives the assembly part (Optional)"), true);
            // Any selected creator that already has an assembled position saved, and whose support
            // differs from the value now in the Support field, re-saves its assembled position.
            // The comparison runs on every GUI pass, before ApplyModifiedProperties.
            foreach (XdeAsbJointAndStepCreator sc in stepCreators)
            {
                if (sc.IsAssembledPositionSaved && sc.support != supportProp.objectReferenceValue)
                {
                    sc.SaveAssembledPosition();
                }
            }
            EditorGUILayout.PropertyField(interestPointProp, new GUIContent("Interest point"), true);

            EditorGUILayout.PropertyField(createAssemblyStepsProp, new GUIContent("Create assembly steps"), true);

            // assemblyAction is used both as the row label and as the suffix of the Create button
            // text.
            string assemblyAction = "Joints and Steps";
            bool jointCreated = false;
            bool isActionPerformed = false;

            // Specific to selected object
            if (stepCreator.createAssemblySteps)
            {
                EditorGUILayout.PropertyField(createStepsDependenciesProp, new GUIContent("Create steps dependencies"), true);
                EditorGUILayout.PropertyField(createCubeOnKeyPointsProp, new GUIContent("Create cube on keypoints"), true);
                EditorGUILayout.PropertyField(scenarioProp, new GUIContent("Assembly scenario", "(Optional)"), true);
                // With assembly steps enabled, "created" means the target's joints and steps
                // exist. Otherwise an existing part is enough. The check reads the target's stored
                // flag, so a checkbox change counts from the pass after it is applied.
                jointCreated = stepCreator.AreJointsAndStepsCreated();
            }
            else
            {
                jointCreated = stepCreator.IsPartCreated();
            }

            // The saved-position rows are drawn between the step options and the create, update
            // and delete row.
            SavedPositionsGUI();

            // Common to all objects
            if (stepCreator.IsPartCreated())
            {
                // The width fractions 0.3, 0.47 and 0.23 add up to the full view width.
                GUILayout.BeginHorizontal();
                if (jointCreated)
                {
                    EditorGUILayout.LabelField(assemblyAction, GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.3f));
                    if (GUILayout.Button("Update", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.47f)))
                    {
                        // Only Create and Update set this flag, and Delete does not. The flag
                        // hides the start-position popup for the rest of this pass.
                        isActionPerformed = true;
                        foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                        {
                            sc.Create();
                        }
                    }
                    if (GUILayout.Button("Delete", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.23f)))
                    {
                        foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                        {
                            // Destroy is called on each selected creator. jointCreated was
                            // computed before the click, so the Update and Delete row can still
                            // show until the next repaint.
                            sc.Destroy();
                        }
                    }
                }
                else
                {
                    if (GUILayout.Button("Create " + assemblyAction))
                    {
                        isActionPerformed = true;
                        foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                        {
                            sc.Create();
                        }
                    }
                }
                GUILayout.EndHorizontal();
            }

            if (jointCreated)
            {
                GUILayout.BeginHorizontal();
                EditorGUILayout.LabelField("Move to keypoint ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.3f));
                // The buttons are numbered from 1 up to the target's keypoint count inclusive, and
                // that number goes straight to PlacePartAtKeypoint. With 3 keypoints, the buttons
                // 1, 2 and 3 call it with 1, 2 and 3.
                for (int j = 1; j < stepCreator.GetKeypointCount() + 1; j++)
                {
                    if (GUILayout.Button((j).ToString()))
                    {
                        // Only the target's transform is recorded for undo, although every
                        // selected creator is moved.
                        Undo.RecordObject(stepCreator.transform, "Place part at keypoint");
                        foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                        {
                            sc.PlacePartAtKeypoint(j);
                        }
                    }
                }
                GUILayout.EndHorizontal();
            }
            // In the pass where Create or Update ran, the popup is skipped, so the start-position
            // property is not written in that pass.
            if (!isActionPerformed)
            {
                positionAtStartProp.intValue = EditorGUILayout.Popup(new GUIContent("At start place part at "), (int)stepCreator.positionAtStart, positionAtStart, GUILayout.ExpandWidth(true));
            }
            // Commits every property assigned above, including the popup indices written on every
            // pass, to the inspected objects.
            serializedObject.ApplyModifiedProperties();

        }

        /// <summary>
        /// Draws one row for the assembled position and one for the storage position. It rebuilds
        /// the editable selection the same way OnInspectorGUI does, because it is also public and
        /// can be called on its own.
        /// </summary>
        public void SavedPositionsGUI()
        {
            XdeAsbJointAndStepCreator[] stepCreators = Selection.GetFiltered<XdeAsbJointAndStepCreator>(SelectionMode.Editable);
            if (stepCreators.Length == 1 && stepCreators[0] != stepCreator)
            {
                // Avoid a strange behavior where target is not equal to the selected object
                stepCreators[0] = stepCreator;
            }
            GUILayout.BeginHorizontal();
            EditorGUILayout.LabelField("Assembled position ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.3f));
            // The layout follows the target's saved state. If nothing is saved, a single save
            // button is shown. Otherwise the row shows Save as new, Move to and Delete, each about
            // 0.233 of the width after the 0.3 label.
            if (!stepCreator.IsAssembledPositionSaved)
            {
                if (GUILayout.Button("Save current position as assembled position"))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.SaveAssembledPosition();
                    }
                }
            }
            else
            {
                if (GUILayout.Button("Save as new", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        // Save as new writes over the existing assembled position of each selected
                        // creator with its current transform.
                        sc.SaveAssembledPosition();
                    }
                }
                if (GUILayout.Button("Move to ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    // As with the keypoint buttons, undo records only the target's transform,
                    // while PlacePartAtAssembledPosition is called with false on every selected
                    // creator.
                    Undo.RecordObject(stepCreator.transform, "Place part at assembled position");
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.PlacePartAtAssembledPosition(false);
                    }
                }
                // The trailing spaces in "Delete  " make its text differ from the earlier "Delete"
                // button. GUILayout.Button draws it the same way.
                if (GUILayout.Button("Delete  ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.DeleteAssembledPosition();
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            EditorGUILayout.LabelField("Storage position ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.3f));

            // The storage row follows the same pattern as the assembled row, using the storage
            // save, placement and delete calls and the target's IsStoragePositionSaved flag.
            if (!stepCreator.IsStoragePositionSaved)
            {
                if (GUILayout.Button("Save current position as storage position"))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.SaveStoragePosition();
                    }
                }
            }
            else
            {
                if (GUILayout.Button("Save as new", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.SaveStoragePosition();
                    }
                }
                if (GUILayout.Button("Move to ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    // Only the target's transform is recorded for undo before every selected
                    // creator is moved to its storage position.
                    Undo.RecordObject(stepCreator.transform, "Place part at storage position");
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.PlacePartAtStoragePosition();
                    }
                }
                if (GUILayout.Button("Delete  ", GUILayout.MaxWidth(EditorGUIUtility.currentViewWidth * 0.233f)))
                {
                    foreach (XdeAsbJointAndStepCreator sc in stepCreators)
                    {
                        sc.DeleteStoragePosition();
                    }
                }
            }
            // Each BeginHorizontal in this method is closed by a matching EndHorizontal on every
            // path, which keeps the layout groups balanced for IMGUI.
            GUILayout.EndHorizontal();
        }
    }
}
