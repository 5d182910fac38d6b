using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Assembly.StepNodeGraph;

namespace InteractEditor.UI.Menu
{
    // The menu path that only the second copy of AssemblyMenu (Unbuilt/AssemblyMenu.cs, left out of the build) adds to the
    // copy that is built (AssemblyMenu.cs), as written in that file.
    public static partial class AssemblyMenu
    {
        [MenuItem("INTERACT/Scenarize/Show Scenario Graph", false, 11)]
        static async void ShowScenarioGraph()
        {
            if(!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation()) { return; }
            if (!UnityEngine.Object.FindFirstObjectByType<XdeAsbManager>())
            {
                Debug.LogWarning("No XdeAsbManager found! Please make a scenario first.");
                return;
            }
            // Opens the node editor with a new, unsaved graph each time.
            XdeAsbNodeEditorWindow.Open((XdeAsbNodeGraph)ScriptableObject.CreateInstance(typeof(XdeAsbNodeGraph)));
        }
    }
}
