/*
 * Draws the grasp manipulator inspector: Unity's default inspector first, then a collapsible
 * advanced section whose fields are edited through SerializedProperty handles cached in OnEnable.
 * Which advanced fields appear depends on mode flags read from the target component, not from the
 * serialized properties. Because property edits are only committed by the single apply at the end,
 * a toggle changed in one pass changes the layout on the next repaint. While XdeSceneInspector
 * reports active physics, Update buttons call the component's update methods so that values reach
 * the running simulation.
 */
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEngine;


using xde.unity;

using xde_types.core;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Grasp manipulator inspector: default fields, then an advanced foldout whose settings can be
    /// pushed to the running simulation with Update buttons.
    /// </summary>
    [CustomEditor(typeof(XdeGraspManipulator))]
    public class XdeGraspManipulatorInspector : Editor
    {
        /// <summary>
        /// The foldout state is per editor instance and is not saved.
        /// </summary>
        private bool advanced;

        /// <summary>
        /// Handles are cached once in OnEnable and reused on every repaint. They all belong to the
        /// one inspected target, since this editor has no multi-object editing attribute.
        /// </summary>
        private SerializedProperty attachMinDistProp;
        private SerializedProperty autoComputeGainsProp;
        private SerializedProperty autoComputeRotationGainsProp;

        private SerializedProperty autoDetachProp;
        private SerializedProperty autoDetachBodyNodeProp;
        private SerializedProperty autoDetachDeviceNodeProp;
        private SerializedProperty autoDetachDistanceThresholdProp;

        /// <summary>
        /// br and bt are drawn as Br and Bt, and kr and kt as Kr and Kt, only when gains are
        /// entered explicitly instead of being auto-computed.
        /// </summary>
        private SerializedProperty brProp;
        private SerializedProperty btProp;

        private SerializedProperty enableSaturationProp;

        private SerializedProperty graspOffsetProp;
        private SerializedProperty graspOffsetModeProp;

        private SerializedProperty krProp;
        private SerializedProperty ktProp;

        private SerializedProperty posSaturationProp;
        private SerializedProperty rotationTauProp;
        private SerializedProperty rotSaturationProp;

        private SerializedProperty tauProp;

        private SerializedProperty useBilateralCouplingProp;


        /// <summary>
        /// Each name must match the component's serialized field name exactly. A mismatch makes
        /// FindProperty return null, and the PropertyField call that uses it then fails.
        /// </summary>
        private void OnEnable()
        {
            attachMinDistProp               = serializedObject.FindProperty("attachMinDist");
            autoComputeGainsProp            = serializedObject.FindProperty("autoComputeGains");
            autoComputeRotationGainsProp    = serializedObject.FindProperty("autoComputeRotationGains");

            autoDetachProp                  = serializedObject.FindProperty("autoDetach");
            autoDetachBodyNodeProp          = serializedObject.FindProperty("autoDetachBodyNode");
            autoDetachDeviceNodeProp        = serializedObject.FindProperty("autoDetachDeviceNode");
            autoDetachDistanceThresholdProp = serializedObject.FindProperty("autoDetachDistanceThreshold");

            brProp                          = serializedObject.FindProperty("br");
            btProp                          = serializedObject.FindProperty("bt");

            enableSaturationProp            = serializedObject.FindProperty("enableSaturation");

            graspOffsetProp                 = serializedObject.FindProperty("graspOffset");
            graspOffsetModeProp             = serializedObject.FindProperty("graspOffsetMode");

            krProp                          = serializedObject.FindProperty("kr");
            ktProp                          = serializedObject.FindProperty("kt");

            posSaturationProp               = serializedObject.FindProperty("posSaturation");
            rotSaturationProp               = serializedObject.FindProperty("rotSaturation");
            rotationTauProp                 = serializedObject.FindProperty("rotationTau");

            tauProp                         = serializedObject.FindProperty("tau");

            useBilateralCouplingProp        = serializedObject.FindProperty("useBilateralCoupling");
        }


        override public void OnInspectorGUI()
        {
            // msp is used both to read the mode flags that decide which fields are shown and to
            // call the Update methods.
            XdeGraspManipulator msp = target as XdeGraspManipulator;

            // The default fields come first, so the Update targets button and the Advanced foldout
            // always sit below them.
            DrawDefaultInspector();

            // Update buttons appear only while the physics is active. They push current component
            // values, so edits to fields drawn after the button in the same pass are not yet
            // applied.
            if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update targets"))
            {
                msp.UpdateTargets();
            }

            // Foldout returns the new state, so a click on the arrow takes effect in this same
            // pass. While it is closed nothing below is drawn, but the stored values stay on the
            // component.
            advanced = EditorGUILayout.Foldout(advanced, new GUIContent("Advanced"));
            if (advanced)
            {
                // Each setting that can be pushed live shares a horizontal row with its Update
                // button, so the button sits beside the field it sends.
                GUILayout.BeginHorizontal();
                {
                    EditorGUILayout.PropertyField(useBilateralCouplingProp, new GUIContent("Use Bilateral Coupling"));
                    if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    {
                        msp.UpdateUseBilateralCoupling();
                    }
                }
                GUILayout.EndHorizontal();


                GUILayout.BeginHorizontal();
                {
                    EditorGUILayout.PropertyField(autoComputeGainsProp, new GUIContent("Auto compute gains"));
                    // One button sends either tau or explicit gains, depending on which mode is
                    // active.
                    if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    {
                        // The branch reads the component field, not autoComputeGainsProp. If the
                        // checkbox is toggled in this pass, the button still follows the old mode
                        // until the final apply has run.
                        if (msp.autoComputeGains)
                        {
                            msp.UpdateTau();
                        }
                        else
                        {
                            msp.UpdateGains();
                        }
                    }
                }
                GUILayout.EndHorizontal();

                // Indent is reset to 0 after each nested group rather than restored, so any indent
                // from the caller is lost.
                EditorGUI.indentLevel = 1;
                // For example, with autoComputeGains true only Tau is drawn; with it false, Kt and
                // Bt are drawn instead.
                if (msp.autoComputeGains)
                {
                    EditorGUILayout.PropertyField(tauProp, new GUIContent("Tau"));
                }
                else
                {
                    EditorGUILayout.PropertyField(ktProp, new GUIContent("Kt"));
                    EditorGUILayout.PropertyField(btProp, new GUIContent("Bt"));
                }
                EditorGUI.indentLevel = 0;

                EditorGUILayout.PropertyField(autoComputeRotationGainsProp, new GUIContent("Auto compute rotation gains"));
                // Rotation fields appear only when rotation gains are not auto-computed. Whether
                // tau or Kr/Br is shown then follows the translation auto-gain choice.
                if (!msp.autoComputeRotationGains)
                {
                    EditorGUI.indentLevel = 1;
                    // Tracing the cases: with both auto flags off, Kr and Br are shown; with
                    // translation auto on and rotation auto off, Rotation tau is shown; with
                    // rotation auto on, no rotation field is shown.
                    if (msp.autoComputeGains)
                    {
                        EditorGUILayout.PropertyField(rotationTauProp, new GUIContent("Rotation tau"));
                    }
                    else
                    {
                        EditorGUILayout.PropertyField(krProp, new GUIContent("Kr"));
                        EditorGUILayout.PropertyField(brProp, new GUIContent("Br"));
                    }
                    EditorGUI.indentLevel = 0;
                }

                GUILayout.BeginHorizontal();
                {
                    EditorGUILayout.PropertyField(graspOffsetModeProp, new GUIContent("Grasp offset mode"));
                    if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    {
                        // The Update button sits on the mode row. The Offset field drawn further
                        // down has no button of its own and is not pushed from its own row.
                        msp.UpdateGraspOffset();
                    }
                }
                GUILayout.EndHorizontal();

                // The offset field only matters for the fixed-offset mode.
                if (msp.graspOffsetMode == grasp_offset_mode.gom_centered_at_frame)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(graspOffsetProp, new GUIContent("Offset"));
                    EditorGUI.indentLevel = 0;
                }

                GUILayout.BeginHorizontal();
                {
                    EditorGUILayout.PropertyField(attachMinDistProp, new GUIContent("Attach Min. Dist."));
                    if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
                    {
                        // Sends the attach minimum distance as the component holds it, so a value
                        // typed in this pass is only sent by a later click.
                        msp.UpdateAttachMinDist();
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                {
                    EditorGUILayout.PropertyField(enableSaturationProp, new GUIContent("Use Saturation"));
                    if (XdeSceneInspector.IsPhysicActive  && GUILayout.Button("Update"))
                    {
                        msp.UpdateSaturation();
                    }
                }
                GUILayout.EndHorizontal();

                // The translation and rotation limits are hidden while saturation is off, yet they
                // keep their stored values.
                if (msp.enableSaturation)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(posSaturationProp, new GUIContent("Translation"));
                    EditorGUILayout.PropertyField(rotSaturationProp, new GUIContent("Rotation"));
                    EditorGUI.indentLevel = 0;
                }

                EditorGUILayout.PropertyField(autoDetachProp, new GUIContent("Auto Detach"));
                // Auto detach has no Update button, so its device node, body node and distance
                // threshold are only edited here and are never pushed live from this inspector.
                if (msp.autoDetach)
                {
                    EditorGUI.indentLevel = 1;
                    EditorGUILayout.PropertyField(autoDetachDeviceNodeProp, new GUIContent("Device Node"));
                    EditorGUILayout.PropertyField(autoDetachBodyNodeProp, new GUIContent("Body Node"));
                    EditorGUILayout.PropertyField(autoDetachDistanceThresholdProp, new GUIContent("Distance Threshold"));
                    // Resetting to 0 closes this indented group, so the fields after it return to
                    // the top level.
                    EditorGUI.indentLevel = 0;
                }
            }


            // A single apply at the end commits every PropertyField edit made in this pass.
            serializedObject.ApplyModifiedProperties();
        }
    } // XdeGraspManipulatorInspector
}
