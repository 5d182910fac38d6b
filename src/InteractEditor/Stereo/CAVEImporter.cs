/*
 * Imports a virtual reality configuration file into the Unity editor and rebuilds the hierarchy
 * under a given stereo root. For .xvm XML files it clears the root, finds or creates the tracking
 * origin, and applies tracker settings. It then walks the Node tree depth-first, creating
 * GameObjects with cameras, trackers, windows, screen portals and network cullers. Elements with
 * an ID go into a shared dictionary during the walk. Window camera targets and camera screen links
 * are buffered and linked in a second pass, so a reference may point to an element later in the
 * file. Render textures are shared through a dictionary keyed by rt_id, and .vrx files are handed
 * to a separate parser and builder.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using UnityEditor;
using System.Globalization;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using XdeStereo;
using xde.unity.math;
using Interact.Server;
using XdeNetwork;
using Interact.Simulation;

namespace InteractEditor.Stereo
{
    /// <summary>
    /// xvm to unity hierarchy
    /// </summary>
    public class CAVEImporter
    {
        /// <summary>
        /// Must be set before GenerateFromFile or ApplyNetworkSettings. The format is chosen by
        /// whether the path contains ".xvm", checked first, or ".vrx".
        /// </summary>
        public string vrPath; // contains the path to the file, loaded on callback
        /// <summary>
        /// Holds the loaded XML only during an import; GenerateFromFile sets it back to null at the
        /// end, so every method reading it must run in between.
        /// </summary>
        XmlDocument m_document; // current xvrf structure in activity

        /// <summary>
        /// Its children are destroyed and rebuilt on import; it also becomes the parent of
        /// top-level Nodes and of a newly created origin.
        /// </summary>
        Transform m_stereoRoot;     // stereo root node, holds hierarchy of virtual reality configuration
        /// <summary>
        /// Stays as it was when neither a tagged object nor an XdeArtOrigin is found and the file
        /// has no Origin element; trackers then get no base frame.
        /// </summary>
        Transform m_trackingOrigin; // origin used for tracking, can be any external reference frame
        /// <summary>
        /// Node and Screen IDs share this one key space. A Node's entry is its Transform and a
        /// Screen's is its XdeScreenPortal; filled during ParseNodes and read by FillOpenGLWindows
        /// and FillCameras.
        /// </summary>
        Dictionary<int, Component> m_parsedID;           // keep a track of nodes that have an xvrf ID, so that we can retrieve them at the end of the import
        /// <summary>
        /// Keyed by rt_id; recreated in ParseNodes, so each xvm import starts with no shared
        /// textures.
        /// </summary>
        Dictionary<int, RenderTexture> m_renderTexInfos; // keep a track of render textures that have been instanciated, to avoid duplicating them
        /// <summary>
        /// One entry per OpenGL window, with its camera targets still held as raw IDs until
        /// FillOpenGLWindows links them.
        /// </summary>
        List<OpenGlInfo> m_glwindows;           // buffers OpenGL window, for SlideCaster, we need to make connection after installing components
        /// <summary>
        /// Holds only cameras carrying a Screen attribute, linked to their portal in FillCameras
        /// once all IDs are known.
        /// </summary>
        List<CamInfo> m_cameras;                // buffers cameras

        /// <summary>
        /// since this involved structural change of stereoRoot, I don't allow the undo
        /// </summary>
        public bool GenerateFromFile(Transform p_stereoRoot)
        {
            // A missing file logs a warning and returns false. An existing file whose path
            // contains neither extension skips both branches and still returns true at the end.
            if (System.IO.File.Exists(vrPath))
            {
                if (vrPath.Contains(".xvm"))
                {
                    m_document = new XmlDocument();
                    m_document.Load(vrPath);

                    m_stereoRoot = p_stereoRoot;

                    // Order matters here. FindOrigin must precede ParseTracking, which may create
                    // the origin under the freshly cleared root so it survives. Trackers built in
                    // ParseNodes then compare their Origin attribute against that origin.
                    ClearRoot();
                    FindOrigin();
                    ParseTracking();

                    // Created fresh before ParseNodes fills them, so nothing buffered by an
                    // earlier import gets linked.
                    m_parsedID = new Dictionary<int, Component>();
                    m_glwindows = new List<OpenGlInfo>();
                    m_cameras = new List<CamInfo>();

                    ParseNodes();
                    // Runs after the walk, so a Node named "Screens" coming from the file is kept
                    // and no second one is made.
                    AddScreensNode(p_stereoRoot);

                    // The two linking passes must follow ParseNodes, because a target or camera
                    // may reference an ID declared later in the file.
                    FillOpenGLWindows();
                    FillCameras();

                    // Loads the same file again into m_document and parses its Network element;
                    // the returned flag is ignored here.
                    ApplyNetworkSettings();

                    m_document = null;  // release the resource

                    // Writes the client application name into the shared client settings after
                    // every xvm import that gets this far.
                    XdeNetwork.ClientSettings cs = ClientSettings.getClientSettings();
                    cs.desc.appName = "Interact_Build.exe";

                    return true;
                }
                else if (vrPath.Contains(".vrx"))
                {
                    // A .vrx file goes through its own parser and builder; Read returning null
                    // ends the import with an error and false.
                    VRXParser parser = new VRXParser();
                    parser.vrxPath = vrPath;
                    var ret = parser.Read();
                    if (ret == null)
                    {
                        Debug.LogError("File not found or invalid");
                        return false;
                    }
                    VRXBuilder builder = new VRXBuilder(ret);
                    builder.CreateImmersiveScene(p_stereoRoot.gameObject);
                    AddScreensNode(p_stereoRoot);
                    // Network settings are touched only when the file lists at least one network
                    // entry.
                    if (ret.network.Count > 0)
                    {
                        builder.UpdateNetworkSettings();
                    }

                    return true;
                }
            }
            else
            {
                Debug.LogWarning("xvm not found");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the file again by itself, so it works without a prior GenerateFromFile. It returns
        /// true only from the .xvm branch, even when that file has no Network element. The .vrx
        /// branch updates settings when there are network entries and then falls through to false,
        /// as does a missing file.
        /// </summary>
        public bool ApplyNetworkSettings()
        {
            if (System.IO.File.Exists(vrPath))
            {
                if (vrPath.Contains(".xvm"))
                {
                    m_document = new XmlDocument();
                    // Leaves m_document holding this document; when called from GenerateFromFile,
                    // that method clears it afterwards.
                    m_document.Load(vrPath);

                    ParseNetwork();

                    return true;
                }
                else if (vrPath.Contains(".vrx") == true)
                {
                    VRXParser parser = new VRXParser();
                    parser.vrxPath = vrPath;
                    var ret = parser.Read();
                    if (ret == null)
                    {
                        Debug.LogError("File not found or invalid");
                        return false;
                    }
                    VRXBuilder builder = new VRXBuilder(ret);
                    if (ret.network.Count > 0)
                    {
                        builder.UpdateNetworkSettings();
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// The CAVE export finds the stereo root as the parent of the node named Screens; a file without one (a holo
		/// scene saved with XDE/Save VR File, a .vrx) gets an empty Screens node under the root.
		/// </summary>
		static void AddScreensNode(Transform p_stereoRoot)
		{
			// Find looks only at direct children, so a Screens node deeper in the hierarchy does
			// not count. SetParent with false keeps the new node's identity local pose under the
			// root.
			if (p_stereoRoot.Find("Screens") == null)
				new GameObject("Screens").transform.SetParent(p_stereoRoot, false);
		}

		void ClearRoot()
		{
			//--- destroy existing hierarchy (in reverse order, so that child indices stay valid)
			for (int i = m_stereoRoot.childCount - 1; i >= 0; i--)
			{
				// Destroying through Undo records each removal with the editor's undo system.
				Undo.DestroyObjectImmediate(m_stereoRoot.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Looks first for an object tagged ORIGIN. FindGameObjectWithTag throws UnityException
		/// when the tag is not defined in the project, which is caught and treated as not found.
		/// Otherwise it falls back to the first XdeArtOrigin in the scene. If neither exists,
		/// m_trackingOrigin keeps whatever value it had.
		/// </summary>
		void FindOrigin()
		{
			GameObject origin = null;
			try {
				origin = GameObject.FindGameObjectWithTag("ORIGIN");
			}
			catch (UnityException) {
				//--- class of error 
				Debug.LogWarning("ORIGIN tag wasn't defined in this project yet, create an ART base frame");
				origin = null;
			}
			if (origin != null)
			{
				m_trackingOrigin = origin.transform;
			}
			else  // search for a ArtOrigin component
			{
				XdeArtOrigin xao = UnityEngine.Object.FindFirstObjectByType(typeof(XdeArtOrigin)) as XdeArtOrigin;
				if (xao != null)
				{
					m_trackingOrigin = xao.transform;
				}
			}
		}

		/// <summary>
		/// Builds an origin node with a calibration-frame model as its child, adds XdeArtOrigin
		/// through Undo and makes sure the ORIGIN tag exists. It then parents the node under the
		/// stereo root and makes it the tracking origin. Called only from ParseTracking, when the
		/// file has an Origin element and no origin was found.
		/// </summary>
		void CreateOrigin()
		{
			//--- create origin frame as a node
			GameObject goOrigin = new GameObject("ART origin");
			GameObject goFrame = UnityEngine.Object.Instantiate(AssetDatabase.LoadAssetAtPath<GameObject>("Packages/com.dalralix.xsm2/Resources/art_set_square.3ds"));
			goFrame.name = "Calibration frame";
			goFrame.transform.SetParent(goOrigin.transform);
			//--- create default ORIGIN tag
			Undo.AddComponent<XdeArtOrigin>(goOrigin);
			CheckOriginTagExistence();
			//--- more conveniency: making artorigin tag the last node
			goOrigin.transform.parent = m_stereoRoot;
			m_trackingOrigin = goOrigin.transform;
		}

		/// <summary>
		/// Edits the project's TagManager asset through SerializedObject. It scans the tags array
		/// for ORIGIN and, if absent, inserts it at index 0; ApplyModifiedProperties writes the
		/// change back. When the tag already exists, nothing changes.
		/// </summary>
		static void CheckOriginTagExistence()
		{
			//--- check if origin tag exists
			SerializedObject tagManager = new SerializedObject(UnityEditor.AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);
			SerializedProperty tagsProp = tagManager.FindProperty("tags");
			//--- assert if the tag exist
			string newTag = "ORIGIN";
			bool found = false;
			for (int i = 0; i < tagsProp.arraySize; i++)
			{
				if (tagsProp.GetArrayElementAtIndex(i).stringValue.Equals(newTag))
				{
					found = true;
					break;
				}
			}
			//--- not found, create the first element as origin
			if (found == false)
			{
				tagsProp.InsertArrayElementAtIndex(0);
				tagsProp.GetArrayElementAtIndex(0).stringValue = newTag;
			}
			tagManager.ApplyModifiedProperties();
		}

		void ParseTracking()
		{
			// Everything below is skipped when the file has no Tracking element.
			XmlNode tnode = m_document.SelectSingleNode("/XdeVirtualRealityFile/Tracking");
			if (tnode != null)
			{
				//--- origin (must be parsed in advance, so that base frame of trackers can be properly set)
				XmlNode onode = tnode.SelectSingleNode("./Origin");
				if (onode != null)
				{
					// The file's origin pose is taken relative to the stereo root and composed
					// with the root's world transform. For example, an unrotated root at world
					// (0,1,0) with Position "2,0,0" puts the origin at world (2,1,0).
					Displacement d = ReadDisplacement(onode);
					//--- in Unity, we apply a root world displacement to the origin => produce a transform composition
					Displacement dsum = Displacement.FromTransformWorld(m_stereoRoot) * d;
					//--- create a new origin if no original was found
					if (m_trackingOrigin == null) CreateOrigin();
					//--- write to serialized field
					dsum.ToTransformWorld(m_trackingOrigin);
				}

				//--- ART port
				XdeArtSettings art_settings = XdeArtSettings.getARTSettings();
				XmlNode artnode = tnode.SelectSingleNode("./ARTTracker");
				// The block runs only when both the settings asset and the ARTTracker element
				// exist. Only attributes present in the file overwrite settings; the rest keep
				// their values. int.Parse and bool.Parse throw on malformed text, and bool.Parse
				// accepts true or false in any letter case. SetDirty marks the asset so the editor
				// saves it.
				if (art_settings != null && artnode != null)
				{
					XmlAttribute attr;
					//--- parse attributes
					attr = artnode.Attributes["DTrackPort"];
					if (attr != null)
					{ art_settings.artPort = int.Parse(attr.Value); }
					attr = artnode.Attributes["YUP"];
					if (attr != null)
					{ art_settings.isYUp = bool.Parse(attr.Value); }
					attr = artnode.Attributes["HostAddress"];
					if (attr != null)
					{ art_settings.hostAddress = attr.Value; }
					EditorUtility.SetDirty(art_settings);
				}

				//--- Optitrack settings
				XdeOptitrackSettings optitrack_settings = XdeOptitrackSettings.getOptitrackSettings();
				XmlNode optitracknode = tnode.SelectSingleNode("./OptitrackTracker");
				// Same rule as the block above: present attributes overwrite settings, the port is
				// parsed as an integer, and the other three are copied as strings.
				if (optitrack_settings != null && optitracknode != null)
				{
					XmlAttribute attr;
					//--- parse attributes
					attr = optitracknode.Attributes["OptitrackPort"];
					if (attr != null)
					{ optitrack_settings.port = int.Parse(attr.Value); }
					attr = optitracknode.Attributes["OptitrackNatnetServer"];
					if (attr != null)
					{
						optitrack_settings.natnetServer = attr.Value;
					}
					attr = optitracknode.Attributes["OptitrackNatnetClient"];
					if (attr != null)
					{
						optitrack_settings.natnetClient = attr.Value;
					}
					attr = optitracknode.Attributes["OptitrackHostAddress"];
					if (attr != null)
					{
						optitrack_settings.hostAddress = attr.Value;
					}
					EditorUtility.SetDirty(optitrack_settings);
				}
			}
		}

		void ParseNodes()
		{
			// Selects only top-level Node elements under Components; nested ones are reached
			// through ParseNode's recursion.
			XmlNodeList nodelist = m_document.DocumentElement.SelectNodes("/XdeVirtualRealityFile/Components/Node");
			// Reset before the empty check, so the dictionary exists even when the file has no
			// nodes and the import returns early with an empty root.
			m_renderTexInfos = new Dictionary<int, RenderTexture>();
			if (nodelist.Count == 0) { UnityEngine.Debug.LogWarning("Configuration file doesn't feature any scene"); return; }
			foreach (XmlNode node in nodelist)
			{
				ParseNode(node, m_stereoRoot);
			}
		}

		/// <summary>
		/// Creates one GameObject per Node and sets its local pose from Position and Orientation.
		/// It records the Transform under the Node's ID, adds components for the Node's child
		/// elements, then recurses into nested Node elements depth-first. A Node without a Name
		/// gets Unity's default GameObject name.
		/// </summary>
		void ParseNode(XmlNode p_doc_node, Transform p_parent_t)
		{
			string n = ReadName(p_doc_node);

			GameObject go;
			if (n != null) { go = new GameObject(n); }
			else { go = new GameObject(); }

			// The parent is set before the pose, so ToTransformLocal writes position and rotation
			// relative to the parent.
			go.transform.parent = p_parent_t;
			Displacement d = ReadDisplacement(p_doc_node);
			d.ToTransformLocal(go.transform);
			// Registered before the Screen children, whose IDs go into the same dictionary; a
			// Screen reusing its Node's ID therefore throws.
			ReadID(p_doc_node, go.transform);

			XmlAttribute head_node_attribute = p_doc_node.Attributes["HeadNode"]; // obsolete, will be deleted in future
			// ParseCuller comes last because its Target looks up components by type name among
			// those already on this GameObject. It can match the Camera, tracker, window or portal
			// added by the calls above.
			ParseCamera(p_doc_node, go);
			ParseTracker(p_doc_node, go);
			ParseWindow(p_doc_node, go);
			ParseScreen(p_doc_node, go);
			ParseCuller(p_doc_node, go);

			foreach (XmlNode child in p_doc_node.SelectNodes("./Node"))
			{
				ParseNode(child, go.transform);
			}
		}

		void ReadID(XmlNode p_node, Component p_component)
		{
			// No ID attribute means nothing is recorded. A repeated ID throws ArgumentException,
			// aborting the import with the hierarchy half built; non-numeric text throws
			// FormatException from int.Parse.
			XmlAttribute attr = p_node.Attributes["ID"];
			if (attr != null)
			{
				int id = int.Parse(attr.Value);
				if (m_parsedID.ContainsKey(id))
				{
					throw new System.ArgumentException("two identical ID in xvrf");
				}
				else
				{
					m_parsedID[id] = p_component;
				}
			}
		}

		string ReadName(XmlNode p_node)
		{
			XmlAttribute attr = p_node.Attributes["Name"];
			if (attr != null) { return attr.Value; }
			return null;
		}

		Displacement ReadDisplacement(XmlNode p_node)
		{
			// Starts from identity, so an absent or malformed attribute leaves that part
			// unchanged.
			Displacement d = Displacement.identity;

			//--- position
			XmlAttribute pos_attr = p_node.Attributes["Position"];
			if (pos_attr != null)
			{
				// Needs exactly three comma-separated numbers; any other count is ignored.
				// Invariant culture makes "1.5,0,-2" give (1.5, 0, -2) on every system locale.
				string[] values = pos_attr.Value.Split(new char[] { ',' });
				if (values.Length == 3)
				{
					d.position = new Vector3(float.Parse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture),
									float.Parse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture),
									float.Parse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture));
				}
			}

			//--- orientation
			pos_attr = p_node.Attributes["Orientation"];
			if (pos_attr != null)
			{
				string[] values = pos_attr.Value.Split(new char[] { ',' });
				// Needs exactly four numbers, taken in quaternion order x, y, z, w; any other
				// count keeps the identity rotation.
				if (values.Length == 4)
				{
					d.rotation = new Quaternion(float.Parse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture),
									float.Parse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture),
									float.Parse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture),
									float.Parse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture));
				}
			}

			return d;
		}

		void ParseScreen(XmlNode p_doc_node, GameObject p_go)
		{
			// Each Screen child adds its own XdeScreenPortal, so several Screen elements give
			// several portals on one GameObject. Each portal's ID is recorded for FillCameras.
			foreach (XmlNode child in p_doc_node.SelectNodes("./Screen"))
			{
				XdeScreenPortal userScreen = p_go.AddComponent<XdeScreenPortal>();

				ReadID(child, userScreen);

				//--- width and height
				XmlAttribute attr = child.Attributes["W"];
				// W and H are floats read in invariant culture; absent ones keep the component's
				// defaults.
				if (attr != null)
				{
					userScreen.w = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["H"];
				if (attr != null)
				{
					userScreen.h = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
			}
		}

		void ParseCuller(XmlNode p_doc_node, GameObject p_go)
		{
			// Adds one XdeNetworkCuller per NetworkSwitch element, copying ProcessID as its filter
			// string.
			foreach (XmlNode child in p_doc_node.SelectNodes("./NetworkSwitch"))
			{
				XdeNetworkCuller nc = p_go.AddComponent<XdeNetworkCuller>();

				XmlAttribute attr = child.Attributes["ProcessID"];
				if (attr != null) nc.filter = attr.Value;

				attr = child.Attributes["Mode"];
				if (attr != null)
				{
					try
					{
						// Enum.Parse is case-sensitive here; a name it rejects is swallowed and
						// the culler keeps its default rule.
						nc.rule = (XdeNetworkCuller.Mode)System.Enum.Parse(typeof(XdeNetworkCuller.Mode), attr.Value);
					}
					catch (System.ArgumentException)
					{
					}
				}

				//--- find target component
				attr = child.Attributes["Target"];
				if (attr != null)
				{
					// Compares the short type name, such as "Camera" or "XdeScreenPortal", and
					// takes the first match; with no match, targetComponent stays unset. The
					// culler just added is itself among the components searched.
					foreach (Component c in p_go.GetComponents<Component>())
					{
						if (c.GetType().Name == attr.Value)
						{
							nc.targetComponent = c;
							break;
						}
					}
				}
			}
		}

		void ParseWindow(XmlNode p_doc_node, GameObject p_go)
		{
			foreach (XmlNode child in p_doc_node.SelectNodes("./Window"))
			{
				// A Window becomes an OpenGL window unless its OpenGL attribute parses to false;
				// bool.Parse throws on text other than true or false.
				bool openGL = true; // default case

				XmlAttribute attr = child.Attributes["OpenGL"];
				if (attr != null)
				{
					openGL = bool.Parse(attr.Value);
				}

				if (openGL == true)
				{
					BuildOpenGlWindow(child, p_go);
				}
				else
				{
					BuildWindow(child, p_go);
				}
			}
		}

		void BuildOpenGlWindow(XmlNode p_node, GameObject p_go)
		{
			XdeZMQOpenGlWindow window = p_go.AddComponent<XdeZMQOpenGlWindow>();

			//--- size
			XmlAttribute attr;
			attr = p_node.Attributes["W"];
			// Size and position are integers parsed with the current culture; absent attributes
			// keep the component's defaults.
			if (attr != null) { window.width = int.Parse(attr.Value); }
			attr = p_node.Attributes["H"];
			if (attr != null) { window.height = int.Parse(attr.Value); }
			attr = p_node.Attributes["Left"];
			if (attr != null) { window.left = int.Parse(attr.Value); }
			attr = p_node.Attributes["Top"];
			if (attr != null) { window.top = int.Parse(attr.Value); }

			//--- shader path
			attr = p_node.Attributes["ShaderPath"];
			if (attr != null) { window.shaderPath = attr.Value; }
			//--- synchronisation
			attr = p_node.Attributes["SyncMode"];
			if (attr != null)
			{
				// Levels are cumulative, each turning on one more flag, and none is ever switched
				// off. A value of 2 sets useSync and useDoubleBarrier, 3 adds useNvswap, and 0 or
				// a negative value sets nothing.
				int sync_mode = int.Parse(attr.Value);
				if (sync_mode > 0) window.useSync = true;
				if (sync_mode > 1) window.useDoubleBarrier = true;
				if (sync_mode > 2) window.useNvswap = true;
			}

			//--- color mode
			attr = p_node.Attributes["ColorMode"];
			if (attr != null)
			{
				// No catch here, so an unknown name throws ArgumentException and stops the import,
				// unlike Mode and Rendering elsewhere.
				window.colorMode = (XdeZMQOpenGlWindow.ColorMode)System.Enum.Parse(typeof(XdeZMQOpenGlWindow.ColorMode), attr.Value);
			}

			//--- Gamma
			attr = p_node.Attributes["Gamma"];
			if (attr != null)
			{
				window.gamma = float.Parse(attr.Value, CultureInfo.InvariantCulture);
			}

			// CamTarget children are only recorded at this point; their XdeCameraSignal components
			// are created in FillOpenGLWindows once every ID is known.
			ParseCameraTrackers(window, p_node);
		}

		void BuildWindow(XmlNode p_node, GameObject p_go)
		{
			// Only size and position are read for this kind of window; CamTarget children of such
			// a Window are not looked at.
			XdeWindowControl window = p_go.AddComponent<XdeWindowControl>();

			//--- size
			XmlAttribute attr;
			attr = p_node.Attributes["W"];
			if (attr != null) { window.w = int.Parse(attr.Value); }
			attr = p_node.Attributes["H"];
			if (attr != null) { window.h = int.Parse(attr.Value); }
			attr = p_node.Attributes["Left"];
			if (attr != null) { window.left = int.Parse(attr.Value); }
			attr = p_node.Attributes["Top"];
			if (attr != null) { window.top = int.Parse(attr.Value); }
		}

		void FillOpenGLWindows()
		{
			// Second pass over the buffered windows. Targets whose ID was never recorded are
			// skipped silently, and a window's signals array is replaced only when at least one
			// target resolved.
			List<XdeCameraSignal> signals = new List<XdeCameraSignal>();
			foreach (OpenGlInfo oi in m_glwindows)
			{
				// One list is reused for every window; ToArray copies it, so clearing it does not
				// affect arrays already assigned.
				signals.Clear();
				foreach (CTInfo ct in oi.ctInfos)
				{
					CTInfo c = ct;

					if (m_parsedID.ContainsKey(c.node_id))
					{
						// The ID may belong to a Node or a Screen, and the signal goes on that
						// element's GameObject either way. Two targets with the same ID add two
						// signals to it; the target's Type becomes the signal type.
						XdeCameraSignal s = m_parsedID[c.node_id].gameObject.AddComponent<XdeCameraSignal>();
						s.type = c.mode;

						//--- setup render texture
						if (c.tx_info.HasValue == true)
						{
							// A texture already registered under this rt_id, by
							// ParseCameraTrackers or ParseCamera, is shared. Otherwise a new one
							// with a 24-bit depth buffer and point filtering is made and
							// registered. Two targets with rt_id 3 both end up on one
							// RenderTexture.
							if (m_renderTexInfos.ContainsKey(c.tx_info.Value.rt_id) == false)
							{
								s.myRTT = new RenderTexture(c.tx_info.Value.width, c.tx_info.Value.height, 24);
								s.myRTT.name = c.tx_info.Value.name;
								s.myRTT.antiAliasing = 1;
								s.myRTT.anisoLevel = 0;
								s.myRTT.autoGenerateMips = false;
								s.myRTT.filterMode = FilterMode.Point;

								m_renderTexInfos[c.tx_info.Value.rt_id] = s.myRTT;
							}
							else
							{
								s.myRTT = m_renderTexInfos[c.tx_info.Value.rt_id];
							}
						}

						signals.Add(s);
					}
				}
				if (signals.Count > 0)
				{
					oi.window.signals = signals.ToArray();
				}
			}
		}


		/// <summary>
		/// must be called after ParseNode, so that linkages can be assertable
		/// </summary>
		void FillCameras()
		{
			foreach (CamInfo ci in m_cameras)
			{
				// A camera whose Screen ID is known gets an XdeScreenProjector in holo mode
				// pointing at that entry. If the ID belongs to a Node rather than a Screen, the
				// as-cast gives null and the projector has no portal. An unknown ID only logs a
				// warning with the number.
				if (m_parsedID.ContainsKey(ci.screen))
				{
					XdeScreenPortal portal = m_parsedID[ci.screen] as XdeScreenPortal;
					XdeScreenProjector projector = ci.cam.gameObject.AddComponent<XdeScreenProjector>();
					projector.mPortal = portal;
					projector.holoMode = true;
				}
				else
				{
					Debug.LogWarning("ci.screen " + ci.screen);
				}
			}
		}

		void ParseCameraTrackers(XdeZMQOpenGlWindow p_win, XmlNode p_quadNode)
		{
			// An OpenGlInfo is buffered for every OpenGL window, even one with no CamTarget
			// children.
			OpenGlInfo oi = new OpenGlInfo();
			oi.window = p_win;
			oi.ctInfos = new List<CTInfo>();

			foreach (XmlNode child in p_quadNode.SelectNodes("./CamTarget"))
			{
				CTInfo ctinfo;
				// ID and Type default to 0 when their attributes are absent.
				ctinfo.node_id = 0;
				ctinfo.mode = 0;
				ctinfo.tx_info = null;

				XmlAttribute attr = child.Attributes["ID"];
				if (attr != null) { ctinfo.node_id = int.Parse(attr.Value); }

				attr = child.Attributes["Type"];
				if (attr != null) { ctinfo.mode = int.Parse(attr.Value); }

				//--- CONTROL RENDERER
				//--- without rtt we could make a more generic renderer, so I preferred to dissociate the two
				XmlAttribute width = child.Attributes["width"];
				XmlAttribute height = child.Attributes["height"];
				XmlAttribute path = child.Attributes["RenderTexturePath"];
				XmlAttribute rt_id = child.Attributes["rt_id"];
				// A texture is described only when all four of width, height, RenderTexturePath
				// and rt_id are present; otherwise tx_info stays null and no texture is attached
				// later. When all are present, the texture is created or reused under rt_id right
				// here, so a camera parsed afterwards with the same rt_id shares it.
				if (width != null && height != null && path != null && rt_id != null)
				{
					int w = int.Parse(width.Value, CultureInfo.InvariantCulture);
					int h = int.Parse(height.Value, CultureInfo.InvariantCulture);

					int iid = int.Parse(rt_id.Value, CultureInfo.InvariantCulture);

					ctinfo.tx_info = new RenderTexInfo { width = w, height = h, rt_id = iid, name = path.Value };
					RenderTexture rtt;
					if (m_renderTexInfos.ContainsKey(iid) == false)
					{
						// 24 is the depth buffer's bit count.
						rtt = new RenderTexture(w, h, 24);
                        rtt.name = path.Value;

                        rtt.anisoLevel = 0;
                        rtt.antiAliasing = 1;
                        rtt.autoGenerateMips = false;

						m_renderTexInfos.Add(iid, rtt);
					}
					else
					{
						rtt = m_renderTexInfos[iid];
					}
				}

				oi.ctInfos.Add(ctinfo);
			}
			m_glwindows.Add(oi);
		}

		void ParseCamera(XmlNode p_doc_node, GameObject p_go)
		{
			foreach (XmlNode child in p_doc_node.SelectNodes("./Camera"))
			{
				// Each Camera child adds a Unity Camera; absent attributes keep Unity's camera
				// defaults.
				Camera c = p_go.AddComponent<Camera>();

				XmlAttribute attr;
				attr = child.Attributes["VFOV"];
				if (attr != null)
				{
					c.fieldOfView = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["Near"];
				if (attr != null)
				{
					c.nearClipPlane = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["Far"];
				if (attr != null)
				{
					c.farClipPlane = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["AspectRatio"];
				if (attr != null)
				{
					c.aspect = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["Rendering"];
				if (attr != null)
				{
					try
					{
						// A Rendering name that Enum.Parse rejects is ignored, and the camera
						// keeps its rendering path.
						c.renderingPath = (RenderingPath)System.Enum.Parse(typeof(RenderingPath), attr.Value);
					}
					catch (System.ArgumentException)
					{
					}
				}

				//--- rect
				attr = child.Attributes["L"];
				// The viewport starts as the full normalized rect, and L, T, R and B move its
				// edges. Setting xMin or yMin keeps the opposite edge, so L=0.5 alone gives x from
				// 0.5 to 1 and width 0.5.
				Rect r = new Rect(0, 0, 1, 1);
				if (attr != null)
				{
					r.xMin = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["T"];
				if (attr != null)
				{
					r.yMin = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["R"];
				if (attr != null)
				{
					r.xMax = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				attr = child.Attributes["B"];
				if (attr != null)
				{
					r.yMax = float.Parse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				c.rect = r;

				// These 1 by 1 "place_holder" values, with rt_id 0, apply when a RenderTexture
				// element omits the matching attributes.
				RenderTexInfo rt_info = new RenderTexInfo();
				rt_info.height = 1;
				rt_info.name = "place_holder";
				rt_info.width = 1;

				XmlNode rt_node = child.SelectSingleNode("./RenderTexture");

				if (rt_node != null)
				{
					//--- from attributes
					attr = rt_node.Attributes["RenderTexturePath"];
					if (attr != null)
					{
						rt_info.name = attr.Value;
					}
					attr = rt_node.Attributes["width"];
					if (attr != null)
					{
						rt_info.width = int.Parse(attr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
					}
					attr = rt_node.Attributes["height"];
					if (attr != null)
					{
						rt_info.height = int.Parse(attr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
					}
					attr = rt_node.Attributes["rt_id"];
					if (attr != null)
					{
						rt_info.rt_id = int.Parse(attr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
					}

					RenderTexture rtt;
					// A texture created here is added to m_renderTexInfos, so cameras and targets
					// with the same rt_id share it.
					if (m_renderTexInfos.ContainsKey(rt_info.rt_id) == false)
					{
						rtt = new RenderTexture(rt_info.width, rt_info.height, 24);
                        rtt.name = rt_info.name;

                        rtt.anisoLevel = 0;
                        rtt.antiAliasing = 1;
                        rtt.autoGenerateMips = false;

						m_renderTexInfos.Add(rt_info.rt_id, rtt);
					}
					else
					{
						rtt = m_renderTexInfos[rt_info.rt_id];
					}

					// The camera then renders into that texture instead of the display.
					c.targetTexture = rtt;
				}

				attr = child.Attributes["Screen"];
				// Only cameras with a Screen attribute are buffered; the projector link is made
				// later in FillCameras.
				if (attr != null)
				{
					CamInfo ci = new CamInfo();
					ci.cam = c;
					ci.screen = int.Parse(attr.Value);
					m_cameras.Add(ci);

				}
			}
		}
		void ParseTracker(XmlNode p_doc_node, GameObject p_go)
		{
			foreach (XmlNode child in p_doc_node.SelectNodes("./Tracker"))
			{
                XmlAttribute attr = child.Attributes["Type"];
                // A Type of "ART" adds an ArtTransform. When an InteractPhysicsManager instance
                // exists and has a StartServers object, the ART server is enabled on that object's
                // transform. Without one, the component is still added.
                if (attr != null && attr.Value == "ART")
				{
					ArtTransform art = p_go.AddComponent<ArtTransform>();

                    // Check if ART server is active when using ART trackers
                    InteractPhysicsManager manager;
                    InteractPhysicsManager.TryGetInstance(out manager);
                    if (manager)
                    {
                        StartServers serverStarter = manager.StartServers;
                        if (serverStarter)
                        {
                            InteractEditor.Server.ServerUtils.EnableArtServer(serverStarter.transform);
                        }
                    }

					attr = child.Attributes["ID"];
					// ID gives the body number and AbsolutePos the absolute flag. Origin sets
					// baseFrame only when it equals the tracking origin's object name; any other
					// value leaves it unset.
					if (attr != null) { art.bodyId = int.Parse(attr.Value); }
					attr = child.Attributes["AbsolutePos"];
					if (attr != null)
					{
						art.absolute = bool.Parse(attr.Value);
					}
					attr = child.Attributes["Origin"];
					if (attr != null && m_trackingOrigin != null)
					{
						//--- try to find target object
						if (attr.Value == m_trackingOrigin.name)
						{
							art.baseFrame = m_trackingOrigin;
						}
					}
				}
				//--- optitrack
                if (attr != null && attr.Value == "Optitrack")
				{
					OptitrackTransform optitrack = p_go.AddComponent<OptitrackTransform>();

                    // Check if Optitrack server is active when using Optitrack trackers
                    InteractPhysicsManager manager;
                    InteractPhysicsManager.TryGetInstance(out manager);
                    if (manager)
                    {
                        StartServers serverStarter = manager.StartServers;
                        if (serverStarter)
                        {
                            InteractEditor.Server.ServerUtils.EnableOptitrackServer(serverStarter.transform);
                        }
                    }

					attr = child.Attributes["ID"];
					if (attr != null) { optitrack.bodyId = int.Parse(attr.Value); }
					attr = child.Attributes["AbsolutePos"];
					if (attr != null)
					{
						optitrack.absolute = bool.Parse(attr.Value);
					}
					attr = child.Attributes["Origin"];
					if (attr != null && m_trackingOrigin != null)
					{
						//--- try to find target object
						if (attr.Value == m_trackingOrigin.name)
						{
							optitrack.baseFrame = m_trackingOrigin;
						}
					}
				}

				//--- flystick2 tracker
                if (attr != null && attr.Value == "Flystick")
				{
					//--- power of component system, one tracker type is enough to load any desired transform, depending on parameters
					//--- this time I choose the ART this time because it has more options than OptitrackTransform (absolute)
					ArtTransform flystick = p_go.AddComponent<ArtTransform>();
					// The flystick reuses ArtTransform with its device type set to flystick and
					// reads the same attributes; this branch enables no server.
					flystick.type = xde_types.art_device.XDE_DEVICE_FLYSTICK;
					attr = child.Attributes["ID"];
					if (attr != null) { flystick.bodyId = int.Parse(attr.Value); }
					attr = child.Attributes["AbsolutePos"];
					if (attr != null)
					{
						flystick.absolute = bool.Parse(attr.Value);
					}
					attr = child.Attributes["Origin"];
					if (attr != null && m_trackingOrigin != null)
					{
						//--- try to find target object
						if (attr.Value == m_trackingOrigin.name)
						{
							flystick.baseFrame = m_trackingOrigin;
						}
					}
				}
			}
		}

		#region connect to network !!!
		public bool ParseNetwork()
		{
			XmlNode network_node = m_document.SelectSingleNode("/XdeVirtualRealityFile/Network");
			// Returns false without touching any settings when the file has no Network element.
			if (network_node == null) { return false; }

			//--- NetworkSettings
			NetworkSettings net_settings = NetworkSettings.getNetworkSettings();

			//--- ClientSettings
			ClientSettings client_settings = ClientSettings.getClientSettings();

			//--- refresh
			XmlNodeList server_nodes = network_node.SelectNodes("./Server");
			// Only the first Server element's address is copied into the client settings.
			if (server_nodes.Count > 0)
			{
				//--- read address
				XmlAttribute addr = server_nodes[0].Attributes["address"];
				if (addr != null)
				{
					client_settings.desc.connection.serverAddress = addr.Value;
				}
			}

			//--- slave and replica nodes
			XmlNodeList slave_nodes = network_node.SelectNodes("./Slave | ./Replica");
			// Cleared first, so the file fully replaces the replica list. Slave and Replica
			// elements are read together in document order. Absent attributes keep
			// ReplicaDescription defaults, and ws and active throw on non-boolean text.
			net_settings.replicas.Clear();
			for (int i = 0; i < slave_nodes.Count; i++)
			{
				XmlNode slave_node = slave_nodes[i];
				XdeNetwork.ReplicaDescription desc = new XdeNetwork.ReplicaDescription();

				XmlAttribute attr = slave_node.Attributes["id"];
				if (attr != null) { desc.id = attr.Value; }
				attr = slave_node.Attributes["role"];
				if (attr != null) { desc.role = attr.Value; }
				attr = slave_node.Attributes["address"];
				if (attr != null) { desc.address = attr.Value; }
				attr = slave_node.Attributes["location"];
				if (attr != null) { desc.location = attr.Value; }
				attr = slave_node.Attributes["realm"];
				if (attr != null) { desc.serverRealm = attr.Value; }
				attr = slave_node.Attributes["ws"];
				if (attr != null) { desc.useWebSocket = bool.Parse(attr.Value); }
				attr = slave_node.Attributes["active"];
				if (attr != null) { desc.active = bool.Parse(attr.Value); }
				attr = slave_node.Attributes["appname"];
				if (attr != null) { desc.appname = attr.Value; }
				net_settings.replicas.Add(desc);
			}

			XmlNodeList app_nodes = network_node.SelectNodes("./Application");
			// Only the first Application element is read; folder and shared_folder overwrite the
			// settings only when present.
			if (app_nodes.Count > 0)
			{
				//--- read application folder
				XmlNode app = app_nodes[0];
				XmlAttribute attr = app.Attributes["folder"];
				if (attr != null)
				{
					net_settings.app_folder = attr.Value;
				}
				attr = app.Attributes["shared_folder"];
				if (attr != null)
				{
					net_settings.shared_folder_path = attr.Value;
				}
			}

			//--- refresh inspector? useful to see the current active mode
			EditorUtility.SetDirty(net_settings);
			// Both settings assets are marked dirty so the editor saves and redraws them.
			EditorUtility.SetDirty(client_settings);
			return true;
		}
		#endregion
		/// <summary>
		/// Pairs a window with its unresolved targets between ParseCameraTrackers and
		/// FillOpenGLWindows.
		/// </summary>
		private class OpenGlInfo
		{
			public XdeZMQOpenGlWindow window;
			public List<CTInfo> ctInfos;
		}
		/// <summary>
		/// A camera and the ID of the screen it projects onto, resolved in FillCameras.
		/// </summary>
		private class CamInfo
		{
			public Camera cam;
			public int screen;
		}
		/// <summary>
		/// One CamTarget as read from the file. node_id is looked up in m_parsedID, mode becomes
		/// the signal type, and tx_info is null unless the target fully describes a render texture.
		/// </summary>
		private struct CTInfo
		{
			public int node_id; // camera identifier
			public int mode;
			public RenderTexInfo? tx_info;
		}
		/// <summary>
		/// Size, asset name and sharing key of a render texture; equal rt_id values resolve to the
		/// same texture.
		/// </summary>
		private struct RenderTexInfo
		{
			public int width;
			public int height;
			public string name;
			public int rt_id;
		}
	}
}
