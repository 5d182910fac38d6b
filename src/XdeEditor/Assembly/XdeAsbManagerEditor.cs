/*
 * Custom inspector for XdeAsbManager. It adds child scenarios and lists them, opens a fresh step
 * node graph window, offers operator components and runs a legacy conversion of repeatable
 * placings. The added scenario and operator components go through Undo, so they can be undone from
 * the editor. Everything runs inside OnInspectorGUI on each repaint, and each button's handler
 * acts in the same pass in which it is clicked.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Assembly.StepNodeGraph;
using RalmeTor.Core;
using static UnityEditor.Selection;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbManager))]
    public class XdeAsbManagerEditor : Editor
    {
        private XdeAsbManager manager;
        protected const int indentMargin = 15;
        SerializedProperty completedEventProp;
        /// <summary>
        /// Kept only in this editor instance, so the foldout starts closed for each new inspector.
        /// </summary>
        bool foldoutLegacySupport;

        void OnEnable()
        {
            manager = target as XdeAsbManager;
            completedEventProp = serializedObject.FindProperty("completedEvent");
        }

        public override void OnInspectorGUI()
        {
            if (GUILayout.Button("Add New Scenario", new GUILayoutOption[0]))
            {
                GameObject newScenarioGameObject = new GameObject("New Scenario");
                newScenarioGameObject.transform.SetParent(manager.transform);

                Undo.AddComponent<XdeAsbScenario>(newScenarioGameObject);
                // activeTransform comes from the static import of Selection, so the new scenario
                // becomes the selection and the inspector switches to it.
                activeTransform = newScenarioGameObject.transform;
            }
            ShowScenarios();

            ShowNodeGraphEditor();

            // Check whether this this already contains operator hands, or something else has,
            // and only allow operator hands if there is no other operator.
            XdeAsbOperatorHands tmpOperatorHands = manager.GetComponent<XdeAsbOperatorHands>();
            // Because of the scene-wide fallback, an operator on any other object also hides the
            // add buttons below.
            if (tmpOperatorHands == null)
                tmpOperatorHands = UnityEngine.Object.FindFirstObjectByType<XdeAsbOperatorHands>();

            XdeAsbOperatorGraspManipulator tmpOperatorGraspManip = manager.GetComponent<XdeAsbOperatorGraspManipulator>();
            if (tmpOperatorGraspManip == null)
                tmpOperatorGraspManip = UnityEngine.Object.FindFirstObjectByType<XdeAsbOperatorGraspManipulator>();

            // Both buttons show only while neither component exists, so once one is added, neither
            // appears on the next repaint.
            if (tmpOperatorHands == null && tmpOperatorGraspManip == null)
            {
                if (GUILayout.Button("Add Operator Hands", new GUILayoutOption[0]))
                {
                    Undo.AddComponent<XdeAsbOperatorHands>(manager.gameObject);
                }
                if (GUILayout.Button("Add Operator Grasp Manipulator", new GUILayoutOption[0]))
                {
                    Undo.AddComponent<XdeAsbOperatorGraspManipulator>(manager.gameObject);
                }
            }

            foldoutLegacySupport = EditorGUILayout.Foldout(foldoutLegacySupport, "Legacy support");
            if (foldoutLegacySupport)
            {
                if (GUILayout.Button("Set as dismountable, the parts associated with repeatable placings", new GUILayoutOption[0]))
                {
                    ConvertReapetablePlacings();
                }
            }

            serializedObject.ApplyModifiedProperties();
        }

        private void ShowScenarios()
        {
            // The foldout flag lives on the manager, so every inspector showing that component
            // shares it.
            manager.showScenarios = EditorGUILayout.Foldout(manager.showScenarios, "Scenarios");
            if (manager.showScenarios)
            {
                if (!Application.isPlaying)
                {
                    // Outside play mode the list is rebuilt from the hierarchy on every repaint;
                    // in play mode the existing array is shown as it is.
                    manager.ReadScenariosFromHierarchy();
                }

                GUI.contentColor = Color.white;
                for (int i = 0; i < manager.scenarios.Length; i++)
                {
                    GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                    GUILayout.Space(indentMargin);
                    GUILayout.Label(manager.scenarios[i].name + " (" + this.GetClassName(manager.scenarios[i]) + ")", new GUILayoutOption[0]);
                    GUILayout.EndHorizontal();
                }
            }
        }

        private string GetClassName(UnityEngine.Object obj)
        {
            char[] delimiters = new char[] { '.' };

            // For example, RalmeTor.Assembly.XdeAsbScenario has its last dot at index 17, and
            // removing the first 18 characters leaves XdeAsbScenario.
            string text = obj.GetType().ToString();
            int lastDotIndex = text.LastIndexOfAny(delimiters);

            // lastDotIndex > 0 keeps the full name when there is no dot.
            if (lastDotIndex > 0)
            {
                text = text.Remove(0, lastDotIndex + 1);
            }

            return text;
        }

        private void ShowNodeGraphEditor()
        {
            if (GUILayout.Button("Show Step Node Graph Editor", new GUILayoutOption[0]))
            {
                // Fetch the graph for this asseblage, and delete it to clear its state.
                UnityEngine.SceneManagement.Scene scene = manager.gameObject.scene;

                // For example, Assets/Scenes/Line.unity maps to Assets/Scenes/Line.asset; that
                // asset is deleted only when its main type is XdeAsbNodeGraph.
                String assetPath = scene.path.Replace(".unity", ".asset");
                if (AssetDatabase.GetMainAssetTypeAtPath(assetPath) == typeof(XdeAsbNodeGraph))
                    AssetDatabase.DeleteAsset(assetPath);

                // The window receives a new in-memory graph instance, not an asset loaded from
                // disk.
                XdeAsbNodeEditorWindow.Open((XdeAsbNodeGraph)ScriptableObject.CreateInstance(typeof(XdeAsbNodeGraph)));
            }
        }

        private void ConvertReapetablePlacings()
        {
            // Set the 'dismountable' property of all associated placing parts as having repeatable
            // and whether it should be dismountable.
            XdeAsbPlacing[] placings = GameObject.FindObjectsByType<XdeAsbPlacing>(FindObjectsSortMode.None);
            // FindObjectsByType without an inactive option returns only active placings, in no
            // guaranteed order.
            foreach (XdeAsbPlacing placing in placings)
            {
                placing.UpdateParts();
                foreach (XdeAsbPart part in placing.Parts)
                {
                    // A part listed by several placings ends with the repeatable value of
                    // whichever placing is processed last.
                    part.Dismountable = placing.repeatable;
                }
            }
        }
    }
}
