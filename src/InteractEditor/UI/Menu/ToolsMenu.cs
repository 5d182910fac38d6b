/*
 * Registers the Tools entries of the INTERACT main menu and the GameObject context menu. They open
 * the swept-volume recorder pointed at a selected body, create a distance monitor object, and run
 * a scene conformity check whose findings go to the console through InteractMenu.LogIssue.
 * Priorities are offsets from the Tools base.
 */
using System.Linq;
using Interact;
using InteractEditor.Simulation;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEngine;
using XdeEditor.Core;
using RalmeTor.Core;

namespace InteractEditor.UI.Menu
{
    /// <summary>
    /// Tools menu options.
    /// </summary>
    public static class ToolsMenu
    {
        /// <summary>
        /// Sorting order menu offset.
        /// </summary>
        private const int OFFSET = (int)InteractMenu.Items.Tools;

        /// <summary>
        /// Base path of the main menu options.
        /// </summary>
        private const string MAIN_MENU = "INTERACT/Tools/";
        
        /// <summary>
        /// Base path of the context menu options.
        /// </summary>
        private const string CONTEXT_MENU = "GameObject/INTERACT/Tools/";

        /// <summary>
        /// Handles the Add Swept Volume call.
        /// </summary>
        [MenuItem("GameObject/INTERACT/Tools/Record Swept Volume...", false, OFFSET + 1)]
        [MenuItem(MAIN_MENU + "Record Swept Volume...", false, OFFSET + 1)]
        public static void AddSweptVolumeRecorder()
        {
            // The recorder window opens whatever is selected; its target is filled in below only
            // when exactly one object is selected.
            SweptVolumeRecorderWindow l_window = SweptVolumeRecorderWindow.OpenWindow();

            if (Selection.objects != null && Selection.objects.Length == 1)
            {
                XdeBody l_xdeBody = Selection.gameObjects[0].GetComponent<XdeBody>();
                // The type pattern fails for null, so an object with no XdeBody, or with another
                // body type, leaves the recorder untouched.
                if (l_xdeBody is XdeRigidBody or XdeCircularBeam)
                {
                    // The target is set on the first XdeSweptVolume found among loaded objects,
                    // then the window refreshes to show it.
                    Object.FindFirstObjectByType<XdeSweptVolume>().target = l_xdeBody;
                    l_window.SyncUIWithBehaviour();
                }
            }
        }

        /// <summary>
        /// Handles the Add Distance Monitor call.
        /// </summary>
        [MenuItem("GameObject/INTERACT/Tools/Distance Monitoring", false, OFFSET + 2)]
        [MenuItem(MAIN_MENU + "Distance Monitoring", false, OFFSET + 2)]
        public static void AddDistanceMonitor()
        {
            GameObject l_go = new GameObject("DistanceMonitor");
            // Registering the creation lets undo delete the whole monitor object.
            Undo.RegisterCreatedObjectUndo(l_go, "Add distance monitor");
            DistanceRenderer l_distance = l_go.AddComponent<DistanceRenderer>();
            
            // Make sure it's always at the more upper part of the hierarchy.
            UnityEditorInternal.ComponentUtility.MoveComponentUp(l_distance);
            UnityEditorInternal.ComponentUtility.MoveComponentUp(l_distance);
            // Small hack to have it displayed on the viewport.
            l_go.GetComponent<LineRenderer>().SetPosition(1, Vector3.zero);
            // TextMesh.
            l_go.AddComponent<TextMesh>();

            Selection.activeGameObject = l_go;

            // Labels the current undo group, so the creation appears as "Add distance monitor" in
            // the undo history.
            Undo.SetCurrentGroupName("Add distance monitor");
        }

        /// <summary>
        /// Handles the Check XDE conformity call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Check Scene Conformity", false, OFFSET + 3)]
        public static async void CheckXdeConformity()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            CheckScene l_checkScene = new CheckScene();

            System.Collections.Generic.List<CheckScene.Option> l_options = new System.Collections.Generic.List<CheckScene.Option>();
            // ResearchModules fills the option list through ref, and Check then replaces both
            // empty lists with its own results through out.
            l_checkScene.ResearchModules(ref l_options);
            
            System.Collections.Generic.List<Issue> l_issues = new System.Collections.Generic.List<Issue>();
            System.Collections.Generic.List<Component> l_xdeSingleton = new System.Collections.Generic.List<Component>();
            l_checkScene.Check(l_options, true, out l_issues, out l_xdeSingleton);
          
            foreach (Issue issue in l_issues)
            {
                // Each issue is logged at its own level, prefixed with that level (for example
                // [WARNING] followed by the message), with its object as context.
                InteractMenu.LogIssue(issue.level, string.Format("[{0}] {1}", issue.level, issue.message), issue.obj);
                // A proposed solution goes on a second line; a null object gives an empty name
                // there.
                if (!string.IsNullOrEmpty(issue.solutionProposed))
                    InteractMenu.LogIssue(issue.level, $"\tTo solve the issue above on {issue.obj?.name}: {issue.solutionProposed}", null);
            }

            // For the summary, the level is the smallest Issue.LEVEL value present, found by
            // sorting; the list is non-empty in that branch, so First succeeds. ERROR and BUG are
            // counted together: with one ERROR, one BUG and two WARNING issues, the line reads "4
            // issues found. [2 errors, 2 warnings, 0 infos]".
            if (l_issues.Count == 0)
            {
                Debug.Log($"Check scene conformity: No issue found.");
            }
            else
                InteractMenu.LogIssue(l_issues.OrderBy(p_issue => p_issue.level).First().level,
                                      $"Check scene conformity: {l_issues.Count} issues found. " +
                                      $"[{l_issues.Count(p_issue => p_issue.level == Issue.LEVEL.ERROR || p_issue.level == Issue.LEVEL.BUG)} errors, " +
                                      $"{l_issues.Count(p_issue => p_issue.level == Issue.LEVEL.WARNING)} warnings, " +
                                      $"{l_issues.Count(p_issue => p_issue.level == Issue.LEVEL.INFO)} infos]",
                                      null);
        }
    }
}
