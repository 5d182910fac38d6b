/*
 * Groups editor checks that each return a bool. On failure, each shows an explanatory dialog
 * unless Unity runs in batch mode, so callers can gate their actions on the result. It also
 * forwards Unity version checks to InteractPostInstall, reorders components and adds two Help menu
 * items.
 */
using Interact;
using Interact.LicenseManager;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
    public static class InteractEditorUtility
    {
        public static async Task<bool> ValidateLicense()
        {
            // The popup is shown only when the awaited license check is false, and that same
            // result is returned.
            var valid = await InteractUtility.HasValidLicenseAsync();

            if (!valid)
            {
                OpenInvalidLicensePopup();
            }

            return valid;
        }

        public static bool ValidateSimulation()
        {
            var isInteractScene = InteractUtility.IsSimulation();

            if (!isInteractScene)
                DisplayInvalidSimulation();

            return isInteractScene;
        }

        public static bool ValidateScenario()
        {
            var valid = InteractUtility.IsScenarioValid();

            if (!valid)
                OpenInvalidScenarioPopup();

            return valid;
        }

        public static bool ValidateHasSelection()
        {
            // Uses Selection.gameObjects, so a selection with no GameObject in it fails.
            bool valid = Selection.gameObjects.Length != 0;

            if (!valid)
            {
                DisplayInvalidSelection();
            }

            return valid;
        }

        static void DisplayInvalidSimulation()
        {
            // No dialog appears in batch mode, so only the returned bool reports the failure
            // there.
            if (!Application.isBatchMode)
            {
                string title = "No INTERACT simulation";
                string message = "Your scene is currently not configured as an INTERACT simulation.\nPlease create a new simulation.";

                EditorUtility.DisplayDialog(title, message, "Ok");
            }
        }

        static void OpenInvalidScenarioPopup()
        {
            if (!Application.isBatchMode)
            {
                string title = "No Scenario created";
                string message = "No valid scenario created.\nCreate one via Interact menu/Scenarize.";

                EditorUtility.DisplayDialog(title, message, "Ok");
            }
        }

        static void DisplayInvalidSelection()
        {
            if (!Application.isBatchMode)
            {
                string title = "No active selection";
                string message = "You currently have no selection.\nPlease select an object in Hierarchy window.";

                EditorUtility.DisplayDialog(title, message, "Ok");
            }
        }

        static void OpenInvalidLicensePopup()
        {
            if (!Application.isBatchMode)
            {
                EditorUtility.DisplayDialog("No license found", "You have no valid INTERACT license. Please go to INTERACT > License Manager to activate one.", "Ok");
            }
        }

        public static void CheckUnityVersionIsSupported(bool p_checkPreferedVersion = false)
        {
            InteractPostInstall.CheckUnityVersionIsSupported(p_checkPreferedVersion);
        }

        public static bool UnityVersionIsSupported(string p_version, string p_lowestSupported, string p_highestSupported)
        {
            return InteractPostInstall.UnityVersionIsSupported(p_version, p_lowestSupported, p_highestSupported);
        }

        public static void MoveComponentToTop(Component p_component)
        {
            // Moves the component up one slot per call, stopping at index 1, just below the
            // Transform at index 0. A component at index 4 takes three moves, and a component not
            // found gives -1 and no move.
            var index = System.Array.IndexOf(p_component.GetComponents<Component>(), p_component);
            for (int i = index; i > 1; i--)
            {
                UnityEditorInternal.ComponentUtility.MoveComponentUp(p_component);
            }
        }

        [MenuItem("Help/INTERACT/Open logs folder")]
        public static void OpenLogFolder()
        {
            // Opens the folder holding the editor logs under local application data, using Windows
            // Explorer.
            System.Diagnostics.Process.Start("explorer.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Unity\\Editor");
        }

        /// <summary>
        /// Priority 0 places this item at the top of its menu group.
        /// </summary>
        [MenuItem("Help/INTERACT/Show XDE version", false, 0)]
        static void CreateRoot()
        {
            XdeEditor.Core.XdeAbout.CreateRoot();
        }
    }
}
