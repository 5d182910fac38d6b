/*
 * Draws the inspector for XdeFixedJoint through shared XdeJointEditor helpers. It shows the two
 * joint bodies, a multiplier toggle, and then either the reduction and damping fields or the
 * reduction, stiffness and damping fields. Every control is disabled while XdeSceneInspector
 * reports physics as active.
 */
using RalmeTor.Core;

using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core
{
	[CustomEditor(typeof(XdeFixedJoint))]
	[CanEditMultipleObjects]
	public class XdeFixedJointEditor : Editor
	{
		private SerializedProperty parentProp;
		private SerializedProperty childProp;
		private SerializedProperty reductionModeProp;
		private SerializedProperty transStiffnessProp;
		private SerializedProperty rotStiffnessProp;
		private SerializedProperty transDampingProp;
		private SerializedProperty rotDampingProp;
		private SerializedProperty multiplierProp;

		void OnEnable()
		{
			parentProp       = serializedObject.FindProperty("parentBody");
			childProp        = serializedObject.FindProperty("childBody");
			reductionModeProp        = serializedObject.FindProperty("reductionMode");
			transStiffnessProp       = serializedObject.FindProperty("transStiffness");
			rotStiffnessProp         = serializedObject.FindProperty("rotStiffness");
			transDampingProp         = serializedObject.FindProperty("transDamping");
			rotDampingProp           = serializedObject.FindProperty("rotDamping");
			// The serialized field behind this property is named useMultiplier.
			multiplierProp           = serializedObject.FindProperty("useMultiplier");
		}

		override public void OnInspectorGUI()
		{
			// Disables every control drawn below while physics is active. It is reset to true
			// afterwards so that GUI drawn after this inspector stays enabled.
			GUI.enabled = !XdeSceneInspector.IsPhysicActive;

			XdeJointEditor.DisplayJointBodies(serializedObject, parentProp, childProp);

			EditorGUILayout.PropertyField(multiplierProp, new GUIContent("Use multiplier if not reduced"));

			// With the multiplier on, the stiffness fields are hidden but keep their stored
			// values.
			if (multiplierProp.boolValue)
			{
				XdeJointEditor.DisplayJointReductionAndDamping(serializedObject, reductionModeProp, transDampingProp, rotDampingProp);
			}
			else
			{
				XdeJointEditor.DisplayJointReductionAndStiffness(serializedObject, reductionModeProp, transStiffnessProp, rotStiffnessProp,
				                                                 transDampingProp, rotDampingProp);
			}

			GUI.enabled = true;

			serializedObject.ApplyModifiedProperties();
		}
	}
}
