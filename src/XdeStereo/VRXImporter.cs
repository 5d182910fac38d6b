/*
 * Holds a VR rig description as descriptor objects in HoloDesc dictionaries keyed by name, and
 * VRXBuilder turns it into a GameObject hierarchy under a given root. CreateImmersiveScene clears
 * the root, then builds nodes, screens, camera rigs, viewport outputs and network cullers. Each
 * step finds objects by name in myNodeMap, which the earlier steps fill. UpdateNetworkSettings
 * runs separately and copies the network descriptors into the shared network and client settings.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using XdeNetwork;
using XdeStereo;

namespace XdeStereo
{
    /// <summary>
    /// XdeStereo VRF Node descriptor structure
    /// </summary>
    public class NodeDesc
    {
        public string name;
        public string tag;
        public string parent;
        public xde.unity.math.Displacement position;
        /// <summary>
        /// Set by BuildNode before it resolves the parent, so BuildNodes and the upward recursion
        /// build each descriptor only once.
        /// </summary>
        public bool created;
        /// <summary>
        /// Negative means no tracker; a value of zero or more gives the built node an ArtTransform
        /// with this bodyId.
        /// </summary>
        public int trackerId = -1;
    };

    /// <summary>
    /// XdeStereo VRF Camera descriptor structure
    /// </summary>
    public class StereoCamDesc
    {
        public enum RenderMode
        {
            PlayerMode = 0,
            Forward,
            Deferred
        }

        public RenderMode mode;
        public string name;
        public string parent;
        public xde.unity.math.Displacement position;
        /// <summary>
        /// Name looked up in the builder's node map; when it names a built screen, every camera of
        /// this rig is linked to that screen's portal.
        /// </summary>
        public string screen;
        public float near;
        public float far;
        public float fovY;
        public float aspectRatio;
        /// <summary>
        /// Each stereo eye camera is offset by half of this along local X, e.g. 0.064 puts them at
        /// -0.032 and +0.032.
        /// </summary>
        public float iod;
        public bool created;
        /// <summary>
        /// True builds one child camera with a _cam suffix instead of a _left and _right pair.
        /// </summary>
        public bool mono;
    };

    /// <summary>
    /// XdeStereo VRF Viewport descriptor structure
    /// </summary>
    public class ViewportDesc
    {
        public string name;
        /// <summary>
        /// Name of a camera rig; viewports whose rig was not built are skipped.
        /// </summary>
        public string camera;
        public int top, left, width, height;
        public bool created;
        /// <summary>
        /// -1 drives one mono camera through a window, 0 drives a left and right pair through a
        /// window, and any other value splits the rig's two cameras side by side.
        /// </summary>
        public int stereomode;
    };

    /// <summary>
    /// XdeStereo VRF Screen descriptor structure
    /// </summary>
    public class ScreenDesc
    {
        public string name;
        public string parent;
        public xde.unity.math.Displacement position;
        public float width;
        public float height;
        public bool created;
    };

    /// <summary>
    /// XdeStereo VRF Network Node Descriptor
    /// </summary>
    public class NetworkNodeDesc
    {
        public string id;
        public string role;
        public string address;
        /// <summary>
        /// Viewport names; for non-server entries, each one found gets a culler filtered on this
        /// id.
        /// </summary>
        public string[] viewports;
        /// <summary>
        /// Server entries supply the client's server address instead of a replica and add no
        /// cullers.
        /// </summary>
        public bool server;
        public string appname;
    };

    /// <summary>
    /// XdeStereo VRF Tracking dfescriptor structure
    /// </summary>
    public class TrackingDesc
    {
        /// <summary>
        /// Subtracted from the art origin position to place the importer root.
        /// </summary>
        public Vector3 neutral_pos = new Vector3(0, 0, 0);
        public Vector3 X, Y, Z;
        public bool Yup;
        public string name;
    }

    /// <summary>
    /// XdeStereo VRF Main descriptor structure containing all descriptions
    /// </summary>
    public class HoloDesc
    {
        public HoloDesc()
        {
            tracker = new TrackingDesc();
        }

        /// <summary>
        /// Replaces the five dictionaries with empty ones; tracker is kept.
        /// </summary>
        public void ResetState()
        {
            viewports = new Dictionary<string, ViewportDesc>();
            stereoCams = new Dictionary<string, StereoCamDesc>();
            nodes = new Dictionary<string, NodeDesc>();
            screens = new Dictionary<string, ScreenDesc>();
            network = new Dictionary<string, NetworkNodeDesc>();
        }

        public TrackingDesc tracker;
        public Dictionary<string, ViewportDesc> viewports = new Dictionary<string, ViewportDesc>();
        public Dictionary<string, StereoCamDesc> stereoCams = new Dictionary<string, StereoCamDesc>();
        public Dictionary<string, NodeDesc> nodes = new Dictionary<string, NodeDesc>();
        public Dictionary<string, ScreenDesc> screens = new Dictionary<string, ScreenDesc>();
        public Dictionary<string, NetworkNodeDesc> network = new Dictionary<string, NetworkNodeDesc>();
    }

    /// <summary>
    /// XdeStereo VRF builder class. Used for constructing RigName object convergence in Unity based on VR representation
    /// </summary>
    public class VRXBuilder
    {
        //holoscene description
        HoloDesc desc;
        //root node of importable hierarchy
        Dictionary<string, GameObject> myNodeMap;
        GameObject root;
        Transform artOrigin;

        //construction constructor
        public VRXBuilder(HoloDesc hd)
        {
            desc = hd;
        }

        //creates the immersive scene
        public void CreateImmersiveScene(GameObject _root)
        {
            //make this class reference to the main root of importer
            root = _root;

            //get the art origin object if there is one and place the root according to the tracker neutral position
            XdeArtOrigin artOrigin = (UnityEngine.Object.FindAnyObjectByType(typeof(XdeArtOrigin))) as XdeArtOrigin;
            // Without an art origin the root keeps its position and tracked nodes get no base
            // frame. Example: origin at (1,0,2) and neutral_pos (0,1.5,0) put the root at
            // (1,-1.5,2).
            if (artOrigin != null)
            {
                this.artOrigin = artOrigin.transform;
                root.transform.position = this.artOrigin.position - desc.tracker.neutral_pos;
            }

            //prepare
            myNodeMap = new Dictionary<string, GameObject>();

            //build
            PrepareRootNode();
            
            // The order matters: screens, cameras and viewports resolve parents, screens and eye
            // cameras by name in myNodeMap, which the earlier steps fill.
            BuildNodes();
            
            BuildScreens();
            
            BuildCameras();
            
            BuildViewports();
            
            SetNetworkNodes();
        }
        
        //prepare child node
        public void PrepareRootNode()
        {
            // Walks from the last child down because DestroyImmediate removes each child at once,
            // shifting the indices of later children.
            for (int i = root.transform.childCount - 1; i >= 0; i--)
            {
                //free and destroy the child and all of its possible children also
                UnityEngine.Object.DestroyImmediate(root.transform.GetChild(i).gameObject);
            }
        }

        //build the node's hierarchy
        void BuildNodes()
        {
            //node desctription is two layered - keys next is the operative data - this is the priority build
            foreach (KeyValuePair<string, NodeDesc> kv in desc.nodes)
            {
                if (!kv.Value.created)
                {
                    BuildNode(kv.Value);
                }
            }
        }

        //build node based off of the node description
        GameObject BuildNode(NodeDesc nd)
        {
            //name and initialize
            GameObject node = new GameObject(nd.name);
            // Marking and registering before the parent is resolved stops the recursion if parent
            // names form a loop, since the loop then ends at a node already in the map.
            nd.created = true;

            //push node to dictionary map
            myNodeMap[nd.name] = node;

            // A parent name that is not a node descriptor, screens and cameras included, attaches
            // the node to the root.
            if (desc.nodes.ContainsKey(nd.parent))
            {
                //get the parent and check if it was created or build him first - recessive build upwards
                NodeDesc parentDesc = desc.nodes[nd.parent];
                GameObject parent;
                if (!parentDesc.created)
                {
                    // Parents are built on demand, so dictionary order does not matter.
                    parent = BuildNode(parentDesc);
                }
                else
                {
                    parent = myNodeMap[nd.parent];
                }

                node.transform.parent = parent.transform;
            }
            else
            {
                node.transform.parent = root.transform;
            }

            // Applied after parenting, so the position is local to the parent.
            nd.position.ToTransformLocal(node.transform);

            //if there is a tracker attribute add it here
            if (nd.trackerId >= 0 && node.GetComponent<ArtTransform>() == null)
            {
                // A node gets at most one ArtTransform; with an art origin present it is given
                // that transform as base frame and absolute is set.
                ArtTransform xat = node.AddComponent<ArtTransform>();
                xat.bodyId = nd.trackerId;
                if (artOrigin != null)
                {
                    xat.baseFrame = artOrigin;
                    xat.absolute = true;
                }
            }

            return node;
        }

        //build screens
        void BuildScreens()
        {
            foreach (KeyValuePair<string, ScreenDesc> kv in desc.screens)
            {
                ScreenDesc sd = kv.Value;
                GameObject node = new GameObject(sd.name);

                // A screen whose parent is not in the map is placed under the importer root.
                if (myNodeMap.ContainsKey(sd.parent))
                {
                    node.transform.parent = myNodeMap[sd.parent].transform;
                }
                else
                {
                    node.transform.parent = root.transform;
                }

                sd.position.ToTransformLocal(node.transform);

                // The portal size comes straight from the descriptor; cameras find this component
                // later through the screen's name.
                XdeScreenPortal portal = node.AddComponent<XdeScreenPortal>();
                portal.w = sd.width;
                portal.h = sd.height;

                // Registered under its name, replacing any earlier entry of the same name, so
                // cameras can look it up.
                myNodeMap[sd.name] = node;
            }
        }

        //build cameras and their children nodes
        void BuildCameras()
        {
            foreach (KeyValuePair<string, StereoCamDesc> kv in desc.stereoCams)
            {
                StereoCamDesc scd = kv.Value;

                GameObject node = new GameObject(scd.name);
                if (myNodeMap.ContainsKey(scd.parent))
                {
                    var parent = myNodeMap[scd.parent];
                    node.transform.parent = parent.transform;
                }
                else
                {
                    node.transform.parent = root.transform;
                }

                scd.position.ToTransformLocal(node.transform);

                // Null when the screen name is not in the map or its object has no portal, in
                // which case the eye cameras get no projector.
                XdeScreenPortal iportal = myNodeMap.ContainsKey(scd.screen) ? myNodeMap[scd.screen].GetComponent<XdeScreenPortal>() : null;

                if (scd.mono)
                {
                    FillCamera(node, scd, scd.name + "_cam", Vector3.zero, iportal);
                }
                else
                {
                    // Eye names are the rig name plus _left or _right; BuildViewports depends on
                    // these suffixes.
                    FillCamera(node, scd, scd.name + "_left", new Vector3(-scd.iod / 2, 0, 0), iportal);
                    FillCamera(node, scd, scd.name + "_right", new Vector3(scd.iod / 2, 0, 0), iportal);
                }

                // The map holds the rig object itself under its own name; viewports reach the eye
                // cameras through the suffixed names.
                myNodeMap[scd.name] = node;
            }
        }

        void FillCamera(GameObject node, StereoCamDesc scd, string camName, Vector3 position, XdeScreenPortal iportal)
        {
            GameObject cam = new GameObject(camName);
            cam.transform.parent = node.transform;
            cam.transform.localPosition = position;
            Camera ucam = cam.AddComponent<Camera>();
            ucam.fieldOfView = scd.fovY;
            ucam.farClipPlane = scd.far;
            ucam.nearClipPlane = scd.near;
            ucam.aspect = scd.aspectRatio;

            if (iportal != null)
            {
                // Links this eye to the screen portal, with holoMode on.
                XdeScreenProjector isp = cam.AddComponent<XdeScreenProjector>();
                isp.holoMode = true;
                isp.mPortal = iportal;
            }
            myNodeMap[camName] = cam;
        }

        void BuildViewports()
        {
            foreach (KeyValuePair<string, ViewportDesc> kv in desc.viewports)
            {
                ViewportDesc vd = kv.Value;

                if (myNodeMap.ContainsKey(vd.camera))
                {
                    GameObject node = myNodeMap[vd.camera];

                    // Modes -1 and 0 put an OpenGL window component on the rig object, sized and
                    // placed from the viewport.
                    if (vd.stereomode == -1 || vd.stereomode == 0)
                    {
                        XdeZMQOpenGlWindow opengl = node.AddComponent<XdeZMQOpenGlWindow>();
                        opengl.height = vd.height;
                        opengl.width = vd.width;
                        opengl.top = vd.top;
                        opengl.left = vd.left;

                        if (vd.stereomode == -1)
                        {
                            // Mode -1 needs a mono rig, since it looks up the _cam child.
                            XdeCameraSignal cam = myNodeMap[vd.camera + "_cam"].AddComponent<XdeCameraSignal>();
                            opengl.signals = new XdeCameraSignal[] { cam };
                        }
                        else if (vd.stereomode == 0)
                        {
                            XdeCameraSignal lcam = myNodeMap[vd.camera + "_left"].AddComponent<XdeCameraSignal>();
                            XdeCameraSignal rcam = myNodeMap[vd.camera + "_right"].AddComponent<XdeCameraSignal>();
                            // The right eye signal gets type 1; the left keeps its default.
                            rcam.type = 1;
                            opengl.signals = new XdeCameraSignal[] { lcam, rcam };
                        }
                    }
                    else
                    {
                        Camera lcam = myNodeMap[vd.camera + "_left"].GetComponent<Camera>();
                        Camera rcam = myNodeMap[vd.camera + "_right"].GetComponent<Camera>();
                        // Other modes split the output side by side: the left eye draws on x 0 to
                        // 0.5 and the right on 0.5 to 1, both at full height.
                        lcam.rect = new Rect(0, 0, 0.5f, 1f);
                        rcam.rect = new Rect(0.5f, 0, 0.5f, 1f);
                    }
                }
            }
        }

        void SetNetworkNodes()
        {
            foreach (KeyValuePair<string, NetworkNodeDesc> kv in desc.network)
            {
                NetworkNodeDesc nnd = kv.Value;

                if (nnd.viewports != null)
                {
                    foreach (string vp in nnd.viewports)
                    {
                        if (desc.viewports.ContainsKey(vp))
                        {
                            ViewportDesc vd = desc.viewports[vp];

                            // Only non-server nodes restrict rendering of their viewports'
                            // cameras.
                            if (!nnd.server)
                            {
                                if (myNodeMap.ContainsKey(vd.camera))
                                {
                                    // Each client listing a viewport adds its own culler, so a
                                    // camera shared by two clients gets two.
                                    XdeNetwork.XdeNetworkCuller cull = myNodeMap[vd.camera].AddComponent<XdeNetwork.XdeNetworkCuller>();
                                    cull.rule = XdeNetwork.XdeNetworkCuller.Mode.Exclusive;
                                    cull.filter = nnd.id;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void UpdateNetworkSettings()
        {
            var ns = NetworkSettings.getNetworkSettings();
            var reps = ns.replicas;
            var cs = ClientSettings.getClientSettings();
            // Clearing first makes the replica list match only the current descriptors.
            reps.Clear();

            foreach (NetworkNodeDesc nnd in desc.network.Values)
            {
                //single ClientSettings
                if (nnd.server)
                {
                    // With several server entries the last one visited sets the address.
                    cs.desc.connection.serverAddress = nnd.address;
                }
                //Groups of NetworkSettings
                else
                {
                    // Each non-server node becomes one active replica; a null appname is stored as
                    // an empty string.
                    ReplicaDescription rd = new ReplicaDescription()
                    {
                        id = nnd.id,
                        role = nnd.role,
                        address = nnd.address,
                        active = true,
                        appname = nnd.appname ?? ""
                    };
                    reps.Add(rd);
                }
            }
        }
    }


}
