/*
 * Writes the Unity hierarchy under stereoRoot, together with network and tracking settings, into
 * an XML file at xvmPath. Write creates the document held in doc, then fills it through
 * SaveNetwork, SaveTracking and SaveScene in that order, and saves it. Every helper builds
 * elements through doc, so they only work after Write has created it. SaveScene walks the
 * transform tree recursively, and ExportNode adds a child element for each recognised component on
 * a node. Poses are Unity local values written with six decimals and, unlike VRXParser, no axis
 * swap.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using XdeNetwork;
using xde.unity.math;

namespace XdeStereo{
// Exporter

public class XVMExporter
{
	public string xvmPath;
	public GameObject stereoRoot;
	public Transform head;
	
	XmlDocument doc;
	
	void CheckFileExistence(){
		if(!File.Exists(xvmPath)){
			// An empty file is created when absent; doc.Save later overwrites its content.
			File.Create(xvmPath).Dispose();
		}
	}
	
	public void Write()
	{
		// Casting to UnityEngine.Object uses Unity's equality, so a destroyed root also counts as
		// null and nothing is written.
		if((UnityEngine.Object) stereoRoot == null){
			Debug.LogError("no root");
			return;
		}
		CheckFileExistence();
		
		doc = new XmlDocument();
		XmlElement root = doc.CreateElement("XdeVirtualRealityFile");
		doc.AppendChild(root);
		
		SaveNetwork(root);
		SaveTracking(root);
		SaveScene(root);
		
		doc.Save(xvmPath);
	}
	
	
	void SaveNetwork(XmlElement root){
		XmlElement el1 = doc.CreateElement("Network");
		root.AppendChild(el1);
		
		NetworkSettings nets = NetworkSettings.getNetworkSettings();
		ClientSettings cs = ClientSettings.getClientSettings();
		
		XmlElement server = doc.CreateElement("Server");
		server.SetAttribute("id",cs.desc.id);
		server.SetAttribute("role",cs.desc.role);
		server.SetAttribute("address",cs.desc.connection.serverAddress);
		el1.AppendChild(server);
		// Booleans are written with bool.ToString, as "True" or "False"; appname appears only when
		// non-empty.
		foreach(ReplicaDescription rep in nets.replicas){
			XmlElement el2 = doc.CreateElement("Replica");
			el2.SetAttribute("id",rep.id);
			el2.SetAttribute("role",rep.role);
			el2.SetAttribute("address",rep.address);
			el2.SetAttribute("location",rep.location);
			el2.SetAttribute("realm",rep.serverRealm);
			el2.SetAttribute("ws",rep.useWebSocket.ToString());
			el2.SetAttribute("active",rep.active.ToString());
			if(rep.appname.Length>0)
				el2.SetAttribute("appname",rep.appname);
			el1.AppendChild(el2);
		}
		XmlElement el3 = doc.CreateElement("Application");
		el1.AppendChild(el3);
		el3.SetAttribute("folder",nets.app_folder);
		el3.SetAttribute("shared_folder",nets.shared_folder_path);
	}
	
	void SaveTracking(XmlElement root){
		Transform baseTransform = null;
		
		GameObject origin = null;
		// FindGameObjectWithTag throws when the ORIGIN tag is not defined in the project; that is
		// treated like no tagged object.
		try{
			origin = GameObject.FindGameObjectWithTag("ORIGIN");
		}catch(Exception){}
		
		// The tracking base is chosen in order: a GameObject tagged ORIGIN, else an XdeArtOrigin
		// in the scene, else stereoRoot itself.
		if(origin!=null)
			baseTransform = origin.transform;
		else{
			baseTransform = stereoRoot.transform;
			XdeArtOrigin oe = UnityEngine.Object.FindAnyObjectByType(typeof(XdeArtOrigin)) as XdeArtOrigin;
			if(oe!=null){ baseTransform = oe.transform; }
		}
		
		if(baseTransform == null){
			return;
		}
		
		XmlElement track = doc.CreateElement("Tracking");
		root.AppendChild(track);
		
		if(baseTransform != null){
			Displacement d = Displacement.FromTransformWorld(baseTransform);
			Displacement stereoDisp = Displacement.FromTransformWorld(stereoRoot.transform);
			// rel is the base pose expressed relative to stereoRoot; when the base is stereoRoot
			// itself it comes out near identity, roughly zero position and w of 1.
			Displacement rel = stereoDisp.inverse * d;
			
			XmlElement origin2 = doc.CreateElement("Origin");
			track.AppendChild(origin2);
			Vector3 oPos = rel.position;
			Quaternion oRot = rel.rotation;
			
			string posphrase = string.Format(CultureInfo.InvariantCulture.NumberFormat,"{0:F6},{1:F6},{2:F6}",oPos.x,oPos.y,oPos.z);
			origin2.SetAttribute("Position",posphrase);
			// Orientation is written as x,y,z,w with a space before w, the same layout
			// WriteTransform uses.
			string rotphrase = string.Format(CultureInfo.InvariantCulture.NumberFormat,"{0:F6},{1:F6},{2:F6}, {3:F6}",oRot.x,oRot.y,oRot.z,oRot.w);
			origin2.SetAttribute("Orientation",rotphrase);
		}
		
		// The ARTTracker element is added only when ART settings exist, and HostAddress is omitted
		// when empty.
		XdeArtSettings sett = XdeArtSettings.getARTSettings();
		if(sett != null){
			XmlElement artel = doc.CreateElement("ARTTracker");
			track.AppendChild(artel);
			artel.SetAttribute("DTrackPort",sett.artPort.ToString());
			artel.SetAttribute("YUP",sett.isYUp.ToString());
			if(sett.hostAddress!="")
				artel.SetAttribute("HostAddress",sett.hostAddress);
		}
	}
	
	void SaveScene(XmlElement root){
		XmlElement components = doc.CreateElement("Components");
		root.AppendChild(components);
		
		// stereoRoot itself is not exported; each direct child becomes a top-level Node under
		// Components.
		for(int i = 0; i<stereoRoot.transform.childCount; i++){
			ExportNode(stereoRoot.transform.GetChild(i),components);
		}
	}
	
	/// <summary>
	/// Depth-first, pre-order: a node's component elements come before its child Node elements. ID
	/// is the Transform's instance ID, the same kind of value CamTarget writes for a signal's
	/// transform, so those references match Node IDs within one export.
	/// </summary>
	void ExportNode(Transform t, XmlElement father){
		XmlElement element = doc.CreateElement("Node");
		father.AppendChild(element);
		element.SetAttribute("Name",t.name);
		element.SetAttribute("ID",t.GetInstanceID().ToString());
		WriteTransform(t,element);
		if(t==head){
			element.SetAttribute("HeadNode",true.ToString());
		}
		Camera cam = t.GetComponent<Camera>();
		if(cam != null) WriteCamera(cam,element);
		XdeZMQOpenGlWindow ow = t.GetComponent<XdeZMQOpenGlWindow>();
		if(ow != null)
			WriteOpenGLWindow(ow,element);
		XdeWindowControl wc = t.GetComponent<XdeWindowControl>();
		if(wc != null)
			WriteWindow(wc,element);
		XdeScreenPortal portal = t.GetComponent<XdeScreenPortal>();
		if(portal != null)
			WriteScreen(portal,element);
		ArtTransform art = t.GetComponent<ArtTransform>();
		if(art != null)
			WriteTrackingBody(art,element);
		XdeNetworkCuller culler = t.GetComponent<XdeNetworkCuller>();
		if(culler != null)
			WriteCuller(culler,element);
		
		for(int i = 0; i<t.childCount; i++){
			ExportNode(t.GetChild(i),element);
		}
	}
	
	void WriteTransform(Transform tr, XmlElement elem){
		Vector3 pos = tr.localPosition;
		Quaternion rot = tr.localRotation;
		string posphrase = string.Format(CultureInfo.InvariantCulture.NumberFormat,"{0:F6},{1:F6},{2:F6}",pos.x,pos.y,pos.z);
		elem.SetAttribute("Position",posphrase);
		string rotphrase = string.Format(CultureInfo.InvariantCulture.NumberFormat,
			"{0:F6},{1:F6},{2:F6}, {3:F6}",
			rot.x,rot.y, rot.z, rot.w);
		elem.SetAttribute("Orientation",rotphrase);
	}
	
	void WriteCamera(Camera cam, XmlElement elem){
		XmlElement element = doc.CreateElement("Camera");
		elem.AppendChild(element);
		element.SetAttribute("VFOV",cam.fieldOfView.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("Near",cam.nearClipPlane.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("Far",cam.farClipPlane.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("AspectRatio",cam.aspect.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("Rendering",cam.renderingPath.ToString());
		// L, T, R and B are the edges of the normalized viewport rect; a full-screen camera gives
		// 0, 0, 1, 1.
		element.SetAttribute("L",cam.rect.xMin.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("T",cam.rect.yMin.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("R",cam.rect.xMax.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("B",cam.rect.yMax.ToString(CultureInfo.InvariantCulture));
		XdeScreenProjector pro = cam.GetComponent<XdeScreenProjector>();
		// Screen data is written only when a projector with a portal is attached: Screen holds the
		// portal's instance ID and ScreenName its name.
		if(pro!=null && pro.mPortal!=null){
			element.SetAttribute("Screen",pro.mPortal.GetInstanceID().ToString());
			element.SetAttribute("ScreenName",pro.mPortal.name);
			element.SetAttribute("Projection",pro.holoMode.ToString());
		}
	}
	
	void WriteCuller(XdeNetworkCuller culler, XmlElement elem){
		XmlElement element = doc.CreateElement("NetworkSwitch");
		elem.AppendChild(element);
		element.SetAttribute("ProcessID", culler.filter);
		element.SetAttribute("Mode", culler.rule.ToString());
		if(culler.targetComponent != null){
			// Target holds only the component's short type name, without namespace.
			element.SetAttribute("Target", culler.targetComponent.GetType().Name);
		}
	}
	
	void WriteOpenGLWindow(XdeZMQOpenGlWindow ow, XmlElement elem){
		XmlElement element = doc.CreateElement("Window");
		elem.AppendChild(element);
		element.SetAttribute("OpenGL","True");
		element.SetAttribute("W",ow.width.ToString());
		element.SetAttribute("H",ow.height.ToString());
		element.SetAttribute("Left",ow.left.ToString());
		element.SetAttribute("Top",ow.top.ToString());
		// The last flag set wins, in the order sync, double barrier, nvswap. With useSync and
		// useDoubleBarrier both true the mode is 2, and useNvswap gives 3 regardless of the
		// others. With none set it is 0.
		int mode = 0;
		if(ow.useSync) mode = 1;
		if(ow.useDoubleBarrier) mode = 2;
		if(ow.useNvswap) mode = 3;
		element.SetAttribute("SyncMode",mode.ToString());
		foreach(XdeCameraSignal signal in ow.signals){
			// Null entries in signals are skipped and produce no CamTarget.
			if(signal!=null){
				XmlElement e = doc.CreateElement("CamTarget");
				element.AppendChild(e);
				e.SetAttribute("ID",signal.transform.GetInstanceID().ToString());
				e.SetAttribute("Name",signal.name);
				e.SetAttribute("Type",signal.type.ToString());
			}
		}
	}
	
	void WriteWindow(XdeWindowControl wc, XmlElement elem){
		XmlElement element = doc.CreateElement("Window");
		elem.AppendChild(element);
		element.SetAttribute("OpenGL","False");
		element.SetAttribute("W",wc.w.ToString());
		element.SetAttribute("H",wc.h.ToString());
		element.SetAttribute("Left",wc.left.ToString());
		element.SetAttribute("Top",wc.top.ToString());
	}
	
	void WriteScreen(XdeScreenPortal portal, XmlElement elem){
		XmlElement element = doc.CreateElement("Screen");
		elem.AppendChild(element);
		element.SetAttribute("ID",portal.GetInstanceID().ToString());
		element.SetAttribute("W",portal.w.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("H",portal.h.ToString(CultureInfo.InvariantCulture));
	}
	
	void WriteTrackingBody(ArtTransform art, XmlElement elem){
		XmlElement element = doc.CreateElement("Tracker");
		elem.AppendChild(element);
		element.SetAttribute("Type","ART");
		element.SetAttribute("ID",art.bodyId.ToString());
		element.SetAttribute("AbsolutePos",art.absolute.ToString());
		// The base frame is referenced by name only, not by instance ID.
		if(art.baseFrame!=null)
			element.SetAttribute("Origin",art.baseFrame.name);
	}
}
}
