/*
 * Adds a "GameObject/Xde/Network" menu item that creates a network root object, and holds helpers
 * that act on every active replica listed in NetworkSettings. CreateNetworkRoot adds an XdeNetwork
 * and an XdeKeyMatcher to a new object under Undo. It then binds keys L, C and K to the network
 * component's StartReplicas, CopyReplicas and KillReplicas methods, named by string. XsmSettings
 * launches, copies to, or kills active replicas through RemoteCommand, using the daemon port and
 * folders from the network settings.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using XdeNetwork;

namespace XdeEditor.Network {
	public class XsmNetworkMenuImpl
	{
		/// <summary>
		/// Priority 10 sets the entry's position within the GameObject menu.
		/// </summary>
		[MenuItem ("GameObject/Xde/Network", false, 10)]
		static void CreateNetworkRoot (MenuCommand menuCommand)
		{
			XsmNetworkMenu.CreateNetworkRoot (menuCommand);
		}
	}

}




namespace XdeEditor.Network {
    
    public class XsmSettings
    {
		public static void StartReplicas()
		{
			XdeNetwork.ClientConfig c = new XdeNetwork.ClientConfig ();
            XdeNetwork.NetworkSettings s = XdeNetwork.NetworkSettings.getNetworkSettings ();

            // Falls back to the connection from a fresh ClientConfig when the network settings
            // define none.
            ConnectionSettings conx = s.connection;
            if (conx == null) {
                conx = c.desc.connection;
            }


			// Only replicas marked active are launched. Each gets the daemon port, the application
			// name, the application folder, and the server address and port.
			for(int i =0;i < s.replicas.Count;++i){
                XdeNetwork.ReplicaDescription repDesc = s.replicas[i];
				if (repDesc.active) {
					XdeNetwork.RemoteCommand.RemoteLaunch (repDesc, 
									s.daemon_port, 
									c.desc.appName, 
									s.app_folder, conx.serverAddress, conx.serverPort, false);
				}
			}
		}

        /// <summary>
        /// For each active replica, passes its address, the daemon port, the application folder and
        /// the shared folder path to RemoteCopy.
        /// </summary>
        public static void CopyReplicas()
        {
            XdeNetwork.NetworkSettings s = XdeNetwork.NetworkSettings.getNetworkSettings ();

            for(int i =0;i < s.replicas.Count;++i){
                XdeNetwork.ReplicaDescription repDesc = s.replicas[i];
                if (repDesc.active) {
                    XdeNetwork.RemoteCommand.RemoteCopy (
                        repDesc.address, 
                        s.daemon_port,
                        s.app_folder, s.shared_folder_path, false);
                }
            }
        }

		/// <summary>
		/// Stops the application on each active replica, identified by the application name from a
		/// fresh ClientConfig.
		/// </summary>
		public static void KillReplicas()
		{
			XdeNetwork.ClientConfig c = new XdeNetwork.ClientConfig ();
			XdeNetwork.NetworkSettings s = XdeNetwork.NetworkSettings.getNetworkSettings ();
			for(int i =0;i < s.replicas.Count;++i){
				XdeNetwork.ReplicaDescription repDesc = s.replicas[i];
				if (repDesc.active) {
					XdeNetwork.RemoteCommand.RemoteKill (repDesc.address, 
									s.daemon_port, 
									c.desc.appName);
				}
				
			}
		}
    }


	public class XsmNetworkMenu
	{
		
		static public void CreateNetworkRoot (MenuCommand menuCommand)
		{

			GameObject go = new GameObject ("XDE Network");
			// Undo.AddComponent records the component additions so they can be undone.
			XdeNetwork.XdeNetwork net = Undo.AddComponent<XdeNetwork.XdeNetwork> (go);
            XdeKeyMatcher keyMatcher = Undo.AddComponent<XdeKeyMatcher>(go);

            // Callbacks refer to their target methods by name. Only the L binding sets an argument
            // type (bool), and the K binding leaves methodIndex at its default.
            keyMatcher.callbacks = new KeyCallback[]
            {
                new KeyCallback{
                    caller = new MethodCaller
                    {
                        targetObject = go, 
                        targetComponent = net,
                        targetMethod="StartReplicas",
                        methodIndex = -1,
                        arg_type=typeof(bool).AssemblyQualifiedName
                    },
                    keyCode = KeyCode.L
                },
                new KeyCallback{
                    caller = new MethodCaller
                    {
                        targetObject = go, 
                        targetComponent = net,
                        targetMethod="CopyReplicas",
                        methodIndex = -1
                    },
                    keyCode = KeyCode.C
                },
                new KeyCallback{
                    caller = new MethodCaller
                    {
                        targetObject = go, 
                        targetComponent = net,
                        targetMethod="KillReplicas"
                    },
                    keyCode = KeyCode.K
                }
            };

			// When the menu is invoked on a GameObject, the new object becomes its child and takes
			// its layer and local position. Registering the undo afterwards covers the fully set
			// up object.
			GameObjectUtility.SetParentAndAlign (go, menuCommand.context as GameObject);
			Undo.RegisterCreatedObjectUndo (go, "Create " + go.name);
			Selection.activeObject = go;

		}
	}
}
