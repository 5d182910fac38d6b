/*
 * Custom inspector for XdeWinchAdvanced that groups the component's serialized fields under bold
 * headings and adds a Generate button. OnEnable resolves every SerializedProperty once by its
 * field name, and OnInspectorGUI draws those cached properties in a fixed order. The Generate
 * button calls CreateComponents on the target directly. ApplyModifiedProperties then writes any
 * field edits back to the component at the end of each GUI pass. OnEnable must run before
 * OnInspectorGUI, because every PropertyField call depends on the cached properties.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.EFlexible;

namespace XdeEditor.EFlexible {
    [CustomEditor(typeof(XdeWinchAdvanced))]
    public class WinchAdvancedEditor : Editor {

        // General
        SerializedProperty parentBodyProp;
        /// <summary>
        /// Generation inputs shown under the Scene, Physic and Collision headings. The Generate
        /// button reads these values when it builds the winch.
        /// </summary>
        SerializedProperty directionProp;
        SerializedProperty beamProp;
        SerializedProperty beamStartProp;
        SerializedProperty beamExitProp;
        SerializedProperty drumMassProp;
        SerializedProperty wheelMassProp;
        SerializedProperty drumGroupProp;
        SerializedProperty pearlGroupProp;
        SerializedProperty wheelGroupProp;
        SerializedProperty drumMaterialProp;
        SerializedProperty pearlMaterialProp;
        SerializedProperty wheelMaterialProp;

        /// <summary>
        /// Ratio fields drawn under Geometric generation. The last field, hideGeneratedElements, is
        /// drawn alone under Other.
        /// </summary>
        SerializedProperty beamSphereRatioProp;
        SerializedProperty wheelRadiusRatioProp;
        SerializedProperty wheelDilationRatioProp;
        SerializedProperty wheelDistanceRatioProp;
        SerializedProperty drumRadiusRatioProp;
        SerializedProperty drumSideRadiusRatioProp;
        SerializedProperty drumWitdhRadiusRatioProp;
        SerializedProperty hideGeneratedElementsProp;

        // Winch related
        SerializedProperty weldAngleProp;
        /// <summary>
        /// Winch behaviour settings. The two desired tensions appear under their own Friction
        /// Forces heading.
        /// </summary>
        SerializedProperty unweldAngleProp;
        SerializedProperty drumControlProp;
        SerializedProperty wheelControlProp;
        SerializedProperty coilSpeedIncrementProp;
        SerializedProperty hideBeamNodeOffsetProp;
        SerializedProperty desiredMotorTensionProp;
        SerializedProperty desiredInternalTensionProp;

        /// <summary>
        /// Drawn under State saved. firstWeldedNode is also repeated in the Info block.
        /// </summary>
        SerializedProperty firstWeldedNodeProp;
        SerializedProperty customZeroDirectionProp;

        /// <summary>
        /// Drawn under Info. The FindProperty string must match the serialized field name exactly,
        /// underscore included.
        /// </summary>
        SerializedProperty current_modeProp;
        SerializedProperty currentCoilSpeedProp;
        SerializedProperty weldIndexProp;
        SerializedProperty drumRadiusProp;
        SerializedProperty wheelRadiusProp;
        SerializedProperty wheelDistanceProp;
        SerializedProperty wheelDilationProp;


        /// <summary>
        /// Each string must match a serialized field of XdeWinchAdvanced exactly, including the
        /// spelling drumWitdhRadiusRatio. For a name with no such field, FindProperty returns null.
        /// The matching PropertyField call in OnInspectorGUI then cannot draw it.
        /// </summary>
        void OnEnable()
        {
            // The order here follows the field declarations above, not the order in which the
            // sections are drawn.
            parentBodyProp = serializedObject.FindProperty("parentBody");
            directionProp = serializedObject.FindProperty("direction");
            beamProp = serializedObject.FindProperty("beam");
            beamStartProp = serializedObject.FindProperty("beamStart");
            beamExitProp = serializedObject.FindProperty("beamExit");
            drumMassProp = serializedObject.FindProperty("drumMass");
            wheelMassProp = serializedObject.FindProperty("wheelMass");
            drumGroupProp = serializedObject.FindProperty("drumGroup");
            pearlGroupProp = serializedObject.FindProperty("pearlGroup");
            wheelGroupProp = serializedObject.FindProperty("wheelGroup");
            drumMaterialProp = serializedObject.FindProperty("drumMaterial");
            pearlMaterialProp = serializedObject.FindProperty("pearlMaterial");
            wheelMaterialProp = serializedObject.FindProperty("wheelMaterial");

            beamSphereRatioProp = serializedObject.FindProperty("beamSphereRatio");
            wheelRadiusRatioProp = serializedObject.FindProperty("wheelRadiusRatio");
            wheelDilationRatioProp = serializedObject.FindProperty("wheelDilationRatio");
            wheelDistanceRatioProp = serializedObject.FindProperty("wheelDistanceRatio");
            drumRadiusRatioProp = serializedObject.FindProperty("drumRadiusRatio");
            drumSideRadiusRatioProp = serializedObject.FindProperty("drumSideRadiusRatio");
            drumWitdhRadiusRatioProp = serializedObject.FindProperty("drumWitdhRadiusRatio");
            hideGeneratedElementsProp = serializedObject.FindProperty("hideGeneratedElements");


            weldAngleProp = serializedObject.FindProperty("weldAngle");
            unweldAngleProp = serializedObject.FindProperty("unweldAngle");
            drumControlProp = serializedObject.FindProperty("drumControl");
            wheelControlProp = serializedObject.FindProperty("wheelControl");
            coilSpeedIncrementProp = serializedObject.FindProperty("coilSpeedIncrement");
            hideBeamNodeOffsetProp = serializedObject.FindProperty("hideBeamNodeOffset");
            desiredMotorTensionProp = serializedObject.FindProperty("desiredMotorTension");
            desiredInternalTensionProp = serializedObject.FindProperty("desiredInternalTension");

            firstWeldedNodeProp = serializedObject.FindProperty("firstWeldedNode");
            customZeroDirectionProp = serializedObject.FindProperty("customZeroDirection");

            current_modeProp = serializedObject.FindProperty("current_mode");
            currentCoilSpeedProp = serializedObject.FindProperty("currentCoilSpeed");
            weldIndexProp = serializedObject.FindProperty("weldIndex");
            drumRadiusProp = serializedObject.FindProperty("drumRadius");
            wheelRadiusProp = serializedObject.FindProperty("wheelRadius");
            wheelDistanceProp = serializedObject.FindProperty("wheelDistance");
            wheelDilationProp = serializedObject.FindProperty("wheelDilation");

        }

        /// <summary>
        /// Unity calls this on every repaint and input event for the inspected object. Each
        /// PropertyField uses the default drawer for its type. Edits made through these fields stay
        /// in serializedObject until the ApplyModifiedProperties call at the end.
        /// </summary>
        public override void OnInspectorGUI()
        {
            // The Space and LabelField pairs only affect layout. Moving a PropertyField between
            // them changes which heading it appears under, not how it is stored.
            EditorGUILayout.LabelField("Scene generation  properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(parentBodyProp);
            EditorGUILayout.PropertyField(directionProp);
            EditorGUILayout.PropertyField(beamProp);
            EditorGUILayout.PropertyField(beamStartProp);
            EditorGUILayout.PropertyField(beamExitProp);

            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Physic generation properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(drumMassProp);
            EditorGUILayout.PropertyField(wheelMassProp);
            
            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Collision generation properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(drumGroupProp);
            EditorGUILayout.PropertyField(pearlGroupProp);
            EditorGUILayout.PropertyField(wheelGroupProp);
            EditorGUILayout.PropertyField(drumMaterialProp);
            EditorGUILayout.PropertyField(pearlMaterialProp);
            EditorGUILayout.PropertyField(wheelMaterialProp);

            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Geometric generation properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(beamSphereRatioProp);
            EditorGUILayout.PropertyField(wheelRadiusRatioProp);
            EditorGUILayout.PropertyField(wheelDilationRatioProp);
            EditorGUILayout.PropertyField(wheelDistanceRatioProp);
            EditorGUILayout.PropertyField(drumRadiusRatioProp);
            EditorGUILayout.PropertyField(drumSideRadiusRatioProp);
            EditorGUILayout.PropertyField(drumWitdhRadiusRatioProp);

            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Other generation properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(hideGeneratedElementsProp);


            // The cast holds because the CustomEditor attribute binds this editor to
            // XdeWinchAdvanced. The button acts on this component, not on the serialized copy.
            XdeWinchAdvanced myTarget = (XdeWinchAdvanced)target;
            // GUILayout.Button returns true only in the GUI pass that handles the click.
            // CreateComponents then runs once per click, using the values already stored on the
            // component.
            if (GUILayout.Button("Generate"))
            {
                myTarget.CreateComponents();
            }

            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Winch properties", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(weldAngleProp);
            EditorGUILayout.PropertyField(unweldAngleProp);
            EditorGUILayout.PropertyField(drumControlProp);
            EditorGUILayout.PropertyField(wheelControlProp);
            EditorGUILayout.PropertyField(coilSpeedIncrementProp);
            EditorGUILayout.PropertyField(hideBeamNodeOffsetProp);
            // No Space comes before this heading, so the two tension fields sit directly under the
            // winch fields.
            EditorGUILayout.LabelField("Friction Forces", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(desiredMotorTensionProp);
            EditorGUILayout.PropertyField(desiredInternalTensionProp);

            EditorGUILayout.Space();
            // These values are meant to persist on the component. They are drawn with the same
            // editable PropertyField as the settings above.
            EditorGUILayout.LabelField("State saved", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(firstWeldedNodeProp);
            EditorGUILayout.PropertyField(customZeroDirectionProp);

            EditorGUILayout.Space();
            // Shows values the component holds at run time. They are ordinary editable fields
            // here, so typing into one changes the stored value.
            EditorGUILayout.LabelField("Info", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(current_modeProp);
            EditorGUILayout.PropertyField(currentCoilSpeedProp);
            EditorGUILayout.PropertyField(weldIndexProp);
            // This binds the same property already drawn under State saved. Both rows show and
            // edit one value.
            EditorGUILayout.PropertyField(firstWeldedNodeProp);
            EditorGUILayout.PropertyField(drumRadiusProp);
            EditorGUILayout.PropertyField(wheelRadiusProp);
            EditorGUILayout.PropertyField(wheelDistanceProp);
            EditorGUILayout.PropertyField(wheelDilationProp);

            // Copies every edit made this pass onto the component and records it for undo. Without
            // this call, changes typed into the fields would not reach the object.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
