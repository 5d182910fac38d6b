/*
 * Adds an "Invert Axis" entry to the context menu of every Vector3 property. It negates all
 * components, e.g. (1, 0, -2) becomes (-1, 0, 2), and applies the change.
 */
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
	internal static class Vector3ContextProperties
	{
		[InitializeOnLoadMethod]
		internal static void Init()
		{
			EditorApplication.contextualPropertyMenu += OnPropertyContextMenu;
		}

		private static void OnPropertyContextMenu(GenericMenu p_menu, SerializedProperty p_property)
		{
			if (p_property.propertyType != SerializedPropertyType.Vector3)
				return;

			p_menu.AddItem(new GUIContent("Invert Axis"), false, () =>
			{
				p_property.vector3Value *= -1f;
				p_property.serializedObject.ApplyModifiedProperties();
			});
		}
	}
}
