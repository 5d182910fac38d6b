/*
 * Adds "Edit/Xde Settings/" menu items that select each settings asset (server, client, network,
 * ART, Optitrack) so the inspector shows it. Each item calls that settings type's getter, and
 * priorities 271 to 275 fix their order in the menu.
 */
using UnityEngine;
using UnityEditor;
using XdeNetwork;
using RalmeTor.Core;

using RalmeTor.Core.UI;
using UnityEditor.SceneManagement;

namespace XdeEditor.Network {
	public class XsmSettingsMenu
    {
        const string menu_name = "XSM-dev/";
        const string settings_menu = "Edit/Xde Settings/";

	    /// <summary>
	    /// Priorities 271 to 275 are consecutive, so the five entries stay grouped in this order.
	    /// </summary>
	    [UnityEditor.MenuItem( settings_menu + "Server Settings", false,   271)]
        private static void InspectServerSettings()
		{
			// The selected object comes from the settings getter, so no asset is created or
			// changed here.
			Selection.activeObject = ServerSettings.GetServerSettings ();
		}

		[UnityEditor.MenuItem( settings_menu + "Client Settings", false,   272)]
		private static void InspectClientSettings()
		{
			Selection.activeObject = ClientSettings.getClientSettings ();
		}

        [UnityEditor.MenuItem(settings_menu + "Network Settings", false, 273)]
		private static void InspectNetworkSettings()
		{
			Selection.activeObject = NetworkSettings.getNetworkSettings ();
		}

        [UnityEditor.MenuItem(settings_menu + "ART Settings", false, 274)]
        private static void InspectArtSettings()
		{
            Selection.activeObject = XdeArtSettings.getARTSettings();
		}

        [UnityEditor.MenuItem(settings_menu + "Optitrack Settings", false, 275)]
		private static void InspectOptitrackSettings()
		{
            Selection.activeObject = XdeOptitrackSettings.getOptitrackSettings();
		}
	}
}
