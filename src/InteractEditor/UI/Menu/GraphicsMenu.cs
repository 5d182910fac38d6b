using System;

using UnityEditor;

using UnityEngine;



using InteractEditor.CustomTools;

using InteractEditor.PointCloud;


using InteractEditor.UI.Windows;

using xde.unity;



namespace InteractEditor.UI.Menu

{

	/// <summary>

	/// Contains all the menu item functions whose name starts with Graphics.

	/// </summary>

	public static class GraphicsMenu

	{

		/// <summary>
		/// Menu priority base for the graphics group.
		/// </summary>
		private const int OFFSET = (int)InteractMenu.Items.Graphics;

		private const string MAIN_MENU = "INTERACT/Graphics/";

		private const string CONTEXT_MENU = "GameObject/INTERACT/Graphics/";



		//######################## OBJECT EDITOR TOOLS ########################

		[MenuItem("INTERACT/Graphics/Group Parts #g", false, OFFSET + 1)]

		static void GroupSelection()

		{

			if (!Selection.activeObject)

			{

				EditorUtility.DisplayDialog("Group Parts", "Please select GameObjects to group.", "Ok");

				return;

			}



			// A single object cannot be grouped; at least two are required, matching the validator
			// below.
			if (Selection.gameObjects.Length == 1)

			{

				Debug.Log("<color=#FFFF00>Group Parts information</color> : You select only one Game Object. You must select 2 or more Game Objects to make a group.");

				return;

			}



			// The new group object becomes the selection; the active transform is passed as the
			// grouping reference.
			Selection.activeGameObject = ObjectEditor.GroupObjects(Selection.activeTransform, Selection.gameObjects);

		}



		[MenuItem("INTERACT/Graphics/Merge Meshes... #m", false, OFFSET + 1)]

		public static async void MergeMeshes()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			MergeMeshWindow.Window();

		}



		// The point-cloud menu items (same menu paths) are built from InteractEditor.PointCloud.UI.Menu.PointCloudMenu; these stay out.
#if INTERACT_UI_PCL_MENU
		[MenuItem("INTERACT/Graphics/Edit PointCloud", false, OFFSET + 1)]

		[MenuItem("GameObject/INTERACT/Graphics/Edit PointCloud", false, OFFSET + 1)]

		public static async void CutCropPcl()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			if (Selection.activeGameObject == null)

			{

				EditorUtility.DisplayDialog("[Point Cloud]", "Please select a point cloud to edit.", "ok");

				return;

			}



			// Only objects carrying an OctopclTreeServer count as point clouds.
			if (Selection.activeGameObject.GetComponent<OctopclTreeServer>() != null)

			{

				PointCloudTools.Activate();

			}

			else

			{

				EditorUtility.DisplayDialog("[Point Cloud]", "The selected object is not a point cloud.", "ok");

			}

		}
#endif



		[MenuItem("INTERACT/Graphics/Assign Material...", false, OFFSET + 1)]

		public static async void AssignMaterial()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			AssignMaterialWindow.Window();

		}



		[MenuItem("INTERACT/Graphics/Create External Camera", false, OFFSET + 1)]

		public static async void CreateExternCamera()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			// Any existing ExternalCamera is removed first so the scene keeps only one.
			var cameraObj = GameObject.Find("ExternalCamera");

			if (cameraObj)

			{

				Undo.DestroyObjectImmediate(cameraObj);

			}



			var ExternCamera = UnityEngine.Object.Instantiate(AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/ExternalCamera.prefab", typeof(GameObject))) as GameObject;

			// Stops quietly if the prefab asset is missing at that path.
			if (!ExternCamera)

			{

				return;

			}



			ExternCamera.name = "ExternalCamera";

			Undo.RegisterCreatedObjectUndo(ExternCamera, "Create External Camera");

		}



		[MenuItem("INTERACT/Graphics/Reset Transform", false, OFFSET + 1)]

		public static async void ResetTransformSelection()

		{

			if (!await InteractEditorUtility.ValidateLicense()) return;



			if (!Selection.activeGameObject)

			{

				EditorUtility.DisplayDialog("Apply Position, Rotation and Scale to Selection", "Please select a GameObject to apply a transform to.", "Ok");

				return;

			}



			// Shows the total selection count, including the active object, e.g. three selected
			// reads "and 3 other GameObjects".
			var message = "You are about to apply position, rotation and scale to " + Selection.activeGameObject.name + (Selection.gameObjects.Length > 1 ? string.Format(" and {0} other GameObjects.", Selection.gameObjects.Length) : ".") + "\n\nAre you sure? This action cannot be undone.";



			if (EditorUtility.DisplayDialog("Apply Transform to Selection", message, "Ok", "Cancel"))

			{

				foreach (var go in Selection.gameObjects)

				{

					// Applied to every selected object, not only the active one.
					ResetTransform.ResetTransformTo(go.transform);

				}

			}

		}



		//######################## CUSTOM VALIDATION ########################

		[MenuItem("INTERACT/Graphics/Reset Transform", true)]

		[MenuItem("INTERACT/Graphics/Edit PointCloud", true)]

		[MenuItem("GameObject/INTERACT/Graphics/Edit PointCloud", true)]

		public static bool ValidateSelectedObject()

		{

			return Selection.activeGameObject;

		}



		[MenuItem("INTERACT/Graphics/Group Parts #g", true)]

		public static bool ValidateMultipleSelectedObjects()

		{

			return Selection.gameObjects.Length > 1;

		}



		//######################## VISUAL INSPECTION ########################

		[MenuItem("INTERACT/Graphics/Move Origin", false, OFFSET + 1)]

		[MenuItem("GameObject/INTERACT/Graphics/Move Origin", false, OFFSET + 1)]

		static void MoveOrigin()

		{

			// Relies on the validator to ensure exactly one object is selected.
			ShapeDetectionInteractionTool.ActiveDetectionInteractionToMoveOrigin(Selection.activeGameObject.transform);

		}



		[MenuItem("INTERACT/Graphics/Move Origin", true)]

		[MenuItem("GameObject/INTERACT/Graphics/Move Origin", true)]

		public static Boolean ValidateMoveOrigin()

		{

			return Selection.gameObjects != null && Selection.gameObjects.Length == 1;

		}

	}

}
