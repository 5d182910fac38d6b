/*
 * Editor menu commands that export scene content: a mesh as STL, the selection as FBX through
 * another menu item, a CAVE setup as an .xvm file and a robot as URDF. The FBX, CAVE and URDF
 * commands first await the license check; the STL export does not. The CAVE and URDF commands ask
 * for a path with a save panel and return false when it is cancelled. Validators enable each item
 * only while its selection or scene condition holds.
 */
using System;


using System.Linq;

using System.Threading.Tasks;



using Interact;



using InteractEditor.IO;



using UnityEditor;



using UnityEngine;



namespace InteractEditor.UI.Menu

{
	/// <summary>

	/// Contains all the menu item functions whose name starts with Export

	/// </summary>

	public static class ExportMenu

	{

		private const int OFFSET = (int)InteractMenu.Items.Export;

		private const string MAIN_MENU = "INTERACT/Export/";

		private const string CONTEXT_MENU = "GameObject/INTERACT/Export/";



		//######################## EXPORT TOOLS ########################



		[MenuItem(CONTEXT_MENU + "Export to STL", false, OFFSET + 1)]

		[MenuItem(MAIN_MENU + "Export to STL", false, OFFSET + 1)]

		static void ExportMeshToStl(MenuCommand p_menuCommand)

		{

			// The validator has already checked that the active object carries a MeshFilter.
			var selectedMesh = Selection.activeGameObject;

			if (selectedMesh != null)

			{

				StlExporter.ExportFromMeshFilter(selectedMesh.GetComponent<MeshFilter>());

			}

		}



		[MenuItem(CONTEXT_MENU + "Export to STL", true)]

		[MenuItem(MAIN_MENU + "Export to STL", true)]

		static bool ValidateExportMeshToStl(MenuCommand p_menuCommand)

		{

			var selectedMesh = Selection.activeGameObject;

			return selectedMesh != null && selectedMesh.GetComponent<MeshFilter>() != null;

		}



		[MenuItem(CONTEXT_MENU + "Export to FBX", false, OFFSET + 2)]

		[MenuItem(MAIN_MENU + "Export To FBX", false, OFFSET + 2)]

		public static async void ExportFbx()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			// Delegates to the GameObject/Export To FBX... menu item, so this works only when that
			// item exists.
			EditorApplication.ExecuteMenuItem("GameObject/Export To FBX...");

		}



		[MenuItem(MAIN_MENU + "CAVE Configuration", true)]

		public static bool ValidateCaveExport()

		{

			// Enabled only in a simulation scene with a valid CAVE setup.
			return InteractUtility.IsSimulation() && InteractUtility.IsValidCaveSimulation();

		}



		[MenuItem(MAIN_MENU + "CAVE Configuration", false, OFFSET + 3)]

		public static async Task<bool> ExportCavEconfig()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return false;



			// The default name ends with the current date as eight digits, year then month then
			// day.
			var path = EditorUtility.SaveFilePanel("Choose Filename", "", "CAVEconfig_" + DateTime.Now.ToString("yyyyMMdd") + ".xvm", "xvm");

			if (string.IsNullOrEmpty(path))

			{

				return false;

			}



			//PROCESS CAVE XVM

			var stereoManager = GameObject.Find("Screens");

			// The exporter root is the parent of the object named Screens, and the head is the
			// object named HeadNode; both objects must exist in the scene.
			var stereoRoot = stereoManager.transform.parent.gameObject;

			var headNode = GameObject.Find("HeadNode");

			new InteractEditor.Stereo.CAVEExporter() { xvmPath = path, stereoRoot = stereoRoot, head = headNode.transform }.Write();

			return true;

		}



		[MenuItem(MAIN_MENU + "Export Robot kinematics as URDF", false, OFFSET + 4)]

		public static async Task<bool> ExportUrdf()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return false;



			#region CREATE BASE

			// Only the first selected object is exported, as the robot root.
			GameObject go = Selection.gameObjects.FirstOrDefault();

			if (go == null)

			{

				EditorUtility.DisplayDialog("URDF Exporter", "Please select the robot GameObject to save as Urdf.", "Ok");

				return false;

			}



			// The default name joins Robot_, the object name and the eight-digit current date.
			var path = EditorUtility.SaveFilePanel("Choose Filename", "", "Robot_" + go.name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".urdf", "urdf");

			if (string.IsNullOrEmpty(path))

			{

				return false;

			}



			Debug.Log(path);



			InteractEditor.IO.UrdfExporter.ExportUrdfFile(path, go, false);

			#endregion



			return true;

		}



		[MenuItem(CONTEXT_MENU + "Export to FBX", true)]

		[MenuItem(MAIN_MENU + "Export To FBX", true)]

		[MenuItem(MAIN_MENU + "Export Robot kinematics as URDF", true)]

		public static bool ValidateSelectedObject()

		{

			return Selection.activeGameObject;

		}

	}

}
