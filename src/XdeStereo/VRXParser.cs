/*
 * Reads an XML display configuration into a HoloDesc: tracker settings, 3D nodes, screens, stereo
 * and mono cameras, viewports and cluster machines. Read loads the document once and runs the
 * section parsers in a fixed order. Each parser fills one part of the shared holo field. Node,
 * screen and camera poses go through ReadDisplacement, which exchanges the second and third axes.
 * Elements without a Name are not stored, and a missing file gives null instead of an exception.
 */
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using xde.unity.math;

namespace XdeStereo
{
public class VRXParser
{
	public string vrxPath;
	public bool addArt = true;
	
	/// <summary>
	/// Result under construction; replaced on every Read and consulted by ReadTracker for the
	/// tracker name.
	/// </summary>
	private HoloDesc holo;
	public HoloDesc Read()
	{
		// A fresh description is made first so two Read calls never mix results; on a missing file
		// it is built but not returned.
		holo = new HoloDesc();
		if(!System.IO.File.Exists(vrxPath)){
			UnityEngine.Debug.LogWarning("vrx file not found");
			return null;
		}
		
		XmlDocument doc = new XmlDocument();
		// Load throws XmlException on malformed XML, and every float.Parse or int.Parse below
		// throws FormatException on a bad number, so one bad attribute aborts the whole read.
		doc.Load(vrxPath);
		// ParseTracker must run before ParseNodes, because ReadTracker compares node tracker
		// references against holo.tracker.name set here.
		ParseTracker(doc);
		ParseNodes(doc);
		ParseScreens(doc);
		ParseCameras(doc);
		ParseViewports(doc);
		ParseNetwork(doc);
		return holo;
	}
	private string ReadName(XmlNode node){
		XmlAttribute att = node.Attributes["Name"];
		if(att!=null) return att.Value;
		return "";
	}
	/// <summary>
	/// A Parent of "None" is treated as no parent, so both a missing attribute and "None" give an
	/// empty string.
	/// </summary>
	private string ReadParent(XmlNode node){
		XmlAttribute att = node.Attributes["Parent"];
		if(att!=null){
			string str = att.Value;
			if(str!="None") return str;
		}
		return "";
	}
	/// <summary>
	/// Returns identity for any missing or wrongly sized attribute. Position "1,2,3" becomes
	/// Vector3(1,3,2).
	/// </summary>
	private Displacement ReadDisplacement(XmlNode node){
		Displacement result = Displacement.identity;
		XmlAttribute att = node.Attributes["PositionLocal"];
		if(att != null){
			string[] pos = att.Value.Split(',');
			if(pos.Length==3){
				result.position = new Vector3(
					float.Parse(pos[0],CultureInfo.InvariantCulture),
					float.Parse(pos[2],CultureInfo.InvariantCulture),
					float.Parse(pos[1],CultureInfo.InvariantCulture));
			}
		}
		att = node.Attributes["OrientationLocal"];
		if(att!=null){
			string[] q = att.Value.Split(',');
			// Swapping two axes mirrors the frame and reverses rotation sense. Since q and -q are
			// the same rotation, (x,z,y,-w) equals the conjugate of (x,z,y,w), so the turn
			// direction flips to match.
			if(q.Length==4){
				result.rotation = new Quaternion(
					float.Parse(q[0], CultureInfo.InvariantCulture),
					float.Parse(q[2], CultureInfo.InvariantCulture),
					float.Parse(q[1], CultureInfo.InvariantCulture),
					-float.Parse(q[3], CultureInfo.InvariantCulture));
			}
		}
		return result;
	}
	/// <summary>
	/// Returns -1 unless the reference starts with the tracker name read by ParseTracker. The text
	/// after the first dot loses its first seven characters, and the rest must parse as an integer:
	/// with tracker name "T", "T.xxxxxxx12" yields 12. A body shorter than seven characters makes
	/// Substring throw.
	/// </summary>
	private int ReadTracker(XmlNode node){
		XmlAttribute att = node.Attributes["Tracker"];
		if(att!=null){
			string str = att.Value;
			if(str.Length==0 || str=="0") return -1;
			int dotId = str.IndexOf(".");
			if(dotId == -1) return -1;
			if(str.Substring(0,dotId) == holo.tracker.name){
				string body = str.Substring(dotId+1,str.Length-dotId-1);
				int result = -1;
				if(int.TryParse(body.Substring(7,body.Length-7),out result)) return result;
			}
		}
		return -1;
	}
	private void ParseTracker(XmlDocument doc){
		// Every driver is scanned, but only its first Tracker child is read, so with several
		// trackers the last driver in document order wins. Yup becomes true only for the exact
		// value "Y". NeutralPosition gets the same axis swap as ReadDisplacement.
		XmlNodeList l = doc.DocumentElement.SelectNodes("/MiddleVR/DeviceManager/Driver");
		for(int i = 0; i < l.Count; i++){
			XmlNodeList sub = l[i].SelectNodes("Tracker");
			if(sub.Count>0){
				XmlNode node = sub[0];
				XmlAttribute att = node.Attributes["Name"];
				if(att != null) holo.tracker.name = att.Value;
				att = node.Attributes["Up"];
				holo.tracker.Yup = false;
				if(att!=null && att.Value=="Y") holo.tracker.Yup = true;
				att = node.Attributes["NeutralPosition"];
				if(att!=null){
					string[] pos = att.Value.Split(',');
					if(pos.Length==3){
						holo.tracker.neutral_pos = new Vector3(
							float.Parse(pos[0],CultureInfo.InvariantCulture),
							float.Parse(pos[2],CultureInfo.InvariantCulture),
							float.Parse(pos[1],CultureInfo.InvariantCulture));
					}
				}
			}
		}
	}
	private void ParseNetwork(XmlDocument doc){
		// Servers default to id "primary" and rename "master" and "slave" to "primary" and
		// "replica"; role copies the id.
		XmlNodeList server_list = doc.DocumentElement.SelectNodes("/MiddleVR/ClusterManager/ClusterServer");
		for(int i = 0; i<server_list.Count; i++){
			NetworkNodeDesc descN = new NetworkNodeDesc();
			descN.id = "primary";
			XmlNode node = server_list[i];
			XmlAttribute att = node.Attributes["ClusterID"];
			if(att!=null){
				descN.id = att.Value;
				if(descN.id=="master") descN.id = "primary";
				else if(descN.id=="slave") descN.id = "replica";
			}
			descN.role = descN.id;
			att = node.Attributes["Address"];
			if(att!=null) descN.address = att.Value;
			att = node.Attributes["Viewports"];
			if(att!=null) descN.viewports = att.Value.Split(',');
			descN.server = true;
			holo.network[descN.id] = descN;
		}
		// Clients keep ClusterID unchanged as both id and role and are stored after the servers. A
		// client whose ClusterID equals a server's id is therefore written under the same key.
		XmlNodeList nodelist = doc.DocumentElement.SelectNodes("/MiddleVR/ClusterManager/ClusterClient");
		for(int i = 0; i<nodelist.Count; i++){
			NetworkNodeDesc descN = new NetworkNodeDesc();
			XmlNode node = nodelist[i];
			XmlAttribute att = node.Attributes["ClusterID"];
			if(att!=null) descN.id = att.Value;
			att = node.Attributes["ClusterID"];
			if(att!=null) descN.role = att.Value;
			att = node.Attributes["Address"];
			if(att!=null) descN.address = att.Value;
			att = node.Attributes["Viewports"];
			if(att!=null) descN.viewports = att.Value.Split(',');
			descN.server = false;
			holo.network[descN.id] = descN;
		}
	}
	private void ParseNodes(XmlDocument doc){
		XmlNodeList node_list = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Node3D");
		for(int i = 0; i<node_list.Count; i++){
			NodeDesc desc = new NodeDesc();
			XmlNode node = node_list[i];
			desc.name = ReadName(node);
			desc.parent = ReadParent(node);
			desc.position = ReadDisplacement(node);
			desc.trackerId = ReadTracker(node);
			if(desc.name!="") holo.nodes[desc.name] = desc;
		}
	}
	private void ParseScreens(XmlDocument doc){
		XmlNodeList screen_list = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Screen");
		for(int i = 0; i < screen_list.Count; i ++){
			ScreenDesc desc = new ScreenDesc();
			XmlNode node = screen_list[i];
			desc.name = ReadName(node);
			desc.parent = ReadParent(node);
			desc.position = ReadDisplacement(node);
			XmlAttribute att = node.Attributes["Width"];
			if(att!=null) desc.width = float.Parse(att.Value, CultureInfo.InvariantCulture);
			att = node.Attributes["Height"];
			if(att!=null) desc.height = float.Parse(att.Value, CultureInfo.InvariantCulture);
			if(desc.name!="") holo.screens[desc.name] = desc;
		}
	}
	private void ParseCameras(XmlDocument doc){
		// Stereo cameras are read before mono ones into the same stereoCams table. A mono camera
		// sharing a stereo camera's name is written last under that name.
		XmlNodeList cam_list = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/CameraStereo");
		for(int i = 0; i < cam_list.Count; i ++){
			ExamineCamera(cam_list[i],false);
		}
		cam_list = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/CameraMono");
		for(int i = 0; i < cam_list.Count; i ++){
			ExamineCamera(cam_list[i],true);
		}
	}
	private void ExamineCamera(XmlNode node, bool mono){
		StereoCamDesc desc = new StereoCamDesc();
		desc.name = ReadName(node);
		desc.parent = ReadParent(node);
		desc.position = ReadDisplacement(node);
		desc.mono = mono;
		XmlAttribute att = node.Attributes["VerticalFOV"];
		if(att!=null) desc.fovY = float.Parse(att.Value, CultureInfo.InvariantCulture);
		att = node.Attributes["AspectRatio"];
		if(att!=null) desc.aspectRatio = float.Parse(att.Value, CultureInfo.InvariantCulture);
		att = node.Attributes["Near"];
		if(att!=null) desc.near = float.Parse(att.Value, CultureInfo.InvariantCulture);
		att = node.Attributes["Far"];
		if(att!=null) desc.far = float.Parse(att.Value, CultureInfo.InvariantCulture);
		if(!mono){
			att = node.Attributes["InterEyeDistance"];
			if(att!=null) desc.iod = float.Parse(att.Value, CultureInfo.InvariantCulture);
		}
		att = node.Attributes["Screen"];
		if(att!=null) desc.screen = att.Value;
		if(desc.name!="") holo.stereoCams[desc.name] = desc;
	}
	
	private void ParseViewports(XmlDocument doc){
		XmlNodeList list = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Viewport");
		for(int i = 0; i<list.Count; i++){
			ViewportDesc desc = new ViewportDesc();
			XmlNode node = list[i];
			desc.name = ReadName(node);
			XmlAttribute att = node.Attributes["Camera"];
			if(att!=null) desc.camera = att.Value;
			att = node.Attributes["Width"];
			if(att!=null) desc.width = int.Parse(att.Value);
			att = node.Attributes["Height"];
			if(att!=null) desc.height = int.Parse(att.Value);
			att = node.Attributes["Top"];
			if(att!=null) desc.top = int.Parse(att.Value);
			att = node.Attributes["Left"];
			if(att!=null) desc.left = int.Parse(att.Value);
			att = node.Attributes["Stereo"];
			// Stereo="0" marks a mono viewport with stereomode -1. Any other Stereo value takes
			// StereoMode as given, and with no Stereo attribute stereomode keeps its default.
			// These integers use int.Parse with the current culture, unlike the floats above.
			if(att!=null){
				if(att.Value=="0")
					desc.stereomode = -1;
				else{
					att = node.Attributes["StereoMode"];
					if(att!=null) desc.stereomode = int.Parse(att.Value);
				}
			}
			if(desc.name!="") holo.viewports[desc.name]=desc;
		}
	}
	
}



}
