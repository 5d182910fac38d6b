using Interact;
using InteractEditor.Simulation;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using XdeStereo;

namespace InteractEditor
{
	/// <summary>
	/// Editor preferences for INTERACT, usable with the Preference window of Unity (Edit > Preferences).
	/// </summary>
	public static class Preferences
	{
		/// <summary>
		/// The custom hierarchy view is an alternate way to display hierarchy in the scene view in order to reduce clutter.
		/// By persistance of vision, if you display too much thing in your scene it will result in a blurry, hypnotic eyeache.
		/// </summary>
		public static bool CustomHierarchyEnabled
		{
			// Defaults to true when the key has never been written, matching the value
			// ResetPreferences restores.
			get => EditorPrefs.GetBool("Interact.CustomHierarchyEnabled", true);
			set
			{
				EditorPrefs.SetBool("Interact.CustomHierarchyEnabled", value); 
				// The hierarchy window only redraws on its own events, so it is repainted here to
				// show the change at once.
				EditorApplication.RepaintHierarchyWindow();
			}
		}
		
		/// <summary>
		/// Determine if when you create a cylinder it tries to deduce the best axis alignment of the cylinder using it's bounds.
		/// </summary>
		public static bool GuessHingeBestAxis
		{
			get => EditorPrefs.GetBool("Interact.GuessHingeBestAxis", true);
			set => EditorPrefs.SetBool("Interact.GuessHingeBestAxis", value);
		}
		
		/// <summary>
		/// Does cable creation tries to detect straight cables to enforce straightness in the cable?
		/// </summary>
		public static bool GenerateStraightCableEnabled
		{
			// The fallback is the current static field on CreateCable, so an unset preference
			// reflects whatever that field already holds.
			get => EditorPrefs.GetBool("Interact.GenerateStraightCableEnabled", CreateCable.m_enableStraightCableDetection);
			set
			{
				EditorPrefs.SetBool("Interact.GenerateStraightCableEnabled", value);
				// The setter keeps the static field in step with the stored preference so cable
				// creation sees the change without a reload.
				CreateCable.m_enableStraightCableDetection = value;
			}
		}
		
		/// <summary>
		/// When computed a mass using mesh collider, does the inertia tensor computation uses mesh (triangles) or not. 
		/// </summary>
		public static bool MeshBasedInertiaComputation
		{
			get => EditorPrefs.GetBool("Interact.MeshBasedInertiaComputation", false);
			set => EditorPrefs.SetBool("Interact.MeshBasedInertiaComputation", value);
		} 

		/// <summary>
		/// Allow for license info logs to be printed in the console.
		/// </summary>
		public static bool LogLicenseInfo
		{
			// Stored in PlayerPrefs rather than EditorPrefs; a missing key reads as 0, so logging
			// is off by default.
			get => PlayerPrefs.GetInt("Interact.LogLicenseInfo") == 1;
			set => PlayerPrefs.SetInt("Interact.LogLicenseInfo", value ? 1 : 0);
		}

		/// <summary>
		/// In which precision level should all spline operations be executed?
		/// </summary>
		public static float SplinePrecisionLevel
		{
			get => EditorPrefs.GetFloat("Interact.SplinePrecisionLevel", CreateCable.m_splinePrecisionLevel);
			set
			{
				EditorPrefs.SetFloat("Interact.SplinePrecisionLevel", value);
				CreateCable.m_splinePrecisionLevel = value;
			}
		}

		/// <summary>
		/// In cable, given two attach points, what should the threshold between the two attach points to with the
		/// Merge tool?
		/// </summary>
		public static float AttachPointMergingTolerance
		{
			get => EditorPrefs.GetFloat("Interact.AttachPointMergingTolerance", MergeCableAttachPoints.AttachPointMergingTolerance);
			set
			{
				EditorPrefs.SetFloat("Interact.AttachPointMergingTolerance", value);
				MergeCableAttachPoints.AttachPointMergingTolerance = value;
			}
		}

		/// <summary>
		/// When exporting OpenXR scene for the cluster, should the scene be in stereo or mono rendering
		/// </summary>
		public static ClusterRendering RenderingMode
		{
			get
			{
				// A window present in the open scene takes precedence over the stored preference:
				// two signals mean stereo, any other count means mono.
				XdeZMQOpenGlWindow xdeZmqOpenGlWindow = Object.FindFirstObjectByType<XdeZMQOpenGlWindow>();
				if (xdeZmqOpenGlWindow != null)
				{
					return xdeZmqOpenGlWindow.signals.Length == 2 ? ClusterRendering.Stereo : ClusterRendering.Mono;
				}
				// Any stored string other than "STEREO" reads as mono.
				return EditorPrefs.GetString("Interact.RenderingMode", "STEREO") == "STEREO" ? ClusterRendering.Stereo : ClusterRendering.Mono;
			}
			set
			{
				EditorPrefs.SetString("Interact.RenderingMode", value == ClusterRendering.Stereo ? "STEREO" : "MONO");

				// Every window in the open scene is reshaped, not just the first one the getter
				// reads.
				XdeZMQOpenGlWindow[] windows = Object.FindObjectsByType<XdeZMQOpenGlWindow>(FindObjectsSortMode.None);
				if (value == ClusterRendering.Mono)
				{
					foreach (XdeZMQOpenGlWindow window in windows) 
						System.Array.Resize(ref window.signals, 1);
				}
				else
				{
					foreach (XdeZMQOpenGlWindow xdeOpenGlWindow in windows)
					{
						// Growing to two leaves new slots null until filled from the child camera
						// signals below.
						System.Array.Resize(ref xdeOpenGlWindow.signals, 2);
						XdeCameraSignal[] xdeCameraSignals = xdeOpenGlWindow.GetComponentsInChildren<XdeCameraSignal>();
						// Only as many slots as there are child signals get filled; with more than
						// two children this writes past the resized array.
						for (int i = 0; i < xdeCameraSignals.Length; ++i)
							xdeOpenGlWindow.signals[i] = xdeCameraSignals[i]; 
					}
				}
			}
		}
		
		/// <summary>
		/// What Unit system should the INTERACT inspector use.
		/// </summary>
		public static MeasureUnit MeasureUnit
		{
			// A missing key reads as 0, so the default unit is whichever MeasureUnit member has
			// value 0.
			get => (MeasureUnit) EditorPrefs.GetInt("Interact.MeasureUnit");
			set => EditorPrefs.SetInt("Interact.MeasureUnit", (int) value);
		}

		/// <summary>
		/// What the measure tools snap to (vertices, edges, circles, planes) when no modifier key is held.
		/// </summary>
		public static Interact.Tools.Snap.SnapType SnapMask
		{
			get => (Interact.Tools.Snap.SnapType) EditorPrefs.GetInt("Interact.SnapMask", (int) Interact.Tools.Snap.SnapType.DEFAULT);
			set => EditorPrefs.SetInt("Interact.SnapMask", (int) value);
		}

		/// <summary>
		/// When an INTERACT tool does not still have a preset, should we display the welcome tutorial or should we let the user discover himselves.
		/// </summary>
		public static bool EnableTutorials
		{
			get => EditorPrefs.GetBool("Interact.Tutorials.Enabled", true);
			set => EditorPrefs.SetBool("Interact.Tutorials.Enabled", value);
		}
		
		/// <summary>
		/// Resets all of the INTERACT preferences.
		/// </summary>
		[MenuItem("Help/INTERACT/Reset preferences")]
		public static void ResetPreferences()
		{
			// Each assignment goes through its setter, so the static cable fields and scene
			// windows are updated too, not only the stored keys.
			CustomHierarchyEnabled = true;
			GuessHingeBestAxis = true;
			GenerateStraightCableEnabled = true;
			MeshBasedInertiaComputation = false;
			LogLicenseInfo = false;
			SplinePrecisionLevel = 0.0001f;
			AttachPointMergingTolerance = 0.0001f;
			// This also resizes the signal arrays of every window in the open scene.
			RenderingMode = ClusterRendering.Stereo;
			MeasureUnit = MeasureUnit.METRIC;
			SnapMask = Interact.Tools.Snap.SnapType.DEFAULT;
			EnableTutorials = true;
			CustomTools.FeedbackBannerDrawer.ResetAllBanners();
		}
	} 
}
