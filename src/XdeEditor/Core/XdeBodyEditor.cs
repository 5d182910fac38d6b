/*
 * Inspects one or more bodies to edit their collision group and contact material. In simple mode
 * every body is given a first group slot, and only that slot is shown. When that slot changes
 * while physics runs, the groups recorded before drawing become remove/add operations for the
 * collision rule set. Advanced mode shows the whole list, read-only during physics. Popup helpers
 * list the groups or materials found in the rule sets and cache them until cleared.
 */
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using System;
using XdeEditor.Core.Collision;

namespace XdeEditor.Core {
	[CustomEditor(typeof(XdeBody))]
	[CanEditMultipleObjects]
	public class XdeBodyEditor : Editor {

		/// <summary>
		/// Holds the slot-0 group of each target just before this frame's field, in the same order
		/// as targets.
		/// </summary>
		XdeCollisionGroup[] oldgroups = new XdeCollisionGroup[2];
		private string[] suggestedGroupsNames;
		/// <summary>
		/// Null means not yet computed, so the Display methods rebuild it or fall back to a plain
		/// object field.
		/// </summary>
		private XdeCollisionGroup[] suggestGroups;
		private int suggestionG;
		private string[] suggestedMaterialNames;
		private XdeContactMaterial[] suggestMaterials;
		private int suggestionM;


		/// <summary>
		/// On first use, builds the group list with a leading None entry and preselects the current
		/// value. If that value is not found, None is selected. Without a rule set it shows a plain
		/// object field.
		/// </summary>
		public void DisplayGroupChoice (SerializedProperty groupField) {
			if (suggestGroups == null) {
				ComputeGroupSuggestion(true);
				if (suggestGroups == null) {
					EditorGUILayout.ObjectField(groupField, new GUIContent("Group"));
					return;
				}

				suggestionG = 0;
				for (int i = 0; i < suggestGroups.Length; ++i) {
					if (suggestGroups[i] == groupField.objectReferenceValue) {
						// For example, a field holding suggestGroups[2] starts the popup at 3,
						// because entry 0 is None.
						suggestionG = i + 1;
					}
				}
			}
			EditorGUI.BeginChangeCheck();
			suggestionG = EditorGUILayout.Popup(new GUIContent("Group"), suggestionG, suggestedGroupsNames);
			if (EditorGUI.EndChangeCheck()) {
				if (suggestionG == 0) {
					groupField.objectReferenceValue = null;
				} else {
					groupField.objectReferenceValue = suggestGroups[suggestionG - 1];
				}
			}
		}
		/// <summary>
		/// Has two states: a field with a button that fills the cache, then a popup whose use and
		/// cancel buttons both clear the cache again.
		/// </summary>
		public void DisplayGroupSuggestion (SerializedProperty groupField) {
			if (suggestGroups == null) {
				EditorGUILayout.BeginHorizontal();
				EditorGUILayout.ObjectField(groupField, new GUIContent("Collision group"));
				if (GUILayout.Button(new GUIContent(" ", "Suggest groups"), CollisionStyles.GroupButtonStyle, GUILayout.MaxWidth(18))) {
                    ComputeGroupSuggestion(false);
                }
				EditorGUILayout.EndHorizontal();
			} else {
				EditorGUILayout.BeginHorizontal();
				suggestionG = EditorGUILayout.Popup(new GUIContent("suggestion"), suggestionG, suggestedGroupsNames);
				if (GUILayout.Button("use", GUILayout.MaxWidth(60))) {
					// This list has no None entry, so the popup index maps to suggestGroups
					// directly.
					groupField.objectReferenceValue = suggestGroups[suggestionG];
					suggestGroups = null;
					suggestedGroupsNames = null;
                }
				if (GUILayout.Button("cancel", GUILayout.MaxWidth(80))) {
					suggestGroups = null;
					suggestedGroupsNames = null;
				}
				EditorGUILayout.EndHorizontal();
			}
		}
		/// <summary>
		/// Reloads the rule set's configuration outside play mode, then caches its unique groups.
		/// If there is no rule set instance, the cache is left unchanged. With insertNone, the
		/// names are shifted one place behind None.
		/// </summary>
		public void ComputeGroupSuggestion (bool insertNone) {
            var ruleSet = XdeCollisionRuleSet.Instance;
			if (ruleSet != null) {
				if (!Application.isPlaying) {
					ruleSet.LoadConfiguration();
				}
				var groupList = ruleSet.UniqueGroups;
				suggestGroups = groupList.ToArray();
				if (insertNone) {
					suggestedGroupsNames = new string[groupList.Count + 1];
					suggestedGroupsNames[0] = "None";
					for (int i = 0; i < suggestGroups.Length; ++i) {
						suggestedGroupsNames[i + 1] = suggestGroups[i].name;
					}
				} else {
					suggestedGroupsNames = new string[groupList.Count];
					for (int i = 0; i < suggestGroups.Length; ++i) {
						suggestedGroupsNames[i] = suggestGroups[i].name;
					}
				}
			}
		}

		public void DisplayMaterialChoice (SerializedProperty matField) {
			if (suggestMaterials == null) {
				ComputeMaterialSuggestion(true);
				if (suggestMaterials == null) {
					EditorGUILayout.ObjectField(matField, new GUIContent("Material"));
					return;
				}

				suggestionM = 0;
				for (int i = 0; i < suggestMaterials.Length; ++i) {
					if (suggestMaterials[i] == matField.objectReferenceValue) {
						suggestionM = i + 1;
					}
				}
			}
			EditorGUI.BeginChangeCheck();
			suggestionM = EditorGUILayout.Popup(new GUIContent("Material"), suggestionM, suggestedMaterialNames);
			if (EditorGUI.EndChangeCheck()) {
				if (suggestionM == 0) {
					matField.objectReferenceValue = null;
				} else {
					matField.objectReferenceValue = suggestMaterials[suggestionM - 1];
				}
			}
		}
		public void DisplayMaterialSuggestion (SerializedProperty matField) {
			if (suggestMaterials == null) {
				EditorGUILayout.BeginHorizontal();
				EditorGUILayout.ObjectField(matField, new GUIContent("Contact material"));
				if (GUILayout.Button(new GUIContent(" ", "Suggest materials"), CollisionStyles.MaterialButtonStyle, GUILayout.MaxWidth(18))) {
					ComputeMaterialSuggestion(false);
				}
				EditorGUILayout.EndHorizontal();
			} else {
				EditorGUILayout.BeginHorizontal();
				suggestionM = EditorGUILayout.Popup(new GUIContent("suggestion"), suggestionM, suggestedMaterialNames);
				if (GUILayout.Button("use", GUILayout.MaxWidth(60))) {
					matField.objectReferenceValue = suggestMaterials[suggestionM];
					suggestMaterials = null;
					suggestedMaterialNames = null;
				}
				if (GUILayout.Button("cancel", GUILayout.MaxWidth(80))) {
					suggestMaterials = null;
					suggestedMaterialNames = null;
				}
				EditorGUILayout.EndHorizontal();
			}
		}
		/// <summary>
		/// Collects materials from every non-null contact rule in first-seen order and uses
		/// List.Contains to drop duplicates.
		/// </summary>
		public void ComputeMaterialSuggestion (bool insertNone) {
			var ruleSet = XdeContactRuleSet.Instance;
			if (ruleSet != null) {
				var matList = new List<XdeContactMaterial>();
				foreach (var rule in ruleSet.rules) {
					if (rule != null) {
						foreach (var mat in rule.materials) {
							if (!matList.Contains(mat)) {
								matList.Add(mat);
							}
						}
					}
				}
				suggestMaterials = matList.ToArray();
				if (insertNone) {
					suggestedMaterialNames = new string[matList.Count + 1];
					suggestedMaterialNames[0] = "None";
					for (int i = 0; i < suggestMaterials.Length; ++i) {
						suggestedMaterialNames[i + 1] = suggestMaterials[i].name;
					}
				} else {
					suggestedMaterialNames = new string[matList.Count];
					for (int i = 0; i < suggestMaterials.Length; ++i) {
						suggestedMaterialNames[i] = suggestMaterials[i].name;
					}
				}
			}
		}

		/// <summary>
		/// For a non-null new group, a recorded old group is removed first and then the new one is
		/// added. For a null new group, only the recorded old group is removed. All operations are
		/// sent in one call.
		/// </summary>
		public void ApplyChanges () {
			var ruleSet = XdeCollisionRuleSet.Instance;
			if (ruleSet != null) {
				var operations = new List<BodyGroupOperation>();
				for (int i = 0; i < targets.Length; ++i) {
					var body = targets[i] as XdeBody;
					var newg = body.collisionGroups[0];
					if (newg != null) {
						if (oldgroups[i] == null) {
							operations.Add(new BodyGroupOperation(BodyGroupOperation.Type.Adding, body, newg));
						} else {
							operations.Add(new BodyGroupOperation(BodyGroupOperation.Type.Removing, body, oldgroups[i]));
							operations.Add(new BodyGroupOperation(BodyGroupOperation.Type.Adding, body, newg));
						}
					} else if (oldgroups[i] != null) {
						operations.Add(new BodyGroupOperation(BodyGroupOperation.Type.Removing, body, oldgroups[i]));
					}
				}
				ruleSet.GroupChangeOperation(operations);
			}
		}

		public override void OnInspectorGUI () {

			bool inPlay = XdeSceneInspector.IsPhysicActive;
			bool mode = XsmEditorSettings.EditorSettings.useAdvancedCollisionMode;

			var matprop = serializedObject.FindProperty("contactMaterial");

			SerializedProperty cgroup = serializedObject.FindProperty("collisionGroups");
			
			if (!mode) {
				bool modified = false;
				// oldgroups starts with two slots, so it is enlarged when more bodies are
				// selected.
				if (inPlay && oldgroups.Length < targets.Length) {
					oldgroups = new XdeCollisionGroup[targets.Length];
				}
				int tindex = 0;
				foreach (XdeBody b in targets) {
					// Ensures element 0 exists for GetArrayElementAtIndex(0). The lists were
					// changed directly on the objects, so the serialized copy is refreshed
					// afterwards.
					if (b.collisionGroups == null || b.collisionGroups.Count == 0) {
						b.collisionGroups = new List<XdeCollisionGroup> { null };
						modified = true;
					}
					if (inPlay) {
						oldgroups[tindex++] = b.collisionGroups[0];
					}
				}
				if (modified) {
					serializedObject.Update();
				}
				EditorGUI.BeginChangeCheck();
				SerializedProperty gname = cgroup.GetArrayElementAtIndex(0);
				if (gname != null) {
					EditorGUILayout.PropertyField(gname, new GUIContent("Collision Group"));
				}
				var changes = EditorGUI.EndChangeCheck();
				// Written back before ApplyChanges, which reads the new group from the bodies
				// themselves.
				serializedObject.ApplyModifiedProperties();
				if (changes && inPlay) {
					ApplyChanges();
				}
			} else {
				if (inPlay) {
					// Only simple mode turns edits into rule-set operations, so the full list is
					// disabled during physics. GUI.enabled is restored right after.
					GUI.enabled = false;
				}
				EditorGUILayout.PropertyField(serializedObject.FindProperty("collisionGroups"));
				GUI.enabled = true;
			}
			EditorGUILayout.PropertyField(matprop);
			serializedObject.ApplyModifiedProperties();
		}
	}
}
