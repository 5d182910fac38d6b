/*
 * Editor window, opened from the XDE/Check Scene menu, that runs CheckScene over the selected
 * check options and lists the resulting issues by level. OnGUI only sets the checkScene or
 * fixIssue flags from its buttons; Update then runs the check outside the GUI pass, sorts the
 * issues into four lists through SortIssues and applies the serialized changes. Options and
 * results are public fields reached through a SerializedObject on the window itself, so
 * OptionDrawer and XdeCheckSceneIssueDrawer draw them. The window also edits the static settings
 * CheckDeprecatedScene uses when a scene opens.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core;
namespace XdeEditor.Core
    {
    /// <summary>
    /// the window to check the scene
    /// It is also executed when opening the scene (see CheckDeprecatedScene.cs) 
    /// </summary>
    public class XdeCheckSceneWindow : EditorWindow
    {

        /// <summary>
        /// Not serialized: it is null at each open or reload, so OnEnable makes it and searches the
        /// modules.
        /// </summary>
        CheckScene checker;

        /// <summary>
        /// Refilled by ResearchModules in OnEnable and by the refresh button.
        /// </summary>
        [SerializeField]
        public List<CheckScene.Option> checkedItems = new List<CheckScene.Option>();

        public bool callCheckSceneOnSceneOpened = false;

        /// <summary>
        /// the parsed results
        /// changed during update
        /// </summary>
        public List<Issue> deprecation = new List<Issue>();
        /// <summary>
        /// Filled only by SortIssues; each list holds issues of one level.
        /// </summary>
        public List<Issue> errors = new List<Issue>();
        public List<Issue> warnings = new List<Issue>();
        public List<Issue> infos = new List<Issue>();

        /// <summary>
        /// properties 
        /// </summary>
        private Vector2 scrollPos;

        /// <summary>
        /// Set by a button in OnGUI and cleared in Update once the check has run.
        /// </summary>
        private bool checkScene = false;

        /// <summary>
        /// Set by the correction button in OnGUI and cleared in Update after the correction pass.
        /// </summary>
        private bool fixIssue = false;

        SerializedObject serializedObject;

        SerializedProperty optionsProperty;

        SerializedProperty deprecationProperty;

        SerializedProperty errorsProperty;

        SerializedProperty warningsProperty;

        SerializedProperty infosProperty;

 
        /// <summary>
        /// initialisation
        /// </summary>
        [MenuItem("XDE/Check Scene", false, 100)]
        private static void Init()
        {
            // false asks for a normal dockable window rather than a utility one.
            XdeCheckSceneWindow window = (XdeCheckSceneWindow)EditorWindow.GetWindow(typeof(XdeCheckSceneWindow),false, "Xde Check Scene");
            window.Show();
        }





        private void OnEnable()
        {
            if (checker == null)
            {
                checker = new CheckScene();
                checker.ResearchModules(ref checkedItems);
            }

            // The properties below are looked up once by field name, so renaming a field also
            // means changing these strings.
            serializedObject = new SerializedObject(this);

            optionsProperty = serializedObject.FindProperty("checkedItems");

            deprecationProperty = serializedObject.FindProperty("deprecation");
            errorsProperty = serializedObject.FindProperty("errors");
            warningsProperty = serializedObject.FindProperty("warnings");
            infosProperty = serializedObject.FindProperty("infos");
        }

        private void OnDisable()
        {
            // Releases the SerializedObject made in OnEnable.
            if (serializedObject!=null)
                serializedObject.Dispose();
        }

        private void OnGUI()
        {
            // Pulls in the list changes made by Update since the last repaint before drawing them.
            serializedObject.Update();
            EditorGUILayout.Space();
            
            // The toggle writes through the property setter, which subscribes or unsubscribes the
            // check run at scene opening.
            CheckDeprecatedScene.CheckSceneAtOpening = EditorGUILayout.Toggle("Check scene at open", CheckDeprecatedScene.CheckSceneAtOpening);

            CheckDeprecatedScene.logLevel = (Issue.LEVEL)EditorGUILayout.EnumPopup(CheckDeprecatedScene.logLevel);

            EditorGUILayout.PropertyField(optionsProperty, true);
            EditorGUILayout.Space();

            if (GUILayout.Button("Refresh checked items list"))
            {
                // Passed by ref, so ResearchModules works on the same list the options field
                // shows.
                checker.ResearchModules(ref checkedItems);
            }

            EditorGUILayout.Space();

            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Check scene"))
            {
                checkScene = true;
            }
            // The correction button appears only if some issue has a non-null solutionProposed;
            // each loop stops at the first hit.
            bool fixoption = false;
            for (int i = 0; !fixoption && i < deprecation.Count; i++)
                fixoption = deprecation[i].solutionProposed!=null;
            for (int i = 0; !fixoption && i < errors.Count; i++)
                fixoption = errors[i].solutionProposed != null;
            for (int i = 0; !fixoption && i < warnings.Count; i++)
                fixoption = warnings[i].solutionProposed != null;
                for (int i = 0; !fixoption && i < infos.Count; i++)
                    fixoption = infos[i].solutionProposed != null;
                if (fixoption && GUILayout.Button("Correct solvable issues"))
            { 
                fixIssue = true;
            }
            EditorGUILayout.EndHorizontal();


            // Counts come from the serialized properties, so they match the lists as of the last
            // serializedObject.Update.
            EditorGUILayout.LabelField(string.Format("Found {0} deprecations, {1} errors, {2} warnings, {3} infos", deprecationProperty.arraySize, errorsProperty.arraySize, warningsProperty.arraySize, infosProperty.arraySize));
            scrollPos = EditorGUILayout.BeginScrollView(scrollPos);
            EditorGUILayout.PropertyField(deprecationProperty, true);
            EditorGUILayout.PropertyField(errorsProperty, true);
            EditorGUILayout.PropertyField(warningsProperty, true);
            EditorGUILayout.PropertyField(infosProperty, true);
            EditorGUILayout.EndScrollView();




        }

        /// <summary>
        /// Each run replaces the previous results; INFO and any other level go to infos.
        /// </summary>
        private void SortIssues(List<Issue> issues)
        {

            deprecation.Clear();
            errors.Clear();
            warnings.Clear();
            infos.Clear();
            foreach (var issue in issues)
            {
                switch(issue.level)
                {
                    case Issue.LEVEL.DEPRECATION:
                        deprecation.Add(issue);
                        break;
                    case Issue.LEVEL.ERROR:
                        errors.Add(issue);
                        break;
                    case Issue.LEVEL.WARNING:
                        warnings.Add(issue);
                        break;
                    default:
                        infos.Add(issue);
                        break;
                }
            }
            return;
        }

        private void Update()
        {
            // The check runs here rather than in OnGUI; an exception is logged and the flag is
            // still cleared, so a failing check does not repeat on every update.
            if (checkScene)
            {
                try
                {
                    checker.Check(checkedItems, true, out var issues, out List<Component> objs);

                    SortIssues(issues);

                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
                checkScene = false;
            }

            if (fixIssue)
            {
                // Unlike the plain check, this pass passes false and uses the returned components.
                checker.Check(checkedItems, false, out var issues, out List<Component> objs);

                SortIssues(issues);

                foreach (var obj in objs)
                {                    
                    // Each returned component has its prefab instance changes recorded and is
                    // marked dirty, so the corrections are kept.
                    PrefabUtility.RecordPrefabInstancePropertyModifications(obj);
                    
                    EditorUtility.SetDirty(obj);
               }

                fixIssue = false;

                serializedObject.ApplyModifiedProperties();

 
            }


            // Writes back the edits made through the properties in OnGUI, which never applies them
            // itself.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
