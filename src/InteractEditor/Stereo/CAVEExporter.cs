/*
 * Builds an XML description of a stereo display setup from the Unity scene and the network and
 * tracker settings, and saves it to xvmPath. Write is the entry point. It creates a fresh
 * XmlDocument in m_document and fills one root element with three sections in a fixed order:
 * Network, then Tracking, then Components. Every Save* and Write* helper creates its elements
 * through that shared m_document, so they only work after Write has assigned it. ExportNode walks
 * the hierarchy under stereoRoot recursively, emitting one Node per transform plus extra child
 * elements for each recognized component on it. Numbers and flags are written with the invariant
 * culture, so the output does not depend on the editor machine's locale.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

using UnityEditor;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Device;

using xde.unity.math;
using XdeStereo;
using XdeNetwork;

namespace InteractEditor.Stereo
{
    public class CAVEExporter
    {
        /// <summary>
        /// Destination of the export. CheckFileExistence creates it when missing, and Save then
        /// replaces its whole content.
        /// </summary>
        public string xvmPath;
        /// <summary>
        /// Required input: Write does nothing when it is null. Its direct children become the
        /// top-level Nodes, and its world pose is the frame in which the tracking origin is
        /// expressed.
        /// </summary>
        public GameObject stereoRoot;
        /// <summary>
        /// Compared by reference with every exported transform; the matching Node gets
        /// HeadNode="True".
        /// </summary>
        public Transform head;
    
        /// <summary>
        /// Null until Write runs; each call to Write replaces it with a new document, so nothing
        /// carries over between exports.
        /// </summary>
        private XmlDocument m_document;
    
        public CAVEExporter()
        {
            m_document = null;
        }
    
        public void Write()
        {
            // Exits silently with no file touched and nothing logged, because SaveTracking and
            // SaveScene both dereference stereoRoot.
            if(stereoRoot == null)
            {
                return;
            }
    
            // Runs before the document is built, so an empty file exists at xvmPath even if a
            // later step throws.
            CheckFileExistence();
    
            m_document = new XmlDocument();
            // The declaration is appended before the root, so it is the document's first child as
            // XML requires.
            XmlDeclaration xmldecl = m_document.CreateXmlDeclaration("1.0", "UTF-8", null);
            m_document.AppendChild(xmldecl);
    
            //root
    
            XmlElement root = m_document.CreateElement("XdeVirtualRealityFile");
            m_document.AppendChild(root);
    
            //network
    
            SaveNetwork(root);
    
            //tracking
    
            SaveTracking(root);
    
            //scene
            
            SaveScene(root);
    
            // Writes the complete tree in one go; a partially built document is never saved,
            // because any exception above skips this line.
            m_document.Save(xvmPath);
            Debug.Log("[CAVE Exporter] Successfully exported configuration to " + xvmPath);
        }
    
        private void CheckFileExistence()
        {
            if(!File.Exists(xvmPath))
            {
                // File.Create returns an open FileStream; disposing it at once closes the handle
                // so the later Save can open the same path.
                File.Create(xvmPath).Dispose();
            }
        }
    
        /// <summary>
        /// Uses IConvertible.ToString with the invariant culture, so 0.5f becomes "0.5" even on a
        /// comma-decimal locale. A bool becomes "True" or "False", and an enum becomes its member
        /// name.
        /// </summary>
        private string SerializeToString<T>(T p_object) where T : IConvertible
        {
            return p_object.ToString(CultureInfo.InvariantCulture);
        }
    
    //--------------------------------
    
        private void SaveNetwork(XmlElement p_root)
        {
            // The Network section holds one Server, then one Slave per replica in list order, then
            // one Application element.
            XmlElement net = m_document.CreateElement("Network");
            p_root.AppendChild(net);
    
            NetworkSettings   netsettings = NetworkSettings.getNetworkSettings();
            ClientSettings    clsettings  = ClientSettings.getClientSettings();
            XmlElement server = m_document.CreateElement("Server");
            // The Server entry comes from the client settings, not from the replica list in
            // NetworkSettings.
            server.SetAttribute("id",      clsettings.desc.id);
            server.SetAttribute("role",    clsettings.desc.role);
            server.SetAttribute("address", clsettings.desc.connection.serverAddress);
            net.AppendChild(server);
    
            foreach(var r in netsettings.replicas)
            {
                XmlElement slave = m_document.CreateElement("Slave");
                slave.SetAttribute("id",       r.id);
                slave.SetAttribute("role",     r.role);
                slave.SetAttribute("address",  r.address); 
                slave.SetAttribute("location", r.location); 
                slave.SetAttribute("realm",    r.serverRealm);
                slave.SetAttribute("ws",       SerializeToString(r.useWebSocket));
                slave.SetAttribute("active",   SerializeToString(r.active));
                // appname is written only when non-empty, so a reader sees no attribute rather
                // than an empty one.
                if(r.appname.Length > 0)
                {
                    slave.SetAttribute("appname", r.appname);
                }
                net.AppendChild(slave);
            }
    
            XmlElement app = m_document.CreateElement("Application");
            app.SetAttribute("folder", netsettings.app_folder);
            app.SetAttribute("shared_folder", netsettings.shared_folder_path);
            net.AppendChild(app);
        }
    
        private void SaveTracking(XmlElement p_root)
        {
            Transform mOriginTransform = null;
    
            GameObject Origin = null;
            try
            {
                // Unity throws when the "ORIGIN" tag is not defined in the project. The catch
                // turns that into a warning, so the search falls back instead of aborting the
                // export.
                Origin = GameObject.FindGameObjectWithTag("ORIGIN");
            }
            catch(Exception e)
            {
                Debug.LogWarning(e);
            }
    
            if (Origin != null)
            {
                mOriginTransform = Origin.transform;
            }
            else
            {
                // Fallback order: stereoRoot itself, overridden by the first XdeArtOrigin found in
                // the scene, if there is one.
                mOriginTransform = stereoRoot.transform;
    
                XdeArtOrigin mOrigin = UnityEngine.Object.FindFirstObjectByType(typeof(XdeArtOrigin)) as XdeArtOrigin;
                if (mOrigin != null)
                {
                    mOriginTransform = mOrigin.transform;
                }
            }
            
            if (mOriginTransform == null)
            {
                // When no origin is found, no Tracking element is appended at all; Network and
                // Components are still written.
                return;
            }
    
            XmlElement tracking = m_document.CreateElement("Tracking");
    
            Displacement mOriginW = Displacement.FromTransformWorld(mOriginTransform);
            Displacement mSceneW = Displacement.FromTransformWorld(stereoRoot.transform);
            
            // Expresses the origin in stereoRoot's frame rather than in world space. For example,
            // with no rotations, a scene at world (5,0,0) and an origin at (6,0,0) give a relative
            // position of (1,0,0).
            Displacement mOriginWrtScene = mSceneW.inverse * mOriginW;
    
            //node transform
            XmlElement origin = m_document.CreateElement("Origin");
            WriteDisplacement(mOriginWrtScene, origin);
            tracking.AppendChild(origin);
    
            //configuracion tracker
            XdeArtSettings artsettings = XdeArtSettings.getARTSettings();
            // Each tracker block is emitted independently, so a file can carry an ARTTracker, an
            // OptitrackTracker, both, or neither.
            if (artsettings != null)
            {
                XmlElement arttracker = m_document.CreateElement("ARTTracker");
                arttracker.SetAttribute("DTrackPort", SerializeToString(artsettings.artPort));
                arttracker.SetAttribute("YUP",        SerializeToString(artsettings.isYUp));
                // An empty host address is omitted rather than written as an empty attribute.
                if(artsettings.hostAddress != "")
                {
                    arttracker.SetAttribute("HostAddress", artsettings.hostAddress);
                }
                tracking.AppendChild(arttracker);
            }
    
            XdeOptitrackSettings optitrackSettings = XdeOptitrackSettings.getOptitrackSettings();
            if (optitrackSettings != null)
            {
                XmlElement optracker = m_document.CreateElement("OptitrackTracker");
                optracker.SetAttribute("OptitrackPort", SerializeToString(optitrackSettings.port));
                // Each NatNet and host field is optional in the output and is dropped when it is
                // the empty string.
                if(optitrackSettings.natnetServer != "")
                {
                    optracker.SetAttribute("OptitrackNatnetServer", optitrackSettings.natnetServer);
                }
                if(optitrackSettings.natnetClient != "")
                {
                    optracker.SetAttribute("OptitrackNatnetClient", optitrackSettings.natnetClient);
                }
                if(optitrackSettings.hostAddress != "")
                {
                    optracker.SetAttribute("OptitrackHostAddress", optitrackSettings.hostAddress);
                }
                tracking.AppendChild(optracker);
            }
    
            // Tracking is attached only after all its children are built, so an early return above
            // leaves the document without it.
            p_root.AppendChild(tracking);
        }
    
        private void SaveScene(XmlElement p_root)
        {
            XmlElement nodes = m_document.CreateElement("Components");
            // Only direct children are visited here; ExportNode handles deeper levels. A child
            // carrying XdeArtOrigin is skipped together with its entire subtree. Components is
            // appended even when it ends up empty.
            foreach(Transform child in stereoRoot.transform)
            {
                if(!child.GetComponent<XdeArtOrigin>())
                {
                    ExportNode(child, nodes);
                }
            }
            p_root.AppendChild(nodes);
        }
    
        private void ExportNode(Transform p_transform, XmlElement p_element)
        {
            //creando el nuevo nodo
            XmlElement node = m_document.CreateElement("Node");
            node.SetAttribute("Name", p_transform.name);
            // The transform's instance ID is the node's key. CamTarget and RenderTexture elements
            // reuse the same kind of ID, which lets a reader link them back to a Node.
            node.SetAttribute("ID",   SerializeToString(p_transform.GetInstanceID()));
            
            // Position and rotation are local, which matches nesting each child's Node inside its
            // parent's Node.
            WriteTransform(p_transform, node);
    
            //nodo cabeza
            if(p_transform == this.head)
            {
                node.SetAttribute("HeadNode", SerializeToString(true));
            }
            
            //objeto camara  
            Camera cam = p_transform.GetComponent<Camera>();
            // Component checks are independent, not exclusive. A transform with both a Camera and
            // a Window component gets both child elements, in the order written here.
            if(cam != null)
            {
                WriteCamera(cam, node);
            }
    
            //objeto camara (OpenGL)
            XdeZMQOpenGlWindow oglCam = p_transform.GetComponent<XdeZMQOpenGlWindow>();
            if (oglCam != null)
            {
                WriteOpenGLWindow(oglCam, node);
            }
    
            //objeto ventana (unity)
            XdeWindowControl win = p_transform.GetComponent<XdeWindowControl>();
            if (win != null)
            {
                WriteWindow(win, node);
            }
          
            //objeto pantalla
            XdeScreenPortal screen = p_transform.GetComponent<XdeScreenPortal>();
            if (screen != null)
            {
                WriteScreen(screen, node);
            }
    
            //objeto dispositivo ART
            ArtTransform art = p_transform.GetComponent<ArtTransform>();
            if (art != null)
            {
                WriteARTTrackingBody(art, node);
            }
    
            OptitrackTransform opti = p_transform.GetComponent<OptitrackTransform>();
            if(opti != null)
            {
                WriteOptitrackTrackingBody(opti, node);
            }
    
            //objeto network
            XdeNetworkCuller network_culler = p_transform.GetComponent<XdeNetworkCuller>();
            if (network_culler != null)
            {
                WriteCuller(network_culler, node);
            }
    
            foreach (Transform child in p_transform)
            {
                // Any child named exactly "palm" is skipped along with everything below it.
                if(child.name != "palm")
                {
                    ExportNode(child, node);
                }
            }
            
            // The node is attached only after its whole subtree is built, so parents always
            // contain their complete child Nodes.
            p_element.AppendChild(node);
        }
    
        private void WriteTransform(Transform p_transform, XmlElement p_element)
        {
            Vector3 tr = p_transform.localPosition;
            Quaternion rot = p_transform.localRotation;
            // F6 fixes six decimals, e.g. (1, 0.5, -2) becomes "1.000000,0.500000,-2.000000".
            string pos_str = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}",tr.x, tr.y, tr.z);
    
            p_element.SetAttribute("Position", pos_str);
            // Components are written in x, y, z, w order, with a comma and a space before w.
            string rot_str = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}, {3:F6}",rot.x, rot.y, rot.z, rot.w) ;
    
            p_element.SetAttribute("Orientation", rot_str);
        }
    
        /// <summary>
        /// Uses the same Position and Orientation format as WriteTransform, but reads a
        /// Displacement instead of a Transform's local values; SaveTracking uses it for the Origin
        /// element.
        /// </summary>
        private void WriteDisplacement(Displacement p_displacement, XmlElement p_element)
        {
            Vector3 tr = p_displacement.position;
            Quaternion rot = p_displacement.rotation;
            string pos_str = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}",tr.x, tr.y, tr.z);
    
            p_element.SetAttribute("Position", pos_str);
            string rot_str = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}, {3:F6}",rot.x, rot.y, rot.z, rot.w) ;
    
            p_element.SetAttribute("Orientation", rot_str);
        }
    
        private void WriteCamera(Camera p_camera, XmlElement p_element)
        {
            XmlElement cam = m_document.CreateElement("Camera");
            cam.SetAttribute("VFOV",        SerializeToString(p_camera.fieldOfView));
            cam.SetAttribute("Near",        SerializeToString(p_camera.nearClipPlane));
            cam.SetAttribute("Far",         SerializeToString(p_camera.farClipPlane));
            cam.SetAttribute("AspectRatio", SerializeToString(p_camera.aspect));
            cam.SetAttribute("Rendering",   SerializeToString(p_camera.renderingPath));
            // L, T, R, B copy the normalized viewport rect. For example, a camera covering the
            // left half, rect (0,0,0.5,1), gives L=0, T=0, R=0.5, B=1.
            cam.SetAttribute("L", SerializeToString(p_camera.rect.xMin));
            cam.SetAttribute("T", SerializeToString(p_camera.rect.yMin));
            cam.SetAttribute("R", SerializeToString(p_camera.rect.xMax));
            cam.SetAttribute("B", SerializeToString(p_camera.rect.yMax));
            
            // Unity's object truthiness test: the RenderTexture block appears only when a target
            // texture is assigned.
            if (p_camera.targetTexture)
            {
                XmlElement rt = m_document.CreateElement("RenderTexture");
                // The ID is the camera's transform instance ID, the same value as its enclosing
                // Node's ID.
                rt.SetAttribute("ID",                SerializeToString(p_camera.transform.GetInstanceID()));
                rt.SetAttribute("RenderTexturePath", p_camera.targetTexture.name);
                rt.SetAttribute("width",             SerializeToString(p_camera.targetTexture.width));
                rt.SetAttribute("height",            SerializeToString(p_camera.targetTexture.height));
                rt.SetAttribute("rt_id",             SerializeToString(p_camera.targetTexture.GetInstanceID()));
                cam.AppendChild(rt);
            }
    
            XdeScreenProjector proj = p_camera.GetComponent<XdeScreenProjector>();
            if (proj != null)
            {
                // A projector with no portal still exports: it logs a warning, leaves out Screen
                // and ScreenName, and keeps Projection.
                if (proj.mPortal == null)
                {
                    Debug.LogWarning("[CAVE Exporter] No ScreenPortal found in " + p_camera.name);
                }
                else
                {
                    cam.SetAttribute("Screen",     SerializeToString(proj.mPortal.GetInstanceID()));
                    cam.SetAttribute("ScreenName", proj.mPortal.name);
                }
    
                cam.SetAttribute("Projection", SerializeToString(proj.holoMode));
            }
            p_element.AppendChild(cam);
        }
    
        private void WriteCuller(XdeNetworkCuller p_culler, XmlElement p_element)
        {
            XmlElement culler = m_document.CreateElement("NetworkSwitch");
            // Target records only the runtime type name of the component, not which instance it
            // is.
            culler.SetAttribute("ProcessID", p_culler.filter);
            culler.SetAttribute("Mode",      SerializeToString(p_culler.rule));
            if(p_culler.targetComponent != null)
            {
                culler.SetAttribute("Target", p_culler.targetComponent.GetType().Name);
            }
            p_element.AppendChild(culler);
        }
    
        private void WriteOpenGLWindow(XdeZMQOpenGlWindow p_window, XmlElement p_element)
        {
            XmlElement win = m_document.CreateElement("Window");
            // Shares the Window element name with WriteWindow; the OpenGL attribute is what tells
            // the two apart.
            win.SetAttribute("OpenGL", "True");
    
            win.SetAttribute("W", SerializeToString(p_window.width));
            win.SetAttribute("H", SerializeToString(p_window.height));
            win.SetAttribute("Left",   SerializeToString(p_window.left));
            win.SetAttribute("Top",    SerializeToString(p_window.top));
            win.SetAttribute("ShaderPath", SerializeToString(p_window.shaderPath));
            
            // Later flags override earlier ones: with none set the mode is 0, and with useSync and
            // useNvswap both set the result is 3, whatever useDoubleBarrier holds.
            int sync_mode = 0;
            if(p_window.useSync)
            {
                sync_mode = 1;
            }
            if(p_window.useDoubleBarrier)
            {
                sync_mode = 2;
            }
            if(p_window.useNvswap)
            {
                sync_mode = 3;
            }
            win.SetAttribute("SyncMode", SerializeToString(sync_mode));
            
            //targets
            foreach (XdeCameraSignal cam in p_window.signals)
            {
                // Null entries in signals are skipped, so the number of CamTarget elements can be
                // smaller than the list's length.
                if (cam != null)
                {
                    XmlElement target = m_document.CreateElement("CamTarget");
                    target.SetAttribute("ID",     SerializeToString(cam.transform.GetInstanceID()));
                    target.SetAttribute("Name",   cam.name);
                    target.SetAttribute("Type",   SerializeToString(cam.type));
                    // The render texture attributes are omitted when the signal has no texture.
                    if (cam.myRTT != null)
                    {
                        target.SetAttribute("RenderTexturePath", cam.myRTT.name);
                        target.SetAttribute("width",  SerializeToString(cam.myRTT.width));
                        target.SetAttribute("height", SerializeToString(cam.myRTT.height));
                        target.SetAttribute("rt_id",  SerializeToString(cam.myRTT.GetInstanceID()));
                    }
                    win.AppendChild(target);
                }
            }
    
            // These attributes are set after the CamTarget children are appended; this does not
            // change the element's content, since attributes and child elements are stored
            // separately.
            win.SetAttribute("ColorMode", SerializeToString(p_window.colorMode));
            win.SetAttribute("Gamma",     SerializeToString(p_window.gamma));
    
            p_element.AppendChild(win);
        }
    
        private void WriteWindow(XdeWindowControl p_window, XmlElement p_element)
        {
            XmlElement win = m_document.CreateElement("Window");
            // A plain window: only size and placement are exported, and none of the sync or target
            // data written for OpenGL windows.
            win.SetAttribute("OpenGL", "False");
    
            win.SetAttribute("W", SerializeToString(p_window.w));
            win.SetAttribute("H", SerializeToString(p_window.h));
            win.SetAttribute("Left",   SerializeToString(p_window.left));
            win.SetAttribute("Top",    SerializeToString(p_window.top));
    
            p_element.AppendChild(win);
        }
    
        private void WriteScreen(XdeScreenPortal p_portal, XmlElement p_element)
        {
            XmlElement scr = m_document.CreateElement("Screen");
            // The ID is the portal component's own instance ID, not its transform's.
            scr.SetAttribute("ID", SerializeToString(p_portal.GetInstanceID()));
            scr.SetAttribute("W",  SerializeToString(p_portal.w));
            scr.SetAttribute("H",  SerializeToString(p_portal.h));
            p_element.AppendChild(scr);
        }
    
        private void WriteARTTrackingBody(ArtTransform p_art, XmlElement p_element)
        {
            XmlElement trk = m_document.CreateElement("Tracker");
            // Type is set only for DTrack bodies and Flysticks; any other device type produces a
            // Tracker with no Type attribute.
            if (p_art.type == xde_types.art_device.XDE_DEVICE_DTRACK_BODY)
            {
                trk.SetAttribute("Type", "ART");
            }
            if (p_art.type == xde_types.art_device.XDE_DEVICE_FLYSTICK)
            {
                trk.SetAttribute("Type", "Flystick");
            }
            trk.SetAttribute("ID",       SerializeToString(p_art.bodyId));
            trk.SetAttribute("AbsolutePos", SerializeToString(p_art.absolute));
            if(p_art.baseFrame != null)
            {
                // The base frame is referenced by GameObject name only, so it relies on names
                // being distinguishable in the exported tree.
                trk.SetAttribute("Origin", p_art.baseFrame.name);
            }
            p_element.AppendChild(trk);
        }
    
        private void WriteOptitrackTrackingBody(OptitrackTransform p_optitrack, XmlElement p_element)
        {
            XmlElement trk = m_document.CreateElement("Tracker");
            // Same layout as the ART tracker element, but Type is always "Optitrack".
            trk.SetAttribute("Type", "Optitrack");
            trk.SetAttribute("ID",   SerializeToString(p_optitrack.bodyId));
            trk.SetAttribute("AbsolutePos", SerializeToString(p_optitrack.absolute));
            if(p_optitrack.baseFrame != null)
            {
                trk.SetAttribute("Origin", p_optitrack.baseFrame.name);
            }
            p_element.AppendChild(trk);
        }
    }
}
