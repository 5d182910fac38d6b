/*
 * Adds the INTERACT Industrial Library menu. Most items import a fixed prefab through
 * ImportPrefab, which checks the license and places an unpacked instance in the scene. In
 * simulation mode it also puts that instance's rigid bodies in a collision group named after the
 * item. The Conveyor item instead opens the configurator popup, and ImportPanelViewer exposes the
 * operator panel import and returns the created object.
 */
using System.Linq;
using System.Threading.Tasks;
using Interact;
using Interact.Simulation;
using InteractEditor.Simulation;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using Object = UnityEngine.Object;

namespace InteractEditor.Library
{
	public static class LibraryMenu
	{
		/// <summary>
		/// Menu priority base; every item here uses OFFSET + 1.
		/// </summary>
		private const int OFFSET = 2100;
		private const string MAIN_MENU = "INTERACT/Industrial Library/";

		[MenuItem(MAIN_MENU + "Production/Conveyor", false, OFFSET + 1)]
		public static void ImportConveyor()
		{
			// Fixed screen rectangle for the popup: x 1000, y 400, 420 by 200 pixels.
			Rect position = new Rect(1000, 400, 420, 200);
			InteractWindow.OpenPopup(typeof(ConveyorConfiguratorWindow), position, "Create Conveyor");
		}

		private static void OpenInvalidLicensePopup()
		{
			EditorUtility.DisplayDialog(
				"No license found",
				"You have no valid INTERACT license. Please go to INTERACT > License Manager to activate one.", 
				"Ok");
		}

		// Robots

		[MenuItem(MAIN_MENU + "Robots/KUKA/IIWA", false, OFFSET + 1)]
		public static async void ImportIiwa()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/IIWA.prefab", "IIWA");
		}

		[MenuItem(MAIN_MENU + "Robots/ABB/IRB 6700 - 175", false, OFFSET + 1)]
		public static async void ImportIrb6700()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/ABB_IRB6700_175_305.prefab", "ABB_IRB6700_175_305");
		}

		[MenuItem(MAIN_MENU + "Robots/FANUC/M 20iA - 35M", false, OFFSET + 1)]
		public static async void ImportM20Ia35M()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/FANUC_M20iA35M.prefab", "FANUC_M20iA35M");
		}

		[MenuItem(MAIN_MENU + "Robots/FANUC/M 900iA - 400L", false, OFFSET + 1)]
		private static async void ImportM900Ia400L()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/FANUC_M900iA400L.prefab", "FANUC_M900iA400L");
		}

		[MenuItem(MAIN_MENU + "Robots/Universal Robot/UR3", false, OFFSET + 1)]
		public static async void ImportUr3()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/UR3.prefab", "UR3");
		}

		[MenuItem(MAIN_MENU + "Robots/Universal Robot/UR5", false, OFFSET + 1)]
		public static async void ImportUr5()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/UR5.prefab", "UR5");
		}

		[MenuItem(MAIN_MENU + "Robots/Universal Robot/UR10", false, OFFSET + 1)]
		public static async void ImportUr10()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/UR10.prefab", "UR10");
		}

		[MenuItem(MAIN_MENU + "Robots/STAUBLI/TX2 - 90L", false, OFFSET + 1)]
		public static async void ImportStaublitx290L()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/STAUBLI_TX2_90L.prefab", "STAUBLI_TX2_90L");
		}

		[MenuItem(MAIN_MENU + "Robots/ISYBOT", false, OFFSET + 1)]
		public static async void ImportIsybot()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/ISYBOT.prefab", "ISYBOT");
		}

		[MenuItem(MAIN_MENU + "Robots/Sawyer", false, OFFSET + 1)]
		public static async void ImportSawyer()
		{
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/Sawyer.prefab", "Sawyer");
		}

		// End Robots

		[MenuItem(MAIN_MENU + "Production/Button", false, OFFSET + 1)]
		public static async void ImportButton()
		{
			// The button and the operator panel both pass "Buttons", so they share one collision
			// group and one undo label.
			await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/Button.prefab", "Buttons");
		}


		[MenuItem(MAIN_MENU + "Production/OperatorPanel", false, OFFSET + 1)]
		public static async void ImportPanel()
		{
			await ImportPanelViewer();
		}

		public static async Task<GameObject> ImportPanelViewer()
		{
			return await ImportPrefab("Assets/INTERACT/09_LIBRARY/Prefabs/OperatorPanel.prefab", "Buttons");
		}

		/// <summary>
		/// Does nothing outside simulation mode. It looks up the named collision group and creates
		/// it when missing. It adds the group to the physics manager's collision rule if the
		/// manager does not list it yet, then adds it to every XdeRigidBody under p_robot.
		/// </summary>
		private static void CreateCollisionLayer(GameObject p_robot, string p_layerName)
		{
			if (!InteractUtility.IsSimulation())
			{
				return;
			}

			InteractPhysicsManager physicsManager;
			InteractPhysicsManager.TryGetInstance(out physicsManager);

			XdeCollisionGroup robotCollisionGroup = PhysicsEditorUtility.GetCollisionGroup(p_layerName);
			if (robotCollisionGroup == null)
			{
				robotCollisionGroup = PhysicsEditorUtility.CreateCollisionGroup(p_layerName, null);
			}

			XdeCollisionRule collisionRule = physicsManager.CollisionRule;
			// This check stops repeated imports with the same name from adding the group to the
			// rule twice.
			if (physicsManager.CollisionGroups.All(p_g => p_g != robotCollisionGroup))
			{
				PhysicsEditorUtility.AddCollisionGroupToRule(
					collisionRule,
					robotCollisionGroup);
			}

			foreach (XdeRigidBody rb in p_robot.GetComponentsInChildren<XdeRigidBody>())
			{
				rb.collisionGroups.Add(robotCollisionGroup);
			}
		}

		/// <summary>
		/// Returns null without touching the scene when the license check fails; otherwise it
		/// returns the created root object.
		/// </summary>
		private static async Task<GameObject> ImportPrefab(string p_path, string p_name)
		{
			if (!await InteractEditorUtility.ValidateLicense())
			{
				return null;
			}

			GameObject go = PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath(p_path, typeof(GameObject))) as GameObject;

			// Unpacked completely so the instance keeps no link to the library prefab before its
			// rigid bodies are edited.
			PrefabUtility.UnpackPrefabInstance(go, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
			CreateCollisionLayer(go, p_name);
			// Registered after setup so that an undo deletes the imported object.
			Undo.RegisterCreatedObjectUndo(go, p_name);
			// Selects the new object and frames it in the last active scene view.
			Selection.activeGameObject = go;
			SceneView.FrameLastActiveSceneView();

			return go;
		}
	}

}
