/*
 * Adds to the contact material inspector a button that selects the GameObjects of every XdeBody
 * whose contactMaterial is this material.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core.Collision
{
	[CustomEditor(typeof(RalmeTor.Core.Collision.XdeContactMaterial))]
	public class XdeContactMaterialEditor : Editor
	{
		public override void OnInspectorGUI()
		{
			DrawDefaultInspector();

			if (GUILayout.Button(new GUIContent("Select Bodies using this material", "will select XdeBodies using this material in the current scene")))
			{
				RalmeTor.Core.Collision.XdeContactMaterial material = (target as RalmeTor.Core.Collision.XdeContactMaterial);

				// By default FindObjectsByType skips inactive objects, so bodies on inactive
				// GameObjects are not selected.
				XdeBody[] bodies = FindObjectsByType<XdeBody>(sortMode: FindObjectsSortMode.InstanceID);
				List<GameObject> bodiesGOList = new List<GameObject>();

				foreach (XdeBody body in bodies)
				{
					if (body.contactMaterial == material)
					{
						bodiesGOList.Add(body.gameObject);
					}
				}

				// The current selection stays as it was when no body uses the material.
				if (bodiesGOList.Count > 0)
				{
					UnityEngine.Object[] objA = bodiesGOList.ToArray();
					Selection.objects = objA;
				}
			}
		}
	}
}
