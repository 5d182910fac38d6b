using UnityEditor;
using UnityEngine;
using RalmeTor.Hand;
using RalmeTor;
using UnityEngine.Events;
using RalmeTor.Assembly;
using System;
using System.Reflection;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Editor pour le script <see cref="XdeAsbOperatorNoPhysic"/>
    /// </summary>
    [CustomEditor(typeof(XdeAsbOperatorNoPhysic))]
    public class XdeAsbOperatorNoPhysicInspector : Editor
    {
        /// <summary>
        /// Serialized handles, looked up by field name in OnEnable; renaming a field on the
        /// component makes the lookup return null.
        /// </summary>
        SerializedProperty useFingersProp;

        SerializedProperty rightHandProp;
        SerializedProperty leftHandProp;

        SerializedProperty humanRightHandProp;
        SerializedProperty humanLeftHandProp;

        SerializedProperty monitorIndexProp;
        SerializedProperty monitorMiddleProp;
        SerializedProperty monitorPalmProp;
        SerializedProperty monitorPinkyProp;
        SerializedProperty monitorRingProp;
        SerializedProperty monitorThumbProp;

        XdeAsbOperatorNoPhysic operatorNoPhysic;

        /// <summary>
        /// Initialise les propriétés
        /// </summary>
        private void OnEnable()
        {
            //Properties
            useFingersProp = serializedObject.FindProperty("useFingers");

            rightHandProp = serializedObject.FindProperty("rightHand");
            leftHandProp = serializedObject.FindProperty("leftHand");

            humanRightHandProp = serializedObject.FindProperty("humanRightHand");
            humanLeftHandProp = serializedObject.FindProperty("humanLeftHand");

            monitorIndexProp = serializedObject.FindProperty("monitorIndex");
            monitorMiddleProp = serializedObject.FindProperty("monitorMiddle");
            monitorPalmProp = serializedObject.FindProperty("monitorPalm");
            monitorPinkyProp = serializedObject.FindProperty("monitorPinky");
            monitorRingProp = serializedObject.FindProperty("monitorRing");
            monitorThumbProp = serializedObject.FindProperty("monitorThumb");

            //Target
            operatorNoPhysic = (XdeAsbOperatorNoPhysic)target;

            // The hand search runs only once per component, so hands the user later clears on
            // purpose are not refilled each time the inspector opens.
            if (operatorNoPhysic.firstEnable)
            {
                // The return code is ignored; the flag is cleared even when no hand or only one
                // hand was assigned.
                FindHands();
                operatorNoPhysic.firstEnable = false;
            }

        }

        /// <summary>
        /// Permet de changer l'affichage de l'inspecteur
        /// </summary>
        public override void OnInspectorGUI()
        {
            //Start
            serializedObject.Update();

            //Use fingers property
            EditorGUILayout.PropertyField(useFingersProp, new GUIContent("Use fingers"), true);

            //Hands properties
            if (operatorNoPhysic.useFingers)
            {
                // Only one hand pair is drawn at a time, depending on useFingers; the hidden pair
                // keeps its serialized value.
                EditorGUILayout.PropertyField(rightHandProp, new GUIContent("Right hand"), true);
                EditorGUILayout.PropertyField(leftHandProp, new GUIContent("Left hand"), true);
            }
            else
            {
                EditorGUILayout.PropertyField(humanRightHandProp, new GUIContent("Right hand"), true);
                EditorGUILayout.PropertyField(humanLeftHandProp, new GUIContent("Left hand"), true);
            }

            //Monitored fingers properties
            if (operatorNoPhysic.useFingers)
            {
                // The foldout state is written straight to the component, not through the
                // serialized object, so it is not recorded for undo.
                operatorNoPhysic.showAdvanceSettings = EditorGUILayout.Foldout(operatorNoPhysic.showAdvanceSettings, "Advanced Settings");
                if (operatorNoPhysic.showAdvanceSettings)
                {
                    EditorGUILayout.LabelField("Monitored fingers:");
                    EditorGUI.indentLevel++;

                    //Display in two columns
                    int width1 = 60;
                    int width2 = 30;

                    //First line
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Ring", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorRingProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.LabelField("Index", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorIndexProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.LabelField("Middle", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorMiddleProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.EndHorizontal();

                    //Second line
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Pinky", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorPinkyProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.LabelField("Thumb", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorThumbProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.LabelField("Palm", GUILayout.MaxWidth(width1));
                    EditorGUILayout.PropertyField(monitorPalmProp, GUIContent.none, GUILayout.MaxWidth(width2));
                    EditorGUILayout.EndHorizontal();

                    EditorGUI.indentLevel--;
                }
            }

            //Apply changes if any
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Cherche les deux mains associées
        /// </summary>
        /// <returns> -1 si les deux mains sont trouvées, 1 si plus de deux mains sont présentes, sinon 0</returns>
        private int FindHands()
        {            
            // The scene is searched only when at least one hand is missing; hands already set are
            // kept unless a found hand's name matches that side.
            if (operatorNoPhysic.rightHand == null || operatorNoPhysic.leftHand == null)
            {
                //Search for all hands in scene
                XdeHandParameters[] handsInScene = FindObjectsByType<XdeHandParameters>(FindObjectsSortMode.InstanceID);

                //If only two hands are found, we assume it is the two hands associated with the XDE Operator
                if (handsInScene.Length <= 2)
                {
                    //We extract right and left hands
                    for (int i = 0; i < handsInScene.Length; i++)
                    {
                        // ToLower uses the current culture.
                        if (handsInScene[i].name.ToLower().Contains("right"))
                        {
                            operatorNoPhysic.rightHand = handsInScene[i];
                        }
                        else if (handsInScene[i].name.ToLower().Contains("left"))
                        {
                            operatorNoPhysic.leftHand = handsInScene[i];
                        }
                    }
                }
                //If more than two hands are found, we can not assume which hands is associated with the XDE Operator
                else if (handsInScene.Length > 2)
                {
                    // More than two hands makes the pairing ambiguous, so nothing is assigned.
                    return (1);
                }
            }

            // This is also reached when both hands were already set, giving -1 without a search.
            if (operatorNoPhysic.rightHand != null && operatorNoPhysic.leftHand != null)
            {
                //Both hands are found
                return (-1);
            }

            //No hand was found or only one of the two.
            return (0);
        }
    }
}
