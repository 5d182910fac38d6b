/*
 * Static editor setup that runs when the editor loads scripts. It sets the standalone build target
 * to 64-bit Windows and forces text serialization for assets.
 */
using UnityEditor;
using UnityEngine;

namespace xde.unity.editor
{
	[InitializeOnLoad]
	public class OctopclBuilder
	{
		#region Constructor

		/// <summary>
		/// InitializeOnLoad makes Unity run this static constructor on each script reload, so these
		/// settings are reapplied every time.
		/// </summary>
		static OctopclBuilder()
		{
			EditorUserBuildSettings.selectedStandaloneTarget = BuildTarget.StandaloneWindows64;

			EditorSettings.serializationMode = SerializationMode.ForceText;
		}

		#endregion
	}
}
