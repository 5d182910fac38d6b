/*
 * Editor menu commands that build assembly scenarios in the open scene. They create a scenario
 * root with its manager and task-list components, grabbable parts, part targets paired with
 * placing steps, actuators coupled to a rigid body, and actuator targets paired with robot move
 * steps. They can also open a scenario graph window. Every menu command first awaits license
 * validation, and those that add targets or actuators need an XdeAsbScenario to exist already. New
 * objects are registered with Undo after their components are set up, so one undo removes each
 * object whole.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Assembly;
using RalmeTor.Assembly.StepNodeGraph;
using RalmeTor.Core;
using XdeNetwork;

namespace InteractEditor.UI.Menu
{
    public static class AssemblyMenu
    {
        /// <summary>
        /// Creates an empty object with a BoxCollider added through Undo, then registers the
        /// object's creation under the name "Component Test".
        /// </summary>
        public static void ComponentUndoTest()
        {
            var gameObject = new GameObject("[ComponentUndoTest]");
            Undo.AddComponent<BoxCollider>(gameObject);
            Undo.RegisterCreatedObjectUndo(gameObject,"Component Test");
        }

        /// <summary>
        /// Turns the chosen absolute path into one relative to the project folder by comparing URI
        /// strings. With the project at /proj, choosing /proj/Data/run.csv yields "Data/run.csv". A
        /// cancelled dialog's empty result is returned as is, and a path outside the project comes
        /// back as a full file URI.
        /// </summary>
        static string SaveFilePanelRelativeToProject(string p_title, string p_dir, string p_fileName, string p_extension)
        {
            string assetsFolder = new Uri(Application.dataPath.Replace("/Assets", "")).ToString();
            string path = EditorUtility.SaveFilePanel(p_title, p_dir, p_fileName, p_extension);
            if (string.IsNullOrEmpty(path))
                return path;

            return new Uri(path).ToString().Replace(assetsFolder + "/",  "");
        }

        [MenuItem("GameObject/INTERACT/Scenarize/Make Part Grabbable", false, 20)]
        [MenuItem("INTERACT/Scenarize/Make Part Grabbable", false, 11)]
        static async void CreateAsbPart()
        {
            if (!await InteractEditorUtility.ValidateLicense())
                return;

            if (Selection.transforms.Length == 0)
                EditorUtility.DisplayDialog("Make Part Grabbable", "You need to select a GameObject first.", "Ok");

            // Labels the current undo group "Make Part Grabbable" for the additions that follow.
            Undo.SetCurrentGroupName("Make Part Grabbable");

            foreach (Transform transform in Selection.transforms)
            {
                // Objects that already carry XdeAsbPart are skipped, so running the command twice
                // adds nothing more.
                if (transform.GetComponent<XdeAsbPart>() == null)
                {
                    Undo.AddComponent<XdeAsbPart>(transform.gameObject);
                    // A network transform is added only when the object has neither a rigid body
                    // nor a network transform. The object must then carry an XdeIdentity, whose
                    // client id is set to "player_1".
                    if (transform.GetComponent<XdeRigidBody>() == null && transform.GetComponent<XdeNetworkTransform>() == null)
                    {
                        Undo.AddComponent<XdeNetworkTransform>(transform.gameObject);
                        transform.GetComponent<XdeIdentity>().clientId = "player_1";

                    }
                }
            }
            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
        }

        [MenuItem("GameObject/INTERACT/Scenarize/Create Part Target", false, 20)]
        [MenuItem("INTERACT/Scenarize/Create Part Target", false, 11)]
        static async void CreateAskKeypointFromSelection(MenuCommand p_command)
        {
            if (!await InteractEditorUtility.ValidateLicense())
                return;

            // From the hierarchy context menu the clicked object arrives as context; from the main
            // INTERACT menu the context is null.
            var selected = (GameObject)p_command.context;
            XdeAsbScenario scenario = UnityEngine.Object.FindFirstObjectByType<XdeAsbScenario>();

            if (scenario == null)
            {
                EditorUtility.DisplayDialog("Scenario","Create a scenario before defining parts and targets.", "ok");
                return;
            }

            Undo.SetCurrentGroupName("Create Part Target");

            // A hierarchy click handles only the clicked object. Otherwise each selected object
            // gets its own target and step.
            if (selected)
            {
                CreateAsbKeypoint(selected, scenario);
            }
            else if (Selection.gameObjects.Length != 0)
            {
                foreach (GameObject selection in Selection.gameObjects)
                {
                    CreateAsbKeypoint(selection, scenario);
                }
            }
            // Merges the undo operations recorded in the current group, so the targets and steps
            // from one call undo together.
            Undo.CollapseUndoOperations(Undo.GetCurrentGroup());
        }

        /// <summary>
        /// Creates a keypoint object as a sibling of p_selection with the same world pose, plus a
        /// placing step under the scenario that links the part to that keypoint. The selection is
        /// made a part first if needed, so the GetComponent call below finds an XdeAsbPart to add.
        /// </summary>
        static void CreateAsbKeypoint(GameObject p_selection, XdeAsbScenario p_scenario)
        {
            // Create targets
            var target = new GameObject("Target_" + p_selection.name);
            target.transform.parent = p_selection.transform.parent;
            target.transform.position = p_selection.transform.position;
            target.transform.rotation = p_selection.transform.rotation;
            target.AddComponent<XdeAsbKeypoint>();

            Undo.RegisterCreatedObjectUndo(target, "Create Part Target");

            // Creating steps
            var step = new GameObject()
            {
                name = "Step " + p_selection.name
            };
            step.transform.SetParent(p_scenario.transform);
            step.AddComponent<XdeAsbPlacing>();

            if (!p_selection.GetComponent<XdeAsbPart>())
            {
                Undo.AddComponent<XdeAsbPart>(p_selection);

                if (p_selection.GetComponent<XdeRigidBody>() == null && p_selection.GetComponent<XdeNetworkTransform>() == null)
                {
                    Undo.AddComponent<XdeNetworkTransform>(p_selection);
                    p_selection.GetComponent<XdeIdentity>().clientId = "player_1";
                }
            }

            step.GetComponent<XdeAsbPlacing>().interestPoints.Add(p_selection.GetComponent<XdeAsbPart>());
            step.GetComponent<XdeAsbPlacing>().keypoints.Add(target.GetComponent<XdeAsbKeypoint>());

            // The step is registered after its lists are filled, so undoing it removes the step
            // together with its links.
            Undo.RegisterCreatedObjectUndo(step, "Create Part Target");
        }

        [MenuItem("GameObject/INTERACT/Scenarize/Create Actuator", false, 20)]
        [MenuItem("INTERACT/Scenarize/Create Actuator", false, 11)]
        static async void CreateActuator()
        {
            if (!await InteractEditorUtility.ValidateLicense())
                return;

            // Acts on the active object only; any other selected objects are ignored.
            if (Selection.activeGameObject != null && Selection.gameObjects.Length != 0)
            {
                if (UnityEngine.Object.FindFirstObjectByType<XdeAsbScenario>() == null)
                {
                    EditorUtility.DisplayDialog("Create Actuator", "Create a scenario before defining parts and targets.", "Ok");
                    return;
                }

                GameObject selected = Selection.activeGameObject;
                // The object must already carry an XdeJoint before an actuator can be attached to
                // it.
                if (!selected.GetComponent<XdeJoint>())
                {
                    EditorUtility.DisplayDialog("Create Actuator", "You need to physicalize the object to create an actuator.", "Ok");
                    return;
                }

                //Create actuator
                GameObject actuator = new GameObject("Actuator_" + selected.name);
                actuator.transform.position = selected.transform.position;
                actuator.transform.rotation = selected.transform.rotation;
                actuator.transform.parent = selected.transform.parent;

                // The coupling is pointed at the selected object's rigid body and takes the
                // actuator's own transform as H_ref. The four gains get fixed starting values.
                XdeCartesianPDcoupling actuatorPdCoupling = actuator.AddComponent<XdeCartesianPDcoupling>();
                actuatorPdCoupling.targetRigidBody = selected.GetComponent<XdeRigidBody>();
                actuatorPdCoupling.H_ref = actuator.transform;
                actuatorPdCoupling.kr = 10000;
                actuatorPdCoupling.kt = 100000;
                actuatorPdCoupling.br = 100;
                actuatorPdCoupling.bt = 1000;

                Undo.RegisterCreatedObjectUndo(actuator, "Create Actuator");
            }
            else
            {
                EditorUtility.DisplayDialog("Create Actuator", "You need to select a GameObject first.", "Ok");
            }
        }

        [MenuItem("GameObject/INTERACT/Scenarize/Create Actuator Target", false, 20)]
        [MenuItem("INTERACT/Scenarize/Create Actuator Target", false, 11)]
        static async void CreateActuatorTarget()
        {
            if (!await InteractEditorUtility.ValidateLicense())
                return;

            if (Selection.activeGameObject != null)
            {
                //Get scenario
                XdeAsbScenario scenario = UnityEngine.Object.FindFirstObjectByType<XdeAsbScenario>();

                if (scenario == null)
                {
                    EditorUtility.DisplayDialog("Scenario", "Create a scenario before defining parts and targets.", "ok");
                    return;
                }

                GameObject actuator = Selection.activeGameObject;
                // The active object must carry an XdeCartesianPDcoupling, as objects made by
                // Create Actuator do.
                if (!actuator.GetComponent<XdeCartesianPDcoupling>())
                {
                    EditorUtility.DisplayDialog("Scenario", "You need to create an actuator first.", "ok");
                    return;
                }

                //Create target
                GameObject target = new GameObject("Target_" + actuator.name);
                target.transform.parent = actuator.transform.parent;
                target.transform.position = actuator.transform.position;
                target.transform.rotation = actuator.transform.rotation;

                target.AddComponent<XdeAsbRobotKeypoint>();
                // Selects the new target, leaving it ready to be moved.
                Selection.activeGameObject = target;

                //Creating step
                var step = new GameObject()
                {
                    name = "Step " + actuator.name
                };
                step.transform.SetParent(scenario.transform);

                Undo.AddComponent<XdeAsbRobotMove>(step);
                step.GetComponent<XdeAsbRobotMove>().robotCoupling = actuator.GetComponent<XdeCartesianPDcoupling>();
                // The step's keypoints list is replaced by a new list holding only this target.
                step.GetComponent<XdeAsbRobotMove>().keypoints = new List<XdeAsbRobotKeypoint>()
                {
                    target.GetComponent<XdeAsbRobotKeypoint>()
                };

                Undo.RegisterCreatedObjectUndo(target, "Create Actuator Target");
                Undo.RegisterCreatedObjectUndo(step, "Create Actuator Target");
            }
        }

        [MenuItem("INTERACT/Scenarize/Create Scenario", false, 11)]
        public static async void CreateScenario()
        {
            if (!await InteractEditorUtility.ValidateLicense()) return;

            // Only one scenario root is made. The command does nothing when an active object named
            // "[Scenario]" exists, since GameObject.Find ignores inactive objects.
            if (!GameObject.Find("[Scenario]"))
            {
                var scenario = new GameObject("[Scenario]")
                {
                    transform = {position = new Vector3(0f, 3f, 1f)}
                };

                // Create components
                scenario.AddComponent<XdeAsbScenario>();
                scenario.AddComponent<XdeAsbTarget>();
                scenario.GetComponent<XdeAsbTarget>().durationMin = 0;

                // setup TaskList type to filter what you'll see in the task list.
                var taskList = scenario.AddComponent<XdeAsbTaskList>();
                taskList.displayedTypes = new List<string>();
                taskList.displayedTypes.Add(typeof(XdeAsbActionStep).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbLogicalOperator).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbPlacing).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbRobotGripperMove).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbStep).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbRobotMove).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbRobotStep).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbRobotGripperMove).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbTempo).FullName);
                taskList.displayedTypes.Add(typeof(XdeAsbEndlessPlacing).FullName);

                scenario.AddComponent<XdeAsbManager>();
                scenario.AddComponent<XdeAsbGuidingLine>();
                Undo.RegisterCreatedObjectUndo(scenario, "Create Scenario");
            }
        }

        [MenuItem("INTERACT/Scenarize/Show Scenario Graph", false, 11)]
        static async void ShowScenarioGraph()
        {
            // Stops unless the license is valid and simulation validation passes. The license
            // check runs first and short-circuits the other.
            if(!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation()) { return; }
            if (!UnityEngine.Object.FindFirstObjectByType<XdeAsbManager>())
            {
                Debug.LogWarning("No XdeAsbManager found! Please make a scenario first.");
                return;
            }
            // Opens the node editor on a graph instance created here and not saved as an asset.
            XdeAsbNodeEditorWindow.Open((XdeAsbNodeGraph)ScriptableObject.CreateInstance(typeof(XdeAsbNodeGraph)));
        }
    }
}
