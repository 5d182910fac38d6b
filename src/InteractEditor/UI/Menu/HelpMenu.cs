/*
 * Help menu commands that install INTERACT dependencies from a folder inside the project and apply
 * OpenXR settings through OpenXrSettingsInstaller.
 */
using System;





using InteractEditor.Dependencies;

using PackageInfo = UnityEditor.PackageManager.PackageInfo;

using UnityEditor;

using UnityEngine;

using UnityEditor.PackageManager;

using Debug = UnityEngine.Debug;



namespace InteractEditor.UI.Menu

{
	public static class HelpMenu

	{

		[MenuItem("Help/INTERACT/Install Dependencies", false)]

		public static async void InstallDependencies()

		{

			Debug.Log("[INTERACT] Install Dependencies...");



			// Blocks assembly reloads while the async install is awaited, and the finally block
			// unlocks them even if the install throws.
			EditorApplication.LockReloadAssemblies();

			try

			{

				await InteractEditor.Dependencies.InteractDependencies.InstallDependencies("Assets/INTERACT/00_CORE/Editor/Dependencies");

			}

			finally

			{

				EditorApplication.UnlockReloadAssemblies();

			}



			// Reached only when the install completes without throwing.
			Debug.Log("[INTERACT] Dependencies installed");

		}



		[MenuItem("Help/INTERACT/Install OpenXR Settings", false)]

		public static void InstallOpenXrSettings()

		{

			OpenXrSettingsInstaller.InstallSettings();

		}

	}

}
