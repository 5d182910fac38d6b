/*
 * Editor menu commands that build assembly scenarios in the open scene: a scenario object,
 * grabbable parts, part targets, actuators and actuator targets. Each menu command first awaits
 * the license check and stops if it fails. It then works from the selection or the menu context
 * and records what it creates through Undo. Part targets, actuators and actuator targets need an
 * existing XdeAsbScenario, found with FindFirstObjectByType, and their step objects are parented
 * under it. A shared validator disables the selection-based items when no GameObject is active.
 */
using System;

using System.Collections.Generic;


using Interact;

using InteractEditor;

using UnityEditor;

using UnityEditor.SceneManagement;

using UnityEngine;

using UnityEngine.SceneManagement;



namespace InteractEditor.UI.Menu

{
	/// <summary>

	/// Contains all the menu item functions whose name starts with Assembly

	/// </summary>

	public static partial class AssemblyMenu

	{

		/// <summary>
		/// Menu priority base; gaps of 100 between the +1, +101 and +201 offsets put each set of
		/// items in its own separator group.
		/// </summary>
		private const int OFFSET = (int)InteractMenu.Items.Scenarize;

		private const string MAIN_MENU = "INTERACT/Scenarize/";

		/// <summary>
		/// Paths under GameObject/ also appear in the Hierarchy right-click menu.
		/// </summary>
		private const string CONTEXT_MENU = "GameObject/INTERACT/Scenarize/";



		//######################## TEST ########################



		public static void ComponentUndoTest()

		{

			// Not bound to a menu item; creates an object and adds a collider, each step recorded
			// with Undo.
			var go = new GameObject("[ComponentUndoTest]");

			Undo.AddComponent<BoxCollider>(go);

			Undo.RegisterCreatedObjectUndo(go, "Component Test");

		}



		//######################## CREATE TOOLS ########################



		[MenuItem(MAIN_MENU + "Create Scenario", false, OFFSET + 1)]

		public static async void CreateScenario()

		{

			// As an async void handler, a failed license check simply ends the command without
			// reporting anything to the menu.
			if (!await InteractEditorUtility.ValidateLicense()) return;



			// Looks up the object by the name [Scenario]; if one already exists, the command does
			// nothing.
			if (!GameObject.Find("[Scenario]"))

			{

				var scenarioObject = new GameObject("[Scenario]");

				scenarioObject.transform.position = new Vector3(0f, 3f, 1f);



				var scenario = scenarioObject.AddComponent<RalmeTor.Assembly.XdeAsbScenario>();

				scenarioObject.AddComponent<RalmeTor.Assembly.XdeAsbTarget>();

				scenarioObject.GetComponent<RalmeTor.Assembly.XdeAsbTarget>().durationMin = 0;



				var taskListComp = scenarioObject.AddComponent<RalmeTor.Assembly.XdeAsbTaskList>();

				// Replaced with a new list so that only the full type names added below are stored
				// on the task list.
				taskListComp.displayedTypes = new List<string>();

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbActionStep).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbLogicalOperator).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbPlacing).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbRobotGripperMove).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbStep).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbRobotMove).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbRobotStep).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbRobotGripperMove).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbTempo).FullName);

				taskListComp.displayedTypes.Add(typeof(RalmeTor.Assembly.XdeAsbEndlessPlacing).FullName);



				scenarioObject.AddComponent<RalmeTor.Assembly.XdeAsbManager>();

				scenarioObject.AddComponent<RalmeTor.Assembly.XdeAsbGuidingLine>();



				// Registered after all components are added, so a single undo removes the whole
				// scenario object.
				Undo.RegisterCreatedObjectUndo(scenarioObject, "Create Scenario");

			}

		}



		private static string SaveFilePanelRelativeToProject(string p_title, string p_dir, string p_fileName, string p_extension)

		{

			var dataPathUri = new Uri(Application.dataPath.Replace("/Assets", "")).ToString();

			var path = EditorUtility.SaveFilePanel(p_title, p_dir, p_fileName, p_extension);



			return string.IsNullOrEmpty(path) ? path : new Uri(path).ToString().Replace(dataPathUri + "/", "");

		}



		[MenuItem(CONTEXT_MENU + "Make Part Grabbable", false, OFFSET + 101)]

		[MenuItem(MAIN_MENU + "Make Part Grabbable", false, OFFSET + 101)]

		static async void CreateAsbPart()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			if (Selection.transforms.Length == 0)

			{

				EditorUtility.DisplayDialog("Make Part Grabbable", "You need to select a GameObject first.", "Ok");

			}



			// Names the current undo group, which holds the components added in the loop below.
			Undo.SetCurrentGroupName("Make Part Grabbable");

			foreach (var transform in Selection.transforms)

			{

				// Objects that already carry XdeAsbPart are left unchanged.
				if (transform.GetComponent<RalmeTor.Assembly.XdeAsbPart>() == null)

				{

					Undo.AddComponent<RalmeTor.Assembly.XdeAsbPart>(transform.gameObject);



					// An XdeNetworkTransform is added only when the object has neither an
					// XdeRigidBody nor an XdeNetworkTransform.
					if (transform.GetComponent<RalmeTor.Core.XdeRigidBody>() == null && transform.GetComponent<XdeNetwork.XdeNetworkTransform>() == null)

					{

						Undo.AddComponent<XdeNetwork.XdeNetworkTransform>(transform.gameObject);

						// Expects an XdeIdentity to be present on the object once
						// XdeNetworkTransform has been added.
						transform.GetComponent<XdeNetwork.XdeIdentity>().clientId = "player_1";

					}

				}

			}



			// Marks the active scene as modified so the added components are saved with it.
			EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());

		}



		[MenuItem(CONTEXT_MENU + "Create Part Target", false, OFFSET + 102)]

		[MenuItem(MAIN_MENU + "Create Part Target", false, OFFSET + 102)]

		static async void CreateAskKeypointFromSelection(MenuCommand p_command)

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			// From the Hierarchy menu, context is the clicked object; from the main menu it is
			// null and the selection is used instead.
			var context = (GameObject)p_command.context;



			var asbScenario = UnityEngine.Object.FindFirstObjectByType<RalmeTor.Assembly.XdeAsbScenario>();

			if (asbScenario == null)

			{

				EditorUtility.DisplayDialog("Scenario", "Create a scenario before defining parts and targets.", "ok");

				return;

			}



			Undo.SetCurrentGroupName("Create Part Target");

			// The Hierarchy menu calls the command once for each selected object, passing that
			// object as context, so only the context is handled then.
			if (context)

			{

				CreateAsbKeypoint(context, asbScenario);

			}

			else if (Selection.gameObjects.Length > 0)

			{

				foreach (var selection in Selection.gameObjects)

				{

					CreateAsbKeypoint(selection, asbScenario);

				}

			}



			// Merges all undo records made since the group was named into one entry.
			Undo.CollapseUndoOperations(Undo.GetCurrentGroup());

		}



		/// <summary>
		/// Creates a target at the part's pose, a placing step under the scenario that links the
		/// part and the target, and makes the part an XdeAsbPart if it is not one already.
		/// </summary>
		private static void CreateAsbKeypoint(GameObject p_selection, RalmeTor.Assembly.XdeAsbScenario p_scenario)

		{

			var keypoint = new GameObject("Target_" + p_selection.name);

			// The target shares the part's parent, and position and rotation are world-space, so
			// it matches the part's pose exactly.
			keypoint.transform.parent = p_selection.transform.parent;

			keypoint.transform.position = p_selection.transform.position;

			keypoint.transform.rotation = p_selection.transform.rotation;

			keypoint.AddComponent<RalmeTor.Assembly.XdeAsbKeypoint>();

			Undo.RegisterCreatedObjectUndo(keypoint, "Create Part Target");



			var go = new GameObject { name = "Step " + p_selection.name };

			go.transform.SetParent(p_scenario.transform);

			go.AddComponent<RalmeTor.Assembly.XdeAsbPlacing>();



			// Same conversion as CreateAsbPart, and it must run before the lines below read
			// XdeAsbPart from the selection.
			if (!p_selection.GetComponent<RalmeTor.Assembly.XdeAsbPart>())

			{

				// Convert to Part

				Undo.AddComponent<RalmeTor.Assembly.XdeAsbPart>(p_selection);

				if (p_selection.GetComponent<RalmeTor.Core.XdeRigidBody>() == null && p_selection.GetComponent<XdeNetwork.XdeNetworkTransform>() == null)

				{

					Undo.AddComponent<XdeNetwork.XdeNetworkTransform>(p_selection);

					p_selection.GetComponent<XdeNetwork.XdeIdentity>().clientId = "player_1";

				}

			}



			// The placing step gets the part as an interest point and the new target as a
			// keypoint.
			go.GetComponent<RalmeTor.Assembly.XdeAsbPlacing>().interestPoints.Add(p_selection.GetComponent<RalmeTor.Assembly.XdeAsbPart>());

			go.GetComponent<RalmeTor.Assembly.XdeAsbPlacing>().keypoints.Add(keypoint.GetComponent<RalmeTor.Assembly.XdeAsbKeypoint>());

			Undo.RegisterCreatedObjectUndo(go, "Create Part Target");

		}



		[MenuItem(CONTEXT_MENU + "Create Actuator", false, OFFSET + 201)]

		[MenuItem(MAIN_MENU + "Create Actuator", false, OFFSET + 201)]

		static async void CreateActuator()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			// The actuator is built only for the active object, even when several objects are
			// selected.
			if (Selection.activeGameObject != null && Selection.gameObjects.Length > 0)

			{



				if (UnityEngine.Object.FindFirstObjectByType<RalmeTor.Assembly.XdeAsbScenario>() == null)

				{

					EditorUtility.DisplayDialog("Create Actuator", "Create a scenario before defining parts and targets.", "Ok");

					return;

				}



				var go = Selection.activeGameObject;



				// Without an XdeJoint the command stops; the actuator's target body is then read
				// from the object's XdeRigidBody.
				if (!go.GetComponent<RalmeTor.Core.XdeJoint>())

				{

					EditorUtility.DisplayDialog("Create Actuator", "You need to physicalize the object to create an actuator.", "Ok");

					return;

				}



				// The actuator object takes the selected object's pose and parent, and its own
				// transform becomes the reference H_ref.
				var coupling = new GameObject("Actuator_" + go.name);

				coupling.transform.position = go.transform.position;

				coupling.transform.rotation = go.transform.rotation;

				coupling.transform.parent = go.transform.parent;



				var actuator = coupling.AddComponent<RalmeTor.Core.XdeCartesianPDcoupling>();

				actuator.targetRigidBody = go.GetComponent<RalmeTor.Core.XdeRigidBody>();

				actuator.H_ref = coupling.transform;

				actuator.kr = 1e4;

				actuator.kt = 1e5;

				actuator.br = 1e2;

				actuator.bt = 1e3;



				Undo.RegisterCreatedObjectUndo(coupling, "Create Actuator");

			}

			else

			{

				EditorUtility.DisplayDialog("Create Actuator", "You need to select a GameObject first.", "Ok");



			}

		}



		[MenuItem(CONTEXT_MENU + "Create Actuator Target", false, OFFSET + 202)]

		[MenuItem(MAIN_MENU + "Create Actuator Target", false, OFFSET + 202)]

		static async void CreateActuatorTarget()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			if (Selection.activeGameObject != null)

			{

				var asbScenario = UnityEngine.Object.FindFirstObjectByType<RalmeTor.Assembly.XdeAsbScenario>();

				if ((asbScenario == null))

				{

					EditorUtility.DisplayDialog("Scenario", "Create a scenario before defining parts and targets.", "ok");

					return;

				}



				var go = Selection.activeGameObject;

				// Requires an XdeCartesianPDcoupling on the selected object itself, as
				// CreateActuator's object has.
				if (!go.GetComponent<RalmeTor.Core.XdeCartesianPDcoupling>())

				{

					EditorUtility.DisplayDialog("Scenario", "You need to create an actuator first.", "ok");

					return;

				}



				var target = new GameObject("Target_" + go.name);

				target.transform.parent = go.transform.parent;

				target.transform.position = go.transform.position;

				target.transform.rotation = go.transform.rotation;

				var targetTransform = target.AddComponent<RalmeTor.Assembly.XdeAsbRobotKeypoint>();

				Selection.activeGameObject = target;



				var operation = new GameObject { name = "Step " + go.name };

				operation.transform.SetParent(asbScenario.transform);



				// The robot move step is linked to the selected actuator and given the new target
				// as its only keypoint.
				Undo.AddComponent<RalmeTor.Assembly.XdeAsbRobotMove>(operation);

				operation.GetComponent<RalmeTor.Assembly.XdeAsbRobotMove>().robotCoupling = go.GetComponent<RalmeTor.Core.XdeCartesianPDcoupling>();

				var xdeAsbMove = operation.GetComponent<RalmeTor.Assembly.XdeAsbRobotMove>();



				xdeAsbMove.keypoints = new List<RalmeTor.Assembly.XdeAsbRobotKeypoint> { target.GetComponent<RalmeTor.Assembly.XdeAsbRobotKeypoint>() };



				// Both new objects are registered, so undo removes the target and the step.
				Undo.RegisterCreatedObjectUndo(target, "Create Actuator Target");

				Undo.RegisterCreatedObjectUndo(operation, "Create Actuator Target");

			}

		}



		//######################## CUSTOM VALIDATION ########################

		[MenuItem(CONTEXT_MENU + "Make Part Grabbable", true)]

		[MenuItem(MAIN_MENU + "Make Part Grabbable", true)]

		[MenuItem(CONTEXT_MENU + "Create Actuator", true)]

		[MenuItem(MAIN_MENU + "Create Actuator", true)]

		[MenuItem(CONTEXT_MENU + "Create Actuator Target", true)]

		[MenuItem(MAIN_MENU + "Create Actuator Target", true)]

		public static bool ValidateSelectedObject()

		{

			// The implicit GameObject-to-bool conversion is false when nothing is active or the
			// object was destroyed.
			return Selection.activeGameObject;

		}

	}

}
