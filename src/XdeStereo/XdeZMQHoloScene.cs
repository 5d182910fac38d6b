using UnityEngine;
using Zenject;

namespace XdeStereo
{
	/// <summary>
	/// xde vr file importer
	/// generates a scene from an external configuration file
	/// </summary>
	/// @ingroup SDKC#
	[AddComponentMenu("XDE/Stereo/Xde Holo Scene")]
	public class XdeZMQHoloScene : MonoBehaviour {
		/// <summary>
		/// register as network component
		/// </summary>
		[Inject]
		XdeNetwork.ClientConfig m_config;

		/// <summary>
		/// disable main camera if client is not the server
		/// </summary>
		[Tooltip("disable main camera on remote clients")]
		public bool hideMainCamera = true;

		/// <summary>
		/// disable gui on remote client
		/// </summary>
		[Tooltip("disable non worldspace canvas on remote clients")]
		public bool hideGui = true;

		/// <summary>
		/// path to vrx file
		/// </summary>
		public string vrPath;
		
		void Reset ()
		{
		}
		
		/// <summary>
		/// client specific initialization
		/// implement NetworkBehavior feature
		/// </summary>
		[Inject]
		void InitNetwork ()
		{
			// remote replicas
			if(m_config.isReplica)
			{
				// hides main camera
				if(hideMainCamera)
				{
					Camera cam = Camera.main;
					if(cam) {
						cam.enabled = false;
					}
				}

				// disables GUI
				if(hideGui) {
					Canvas[] uis = MonoBehaviour.FindObjectsByType<Canvas> (FindObjectsSortMode.None);
					foreach(Canvas c in uis) {
						// World-space canvases stay on so in-scene UI is still visible in stereo.
						if(c.renderMode != RenderMode.WorldSpace) {
							c.enabled = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Generates the actual scene.
		/// </summary>
		public void GenerateScene () {
			if(vrPath!=null) {
				// The format is chosen by substring, not strict extension; a path containing
				// ".vrx" anywhere takes the VRX route even if it also contains ".xvm".
				if(vrPath.Contains(".vrx"))
				{
					GenerateFromVRXFile();
				} else if(vrPath.Contains(".xvm")) {
					GenerateFromXVMFile();
				}
			}
		}

		/// <summary>
		/// extract only the network part
		/// </summary>
		public static void ReadNetwork(string path)
		{
			if(path!=null) {
				if(path.Contains(".vrx"))
				{
					VRXParser parser = new VRXParser();
					parser.vrxPath = path;
					HoloDesc desc = parser.Read ();
					if(desc==null) {
						Debug.LogError("File not found or invalid");
						return;
					}
					
					VRXBuilder builder = new VRXBuilder(desc);
					
					// Network settings are only overwritten when the file declares a network
					// section.
					if(desc.network.Count > 0) {
						builder.UpdateNetworkSettings();
					}
				} else if(path.Contains(".xvm")) {
					XVMImporter importer = new XVMImporter();
					importer.xvmPath = path;
					importer.ReadNetwork();
				}
			}
		}
		
		void GenerateFromVRXFile ()
		{
			Debug.Log ("generating from vrx file");
			VRXParser parser = new VRXParser ();
			parser.vrxPath = vrPath;
			HoloDesc desc = parser.Read ();
			if (desc == null) {
				Debug.LogError ("File not found or invalid");
				return;
			}

			VRXBuilder builder = new VRXBuilder (desc);

			builder.CreateImmersiveScene (this.gameObject);
			if(desc.network.Count > 0) {
				builder.UpdateNetworkSettings();
			}
		}

		void GenerateFromXVMFile ()
		{
			Debug.Log ("generating from xde vr media file");
			XVMImporter importer = new XVMImporter ();
			importer.xvmPath = vrPath;
			// Network settings are not applied when generating from an XVM file; ReadNetwork
			// handles that separately.
			importer.ReadScene (this.transform, false);
		}
	}
}
