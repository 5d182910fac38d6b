/*
 * Custom Unity inspector for XdeAsbTaskList that edits its displayedTypes list of step type names.
 * OnEnable seeds defaults and collects the concrete XdeAsbStep classes once. OnInspectorGUI then
 * draws a checkbox for each collected type and a free text field for each other entry. A final row
 * adds a type by dropped object or adds a blank entry, and another button removes the last custom
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using System.Reflection;
using System;
using RalmeTor.Assembly;
using System.Linq;

namespace XdeEditor.Assembly
{
	[CustomEditor(typeof(XdeAsbTaskList))]
	public class XdeAsbTaskListInspector : UnityEditor.Editor
	{
		private XdeAsbTaskList taskList;
		private List<string> listedTypes;

		private void OnEnable()
		{
			taskList = (XdeAsbTaskList) target;
			// Defaults are filled only in edit mode and only when the list is still null, so an
			// existing or empty list is kept.
			if(!Application.isPlaying && taskList.displayedTypes == null) // not initialized yet
				taskList.SetDefaultDisplayedTypes();

			listedTypes = GetInheritedClasses(typeof(XdeAsbStep));
		}

		/// <summary>
		/// Returns the full names of every non-abstract class in myType's assembly that is myType
		/// or derives from it, except XdeAsbScenario.
		/// </summary>
		private List<string> GetInheritedClasses(Type myType)
		{
			Type[] types = System.Reflection.Assembly.GetAssembly(myType).GetTypes();
			List<string> listTypes = new List<string>();
			foreach (Type type in types)
			{
				if (type.IsClass)
				{
					if (type.IsSubclassOf(myType) || type == myType)
					{
						if(!type.IsAbstract && type != typeof(XdeAsbScenario))
							listTypes.Add(type.FullName);
					}
				}
			}

			return listTypes;
		}


		public override void OnInspectorGUI()
		{
			DrawDefaultInspector();
			// Recorded before any edits in this call so toggles and text changes can be undone.
			Undo.RecordObject(taskList, "Edit displayed types");

			taskList.foldoutDisplayedTypes =  EditorGUILayout.Foldout(taskList.foldoutDisplayedTypes, "Type of step displayed");
			if (taskList.foldoutDisplayedTypes)
			{
				EditorGUI.indentLevel++;
				// predefined types
				foreach(string type in listedTypes)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Space(15);
					GUILayout.Label(type, GUILayout.Width(EditorGUIUtility.currentViewWidth - 80));
					// Checking a box adds the name and unchecking removes it, so a listed type
					// never needs duplicate handling here.
					bool oldValue = taskList.displayedTypes.Contains(type);
					bool newValue = GUILayout.Toggle(oldValue, "", GUILayout.Width(20));
					if(newValue && !oldValue)
						taskList.displayedTypes.Add(type);
					else if (!newValue & oldValue)
						taskList.displayedTypes.Remove(type);
					GUILayout.EndHorizontal();
				}

				// Ends as the index of the last custom (non-listed) entry, which is what the "-"
				// button removes.
				int deleteIndex = -1;
				//custom types
				for(int i = 0; i < taskList.displayedTypes.Count; i++)
				{
					string type = taskList.displayedTypes[i];
					if(!listedTypes.Contains(type))
					{
						GUILayout.BeginHorizontal();
						GUILayout.Space(15);
						string newType = GUILayout.TextField(type);
						// If the edited text names a listed type that is already displayed, the
						// custom entry is dropped instead of creating a duplicate.
						if(listedTypes.Contains(newType) && taskList.displayedTypes.Contains(newType))
							taskList.displayedTypes.RemoveAt(i);
						else
							taskList.displayedTypes[i] = newType;
						GUILayout.EndHorizontal();
						deleteIndex = i;
					}
				}
				// new types
				GUILayout.BeginHorizontal();
				// Reset to null on each call, so the field always appears empty; dropping a step
				// only adds its type's full name when not already present.
				UnityEngine.Object newStep = null;
				newStep = EditorGUILayout.ObjectField(newStep, typeof(XdeAsbStep), true);
				if (newStep != null && !taskList.displayedTypes.Contains(newStep.GetType().FullName))
					taskList.displayedTypes.Add(newStep.GetType().FullName);
				// The new empty string is not a listed type, so it appears as an editable custom
				// text field on the next repaint.
				if (GUILayout.Button("+", GUILayout.Width(20)))
					taskList.displayedTypes.Add("");

				if (deleteIndex != -1 && GUILayout.Button("-", GUILayout.Width(20)))
					taskList.displayedTypes.RemoveAt(deleteIndex);

				GUILayout.EndHorizontal();

				EditorGUI.indentLevel--;
			}
			// Marks the task list dirty so that direct edits to its fields are saved.
			if (GUI.changed)
				EditorUtility.SetDirty(taskList);
		}
	}
}
