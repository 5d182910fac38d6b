/*
 * Draws a custom Unity inspector for XdeCircularBeam components, split by a toolbar into a basic
 * page and an advanced page. OnEnable caches SerializedProperty handles for the beam's serialized
 * fields, and each OnInspectorGUI call draws the toolbar and hands off to BasicGUI or AdvancedGUI.
 * BasicGUI first reads the target beam directly to validate attach points, node counts and start
 * data, showing failure labels. It then draws editable fields and applies them through the
 * serialized object only when a change check fires. AdvancedGUI draws damping, gizmo and network
 * compression fields and applies modifications on every redraw.
 */
using System;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEngine;

namespace XdeEditor.Core
{
    /// <summary>
    /// With multi-object editing, property fields write to every selected beam, but the validation
    /// and the fields chosen by configuration type read only target, the first selected beam.
    /// </summary>
    [CustomEditor(typeof(XdeCircularBeam)), CanEditMultipleObjects]
    public class XdeCircularBeamInspector : XdeBodyEditor
    {
        /// <summary>
        /// These four flags drive AdvancedGUI, whose sub-fields are shown only while the matching
        /// flag's boolValue is true.
        /// </summary>
        SerializedProperty gizmosP;
        SerializedProperty nodesP;
        SerializedProperty axisP;
        SerializedProperty attachP;
        /// <summary>
        /// Bound by field-name string in OnEnable, so each string must match a serialized field on
        /// XdeCircularBeam; FindProperty returns null for a name that no longer matches, and the
        /// PropertyField calls rely on these being found.
        /// </summary>
        SerializedProperty angleToleranceProp, attachColorProp, attachPointsProp,
            axisColorProp, beamMaterialProp, circlesColorProp,
            configurationTypeProp, customStartConfigurationProp, displayModeProp,
            displayScaleProp, keep_rendering_updatedProp, maxSkipProp,
            referenceConfigurationProp, referenceEndPositionProp,
            referenceStartPositionProp,
            startConfigurationProp, startVelocitiesProp,
            straightBeamNbNodesProp, translationAmbientDampingProp,
            useCompressionProp, weightEnabledOnStartProp;

        /// <summary>
        /// Multiplier passed to every CSV import; the NonOriented reference row and the custom
        /// start row share this one value. It lives on the editor instance, not on the beam, so it
        /// is not saved with the component.
        /// </summary>
        float importScale = 0.001f;

        /// <summary>
        /// Index 0 selects BasicGUI; any other index falls to AdvancedGUI through the switch
        /// default.
        /// </summary>
        string[] toolbarStrings = new string[] { "Base Settings", "Advanced Settings" };
        bool convertedConfiguration = false;
        /// <summary>
        /// Kept on the editor instance so the chosen tab stays selected across repaints while this
        /// inspector exists.
        /// </summary>
        int toolbarIndex = 0;

        /// <summary>
        /// Unity calls this when the editor is created, before any inspector drawing, so the
        /// handles are ready for both pages.
        /// </summary>
        void OnEnable()
        {
            gizmosP                        = serializedObject.FindProperty("showGizmos");
            nodesP                         = serializedObject.FindProperty("displayNodes");
            axisP                          = serializedObject.FindProperty("displayAxis");
            attachP                        = serializedObject.FindProperty("displayAttachPoints");
            angleToleranceProp             = serializedObject.FindProperty("angleTolerance");
            attachColorProp                = serializedObject.FindProperty("attachColor");
            attachPointsProp               = serializedObject.FindProperty("attachPoints");
            axisColorProp                  = serializedObject.FindProperty("axisColor");
            beamMaterialProp               = serializedObject.FindProperty("beamMaterial");
            circlesColorProp               = serializedObject.FindProperty("circlesColor");
            configurationTypeProp          = serializedObject.FindProperty("configurationType");
            customStartConfigurationProp   = serializedObject.FindProperty("customStartConfiguration");
            displayModeProp                = serializedObject.FindProperty("displayMode");
            displayScaleProp               = serializedObject.FindProperty("displayScale");
            keep_rendering_updatedProp     = serializedObject.FindProperty("keep_rendering_updated");
            maxSkipProp                    = serializedObject.FindProperty("maxSkip");
            referenceConfigurationProp     = serializedObject.FindProperty("referenceConfiguration");
            referenceEndPositionProp       = serializedObject.FindProperty("referenceEndPosition");
            referenceStartPositionProp     = serializedObject.FindProperty("referenceStartPosition");
            startConfigurationProp         = serializedObject.FindProperty("startConfiguration");
            startVelocitiesProp            = serializedObject.FindProperty("startVelocities");
            straightBeamNbNodesProp        = serializedObject.FindProperty("straightBeamNbNodes");
            translationAmbientDampingProp  = serializedObject.FindProperty("translationAmbientDamping");
            useCompressionProp             = serializedObject.FindProperty("useCompression");
            weightEnabledOnStartProp       = serializedObject.FindProperty("weightEnabledOnStart");
        }

        /// <summary>
        /// Read-only labels built from the beam's computed values. The radius is scaled by 1000 and
        /// formatted with literal " mm" text, e.g. Radius 0.0025 gives "2.50 mm". It is shown only
        /// when a material is assigned, because the radius comes from the material. Lengths use
        /// three decimals, e.g. 1.23456 gives "1.235 m".
        /// </summary>
        void DisplayInfos(XdeCircularBeam cm)
        {
            EditorGUILayout.LabelField("Beam infos", EditorStyles.boldLabel);
            if (cm.beamMaterial != null)
            {
                EditorGUILayout.LabelField("Radius " + string.Format("{0:0.00 mm}", cm.beamMaterial.Radius * 1000));
            }
            EditorGUILayout.LabelField("Total length " + string.Format("{0:0.000 m}", cm.BeamLength));
            EditorGUILayout.LabelField("Average segment length " + string.Format("{0:0.000 m}", cm.SegmentLength));
            EditorGUILayout.Space();
        }

        public override void OnInspectorGUI()
        {
            // Toolbar returns the tab clicked this frame, or the previous index if none was
            // clicked.
            toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);

            switch (toolbarIndex)
            {
                case 0:
                    BasicGUI();
                    break;
                default:
                    AdvancedGUI();
                    break;
            }
        }

        /// <summary>
        /// The checks run before any field is drawn and read the beam object, not the serialized
        /// copy. Values edited this frame therefore show up in the checks only on a later repaint.
        /// </summary>
        void BasicGUI()
        {
            EditorGUILayout.LabelField("Body Collision properties", EditorStyles.boldLabel);
            base.OnInspectorGUI();

            bool hasInvalidPoints = false;
            var cm = target as XdeCircularBeam;
            // Conversion mutates the beam directly. The undo record is taken first so the
            // conversion can be undone, and serializedObject.Update afterwards makes the fields
            // drawn below read the converted values.
            if (cm.configurationType == xde_types.core.beam_configuration.configuration_positions)
            {
                EditorGUILayout.HelpBox("Beam is currently using a deprecated configuration type", MessageType.Warning);
                if (GUILayout.Button("Convert beam to displacement reference"))
                {
                    Undo.RecordObject(target, "Change Xde Circular Beam");

                    cm.ConvertPositionsConfig();
                    // even if the values we saved in the inspector fields is still the same, update it.

                    serializedObject.Update();
                }
            }

            // check if all attach points are valid
            if (cm.attachPoints != null)
            {
                // Upper bound for index-mode attach points, taken from the count that matches the
                // configuration type. Straight uses straightBeamNbNodes, NonOriented uses
                // referenceConfiguration's length, and any other type, including the deprecated
                // positions type, uses referencePositions' length. For example, Straight with 10
                // nodes accepts nodeId 0 to 9 and rejects 10.
                int nbSegments = 0;
                if (cm.configurationType == xde_types.core.beam_configuration.Straight)
                {
                    nbSegments = cm.straightBeamNbNodes;
                }
                else if (cm.configurationType == xde_types.core.beam_configuration.NonOriented)
                {
                    nbSegments = cm.referenceConfiguration.Length;
                }
                else
                {
                    nbSegments = cm.referencePositions.Length;
                }
                // Stops at the first bad entry, since one label covers them all. A null entry or a
                // null body is invalid for any mode, while nodeId is range-checked only for
                // BEAM_ATTACH_BY_INDEX.
                for (int i = 0; i < cm.attachPoints.Length; ++i)
                {
                    XdeCircularBeamAttach attach = cm.attachPoints[i];
                    if (attach == null || attach.body == null)
                    {
                        hasInvalidPoints = true;
                        break;
                    }
                    else if (attach.mode == xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX)
                    {
                        if (attach.nodeId < 0 || attach.nodeId >= nbSegments)
                        {
                            hasInvalidPoints = true;
                            break;
                        }
                    }
                }
            }
            if (hasInvalidPoints)
            {
                GUILayout.Label("invalid attach points", Styles.FailedLabelStyle);
            }
            // A straight beam is defined from a start to an end position, so it needs at least two
            // nodes.
            if (cm.straightBeamNbNodes < 2 && cm.configurationType == xde_types.core.beam_configuration.Straight)
            {
                GUILayout.Label("needs at least 2 nodes", Styles.FailedLabelStyle);
            }
            if (cm.configurationType == xde_types.core.beam_configuration.Straight)
            {
                if (cm.referenceStartPosition == null || cm.referenceEndPosition == null)
                {
                    GUILayout.Label("both start and end position must be defined", Styles.FailedLabelStyle);
                }
            }
            // Only Straight and NonOriented are compared against the start configuration length;
            // other types are not checked. For example, Straight with 8 nodes and a 7-entry start
            // configuration shows the label.
            if (cm.customStartConfiguration)
            {
                // check number of nodes
                int nbNodes = cm.startConfiguration.Length;
                if (cm.configurationType == xde_types.core.beam_configuration.Straight && cm.straightBeamNbNodes != nbNodes)
                {
                    GUILayout.Label("number of nodes in start configuration is incorrect.", Styles.FailedLabelStyle);
                }
                if (cm.configurationType == xde_types.core.beam_configuration.NonOriented && cm.referenceConfiguration.Length != nbNodes)
                {
                    GUILayout.Label("number of nodes in start configuration is incorrect.", Styles.FailedLabelStyle);
                }
            }
            // An empty array is accepted; otherwise the length must equal NbNodes exactly, e.g. 0
            // or 12 entries for a 12-node beam.
            if (cm.startVelocities.Length != 0 && cm.startVelocities.Length != cm.NbNodes)
            {
                GUILayout.Label("start velocities length should be either 0 or equal to number of nodes.", Styles.FailedLabelStyle);
            }
            // This first change check covers the weight toggle and the material field;
            // DisplayInfos inside it only draws labels.
            EditorGUI.BeginChangeCheck();

            bool shouldUpdate = false;
            DisplayInfos(cm);

            EditorGUILayout.LabelField("Physical properties", EditorStyles.boldLabel);

            // While physics is running, the toggle is replaced by the Enable/Disable weight
            // buttons at the end of this page.
            if (!XdeSceneInspector.IsPhysicActive)
            {
                EditorGUILayout.PropertyField(weightEnabledOnStartProp,
                    new GUIContent("Has weight", ""));
            }
            EditorGUILayout.PropertyField(beamMaterialProp, new GUIContent("Beam Material"));
            shouldUpdate = EditorGUI.EndChangeCheck();

            // The new material is named from the beam name with spaces removed, e.g. "Main Beam"
            // gives "MainBeamMaterial". It is assigned on the beam directly, not through
            // beamMaterialProp, so shouldUpdate is forced to true to reach the dirty-marking
            // block.
            if (cm.beamMaterial == null)
            {
                GUILayout.Label("Missing beam material", Styles.FailedLabelStyle);
                if (GUILayout.Button("Create Material"))
                {
                    var newName = cm.name.Replace(" ", string.Empty) + "Material";
                    cm.beamMaterial = BeamMaterialCreator.CreateBeamMaterial(newName);
                    shouldUpdate = true;
                }
            }

            // Second change check for configuration, start data and attach points; its result is
            // OR-ed into shouldUpdate so either section triggers the apply.
            EditorGUI.BeginChangeCheck();
            EditorGUILayout.Space();

            if (convertedConfiguration)
            {
                GUILayout.Label("deprecated positions configuration has been converted to displacements", Styles.InfoLabelStyle);
            }
            EditorGUILayout.PropertyField(configurationTypeProp, new GUIContent("Configuration Type"));
            // The type is read from the beam, not from configurationTypeProp. After the dropdown
            // changes, the new type's fields appear on the next repaint, once the apply below has
            // written the value.
            if (cm.configurationType == xde_types.core.beam_configuration.Straight)
            {
                // uniformStart configuration
                EditorGUILayout.PropertyField(straightBeamNbNodesProp, new GUIContent("Number of Nodes"));
                EditorGUILayout.PropertyField(referenceStartPositionProp, new GUIContent("Reference Start Position"));
                EditorGUILayout.PropertyField(referenceEndPositionProp, new GUIContent("Reference End Position"));
            }
            else if (cm.configurationType == xde_types.core.beam_configuration.NonOriented)
            {
                EditorGUILayout.BeginHorizontal();
                {
                    importScale = EditorGUILayout.FloatField(new GUIContent("Import scale"), importScale);
                    // OpenFilePanel returns an empty string when cancelled, so no import runs.
                    if (GUILayout.Button("Import from CSV"))
                    {
                        string path = EditorUtility.OpenFilePanel("Select CSV file", "", "");
                        if (!string.IsNullOrEmpty(path))
                        {
                            // DisplayDialog returns true for the first button, "positions", and
                            // false for "displacements". The import methods write to the beam
                            // directly rather than through the serialized properties.
                            if(EditorUtility.DisplayDialog("Choose type of data to import", "Import csv as positions or displacements?", "positions", "displacements"))
                            {
                                cm.ImportReferencePosition(path, importScale);
                            } else
                            {
                                cm.ImportReferenceConfiguration(path, importScale);
                            }
                        }
                    }
                }
                EditorGUILayout.EndHorizontal();
                EditorGUILayout.PropertyField(referenceConfigurationProp, new GUIContent("Reference Configuration", "Rest position of the beam elements when no efforts applied"), true);
            }
            EditorGUILayout.Space();
            EditorGUILayout.PropertyField(customStartConfigurationProp, new GUIContent("Use custom initial configuration"));
            // This uses the same importScale value as the NonOriented row above, so changing one
            // changes both.
            if (cm.customStartConfiguration)
            {
                EditorGUILayout.BeginHorizontal();
                {
                    importScale = EditorGUILayout.FloatField(new GUIContent("Import scale"), importScale);
                    if (GUILayout.Button("Import from CSV"))
                    {
                        string path = EditorUtility.OpenFilePanel("Select CSV file", "", "");
                        if (!string.IsNullOrEmpty(path))
                        {
                            cm.ImportStartConfiguration(path, importScale);
                        }
                    }
                }
                EditorGUILayout.EndHorizontal();
                EditorGUILayout.PropertyField(startConfigurationProp, new GUIContent("Initial Configuration", "Position of the beam nodes at the start of simulation"), true);
            }
            EditorGUILayout.Space();
            EditorGUILayout.PropertyField(attachPointsProp, new GUIContent("Attach Points"), true);
            shouldUpdate |= EditorGUI.EndChangeCheck();
            // Applies the serialized edits and marks the beam dirty so the change is saved with
            // the scene or asset.
            if (shouldUpdate)
            {
                serializedObject.ApplyModifiedProperties();
                Undo.RecordObject(target, "Change Xde Circular Beam");
                EditorUtility.SetDirty(cm);
            }
            // GUI.enabled is forced on so these buttons stay usable during simulation. Because &&
            // short-circuits, only the button matching the first beam's current weight state is
            // drawn, and a click applies that state to every selected beam.
            if (XdeSceneInspector.IsPhysicActive)
            {
                GUI.enabled = true;
                if (cm.WeightEnabled && GUILayout.Button("Disable weight"))
                {
                    foreach (var t in targets)
                    {
                        ((XdeCircularBeam)t).EnableWeight(false);
                    }
                }
                if (!cm.WeightEnabled && GUILayout.Button("Enable weight"))
                {
                    foreach (var t in targets)
                    {
                        ((XdeCircularBeam)t).EnableWeight(true);
                    }
                }
            }

        }

        /// <summary>
        /// Sub-fields depend on the serialized flags' boolValue, so ticking a flag reveals its
        /// options in the same draw. Edits are applied on every call, whether or not anything
        /// changed.
        /// </summary>
        void AdvancedGUI()
        {
            GUILayout.Label("Advanced physical properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(translationAmbientDampingProp, new GUIContent("Trans ambient damping coeff", "Ambient damping applied to movements of the beam in the world"));
            EditorGUILayout.PropertyField(startVelocitiesProp, new GUIContent("Start Velocities", "Velocity of the beam nodes at the start of the simulation"), true);
            EditorGUILayout.Space();

            GUILayout.Label("Gizmos Options", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(gizmosP, new GUIContent("Always show gizmos", "Gizmos will be displayed even when beam is not currently selected"));
            if (gizmosP.boolValue == true)
            {
                EditorGUILayout.PropertyField(displayModeProp, new GUIContent("Display Mode", "Neutral axis and beam nodes will display either the rest position, or the position at the start of simulation"));
                EditorGUILayout.PropertyField(nodesP, new GUIContent("Display Nodes", "Shows little circles gizmos to highlight nodes in the start/rest position"));
                if (nodesP.boolValue == true)
                {
                    EditorGUILayout.PropertyField(circlesColorProp, new GUIContent("Nodes Color", "Node gizmos color"));
                }
                EditorGUILayout.PropertyField(axisP, new GUIContent("Display Neutral Axis", "Shows the center of the beam either in start/rest configuration"));
                if (axisP.boolValue == true)
                {
                    EditorGUILayout.PropertyField(axisColorProp, new GUIContent("Neutral Axis Color", "Color of the axis gizmo"));
                }
                EditorGUILayout.PropertyField(attachP, new GUIContent("Display Attach Points", "Gizmos will indicate attached rigidbodies as spheres and their corresponding beam nodes as cubes"));
                if (attachP.boolValue == true)
                {
                    EditorGUILayout.PropertyField(attachColorProp, new GUIContent("Attach Points Color", "Color of the attach point gizmos"));
                    EditorGUILayout.PropertyField(displayScaleProp, new GUIContent("Attach Points Scale", "Change the size of the attach points gizmo to fit your scale"));
                }
            }
            EditorGUILayout.Space();

            GUILayout.Label("Network Options", EditorStyles.boldLabel);
            // The angle tolerance and maximum skip are the two limits that bound compression, as
            // described in these tooltips.
            var useCompressionArg = new GUIContent("use compression",
                "send fewer data points to save bandwidth");
            var angleToleranceArg = new GUIContent("compression angle tolerance",
                " Beam points that don't deviate more than this angle may be skipped (degrees) ");
            var maxSkipArg = new GUIContent("maximum skipped points",
                "Compression won't skip more than this number of points in a single iteration");
            EditorGUILayout.PropertyField(useCompressionProp, useCompressionArg);
            EditorGUILayout.PropertyField(angleToleranceProp, angleToleranceArg);
            EditorGUILayout.PropertyField(maxSkipProp, maxSkipArg);

            EditorGUILayout.Space();
            EditorGUILayout.PropertyField(keep_rendering_updatedProp, new GUIContent("Keep rendering updated (editor)"));

            serializedObject.ApplyModifiedProperties();
            Undo.RecordObject(target, "Change Xde Circular Beam");
        }
    }
}
