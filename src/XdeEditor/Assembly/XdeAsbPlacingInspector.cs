/*
 * Draws a custom inspector for XdeAsbPlacing on top of the step inspector base, whose
 * FindProperties, DisplayDependencies, DisplayFoldoutEvents and DisplayEvents supply the fields
 * shared by every step. OnEnable caches the serialized properties. OnInspectorGUI then draws,
 * between serializedObject.Update and ApplyModifiedProperties, the parts and keypoints, an Options
 * foldout with buttons that create guiding-line child objects, a dynamic-points foldout and the
 * events. Foldout states are fields written straight onto the component. On each pass the
 * component is asked to show its parts preview and check its settings, and when the editor is
 * destroyed it is asked to remove that preview.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Editor pour le script <see cref="XdeAsbPlacing"/>
    /// </summary>
    [CustomEditor(typeof(XdeAsbPlacing))]
    public class XdeAsbPlacingInspector : XdeAsbStepInspector
    {
        /// <summary>
        /// The inspected component, cast from target in OnEnable; it stays null when the target is
        /// not an XdeAsbPlacing.
        /// </summary>
        private XdeAsbPlacing placing;
        
        private SerializedProperty unweldPartsProp;
        private SerializedProperty heldPartsProp;
        private SerializedProperty releaseHandProp;
        private SerializedProperty repeatableProp;
        private SerializedProperty stealUsedPartProp;
        
        private SerializedProperty nbPartToPlaceProp;
        
        /// <summary>
        /// Bound to the serialized field "interestPoints", which the inspector labels "Parts to
        /// place".
        /// </summary>
        private SerializedProperty intpointsProp;
        private SerializedProperty keypointsProp;
        private SerializedProperty keypointReachedProp;
        private SerializedProperty keypointReleasedProp;
        private SerializedProperty partGraspedProp;
        
        /// <summary>
        /// The dynamic keypoint settings; the source, direction and filter fields are drawn only
        /// while a dynamic keypoint source object is assigned.
        /// </summary>
        private SerializedProperty dynamicKeypointsProp;
        private SerializedProperty dynamicKeypointsInputSourceProp;
        private SerializedProperty dynamicKeypointsFilterProp;
        
        /// <summary>
        /// The dynamic interest point settings, drawn under the same condition as the keypoint
        /// ones.
        /// </summary>
        private SerializedProperty dynamicInterestPointsProp;
        private SerializedProperty dynamicInterestPointsInputSourceProp;
        private SerializedProperty dynamicInterestPointsInputSearchDirectionProp;
        private SerializedProperty dynamicInterestPointsFilterProp;

        /// <summary>
        /// Filtres pour la propriété <see cref="XdeAsbPlacing.dynamicKeypointsInputSearchDirection"/>
        /// </summary>
        public static bool FilterKeypointsInputSearchDirection(System.Enum value) 
        {
            // This is passed to EnumPopup as the check function for each listed value. The popup
            // greys out a value when this returns false.
            XdeAsbPlacing.DynamicInputSearchDirection enumValue = (XdeAsbPlacing.DynamicInputSearchDirection)value;
            if (enumValue == XdeAsbPlacing.DynamicInputSearchDirection.Forward ||
                enumValue == XdeAsbPlacing.DynamicInputSearchDirection.Backward ||
                enumValue == XdeAsbPlacing.DynamicInputSearchDirection.ForwardAndBackward)
            {
                // Forward, Backward and ForwardAndBackward are shown but cannot be picked for the
                // keypoint search direction.
                return false;
            }
            // Any other value, such as IfNotExist, stays selectable.
            return true;
        }

        /// <summary>
        /// Initialisation de l'instance actuelle
        /// </summary>
        private void OnEnable()
        {
            // Runs before the type check so the base step properties and its step field are cached
            // even when this editor returns early.
            FindProperties();
            
            // On a non-placing target, placing and every property below are left null.
            if (target is not XdeAsbPlacing)
            {
                return;
            }

            placing = target as XdeAsbPlacing;

            // Each string must match an XdeAsbPlacing serialized field name exactly, because
            // FindProperty returns null for a name it does not find.
            unweldPartsProp = serializedObject.FindProperty("unweldParts");
            heldPartsProp = serializedObject.FindProperty("heldParts");
            repeatableProp = serializedObject.FindProperty("repeatable");
            releaseHandProp = serializedObject.FindProperty("releaseHand");
            stealUsedPartProp = serializedObject.FindProperty("stealUsedPart");

            nbPartToPlaceProp = serializedObject.FindProperty("nbPartToPlace");
            
            intpointsProp = serializedObject.FindProperty("interestPoints");
            keypointsProp = serializedObject.FindProperty("keypoints");
            keypointReachedProp = serializedObject.FindProperty("keypointReached");
            keypointReleasedProp = serializedObject.FindProperty("keypointReleased");
            partGraspedProp = serializedObject.FindProperty("partGrasped");
            
            dynamicKeypointsProp = serializedObject.FindProperty("dynamicKeypoints");
            dynamicKeypointsInputSourceProp = serializedObject.FindProperty("dynamicKeypointsInputSource");
            dynamicKeypointsFilterProp = serializedObject.FindProperty("dynamicKeypointsFilter");

            dynamicInterestPointsProp = serializedObject.FindProperty("dynamicInterestPoints");
            dynamicInterestPointsInputSourceProp = serializedObject.FindProperty("dynamicInterestPointsInputSource");
            dynamicInterestPointsInputSearchDirectionProp = serializedObject.FindProperty("dynamicInterestPointsInputSearchDirection");
            dynamicInterestPointsFilterProp = serializedObject.FindProperty("dynamicInterestPointsFilter");
        }

        /// <summary>
        /// Méthode pour changer l'affichage du script dans l'Inspector
        /// </summary>
        public override void OnInspectorGUI()
        {
            //Start
            serializedObject.Update();

            // Dependencies are drawn first so they sit at the top, as in the plain step inspector.
            DisplayDependencies();

            //Parts to place property
            EditorGUILayout.PropertyField(intpointsProp, new GUIContent("Parts to place"), true);
            //Keypoints to reach property
            EditorGUILayout.PropertyField(keypointsProp, new GUIContent("Keypoints to reach"), true);

            // The foldout state is written directly onto the component, not through
            // serializedObject.
            placing.showOptions = EditorGUILayout.Foldout(placing.showOptions, "Options");
            if (placing.showOptions)
            {
                // Otherwise when text is written in the label, it is cut
                EditorGUIUtility.labelWidth = 200f;

                EditorGUILayout.PropertyField(unweldPartsProp, new GUIContent("Unweld parts at step activation", "Unweld the part at step activation. Combine this with \"Can place used parts\" to unweld parts that have already been used by another Placing."));
                EditorGUILayout.PropertyField(stealUsedPartProp, new GUIContent("Can place used parts", "Parts that have been used by another Placing can be placed by this Placing."));
                EditorGUILayout.PropertyField(repeatableProp, new GUIContent("Repeatable", "Parts can be placed, dismounted and replaced on the same keypoints."));


                EditorGUILayout.PropertyField(heldPartsProp, new GUIContent("Parts have to be held to be placed", "Requires XdeAsbOperatorGraspManipulator component."));
                EditorGUILayout.PropertyField(releaseHandProp, new GUIContent("Release parts from hands", "Release the manipulated part from the user hands when the part is placed. Requires XdeAsbOperatorGraspManipulator component."));





                // For each interest point, this looks for a direct child named "GuidingLineOrigin"
                // and creates it when absent. With points A, null, C, children end up under A and
                // C.
                if (GUILayout.Button("Add custom guiding line origins"))
                {
                    // Here target is the loop variable over interest points, not Editor.target.
                    foreach (var target in placing.interestPoints)
                    {
                        // The UnityEngine.Object bool conversion skips null and destroyed entries.
                        if (target)
                        {
                            Transform ghost = target.transform.Find("GuidingLineOrigin");
                            if (ghost == null)
                            {
                                GameObject copy = new("GuidingLineOrigin");
                                // The pose is set before parenting, and SetParent keeps the world
                                // pose by default. The new child therefore sits exactly on its
                                // point, with local position zero and local rotation identity.
                                copy.transform.SetPositionAndRotation(target.transform.position, target.transform.rotation);
                                copy.transform.SetParent(target.transform);
                                // Selection is overwritten on each iteration, so only the last
                                // point's child stays selected.
                                Selection.activeGameObject = copy;
                            }
                            else
                            {
                                // An existing child is reused and selected, so repeated clicks
                                // never create duplicates.
                                Selection.activeGameObject = ghost.gameObject;
                            }
                        }
                    }

                }

                // This mirrors the origin button for the keypoints, using children named
                // "GuidingLineDestination".
                if (GUILayout.Button("Add custom guiding line destinations"))
                {
                    foreach (var target in placing.keypoints)
                    {
                        if (target)
                        {
                            Transform ghost = target.transform.Find("GuidingLineDestination");
                            if (ghost == null)
                            {
                                GameObject copy = new("GuidingLineDestination");
                                copy.transform.SetPositionAndRotation(target.transform.position, target.transform.rotation);
                                copy.transform.SetParent(target.transform);
                                Selection.activeGameObject = copy;
                            }
                            else
                            {
                                Selection.activeGameObject = ghost.gameObject;
                            }
                        }
                    }
                }
            }
            
            // The foldout state is kept on the component, like showOptions.
            placing.showDynamicOptions = EditorGUILayout.Foldout(placing.showDynamicOptions, "Dynamic interest points and keypoint");
            if (placing.showDynamicOptions)
            {
                EditorGUILayout.PropertyField(nbPartToPlaceProp, new GUIContent("Number of part to place", "Set at 0 to request the maximum number of parts to be placed according the number of available keypoints. Set over 0 to limit the number of part to place."));

                EditorGUILayout.PropertyField(dynamicInterestPointsProp, new GUIContent("Dynamic Interest Points from"), true);
                // This reads the component, not the serialized property. A source assigned in this
                // pass reaches the component only at ApplyModifiedProperties, so the dependent
                // fields appear on the next repaint.
                if (placing.dynamicInterestPoints != null)
                {
                    EditorGUILayout.PropertyField(dynamicInterestPointsInputSourceProp, new GUIContent("Interest point input source"));
                    EditorGUILayout.PropertyField(dynamicInterestPointsInputSearchDirectionProp, new GUIContent("Interest point input search direction"));
                    // The filter name is hidden when the search direction is IfNotExist.
                    if (placing.dynamicInterestPointsInputSearchDirection != XdeAsbPlacing.DynamicInputSearchDirection.IfNotExist)
                        EditorGUILayout.PropertyField(dynamicInterestPointsFilterProp, new GUIContent("Interest points filter name "));
                }
                
                EditorGUILayout.PropertyField(dynamicKeypointsProp, new GUIContent("Dynamic Keypoints from"), true);
                if(placing.dynamicKeypoints != null)
                {
                    EditorGUILayout.PropertyField(dynamicKeypointsInputSourceProp, new GUIContent("Keypoint input source"));
                    // The keypoint direction is written to the component directly, not through the
                    // serialized object, so the change is recorded for undo by hand.
                    EditorGUI.BeginChangeCheck();
                    // The popup starts from the component's current value.
                    // FilterKeypointsInputSearchDirection leaves only values other than Forward,
                    // Backward and ForwardAndBackward selectable.
                    var keypointsSearchDirection = (XdeAsbPlacing.DynamicInputSearchDirection)EditorGUILayout.EnumPopup(new GUIContent("Keypoint input search direction"), placing.dynamicKeypointsInputSearchDirection, FilterKeypointsInputSearchDirection, false);
                    if (EditorGUI.EndChangeCheck())
                    {
                        // The record must come before the assignment so that undo captures the
                        // previous value.
                        Undo.RecordObject(placing, "Change keypoint input search direction");
                        placing.dynamicKeypointsInputSearchDirection = keypointsSearchDirection;
                    }
                    // The same rule as for interest points: with IfNotExist the filter name is not
                    // drawn.
                    if (placing.dynamicKeypointsInputSearchDirection != XdeAsbPlacing.DynamicInputSearchDirection.IfNotExist)
                        EditorGUILayout.PropertyField(dynamicKeypointsFilterProp, new GUIContent("Keypoint Filter name "));
                }
            }            

            // The base class toggles step.foldoutEvents. Step and placing are the same object, so
            // placing.foldoutEvents reads the new state just below.
            DisplayFoldoutEvents();

            if (placing.foldoutEvents)
            {
                //On keypoint reached property
                EditorGUILayout.PropertyField(keypointReachedProp, new GUIContent("On keypoint reached"), true);
                //On keypoint released property
                EditorGUILayout.PropertyField(keypointReleasedProp, new GUIContent("On keypoint released"), true);
                //On part grasped property
                EditorGUILayout.PropertyField(partGraspedProp, new GUIContent("On part grasped"), true);

                // DisplayEvents checks the foldout itself and adds the shared step events after
                // the placing-specific ones.
                DisplayEvents();
            }

            // Called on every inspector pass while this editor is shown; RemovePartsPreview in
            // OnDestroy is its counterpart.
            placing.DisplayPartsPreview();

            //Apply changes if any
            serializedObject.ApplyModifiedProperties();

            //Check correctness of the settings
            placing.CheckSettings();

        }

        /// <summary>
        /// Unity calls this when the editor is destroyed, for instance when the selection changes.
        /// It is virtual so derived inspectors can extend it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            placing.RemovePartsPreview();
        }
    }
}
