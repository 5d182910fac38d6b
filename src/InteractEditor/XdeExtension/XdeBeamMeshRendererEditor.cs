/*
 * Custom inspector for XdeBeamMeshRenderer that groups the mesh settings under a foldout, shows
 * the minimum bend radius only in CURVATURE rendering mode, and applies the edits at the end.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.XdeExtension
{
	[CustomEditor(typeof(XdeBeamMeshRenderer))]
	[CanEditMultipleObjects]
	public class XdeBeamMeshRendererEditor : Editor
	{
		/// <summary>
		/// These strings must match the serialized field names exactly, because each one is looked
		/// up with FindProperty.
		/// </summary>
		readonly string[] m_meshParametersProperties = {
			"m_subDivisions",
			"m_radiusOverride",
			"ignoredStartNodes",
			"ignoredEndNodes",
			"m_radius"
		};

		/// <summary>
		/// Static, so the foldout state is shared by every instance of this editor.
		/// </summary>
		private static bool s_showMeshParameters = false;
		
		public override void OnInspectorGUI()
		{
			// Show mesh parameters
			s_showMeshParameters = EditorGUILayout.Foldout(s_showMeshParameters, "Mesh Parameters", new GUIStyle("foldoutHeader"));
			if (s_showMeshParameters)
			{
				foreach (string propertyName in m_meshParametersProperties)
					EditorGUILayout.PropertyField(serializedObject.FindProperty(propertyName));
			}
			
			// Show radius if rendering type is HOMOGENEOUS
			XdeBeamMeshRenderer meshRenderer = target as XdeBeamMeshRenderer;
			if (meshRenderer == null) return;
			
			EditorGUILayout.PropertyField(serializedObject.FindProperty("m_renderingMode"));
			// Reads the mode from target, so with several objects selected only the first one
			// decides whether the field is shown.
			if (meshRenderer.RenderingMode == XdeBeamMeshRenderer.Rendering.CURVATURE)
				EditorGUILayout.PropertyField(serializedObject.FindProperty("m_minimumBendRadius"));
			
			serializedObject.ApplyModifiedProperties();
		}
	}
}
