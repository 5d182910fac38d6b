/*
 * Inspector for XdeAsbTempo that reuses the base step inspector's dependency and event sections
 * and adds a "Delay" field between them.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	[CustomEditor(typeof(XdeAsbTempo))]
	public class XdeAsbTempoInspector : XdeAsbStepInspector
	{
		private SerializedProperty tempoProp;


        private void OnEnable()
		{
			FindProperties ();

			// Leaves tempoProp unset when the target is not an XdeAsbTempo.
			if (!(target is XdeAsbTempo))
				return;
			
			tempoProp = serializedObject.FindProperty ("tempo");
		}


		public override void OnInspectorGUI()
		{
            serializedObject.Update ();
            DisplayDependencies ();
			EditorGUILayout.PropertyField(tempoProp, new GUIContent("Delay"));
            DisplayFoldoutEvents ();
            DisplayEvents ();
			serializedObject.ApplyModifiedProperties();
		}
	}
}
