/*
 * Draws the XdeAsbScenario inspector on top of the step inspector base. When steps come from the
 * hierarchy, or during play mode, the steps are shown as a colour-coded read-only list that
 * reports each step's state. Otherwise the steps field stays editable. A Visual Guide foldout
 * offers one button for each guide component the object lacks, and each button adds that component
 * with undo. The loop field and the shared events section follow.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using System;
using RalmeTor.Assembly;
using RalmeTor;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Editeur pour le script <see cref="XdeAsbScenario"/>.
    /// </summary>
    [CustomEditor(typeof(XdeAsbScenario))]
    public class XdeAsbScenarioInspector : XdeAsbStepInspector
    {
        private XdeAsbScenario scenario;
        /// <summary>
        /// The width in pixels of the blank space placed before each step label in ShowScenario.
        /// </summary>
        protected const int indentMargin = 15;

        private SerializedProperty stepsProp;
        private SerializedProperty loopProp;
        private SerializedProperty setFromHierarchyProp;

        
        /// <summary>
        /// Initialisation
        /// </summary>
        private void OnEnable()
        {
            // This caches the base step properties that DisplayFoldoutEvents and DisplayEvents
            // need later.
            FindProperties();

            scenario = (XdeAsbScenario)target;
            stepsProp = serializedObject.FindProperty("steps");
            loopProp = serializedObject.FindProperty("loop");
            setFromHierarchyProp = serializedObject.FindProperty("setStepsFromHierarchy");
        }

        /// <summary>
        /// Permet de changer l'affichage de l'inspecteur
        /// </summary>
        public override void OnInspectorGUI()
        {
            //Start
            serializedObject.Update();

            bool editorIsNotPlaying = !Application.isPlaying;
            // The read-only list is used whenever setStepsFromHierarchy is on or play mode runs.
            // Only in edit mode with the flag off are the steps list and the flag edited directly.
            if (scenario.setStepsFromHierarchy || !editorIsNotPlaying)
            {
                ShowScenario();
            }
            else
            {

                EditorGUILayout.PropertyField(stepsProp, new GUIContent("Steps"), true);
                EditorGUILayout.PropertyField(setFromHierarchyProp);

            }

            scenario.showVisualGuideButtons = EditorGUILayout.Foldout(scenario.showVisualGuideButtons, "Visual Guide Options");

            if (scenario.showVisualGuideButtons)
            {
                // Each button appears only while its component is missing. Undo.AddComponent
                // registers the addition so it can be undone, and the button disappears on the
                // next repaint.
                if (scenario.GetComponent<XdeAsbOutline>() == null)
                    if (GUILayout.Button("Show objects to grasp"))
                    {
                        Undo.AddComponent<XdeAsbOutline>(scenario.gameObject);
                    }

                if (scenario.GetComponent<XdeAsbTarget>() == null)
                    if (GUILayout.Button("Show target destinations"))
                    {
                        Undo.AddComponent<XdeAsbTarget>(scenario.gameObject);
                    }

                if (scenario.GetComponent<XdeAsbGuidingLine>() == null)
                    if (GUILayout.Button("Show guiding lines"))
                    {
                        Undo.AddComponent<XdeAsbGuidingLine>(scenario.gameObject);
                    }

                if (scenario.GetComponent<XdeAsbTaskList>() == null)
                    if (GUILayout.Button("Show task list"))
                    {
                        Undo.AddComponent<XdeAsbTaskList>(scenario.gameObject);
                    }

                if (scenario.GetComponent<XdeAsbChronograph>() == null)
                    if (GUILayout.Button("Show chronograph"))
                    {
                        Undo.AddComponent<XdeAsbChronograph>(scenario.gameObject);
                    }
            }

            GUILayout.BeginHorizontal();
            {
                EditorGUILayout.PropertyField(loopProp);
            }
            GUILayout.EndHorizontal();

            DisplayFoldoutEvents();
            // DisplayEvents draws nothing unless the events foldout toggled just above is open.
            DisplayEvents();

            //Apply changes if any
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Récupère le nom de classe depuis un objet
        /// </summary>
        string GetClassName(UnityEngine.Object obj)
        {
            // This keeps the text after the last dot of the full type name. For example,
            // "RalmeTor.Assembly.XdeAsbPlacing" gives "XdeAsbPlacing".
            char[] charSeparators = new char[] { '.' };
            string className = obj.GetType().ToString();
            Int32 indexFirstCharFromEnd = className.LastIndexOfAny(charSeparators);
            // With no dot the index is -1, and with a leading dot it is 0. In both cases the name
            // is returned unchanged.
            if (indexFirstCharFromEnd > 0)
            {
                className = className.Remove(0, indexFirstCharFromEnd + 1);
            }
            return className;
        }
        
        /// <summary>
        /// Méthode pour changer l'affichage du script dans l'Inspector
        /// </summary>
        private void ShowScenario()
        {
            GUILayout.BeginHorizontal();
            scenario.showScenario = EditorGUILayout.Foldout(scenario.showScenario, "Steps");
            EditorGUILayout.PropertyField(setFromHierarchyProp);
            GUILayout.EndHorizontal();

            if (scenario.showScenario)
            {
                bool editorIsNotPlaying = !Application.isPlaying;
                if (!Application.isPlaying)
                {
                    // In edit mode the list is rebuilt from the hierarchy on every repaint while
                    // the foldout is open. In play mode the runtime list is shown as it is.
                    scenario.ReadStepsFromHierarchy();
                }

                for (int i = 0; i < scenario.steps.Count; i++)
                {
                    XdeAsbStep step = scenario.steps[i];

                    if (editorIsNotPlaying)
                    {
                        // In edit mode white marks an active and enabled step, and black marks any
                        // other.
                        if (step.isActiveAndEnabled)
                        {
                            GUI.contentColor = Color.white;
                        }
                        else
                        {
                            GUI.contentColor = Color.black;
                        }
                    }
                    else
                    {
                        //si il est actif mais pas complété
                        if (step.IsActive && !step.IsCompleted)
                        {
                            GUI.contentColor = Color.blue;
                        }
                        //si il est actif et complété
                        else if (step.IsActive && step.IsCompleted)
                        {
                            GUI.contentColor = Color.green * 0.95f;
                        }
                        //si il n'est pas actif et pas complété
                        else if (!step.IsActive && !step.IsCompleted)
                        {
                            GUI.contentColor = Color.red * 0.75f;
                        }
                        //si il n'est pas actif et complété
                        else
                        {
                            GUI.contentColor = Color.green * 0.65f;
                        }
                    }

                    GUILayout.BeginHorizontal();
                    GUILayout.Space(XdeAsbScenarioInspector.indentMargin);
                    // The label pairs the object name with its short type name, for example "Step1
                    // (XdeAsbPlacing)".
                    GUILayout.Label(scenario.steps[i].name + " (" + GetClassName(scenario.steps[i]) + ")");
                    GUILayout.EndHorizontal();
                }
            }
            // The content colour is reset so that controls drawn after the list are not tinted.
            GUI.contentColor = Color.white;
        }
    }
}
