/*
 * Static helpers shared by joint inspectors to draw common joint fields, through either properties
 * looked up by name or pre-fetched SerializedProperty overloads. Reduction mode drives what is
 * shown: stiffness and damping fields appear only for NOT_REDUCED joints unless
 * alwaysDisplayJointFeatures is set. Edits to reduction mode or bodies bump the XdeGraphAnalysis
 * configuration number. DisplayJointReduction reruns FindCycles whenever a joint's stored version
 * differs from that number, then shows the reductionIssue warning. The class also supplies the
 * handle colors for reduced and unreduced joints, and a helper that builds a local axis frame from
 * default axes.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    public static class XdeJointEditor
    {
        /// <summary>
        /// Marked obsolete with error set to true, so any remaining use fails to compile and points
        /// to ReducedColor; the same holds for the other obsolete members here.
        /// </summary>
        [System.Obsolete("Use ReducedColor instead", true)]
        public static Color ReductedColor
        {
            get { return ReducedColor; }
        }
        /// <summary>
        /// Yellow at 0.6 alpha, used for example by the line-on-plane joint handles; each get
        /// builds a new Color.
        /// </summary>
        public static Color ReducedColor
        {
            get { return new Color(1.0f, 1.0f, 0.0f, 0.6f); }
        }
        [System.Obsolete("Use UnReducedColor instead", true)]
        public static Color UnReductedColor
        {
            get { return UnReducedColor; }
        }
        /// <summary>
        /// Pale cyan at 0.6 alpha.
        /// </summary>
        public static Color UnReducedColor
        {
            get { return new Color(0.6f, 1.0f, 1.0f, 0.6f); }
        }

        /// <summary>
        /// Looks up "parentBody" by name; like the property overload below, it neither tracks
        /// changes nor applies them.
        /// </summary>
        public static void DisplayJointParentA(SerializedObject serialized)
        {
            EditorGUILayout.PropertyField(serialized.FindProperty("parentBody"));
        }

        public static void DisplayJointParentA(SerializedProperty parentProperty)
        {
            EditorGUILayout.PropertyField(parentProperty);
        }

        public static void DisplayJointChild(SerializedObject serializedObject)
        {
            SerializedProperty childProperty = serializedObject.FindProperty("childBody");
            DisplayJointChild(childProperty);
        }
        /// <summary>
        /// Draws the child body field. When the field is empty, it also draws a warning and a
        /// button that fills empty child bodies on every joint found, not just this one.
        /// </summary>
        private static void DisplayJointChild(SerializedProperty childProperty)
        {
            EditorGUILayout.PropertyField(childProperty);
            if (childProperty.objectReferenceValue == null)
            {
                GUILayout.Label("Child body not set, joint may be invalid", XdeEditorStyles.WarningStyle);
                if (GUILayout.Button("Fill Empty Child Body Fields"))
                {
                    // FindObjectsByType without an inactive flag returns only active objects. Each
                    // joint with a null childBody gets the XdeRigidBody on its own GameObject, and
                    // stays null if there is none.
                    XdeJoint[] joints = Object.FindObjectsByType<XdeJoint>(FindObjectsSortMode.InstanceID);
                    var emtpyChild = new List<XdeJoint>(joints.Length);
                    foreach (var joint in joints)
                    {
                        if (joint.childBody == null)
                        {
                            emtpyChild.Add(joint);
                        }
                    }
                    // Undo is recorded for the whole list before any assignment, so the fill can
                    // be undone as one step.
                    Undo.RecordObjects(emtpyChild.ToArray(), "filling child bodies");
                    foreach (var joint in emtpyChild)
                    {
                        joint.childBody = joint.GetComponent<XdeRigidBody>();
                    }
                }
            }

        }

        private static void DisplayJointReduction(SerializedObject serializedObject)
        {
            var reductionMode = serializedObject.FindProperty("reductionMode");
            DisplayJointReduction(serializedObject, reductionMode);
        }

        /// <summary>
        /// Draws the reduction mode field and applies it. In play mode it shows the resolved
        /// IsReduced state. It then reruns cycle analysis when needed and warns if this joint has a
        /// reductionIssue.
        /// </summary>
        public static void DisplayJointReduction(SerializedObject serializedObject, SerializedProperty reduction)
        {
            EditorGUI.BeginChangeCheck();
            var targetObject = serializedObject.targetObject;
            var content = new GUIContent("Reduction Mode",
                                         "Internal modelisation requirement. Reduced removes degrees of freedom " +
                                         "and allows for addition features (monitoring/control), Unreduced applies compliance to the joint. " +
                                         "Auto will let the application decide, with a priority to reduced constraints");
            EditorGUILayout.PropertyField(reduction, content);
            var changed = EditorGUI.EndChangeCheck();
            // Applied before the analysis below so the component already holds the newly chosen
            // mode when FindCycles reads it.
            serializedObject.ApplyModifiedProperties();
            var joint = serializedObject.targetObject as XdeJoint;
            if(Application.isPlaying)
            {
                // Disabling the GUI draws the runtime reduction state greyed out; the toggle's
                // return value is discarded.
                GUI.enabled = false;
                EditorGUILayout.Toggle(new GUIContent("Is Reduced", "Actual reduction state of the joint after auto selection"), joint.IsReduced); 
                GUI.enabled = true;
            }
                
            // Analysis and warning apply only to enabled joints in the active scene; disabled
            // joints or ones in other loaded scenes show nothing here.
            if (joint.isActiveAndEnabled && // only check if enabled
                joint.gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene())
            {

                // Reruns when the mode was just changed or when this joint's
                // graphConfigurationVersion differs from the global configuration, such as after
                // another joint bumped it. A local change bumps the number first. Update then
                // refreshes the serialized copy with anything the analysis wrote onto the
                // component.
                if (changed || joint.graphConfigurationVersion != XdeGraphAnalysis.Configuration)
                {
                    if (changed) XdeGraphAnalysis.BumpConfiguration();
                    XdeGraphAnalysis.cycleEpsilon = XsmEditorSettings.EditorSettings.cycleTolerance;
                    XdeGraphAnalysis.FindCycles();
                    serializedObject.Update();
                }
                var reduction_disabled = joint.reductionIssue;
                if (reduction_disabled)
                {
                    EditorGUILayout.LabelField(new GUIContent("This joint is creating an illegal kinematic configuration, consider using unreduced mode"), XdeEditorStyles.WarningStyle);
                }
            }
        }

        private static bool IsReduced(SerializedObject serializedObject)
        {
            var reductionMode = serializedObject.FindProperty("reductionMode");
            return IsReduced(reductionMode);
        }
        [System.Obsolete("Use IsReduced instead", true)]
        public static bool IsReducted(SerializedProperty reductionModeProp)
        {
            return IsReduced(reductionModeProp);
        }
        /// <summary>
        /// True whenever the global alwaysDisplayJointFeatures setting is on, whatever the mode.
        /// Otherwise only a REDUCED value gives true, and any other mode value gives false.
        /// </summary>
        public static bool IsReduced(SerializedProperty reductionModeProp)
        {
            return XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures || reductionModeProp.enumValueIndex == (int)ReductionMode.REDUCED;
        }

        private static void DisplayJointBodies(SerializedObject serializedObject)
        {
            SerializedProperty parentProperty = serializedObject.FindProperty("parentBody");
            SerializedProperty childProperty = serializedObject.FindProperty("childBody");
            DisplayJointBodies(serializedObject, parentProperty, childProperty);
        }

        /// <summary>
        /// Draws a cycle geometry warning, the child field when appropriate and the parent field. A
        /// change in either field bumps the graph configuration so the next DisplayJointReduction
        /// call reruns FindCycles.
        /// </summary>
        public static void DisplayJointBodies(SerializedObject serializedObject,
                                              SerializedProperty parentProperty,
                                              SerializedProperty childProperty)
        {
            var joint = serializedObject.targetObject as XdeJoint;
            if (joint.cyclePresent && joint.geometryIssue)
            {
                EditorGUILayout.LabelField(new GUIContent("The cycle this joint is part of may have geometry issues"), XdeEditorStyles.WarningStyle);
            }
            EditorGUI.BeginChangeCheck();
            var settings = XsmEditorSettings.EditorSettings;
            bool displayChild = settings.showJointChildBodies;
            var xdejoint = serializedObject.targetObject as XdeJoint;
            // With showJointChildBodies off, the child field stays hidden only if this GameObject
            // has an XdeRigidBody and childBody is empty or that same body. For example, an own
            // rigid body with childBody null stays hidden, while childBody pointing to another
            // body is shown.
            if (!displayChild)
            {
                // check if already set to component joint. Display not if no child body is currently connected 
                // or if covalent and set to some other body
                var parent = xdejoint.GetComponent<XdeRigidBody>();
                if (parent == null
                    || (xdejoint.childBody != null && parent != xdejoint.childBody))
                {
                    displayChild = true;
                }
            }

            if (displayChild)
            {
                DisplayJointChild(childProperty);
            }

            EditorGUILayout.PropertyField(parentProperty);
            if (EditorGUI.EndChangeCheck())
            {
                XdeGraphAnalysis.BumpConfiguration();
            }

            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Name-based variant of the stiffness overload below, with the same visibility rule.
        /// </summary>
        public static void DisplayJointStiffness(SerializedObject serializedObject)
        {
            SerializedProperty reductionModeProp = serializedObject.FindProperty("reductionMode");
            if (XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures
                || reductionModeProp.enumValueIndex == (int)ReductionMode.NOT_REDUCED)
            {
                SerializedProperty transStiffnessProp = serializedObject.FindProperty("transStiffness");
                // The foldout's open state is stored on the transStiffness property's isExpanded
                // flag, which both DisplayJointStiffness overloads share.
                transStiffnessProp.isExpanded = EditorGUILayout.Foldout(transStiffnessProp.isExpanded, "Constraint Relaxation");
                if (transStiffnessProp.isExpanded)
                {
                    EditorGUI.indentLevel += 1;
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("transStiffness"));
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("rotStiffness"));
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("transDamping"));
                    EditorGUILayout.PropertyField(serializedObject.FindProperty("rotDamping"));
                    EditorGUI.indentLevel -= 1;
                }

            }
            // Applied even when the block is hidden, so any pending edits on the serialized object
            // are written.
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Returns eight properties as (flag, value) pairs in a fixed order: max, min, weld and
        /// friction. DisplayJointTolerance depends on this layout.
        /// </summary>
        public static SerializedProperty[] GetJointToleranceProperties(SerializedObject unitJoint)
        {
            return new SerializedProperty[]
            {
                unitJoint.FindProperty("useSpecificMaxTolerance"),
                unitJoint.FindProperty("specificMaxTolerance"),
                unitJoint.FindProperty("useSpecificMinTolerance"),
                unitJoint.FindProperty("specificMinTolerance"),
                unitJoint.FindProperty("useSpecificWeldTolerance"),
                unitJoint.FindProperty("specificWeldTolerance"),
                unitJoint.FindProperty("useSpecificFrictionTolerance"),
                unitJoint.FindProperty("specificFrictionTolerance"),
            };
        }

        /// <summary>
        /// Drawn only when alwaysDisplayJointFeatures is set. Entry index*2 is the use flag, and
        /// index*2+1 is its value, shown only when the flag is true. For index 2 these are
        /// properties[4], useSpecificWeldTolerance, and properties[5], specificWeldTolerance. The
        /// caller keeps the foldout state through the ref and must apply the modified properties.
        /// </summary>
        public static void DisplayJointTolerance(SerializedProperty[] properties, ref bool isExpanded)
        {
            if (XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures)
            {
                isExpanded = EditorGUILayout.Foldout(isExpanded, "Specific tolerances");
                if (isExpanded)
                {
                    EditorGUI.indentLevel += 1;
                    for (int index = 0; index < 4; index++)
                    {
                        EditorGUILayout.PropertyField(properties[index * 2]);
                        if (properties[index * 2].boolValue)
                        {
                            EditorGUILayout.PropertyField(properties[index * 2 + 1]);
                        }
                    }
                    EditorGUI.indentLevel -= 1;
                }
            }
        }

        /// <summary>
        /// Same as the name-based version, but the caller supplies the properties.
        /// </summary>
        public static void DisplayJointStiffness(SerializedObject serializedObject,
                                                 SerializedProperty reductionModeProp,
                                                 SerializedProperty transStiffnessProp,
                                                 SerializedProperty rotStiffnessProp,
                                                 SerializedProperty transDampingProp,
                                                 SerializedProperty rotDampingProp)
        {
            if (XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures
                || reductionModeProp.enumValueIndex == (int)ReductionMode.NOT_REDUCED) 
            {
                transStiffnessProp.isExpanded = EditorGUILayout.Foldout(transStiffnessProp.isExpanded, "Constraint Relaxation");
                if (transStiffnessProp.isExpanded)
                {
                    EditorGUI.indentLevel += 1;
                    EditorGUILayout.PropertyField(transStiffnessProp);
                    EditorGUILayout.PropertyField(rotStiffnessProp);
                    EditorGUILayout.PropertyField(transDampingProp);
                    EditorGUILayout.PropertyField(rotDampingProp);
                    EditorGUI.indentLevel -= 1;
                }
                
            }
            serializedObject.ApplyModifiedProperties();
        }
        
        /// <summary>
        /// Foldout state lives on reductionModeProp.isExpanded. DisplayJointReduction applies its
        /// own field, but the stiffness fields drawn afterwards are not applied here, so the caller
        /// must apply them.
        /// </summary>
        public static void DisplayJointReductionAndStiffness(SerializedObject serializedObject)
        {
            SerializedProperty reductionModeProp = serializedObject.FindProperty("reductionMode");
            
            var alwaysDisplay = XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures;

            reductionModeProp.isExpanded = EditorGUILayout.Foldout(reductionModeProp.isExpanded, "Constraint Reduction");
            if (reductionModeProp.isExpanded)
            {
                EditorGUI.indentLevel += 1;
                {
                    DisplayJointReduction(serializedObject);
                    // Read after DisplayJointReduction has applied the mode, so switching to
                    // NOT_REDUCED shows the fields in the same frame.
                    if (alwaysDisplay || reductionModeProp.enumValueIndex == (int)ReductionMode.NOT_REDUCED)
                    {
                        EditorGUILayout.PropertyField(serializedObject.FindProperty("transStiffness"));
                        EditorGUILayout.PropertyField(serializedObject.FindProperty("rotStiffness"));
                        EditorGUILayout.PropertyField(serializedObject.FindProperty("transDamping"));
                        EditorGUILayout.PropertyField(serializedObject.FindProperty("rotDamping"));
                    }
                }
                EditorGUI.indentLevel -= 1;
            }
        }
        public static void DisplayJointReductionAndStiffness(SerializedObject serializedObject,
                                                 SerializedProperty reductionModeProp,
                                                 SerializedProperty transStiffnessProp,
                                                 SerializedProperty rotStiffnessProp,
                                                 SerializedProperty transDampingProp,
                                                 SerializedProperty rotDampingProp)
        {
            var alwaysDisplay = XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures;

            reductionModeProp.isExpanded = EditorGUILayout.Foldout(reductionModeProp.isExpanded, "Constraint Reduction");
            if (reductionModeProp.isExpanded)
            {
                EditorGUI.indentLevel += 1;
                {
                    DisplayJointReduction(serializedObject, reductionModeProp);
                    if (alwaysDisplay || reductionModeProp.enumValueIndex == (int)ReductionMode.NOT_REDUCED)
                    {
                        EditorGUILayout.PropertyField(transStiffnessProp);
                        EditorGUILayout.PropertyField(rotStiffnessProp);
                        EditorGUILayout.PropertyField(transDampingProp);
                        EditorGUILayout.PropertyField(rotDampingProp);
                    }
                }
                EditorGUI.indentLevel -= 1;
            }
        }
        /// <summary>
        /// Variant for callers that expose only damping; it uses the same foldout and visibility
        /// rule as the stiffness version.
        /// </summary>
        public static void DisplayJointReductionAndDamping(SerializedObject serializedObject,
                                                 SerializedProperty reductionModeProp,
                                                 SerializedProperty transDampingProp,
                                                 SerializedProperty rotDampingProp)
        {
            var alwaysDisplay = XsmEditorSettings.EditorSettings.alwaysDisplayJointFeatures;

            reductionModeProp.isExpanded = EditorGUILayout.Foldout(reductionModeProp.isExpanded, "Constraint Reduction");
            if (reductionModeProp.isExpanded)
            {
                EditorGUI.indentLevel += 1;
                {
                    DisplayJointReduction(serializedObject, reductionModeProp);
                    if (alwaysDisplay || reductionModeProp.enumValueIndex == (int)ReductionMode.NOT_REDUCED)
                    {
                        EditorGUILayout.PropertyField(transDampingProp);
                        EditorGUILayout.PropertyField(rotDampingProp);
                    }
                }
                EditorGUI.indentLevel -= 1;
            }
        }

        #region Local frames computation

        /// <summary>
        /// N is the normalized default N, or default U when N is zero. U is V×N normalized, or
        /// default U when that cross product is zero. V is N×U. Example: N=(0,0,2) and V=(0,1,0)
        /// give N=(0,0,1), U=(1,0,0) and V=(0,1,0). Fallback values are used as given, without
        /// normalizing.
        /// </summary>
        public static void ComputeLocalAxes(in Vector3 default_axisN,
                                            in Vector3 default_axisU,
                                            in Vector3 default_axisV,
                                            out Vector3 local_axisN,
                                            out Vector3 local_axisU,
                                            out Vector3 local_axisV)
        {
            local_axisN = (default_axisN != Vector3.zero) ? default_axisN.normalized : default_axisU;
            local_axisU = Vector3.Cross(default_axisV, local_axisN);
            local_axisU = (local_axisU != Vector3.zero) ? local_axisU.normalized : default_axisU;
            local_axisV = Vector3.Cross(local_axisN, local_axisU);
        }
        #endregion

    }
}
