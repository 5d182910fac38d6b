using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Editeur pour le script <see cref="XdeAsbStep"/>.
    /// </summary>
    [CustomEditor(typeof(XdeAsbStep))]
    public class XdeAsbStepInspector : Editor
    {
        /// <summary>
        /// Set only when the target is a step; the display helpers dereference it or its
        /// properties.
        /// </summary>
        protected XdeAsbStep step;

        private SerializedProperty dependenciesProp;

        private SerializedProperty hideInTaskListProp;

        private SerializedProperty activationEventProp;
        private SerializedProperty deactivationEventProp;
        private SerializedProperty completedEventProp;
        private SerializedProperty uncompletedEventProp;

        private void OnEnable()
        {
            FindProperties();
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        public void FindProperties()
        {
            // Derived inspectors call this first, so it must tolerate a target of another type and
            // leave the fields unset.
            if (target is not XdeAsbStep)
            {
                return;
            }

            step = target as XdeAsbStep;

            dependenciesProp = serializedObject.FindProperty("dependencies");
            hideInTaskListProp = serializedObject.FindProperty("hideInTaskList");

            activationEventProp = serializedObject.FindProperty("activationEvent");
            deactivationEventProp = serializedObject.FindProperty("deactivationEvent");
            completedEventProp = serializedObject.FindProperty("completedEvent");
            uncompletedEventProp = serializedObject.FindProperty("uncompletedEvent");
        }

        /// <summary>
        /// Permet de changer l'affichage dans l'inspecteur 
        /// </summary>
        public override void OnInspectorGUI()
        {
            //Start
            serializedObject.Update();

            DisplayDependencies();
            DisplayFoldoutEvents();
            DisplayEvents();

            //Apply changes if any
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Affiche l'onglet des caractéristiques
        /// </summary>
        protected void DisplayDependencies()
        {
            //Dependencies property
            EditorGUILayout.PropertyField(dependenciesProp, new GUIContent("Dependencies"), true);
        }

        /// <summary>
        /// Affiche l'onglet des événements
        /// </summary>
        protected void DisplayFoldoutEvents()
        {
            //Show foldout of events
            step.foldoutEvents = EditorGUILayout.Foldout(step.foldoutEvents, "Events");
        }

        /// <summary>
        /// Affiche les événements
        /// </summary>
        protected void DisplayEvents()
        {
            // Derived inspectors may wrap this call in their own check of the same flag.
            if (step.foldoutEvents)
            {
                //On activation event property
                EditorGUILayout.PropertyField(activationEventProp, new GUIContent("Step activated"), true);
                //On completion event property
                EditorGUILayout.PropertyField(completedEventProp, new GUIContent("Step completed"), true);

                //On deactivation event property
                EditorGUILayout.PropertyField(deactivationEventProp, new GUIContent("Step deactivated"), true);
                //On uncompletion event property
                EditorGUILayout.PropertyField(uncompletedEventProp, new GUIContent("Step uncompleted"), true);

                //Hide in task list event property
                EditorGUILayout.PropertyField(hideInTaskListProp, true);
            }
        }
    }
}
