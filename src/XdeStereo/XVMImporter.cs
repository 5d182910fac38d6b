/*
 * Reads an XML configuration file from xvmPath and rebuilds a Unity hierarchy under a given root.
 * Each Node element becomes a GameObject with a local displacement, and its child elements add
 * cameras, ART trackers, windows, screen portals and network cullers. ReadScene works in two
 * phases: the recursive node parse records IDs in parsedID and queues window camera targets and
 * camera-to-screen links, and FillOpenGLWindows and FillCameras resolve them afterwards, so an ID
 * may be referenced before the element declaring it. The tracking origin and ART settings are read
 * before the nodes so trackers can bind to that origin. ReadNetwork runs only the network step,
 * which writes into shared network and client settings objects.
 */
using UnityEngine;
using System.Globalization;
using System.Xml;

namespace XdeStereo
{
public class XVMImporter
{
	/// <summary>
	/// Both read methods only check that this file exists before loading it, so malformed XML makes
	/// XmlDocument.Load throw out of them.
	/// </summary>
	public string xvmPath;

	/// <summary>
	/// Loaded document shared by every parse method; ParseNetwork reads it directly, so a load must
	/// come first. ReadScene drops it afterwards, ReadNetwork keeps it.
	/// </summary>
	XmlDocument doc;
	/// <summary>
	/// Target of the rebuild, the parent for a created origin, and the frame the file's tracking
	/// origin pose is combined with.
	/// </summary>
	Transform stRoot;
	/// <summary>
    /// initialize transform
    /// </summary>
    /// <param name="stereoRoot"></param>
    /// <param name="addNetwork">also parse network information</param>
    /// <returns></returns>
	public bool ReadScene (Transform stereoRoot, bool addNetwork)
	{
		if (System.IO.File.Exists (xvmPath)) {
			doc = new XmlDocument ();
			doc.Load (xvmPath);

			// stRoot is assigned first because ClearRoot destroys its children and ParseTracking
			// reads its world pose.
			stRoot = stereoRoot;
			ClearRoot ();
			// Looking up an existing origin before ParseTracking lets that origin be moved instead
			// of a new one being created under the root.
			FindOrigin ();
			ParseTracking ();
			
			// Recreated on each read so IDs and queued links from an earlier call cannot collide;
			// ParseNodes fills them and the two fill passes consume them.
			parsedID = new System.Collections.Generic.Dictionary<int, Component> ();
			oglwindows = new System.Collections.Generic.List<OpenGlInfo> ();
			cameras = new System.Collections.Generic.List<CamInfo> ();
			ParseNodes ();

			// second phase, fill pointers
			FillOpenGLWindows ();
			// Runs after every node exists, because a camera's Screen ID may name a portal
			// declared later in the file.
			FillCameras ();

			if ( addNetwork )
			{
				ParseNetwork();
			}

			// Dropping the document means a later ParseNetwork call needs a fresh load.
			doc = null;
			return true;
		} else {
			Debug.LogWarning ("xvm not found");
			return false;
		}
	}
	
	/// <summary>
    /// only parse network, for use by VRXParser
    /// </summary>
	public bool ReadNetwork ()
	{
		// The root is left untouched here, and true is returned even when the file has no Network
		// element, since ParseNetwork's result is ignored.
		if (System.IO.File.Exists (xvmPath)) {
			doc = new XmlDocument ();
			doc.Load (xvmPath);

			ParseNetwork ();
			return true;
		}
		else {
			return false;
		}
	}

	void ClearRoot ()
	{
		// Iterates backwards because DestroyImmediate removes the child at once and shifts the
		// later indices, so counting forward would skip children.
		for (int i = stRoot.childCount - 1; i >= 0; i--)
		{
			MonoBehaviour.DestroyImmediate(stRoot.GetChild(i).gameObject);
		}
	}

	Transform trackingOrigin;
	/// <summary>
	/// Prefers an object tagged ORIGIN, then any XdeArtOrigin; if neither exists the field keeps
	/// whatever it held before.
	/// </summary>
	void FindOrigin ()
	{
		// find origin with array
		GameObject originGo = null;
		try {
			// FindGameObjectWithTag throws UnityException when the tag is not defined in the
			// project, hence the catch.
			originGo = GameObject.FindGameObjectWithTag("ORIGIN");
		} catch(UnityException) {
			Debug.LogWarning ("ORIGIN tag wasn't defined in this project yet, create an ART base frame");
			originGo = null;
		}

		if(originGo)
		{
			trackingOrigin = originGo.transform;
		} else {
			// small overkill for our purpose
			RalmeTor.Core.XdeArtOrigin origin = GameObject.FindAnyObjectByType(typeof(RalmeTor.Core.XdeArtOrigin)) as RalmeTor.Core.XdeArtOrigin;
			if (origin != null) {
				trackingOrigin = origin.transform;
			}
		}
	}

	/// <summary>
	/// Called only when the file gives an Origin and none was found; it runs after ClearRoot, so
	/// the new object survives under the root.
	/// </summary>
	void CreateOrigin ()
	{
		GameObject originGo = new GameObject ("ART origin");
		originGo.transform.parent = stRoot;
		trackingOrigin = originGo.transform;
	}


	void ParseTracking()
	{
		XmlNode trk = doc.SelectSingleNode ("/XdeVirtualRealityFile/Tracking");
		if (trk != null) {
			XmlNode origin = trk.SelectSingleNode ("./Origin");
			if (origin != null) {
				xde.unity.math.Displacement d = ReadDisplacement (origin);
				// The file's origin pose is combined with the root's world displacement and
				// written to the origin as a world pose, so the root's placement affects where the
				// origin lands.
				xde.unity.math.Displacement r = xde.unity.math.Displacement.FromTransformWorld (stRoot) * d;

				if (trackingOrigin == null) {
					CreateOrigin ();
				}
				r.ToTransformWorld (trackingOrigin);
			}

			// Settings change only when both the settings object and an ARTTracker element exist;
			// each attribute is optional, and int.Parse and bool.Parse throw on values they cannot
			// read.
			RalmeTor.Core.XdeArtSettings settings = RalmeTor.Core.XdeArtSettings.getARTSettings ();
			XmlNode art = trk.SelectSingleNode ("./ARTTracker");
			if (settings != null && art != null) {
				XmlAttribute dPort = art.Attributes ["DTrackPort"];
				if (dPort != null) {
					settings.artPort = int.Parse (dPort.Value);
				}

				XmlAttribute isYUp = art.Attributes ["YUP"];
				if (isYUp != null) {
					settings.isYUp = bool.Parse (isYUp.Value);
				}

				XmlAttribute host = art.Attributes ["HostAddress"];
				if (host != null) {
					settings.hostAddress = host.Value;
				}
			}
		}
	}

	void ParseNodes ()
	{
		// The absolute path selects only top-level Node elements; nested nodes are reached through
		// ParseNode's recursion.
		XmlNodeList scene = doc.DocumentElement.SelectNodes ("/XdeVirtualRealityFile/Components/Node");
		if (scene.Count == 0) {
			// With no nodes, no IDs are registered, so the fill passes later resolve nothing.
			Debug.LogWarning ("xvmdoesn't feature any scene");
			return;
		}
		foreach (XmlNode node in scene) {
			ParseNode (node, stRoot);
		}
	}

	// store components by ID
	System.Collections.Generic.Dictionary<int, Component> parsedID;
	// store window info for 2nd phase
	private class OpenGlInfo
	{
		public XdeZMQOpenGlWindow window;
		/// <summary>
		/// Camera targets read from the Window element, resolved against parsedID in
		/// FillOpenGLWindows.
		/// </summary>
		public System.Collections.Generic.List<CTInfo> ctInfos;
	}
	System.Collections.Generic.List<OpenGlInfo> oglwindows;
	// store camera info for 2nd phase
	private class CamInfo
	{
		public Camera cam;
		/// <summary>
		/// An ID looked up in parsedID, not a display index.
		/// </summary>
		public int screen;
	}
	System.Collections.Generic.List<CamInfo> cameras;
	
	
	/// <summary>
	/// Builds the subtree depth-first, so a node's children are created only after its own
	/// components.
	/// </summary>
	void ParseNode (XmlNode doc_node, Transform parent_t)
	{
		// name from tag or it's default name
		string name= ReadName (doc_node); 
		GameObject go;
		if(name != null) {
			go = new GameObject (name);
		} else {
			go = new GameObject ();
		}
		go.transform.parent = parent_t;

		xde.unity.math.Displacement d = ReadDisplacement (doc_node);
		d.ToTransformLocal (go.transform);
		// A Node's ID is registered with its Transform, while a Screen's ID is registered with its
		// portal; FillCameras casts with as, so a camera whose Screen names a Node ID gets a null
		// portal.
		ReadID (doc_node, go.transform);
		
		// components
		ParseCamera (doc_node, go);
		ParseTracker (doc_node, go);
		ParseWindow (doc_node, go);
		ParseScreen (doc_node, go);
		// Runs last so a NetworkSwitch Target can match components this node added above;
		// components from child nodes do not exist yet.
		ParseCuller(doc_node, go);
		
		// process children
		XmlNodeList children = doc_node.SelectNodes ("./Node");
		foreach (XmlNode cnode in children) {
			ParseNode (cnode, go.transform);
		}
	}

	/// <summary>
	/// Nodes and screens share one ID space; a repeated ID throws ArgumentException and stops
	/// ReadScene with the hierarchy half built, and a non-integer throws from int.Parse.
	/// </summary>
	void ReadID (XmlNode node, Component c)
	{
		XmlAttribute id_attr = node.Attributes ["ID"];
		if (id_attr != null) {
			int id = int.Parse (id_attr.Value);
			if(parsedID.ContainsKey (id)) {
				throw new System.ArgumentException ("two identical ID in xvrf");
			}
			parsedID [id] = c;
		}
	}

	string ReadName (XmlNode node)
	{
		XmlAttribute name_attr = node.Attributes ["Name"];
		if (name_attr != null) {
			return name_attr.Value;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Starts from identity and applies each attribute only when it has exactly the expected count
	/// of comma-separated values, so Position "1,2" is ignored and leaves the position at zero.
	/// Invariant culture makes "0.5" parse regardless of locale; Orientation is taken as x,y,z,w,
	/// in the Quaternion constructor's order.
	/// </summary>
	xde.unity.math.Displacement ReadDisplacement (XmlNode node)
	{
		xde.unity.math.Displacement d = xde.unity.math.Displacement.identity;
		XmlAttribute place_attr = node.Attributes ["Position"];
		if (place_attr != null) {
			string[] val = place_attr.Value.Split (',');
			if (val.Length == 3) {
				d.position = new Vector3(
					float.Parse (val [0], CultureInfo.InvariantCulture),
					float.Parse (val [1], CultureInfo.InvariantCulture),
					float.Parse (val [2], CultureInfo.InvariantCulture));
			}
		}
		
		place_attr = node.Attributes ["Orientation"];
		if (place_attr != null) {
			string[] val = place_attr.Value.Split (',');
			if (val.Length == 4) {
				d.rotation = new Quaternion (
					float.Parse (val [0], CultureInfo.InvariantCulture),
					float.Parse (val [1], CultureInfo.InvariantCulture),
					float.Parse (val [2], CultureInfo.InvariantCulture),
					float.Parse (val [3], CultureInfo.InvariantCulture));
			}
		}
		return d;
	}

	void ParseScreen (XmlNode doc_node, GameObject go)
	{
		XmlNodeList cameras = doc_node.SelectNodes ("./Screen");
		foreach (XmlNode cnode in cameras) {
			// One portal per Screen element; its ID is what a camera's Screen attribute links to.
			XdeScreenPortal portal = go.AddComponent<XdeScreenPortal> ();
			ReadID(cnode, portal);
			
			XmlAttribute val = cnode.Attributes ["W"];
			if (val != null) {
				portal.w = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["H"];
			if (val != null) {
				portal.h = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
		}
	}

	void ParseCuller (XmlNode doc_node, GameObject go)
	{
		XmlNodeList culler = doc_node.SelectNodes ("./NetworkSwitch");
		foreach (XmlNode cnode in culler) {
			XdeNetwork.XdeNetworkCuller nc = go.AddComponent<XdeNetwork.XdeNetworkCuller> ();
			XmlAttribute filter = cnode.Attributes ["ProcessID"];
			if (filter != null) {
				nc.filter = filter.Value;
			}
			filter = cnode.Attributes ["Mode"];
			if (filter != null) {
				// Enum.Parse matches member names case-sensitively and also accepts numeric
				// strings; an unknown value leaves the rule at its default.
				try {
					nc.rule = (XdeNetwork.XdeNetworkCuller.Mode)System.Enum.Parse (typeof(XdeNetwork.XdeNetworkCuller.Mode), filter.Value);
				} catch (System.ArgumentException) {
					// failure to parse
				}
			}
			filter = cnode.Attributes ["Target"];
			if (filter != null) {
				// Compares the simple type name with the components currently on this object, and
				// the first match wins; no match leaves targetComponent unset.
				foreach (Component c in go.GetComponents<Component>()) {
					if (c.GetType().Name == filter.Value)
					{
						nc.targetComponent = c;
						break;
					}
				}
			}
		}
	}

	void ParseWindow (XmlNode doc_node, GameObject go)
	{
		XmlNodeList windows = doc_node.SelectNodes ("./Window");
		foreach (XmlNode cnode in windows) {
			// A Window is built as an OpenGL window unless OpenGL is explicitly false.
			bool opengl = true;
			XmlAttribute winAttr = cnode.Attributes ["OpenGL"];
			if(winAttr != null) {
				opengl = bool.Parse (winAttr.Value);
			}
			if(opengl) {
				BuildOpenGlWindow(cnode, go);
			} else {
				BuildWindow(cnode, go);
			}
		}
	}
	
	void BuildOpenGlWindow(XmlNode node, GameObject go)
	{
		XdeZMQOpenGlWindow win = go.AddComponent<XdeZMQOpenGlWindow> ();
		XmlAttribute attr = node.Attributes ["W"];
		if (attr != null) {
			win.width = int.Parse (attr.Value);
		}
		attr = node.Attributes ["H"];
		if (attr != null) {
			win.height = int.Parse (attr.Value);
		}
		attr = node.Attributes ["Left"];
		if (attr != null) {
			win.left = int.Parse (attr.Value);
		}
		attr = node.Attributes ["Top"];
		if (attr != null) {
			win.top = int.Parse (attr.Value);
		}
		attr = node.Attributes ["SyncMode"];
		if (attr != null) {
			// Levels are cumulative: SyncMode 2 sets useSync and useDoubleBarrier, 3 or more adds
			// useNvswap, and 0 or less leaves all three unchanged.
			int opt = int.Parse (attr.Value);
			if(opt>0) win.useSync=true;
			if(opt>1) win.useDoubleBarrier=true;
			if(opt>2) win.useNvswap=true;
		}

		// Targets are only queued here because the nodes they name may not have been parsed yet.
		ParseCameraTrackers(win, node);
	}

	private struct CTInfo
	{
		public int node_id;
		/// <summary>
		/// Copied into XdeCameraSignal.type; both fields stay 0 when the CamTarget lacks the
		/// attribute.
		/// </summary>
		public int mode;
	}

	/// <summary>
	/// Plain windows carry no camera targets and are never queued for the second pass.
	/// </summary>
	void BuildWindow(XmlNode node, GameObject go)
	{
		XdeWindowControl win = go.AddComponent<XdeWindowControl> ();
		XmlAttribute attr = node.Attributes ["W"];
		if (attr != null) {
			win.w = int.Parse (attr.Value);
		}
		attr = node.Attributes ["H"];
		if (attr != null) {
			win.h = int.Parse (attr.Value);
		}
		attr = node.Attributes ["Left"];
		if (attr != null) {
			win.left = int.Parse (attr.Value);
		}
		attr = node.Attributes ["Top"];
		if (attr != null) {
			win.top = int.Parse (attr.Value);
		}
	}

	void FillOpenGLWindows ()
	{
		// The list is reused across windows; ToArray copies it, so clearing it for the next window
		// leaves the assigned array intact.
		System.Collections.Generic.List<XdeCameraSignal> sigs = new System.Collections.Generic.List<XdeCameraSignal>();
		foreach(OpenGlInfo info in oglwindows) {
			sigs.Clear();
			foreach(CTInfo ci in info.ctInfos) {
				// Unknown IDs are skipped silently, and every resolved target adds a new
				// XdeCameraSignal, so one ID named by two windows gets two signals.
				if(parsedID.ContainsKey(ci.node_id)) {
					XdeCameraSignal cs = parsedID [ci.node_id].gameObject.AddComponent<XdeCameraSignal> ();
					cs.type = ci.mode;
					sigs.Add(cs);
				}
			}
			
			// If no target resolves, the window's signals keep their previous value.
			if (sigs.Count > 0) {
				info.window.signals = sigs.ToArray ();
			}
		}
	}

	void FillCameras ()
	{
		foreach(CamInfo ci in cameras) {
			if (parsedID.ContainsKey (ci.screen)) {
				XdeScreenPortal sp = parsedID [ci.screen] as XdeScreenPortal;
				XdeScreenProjector cvp = ci.cam.gameObject.AddComponent<XdeScreenProjector> ();
				cvp.mPortal = sp;
				cvp.holoMode = true;
			} else {
				// A Screen ID matching no registered component only logs a warning, and the camera
				// gets no projector.
				Debug.LogWarning("ci.screen " + ci.screen.ToString());
			}
		}
	}

	void ParseCameraTrackers (XdeZMQOpenGlWindow win, XmlNode quadNode)
	{
		OpenGlInfo winfo = new OpenGlInfo ();
		winfo.window = win;
		winfo.ctInfos = new System.Collections.Generic.List<CTInfo> ();
		
		// second run for camera targets
		XmlNodeList targets = quadNode.SelectNodes ("./CamTarget");
		foreach(XmlNode trknode in targets) {
			CTInfo ci;
			ci.node_id = 0;
			ci.mode = 0;

			XmlAttribute ctid = trknode.Attributes ["ID"];
			if (ctid != null) {
				ci.node_id = int.Parse (ctid.Value);
			}
			ctid = trknode.Attributes ["Type"];
			if (ctid != null) {
				ci.mode = int.Parse (ctid.Value);
			}
			winfo.ctInfos.Add (ci);
		}
		
		// Every OpenGL window is queued, even one without CamTarget elements.
		oglwindows.Add (winfo);
	}

	void ParseCamera (XmlNode doc_node, GameObject go)
	{
		XmlNodeList camNodes = doc_node.SelectNodes ("./Camera");
		foreach (XmlNode cnode in camNodes) {
			Camera cam = go.AddComponent<Camera> ();
			XmlAttribute val = cnode.Attributes ["VFOV"];
			if (val != null) {
				cam.fieldOfView = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["Near"];
			if (val != null) {
				cam.nearClipPlane = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["Far"];
			if (val != null) {
				cam.farClipPlane = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["AspectRatio"];
			if (val != null) {
				cam.aspect = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["Rendering"];
			if (val != null) {
				try {
					cam.renderingPath = (RenderingPath)System.Enum.Parse (typeof(RenderingPath), val.Value);
				} catch (System.ArgumentException) {
					// failure to parse
				}
			}
			val = cnode.Attributes ["L"];
			// Starts as the full viewport; each edge attribute moves only that edge, so L=0.5
			// alone gives x 0.5 and width 0.5, because setting xMin keeps xMax.
			Rect r=new Rect(0, 0, 1, 1);
			if (val != null) {
				r.xMin = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["T"];
			if (val != null) {
				r.yMin = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["R"];
			if (val != null) {
				r.xMax = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			val = cnode.Attributes ["B"];
			if (val != null) {
				r.yMax = float.Parse (val.Value, CultureInfo.InvariantCulture);
			}
			cam.rect = r;
			
			val = cnode.Attributes ["Screen"];
			if (val != null) {
				// link for the second pass
				CamInfo ci = new CamInfo();
				ci.cam = cam;
				// Stored as an ID for FillCameras to resolve after all nodes exist.
				ci.screen = int.Parse(val.Value);
				cameras.Add(ci);
			}
		}
	}

	public bool addArt = true;

	void ParseTracker (XmlNode doc_node, GameObject go)
	{
		XmlNodeList trackers = doc_node.SelectNodes ("./Tracker");
		foreach (XmlNode trknode in trackers) {
			XmlAttribute trkAttr = trknode.Attributes ["Type"];
			// Only ART trackers are handled; any other Type is ignored.
			if (trkAttr != null && trkAttr.Value == "ART") {
				RalmeTor.Core.Device.ArtTransform dt = go.AddComponent<RalmeTor.Core.Device.ArtTransform> ();
				trkAttr = trknode.Attributes ["ID"];
				if (trkAttr != null) {
					dt.bodyId = int.Parse (trkAttr.Value);
				}
				trkAttr = trknode.Attributes ["AbsolutePos"];
				if (trkAttr != null) {
					dt.absolute = bool.Parse (trkAttr.Value);
				}
				trkAttr = trknode.Attributes ["Origin"];
				// The base frame binds only when the Origin attribute equals the origin object's
				// name, which for a created origin is "ART origin".
				if (trkAttr != null && trackingOrigin != null && trkAttr.Value == trackingOrigin.name) {
					dt.baseFrame = trackingOrigin;
				}
			}
		}
	}

	public XdeNetwork.ReplicaDescription FillReplica(XmlNode node)
	{
		XdeNetwork.ReplicaDescription rep = new XdeNetwork.ReplicaDescription();

		XmlAttribute attr = node.Attributes ["id"];
		if (attr != null) {
			rep.id = attr.Value;
		}
		attr = node.Attributes ["role"];
		if (attr != null) {
			rep.role = attr.Value;
		}

		// Read after id and role, so a name attribute overrides both; missing attributes leave the
		// description's defaults.
		attr = node.Attributes ["name"];
		if (attr != null) {
			rep.id = attr.Value;
			rep.role = attr.Value;
		}

		attr = node.Attributes ["address"];
		if (attr != null) {
			rep.address = attr.Value;
		}
		attr = node.Attributes ["location"];
		if (attr != null) {
			rep.location = attr.Value;
		}
		attr = node.Attributes ["realm"];
		if (attr != null) {
			rep.serverRealm = attr.Value;
		}
		attr = node.Attributes ["ws"];
		if (attr != null) {
			rep.useWebSocket = bool.Parse (attr.Value);
		}
		attr = node.Attributes ["active"];
		if (attr != null) {
			rep.active = bool.Parse (attr.Value);
		}
		attr = node.Attributes ["appname"];
		if (attr != null) {
			rep.appname = attr.Value;
		}
		return rep;
	}

	public bool ParseNetwork ()
	{
		XmlNode net = doc.SelectSingleNode ("/XdeVirtualRealityFile/Network");
		// Without a Network element neither settings object is touched.
		if (net == null) {
			return false;
		}

		XdeNetwork.NetworkSettings ns = XdeNetwork.NetworkSettings.getNetworkSettings ();
		XdeNetwork.ClientSettings cs = XdeNetwork.ClientSettings.getClientSettings ();

		// for each server tag
		XmlNodeList servers = net.SelectNodes("./Server");
		// Only the first Server element's address is used.
		if(servers.Count > 0) {
			XmlAttribute IPAttr = servers[0].Attributes["address"];
			if(IPAttr != null) {
				cs.desc.connection.serverAddress = IPAttr.Value;
			}
		}

		// clients
		ns.replicas.Clear ();
		XmlNodeList clients = net.SelectNodes("./Slave");
		for (int cid = 0; cid < clients.Count; ++cid) {
			XmlNode slave = clients [cid];
			XdeNetwork.ReplicaDescription rep = FillReplica(slave);
			ns.replicas.Add(rep);
		}

		// replicas
		XmlNodeList replicas = net.SelectNodes("./Replica");
		for (int cid = 0; cid < replicas.Count; ++cid) {
			XmlNode slave = replicas[cid];
			XdeNetwork.ReplicaDescription rep = FillReplica(slave);
			ns.replicas.Add(rep);
		}

		XmlNodeList apps = net.SelectNodes ("./Application");
		// Only the first Application element is read; each of its folder attributes is optional.
		if (apps.Count > 0) {
			XmlNode app = apps[0];
			XmlAttribute folderAttr = app.Attributes["folder"];
			if(folderAttr != null) {
				ns.app_folder = folderAttr.Value;
			}
			folderAttr = app.Attributes["shared_folder"];
			if(folderAttr != null) {
				ns.shared_folder_path = folderAttr.Value;
			}
		}

		return true;
	}
}

}
