using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Device;
using XdeNetwork;

namespace XdeStereo
{
	/// <summary>
	/// unity native GUI
	/// renders to a dedicated window
	/// </summary>
	[AddComponentMenu("XDE/Stereo/OpenGl Window")]
	public class XdeZMQOpenGlWindow : MonoBehaviour {
		
		[Tooltip("stereo window width")]
		public int width = 1920;
		[Tooltip("stereo window height")]
		public int height = 1200;
		[Tooltip("stereo window top position")]
		public int top = 0;
		[Tooltip("stereo window left position")]
		public int left = 0;
		public string shaderPath = "/XDE/Stereo";
		public bool showDebugConsole = true;
		
		private int windowID = -1;
		
		public XdeCameraSignal[] signals;
		
		public bool useSync = false;
		public bool useDoubleBarrier = false;
		public bool useNvswap = false;

		/// <summary>
		/// Rendering mode, color space
		/// </summary>
		/// <seealso cref="gamma"/>
		public enum ColorMode {
			/// <summary>
			/// RGB processed in linear space
			/// </summary>
			Linear = 0,
			/// <summary>
			/// RGB processed in gamma space
			/// </summary>
			Gamma = 1
		}

		/// <summary>
		/// Linear/gamma color management setting
		/// 
		/// Gamma: application renders as in Unity GUI    
		/// Linear: images are linearized before rendering    
		/// </summary>
		public ColorMode colorMode = ColorMode.Linear;
		/// <summary>
		///  Gamma value.
		///  Only used in gamma mode
		///  If colorMode is Linear, gamma is set to 1.0
		/// </summary>
		[Tooltip("Only used in gamma mode")]
		public float gamma = 2.2f;

		private bool started = false;

		/// <summary>
		/// register as network component
		/// </summary>
		[Inject]
		XdeNetwork.ClientConfig m_config;

		
		// utilitaires fonctions renvoyées par le plugin de rendu
		[DllImport ("XdeQuadDisplay")]
		private static extern int GetNbFrames();
		[DllImport ("XdeQuadDisplay")]
		private static extern void Terminate ();
		[DllImport ("XdeQuadDisplay")]
		private static extern void InitDebug ();
		[DllImport ("XdeQuadDisplay")]
		private static extern void SetShaderPath(int win, string path);
		[DllImport ("XdeQuadDisplay")]
		private static extern void SetWindowSize(int win, int w, int h);
		[DllImport ("XdeQuadDisplay", EntryPoint = "SetRenderGamma")]
		private static extern void SetGamma(int win, float g);
		[DllImport ("XdeQuadDisplay")]
		private static extern void SetWindowPosition(int win, int l, int t);
		[DllImport ("XdeQuadDisplay")]
		private static extern void SetWindowFocus(int win, bool focus);
		[DllImport ("XdeQuadDisplay")]
		private static extern int RegisterWindow ();

		[DllImport ("XdeQuadDisplay")]
		private static extern void SetSyncOptions (bool double_buffer, bool nv_swap);

		[DllImport ("XdeQuadDisplay")]
		private static extern void InitSYNC(string server, string replica);

		[DllImport ("XdeQuadDisplay")]
		private static extern System.IntPtr GetRenderEventFunc();


		void Reset ()
		{
		}

		/// <summary>
		/// Gets the frame sync.
		/// </summary>
		public void GetFrameSync()
		{
			// register to get sync events
			if(m_config.isReplica) {
				// Only replicas register with the frame lock; the server window runs without
				// waiting for sync events.
				FindAnyObjectByType<XdeNetwork.XdeZMQFrameLock> ().RegisterGlWindow(this);
			}
		}
		
		public void OnSyncEstablished(string server_address)
		{
			// The native sync is started with the server address and this replica's id once the
			// frame lock reports a connection.
			InitSYNC(server_address, m_config.desc.id);
		}

		void Awake ()
		{
			// Hooked in Awake so the plugin shutdown event is issued on application quit as well
			// as on destroy.
			Application.quitting += Quit;
		}
		
		// Use this for initialization
		void Start () {
			/* set console handle */
			if(showDebugConsole) {
				InitDebug();
			}

			// get master camera ?
			if(useSync) {
				GetFrameSync();
			}

			// window affectations
			windowID = RegisterWindow ();
			// synchronization mode
			SetSyncOptions(useDoubleBarrier, useNvswap);
			// shader files
			if(shaderPath.Length == 0) {
				Debug.LogError("invalid shader path");
				// Returning here leaves started false, so no shutdown event is sent for a window
				// that never finished setup.
				return;
			}
			// Separators are trimmed from both ends and one is re-added, e.g. "/XDE/Stereo"
			// becomes "XDE/Stereo/" and is then resolved under the data folder.
			string cleaned_path =  shaderPath.TrimStart(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
			cleaned_path = cleaned_path.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
			string shader_spec_path = cleaned_path + System.IO.Path.DirectorySeparatorChar;
			if (System.IO.Path.IsPathRooted (shader_spec_path)) {
				SetShaderPath(windowID, shader_spec_path);
			} else {
				SetShaderPath(windowID, System.IO.Path.Combine(Application.dataPath, shader_spec_path));
			}
			// positionning
			SetWindowSize (windowID, width, height);
			SetWindowPosition (windowID, left, top);
			// Linear mode always sends gamma 1.0, so the gamma field has effect only in gamma
			// mode.
			float g = (colorMode == ColorMode.Linear ? 1.0f : gamma);
			SetGamma (windowID, g);
			SetWindowFocus (windowID, showDebugConsole);
			
			// started
			// init cameras
			for (int sid = 0; sid < signals.Length; ++sid)
			{
				// set signal window
				signals[sid].SetWindowId(windowID);
				// Each signal gets this window's id and render-texture size before the window
				// counts as started.
				signals[sid].PassRTTToPlugin (width, height);
			}
			
			started = true;
		}

		/// <summary>
		/// Frames the display library has shown, read after each frame's render event.
		/// </summary>
		public int nbFrames { get; private set; }

		// Event 0 closes the library's windows; any other id renders a frame of them.
		void LateUpdate ()
		{
			if(started) {
				GL.IssuePluginEvent(GetRenderEventFunc(), windowID + 1);
				nbFrames = GetNbFrames();
			}
		}

		void Quit ()
		{
			if(started) {
				GL.IssuePluginEvent(GetRenderEventFunc(), 0);
				if(showDebugConsole) {
					Debug.Log("stereo window " + windowID + ": " + nbFrames + " frames shown");
				}
			}
		}

		void OnDestroy ()
		{
			if(started) {
				GL.IssuePluginEvent(GetRenderEventFunc(), 0);
			}

			Application.quitting -= Quit;
		}
	}
}
