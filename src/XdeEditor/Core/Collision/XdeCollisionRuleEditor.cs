/*
 * Draws the Unity inspector for a collision rule: a removable list of its groups, controls to
 * create or rename groups, and editors for how each pair of groups interacts. OnInspectorGUI draws
 * the group list first; on the first draw it builds the group names, and when the list changes it
 * reruns rule.CleanUp, refreshes serializedObject, rebuilds grNames and the valid flag through
 * UpdateGrNames, and resets the matrix. Groups are created through an inline name field for rules
 * with no asset path, through a save dialog, or, in advanced mode, through the
 * GroupCreationContent popup, which calls back into CreateNewGroup. The three interaction views
 * read modes through GetInfo and add a CGInfo when a pair has none; after any edit they reset the
 * matrix and mark the rule dirty. The active scene is marked dirty only for rules with no asset
 * path, and only outside play mode.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core.Collision
{
	/// <summary>
	/// Popup used in advanced mode; Init must run before PopupWindow.Show, since OnGUI draws
	/// nothing while ruleEditor is null.
	/// </summary>
	public class GroupCreationContent : PopupWindowContent
	{
		private XdeCollisionRuleEditor ruleEditor;
		private RalmeTor.Core.Collision.XdeCollisionRule rule;
		/// <summary>
		/// Stays at its initial value when the rule has no asset path.
		/// </summary>
		private string suggestedFolder = "";
		private bool copyGroup;
		private int selectedTemplate;
		private string[] groupNames;

		/// <summary>
		/// Suggests the rule asset's own folder, so a rule at Assets/Rules/R.asset proposes
		/// Assets/Rules for the new group.
		/// </summary>
		public void Init(XdeCollisionRuleEditor re, string[] grNames)
		{
			ruleEditor = re;
			groupNames = grNames;
			rule = re.target as RalmeTor.Core.Collision.XdeCollisionRule;
			string path = AssetDatabase.GetAssetPath(rule);
			if (path.Length > 0)
			{
				suggestedFolder = System.IO.Path.GetDirectoryName(path);
			}
		}

		public override void OnGUI(Rect rect)
		{
			if (ruleEditor == null)
			{
				return;
			}

			EditorGUILayout.LabelField("creating group", EditorStyles.boldLabel);
			// The copy option is offered only when there are existing groups to use as a template.
			if (groupNames.Length > 0 && rule != null && rule.groups != null && rule.groups.Count > 0)
			{
				copyGroup = EditorGUILayout.Toggle(new GUIContent("copy from"), copyGroup);
				selectedTemplate = EditorGUILayout.Popup(selectedTemplate, groupNames);
			}

			if (GUILayout.Button("Create new group"))
			{
				string path = EditorUtility.SaveFilePanelInProject("Save group as",
																   "NewGroup",
																   "asset",
																   "",
																   suggestedFolder);
				// SaveFilePanelInProject returns an empty path on cancel, so nothing is created
				// then.
				if (path.Length > 0)
				{
					// -1 makes CreateNewGroup build a blank group instead of duplicating the
					// template.
					ruleEditor.CreateNewGroup(rule, path, copyGroup ? selectedTemplate : -1);

					// Clearing the editor makes later OnGUI calls return early, so one popup
					// creates at most one group.
					ruleEditor = null;
				}
			}
		}
	}

	[CustomEditor(typeof(RalmeTor.Core.Collision.XdeCollisionRule))]
	public class XdeCollisionRuleEditor : Editor
	{
		private string[] toolbarStrings = { "Matrix", "Pairs", "List" };
		/// <summary>
		/// Popup indices 0, 1 and 2 map to MODE_NONE, MODE_CONTACT and MODE_INTERFERENCE in both
		/// interaction views.
		/// </summary>
		private string[] modes = { "N none", "C contact", " I  interference" };
		/// <summary>
		/// Parallel to rule.groups and rebuilt by UpdateGrNames; it is null until the first
		/// inspector draw.
		/// </summary>
		private string[] grNames;
		/// <summary>
		/// True only when the group list is non-empty and every entry is non-null and distinct; the
		/// Matrix and Pairs views refuse to draw otherwise.
		/// </summary>
		private bool valid;
		private string createdGroupName = "";
		int selectedGroup;
		/// <summary>
		/// Index selected in the group list and used for renaming; -1 means nothing is selected.
		/// </summary>
		private int selectedGroupInArray = -1;
		/// <summary>
		/// Static, so the chosen view is shared by every instance of this editor and survives a
		/// change of selection.
		/// </summary>
		private static int toolbarIndex = 0;
		private static Color contactColor = new Color(1.0f, 0.8f, 0.8f);
		private static Color interferenceColor = new Color(0.8f, 1.0f, 0.8f);
		/// <summary>
		/// Captured on Repaint as the anchor for the group creation popup.
		/// </summary>
		private Rect createGroupRect;
		private string renamingName = "";

		private bool isGroupBeingCreated = false;
		private bool isRenaming = false;

		/// <summary>
		/// An empty asset path means the object is not saved as its own asset file, so its edits
		/// are saved with the scene.
		/// </summary>
		private static bool IsLocal(ScriptableObject so)
		{
			return AssetDatabase.GetAssetPath(so).Length == 0;
		}

		/// <summary>
		/// Duplicates are found by comparing each group with every earlier one by reference; for
		/// [A, B, A] the check stops at index 2 with valid false. An empty or missing list yields a
		/// single placeholder name so popups still have an entry.
		/// </summary>
		void UpdateGrNames(RalmeTor.Core.Collision.XdeCollisionRule rule)
		{
			if (rule.groups == null || rule.groups.Count == 0)
			{
				valid = false;
				grNames = new string[] { "no groups " };
				return;
			}
			int count = rule.groups.Count;
			grNames = new string[count];
			for (int i = 0; i < count; i++)
			{
				if (rule.groups[i] == null)
				{
					valid = false;
					return;
				}
				for (int j = 0; j < i; j++)
				{
					if (rule.groups[j] == rule.groups[i])
					{
						valid = false;
						return;
					}
				}
				grNames[i] = rule.groups[i].name;
			}
			valid = true;
		}

		/// <summary>
		/// Called by the removable list; the slot is set to null and rule.CleanUp(true) handles the
		/// rest before serializedObject is refreshed.
		/// </summary>
		void RemoveGroup(int i)
		{
			RalmeTor.Core.Collision.XdeCollisionRule rule = target as RalmeTor.Core.Collision.XdeCollisionRule;
			if (rule.groups.Count > i)
			{
				rule.groups[i] = null;
				rule.CleanUp(true);
				serializedObject.Update();
			}

			// Keeps the Pairs selection in range, e.g. selected 3 and removing 1 gives 2, while
			// removing 0 with 0 selected stays at 0.
			if (selectedGroup >= i)
			{
				selectedGroup = Mathf.Max(0, selectedGroup - 1);
			}
			UpdateGrNames(rule);
		}

		void DisplayNewGroup(RalmeTor.Core.Collision.XdeCollisionRule rule, bool advanced)
		{
			if (isGroupBeingCreated)
			{
				createdGroupName = EditorGUILayout.TextField(new GUIContent("New Group Name"), createdGroupName);
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Create group") && createdGroupName.Length > 0)
				{
					{
						CreateNewLocalGroup(rule, createdGroupName);
						isGroupBeingCreated = false;
					}
				}
				if (GUILayout.Button("Cancel"))
				{
					isGroupBeingCreated = false;
				}

				GUILayout.EndHorizontal();
			}
			else
			{
				if (GUILayout.Button("Create new group"))
				{
					{

						if (advanced)
						{
							GroupCreationContent gcc = new GroupCreationContent();
							gcc.Init(this, grNames);
							PopupWindow.Show(createGroupRect, gcc);
						}
						else if (IsLocal(rule))
						{
							isGroupBeingCreated = true;
							// With two existing groups the proposed name is Group_3.
							createdGroupName = "Group_" + (grNames.Length + 1);
						}
						else
						{
							{
								string suggestedFolder = "";
								// The rule is read again from target so this branch always saves a
								// group for the inspected rule.
								rule = target as RalmeTor.Core.Collision.XdeCollisionRule;
								string path = AssetDatabase.GetAssetPath(rule);
								if (path.Length > 0)
								{
									suggestedFolder = System.IO.Path.GetDirectoryName(path);
								}
								string grpath = EditorUtility.SaveFilePanelInProject("Save group as",
																   "New Collision Group",
																   "asset",
																   "",
																   suggestedFolder);
								if (grpath.Length > 0)
								{
									CreateNewGroup(rule, grpath, -1);
								}
							}
						}
					}
				}
			}
			// Layout rects are valid only during Repaint; the width is widened to 400 so the popup
			// is wide enough for its fields.
			if (Event.current.type == EventType.Repaint)
			{
				createGroupRect = GUILayoutUtility.GetLastRect();
				createGroupRect.width = 400;
			}
		}


		void OnSelectGroup(int index)
		{
			selectedGroupInArray = index;
		}

		/// <summary>
		/// Two-step rename: a button opens a text field, then Rename applies it or Cancel drops it.
		/// The bounds checks cover a selection left stale by a removal.
		/// </summary>
		void DisplayRename(RalmeTor.Core.Collision.XdeCollisionRule rule)
		{
			if (selectedGroupInArray >= 0 && selectedGroupInArray < grNames.Length
				&& rule.groups != null && selectedGroupInArray < rule.groups.Count)
			{
				string grName = grNames[selectedGroupInArray];
				if (!isRenaming)
				{
					if (GUILayout.Button("Rename " + grName, GUILayout.MaxWidth(30000)))
					{
						isRenaming = true;
						renamingName = grName;
					}
					return;
				}

				GUILayout.BeginHorizontal();
				renamingName = EditorGUILayout.TextField(renamingName);

				if (GUILayout.Button("Rename"))
				{
					rule.groups[selectedGroupInArray].name = renamingName;
					EditorUtility.SetDirty(rule.groups[selectedGroupInArray]);
					// A rule with no asset path stores its changes in the scene, so the scene must
					// be flagged for saving.
					if (!Application.isPlaying && IsLocal(rule))
					{
						UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
					}
					isRenaming = false;
					UpdateGrNames(rule);
				}

				if (GUILayout.Button("Cancel"))
				{
					isRenaming = false;
				}
				GUILayout.EndHorizontal();
			}
		}


		/// <summary>
		/// copyFrom is an index into rule.groups; a negative value or a null entry creates a blank
		/// group instead of a copy.
		/// </summary>
		public void CreateNewGroup(RalmeTor.Core.Collision.XdeCollisionRule rule, string path, int copyFrom)
		{
			if (copyFrom >= 0 && rule.groups[copyFrom] != null)
			{
				XdeCollisionHelpers.DuplicateGroup(rule, rule.groups[copyFrom], path, true);
			}
			else
			{
				XdeCollisionHelpers.CreateGroup(rule, path, true);
			}
			rule.CleanUp(false);
			serializedObject.Update();
			UpdateGrNames(rule);
		}

		/// <summary>
		/// Creates a group with no asset file, named grname, then refreshes like CreateNewGroup.
		/// </summary>
		public void CreateNewLocalGroup(RalmeTor.Core.Collision.XdeCollisionRule rule, string grname)
		{
			XdeCollisionHelpers.CreateLocalGroup(rule, grname);
			rule.CleanUp(false);
			serializedObject.Update();
			UpdateGrNames(rule);
		}

		public override void OnInspectorGUI()
		{
			RalmeTor.Core.Collision.XdeCollisionRule rule = (target as RalmeTor.Core.Collision.XdeCollisionRule);
			bool advanced = XsmEditorSettings.EditorSettings.useAdvancedCollisionMode;

			EditorGUI.BeginChangeCheck();
			// NormalDisplay is set only while the group list is drawn and turned off right after.
			XdeCollisionGroupDrawer.NormalDisplay = true;

			ListRemovable.DrawRemovableObjectArray(serializedObject.FindProperty("groups"),
				rule.groups,
				new GUIContent("groups"),
				RemoveGroup,
				selectedGroupInArray,
				OnSelectGroup);
			serializedObject.ApplyModifiedProperties();

			XdeCollisionGroupDrawer.NormalDisplay = false;
			bool changed = false;

			if (grNames == null)
			{
				UpdateGrNames(rule);
			}
			// A change to the list refreshes everything and sets changed, which skips the
			// interaction views for this frame so they never index a stale grNames.
			if (EditorGUI.EndChangeCheck() || grNames == null)
			{
				rule.CleanUp(false);
				serializedObject.Update();
				UpdateGrNames(rule);
				changed = true;
				rule.ResetMatrix();
			}
			DisplayNewGroup(rule, advanced);
			DisplayRename(rule);

			EditorGUILayout.LabelField("", GUI.skin.horizontalSlider);

			if (advanced)
			{
				toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);
			}
			else
			{
				// Without advanced mode only the Matrix view is available.
				toolbarIndex = 0;
			}



			if (!changed)
			{
				if (toolbarIndex == 1)
				{
					if (!valid)
					{
						EditorGUILayout.LabelField("some groups are null or duplicated", Styles.InfoLabelStyle);
					}
					else
					{
						EditorGUILayout.Separator();
						EditorGUILayout.LabelField("Selected group", Styles.InfoLabelStyle);
						selectedGroup = EditorGUILayout.Popup(selectedGroup, grNames);
						EditorGUILayout.Space(10);
						EditorGUILayout.LabelField("Interaction with...");
						EditorGUILayout.Space();

						int count = rule.groups.Count;
						EditorGUILayout.Space();
						EditorGUI.indentLevel = 1;
						Color baseColor = GUI.color;
						for (int j = 0; j < count; j++)
						{
							int mode = 0;
							RalmeTor.Core.Collision.CGInfo info = rule.GetInfo(selectedGroup, j);
							if (info != null)
							{
								if (info.mode == xde_types.core.collision_mode.MODE_CONTACT)
								{
									GUI.color = contactColor;
									mode = 1;
								}
								else if (info.mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
								{
									GUI.color = interferenceColor;
									mode = 2;
								}
							}
							// Stays -1 unless the user changed this popup, so untouched rows write
							// nothing.
							int resultMode = -1;
							EditorGUI.BeginChangeCheck();
							mode = EditorGUILayout.Popup(new GUIContent(grNames[j]), mode, modes, GUILayout.MaxWidth(300));
							GUILayout.Space(5);
							GUI.color = baseColor;
							if (EditorGUI.EndChangeCheck())
							{
								resultMode = mode;
							}
							if (resultMode >= 0)
							{
								changed = true;
								// A pair without an entry gets a new CGInfo with the selected
								// group as groupA.
								if (info == null)
								{
									info = new RalmeTor.Core.Collision.CGInfo();
									info.groupA = rule.groups[selectedGroup];
									info.groupB = rule.groups[j];
									rule.infos.Add(info);
								}
								if (resultMode == 0)
								{
									info.mode = xde_types.core.collision_mode.MODE_NONE;
								}
								else if (resultMode == 1)
								{
									info.mode = xde_types.core.collision_mode.MODE_CONTACT;
								}
								else if (resultMode == 2)
								{
									info.mode = xde_types.core.collision_mode.MODE_INTERFERENCE;
								}
							}
						}
						// Resetting once after the loop covers every row edited in this frame.
						if (changed)
						{
							serializedObject.Update();
							rule.ResetMatrix();
							EditorUtility.SetDirty(rule);
						}
						EditorGUI.indentLevel = 0;
					}
				}
				else if (toolbarIndex == 0)
				{
					if (!valid)
					{
						EditorGUILayout.LabelField("some groups are null or duplicated", Styles.InfoLabelStyle);
						return;
					}
					EditorGUILayout.LabelField("Interaction matrix", Styles.InfoLabelStyle);
					EditorGUILayout.Space();


					// Gap in pixels between matrix columns.
					float gap = 5;

					// The labels are placed relative to the last layout rect, the heading drawn
					// just above.
					Rect rectz = GUILayoutUtility.GetLastRect();
					string xy = "";
					int count = rule.groups.Count;
					for (int i = 0; i < count; i++)
					{
						string ss = rule.groups[i].name;
						if (ss.Length > xy.Length)
						{
							xy = ss;
						}
					}
					GUIStyle labelstyle = new GUIStyle(Styles.InfoLabelStyle);
					RectOffset offset = labelstyle.margin;
					offset.top += 5;
					offset.bottom -= 5;
					labelstyle.margin = offset;

					// Cell size comes from the longest group name; with a 100x16 name size becomes
					// (100, 32), so rectz moves down 132 and the header holds the rotated labels.
					Vector2 size = labelstyle.CalcSize(new GUIContent(xy));
					size.y = 2 * size.y;
					rectz.yMin += size.x + size.y;
					rectz.height = size.y;
					rectz.width = size.x;
					Rect rectLabel = new Rect(rectz);
					Color baseColor = GUI.color;
					GUIStyle maxium = new GUIStyle(EditorStyles.popup);
					maxium.fixedHeight = 0.75f * size.y;

					float minWidth = size.x + 20;

					GUILayoutOption wt = GUILayout.Width(minWidth);
					GUILayoutOption ht = GUILayout.MinHeight(0.75f * size.y);
					// With size.y 32 a cell is 29 pixels wide and columns step by 37.
					float wif = size.y - 3;
					float gapW = size.y + gap;

					for (int i = 0; i < count; i++)
					{
						rectLabel.xMin = rectz.xMin + size.x + 20 + i * gapW;
						rectLabel.width = size.x;
						GUI.BeginGroup(rectLabel);

						// Labels are drawn rotated by -60 degrees and rotated back so later
						// controls are upright.
						GUIUtility.RotateAroundPivot(-60, Vector2.zero);
						GUI.Label(new Rect(0, 0, rectLabel.width, rectLabel.height), rule.groups[i].name, labelstyle);
						GUIUtility.RotateAroundPivot(60, Vector2.zero);
						GUI.EndGroup();

					}
					// Reserves layout space for the rotated header drawn with absolute rects
					// above.
					GUILayout.Space(size.x + size.y + 20);

					float minY = 0;
					float maxY = 0;
					for (int i = 0; i < count; i++)
					{
						GUILayout.Label(rule.groups[i].name, labelstyle, wt, ht);
						Rect r = GUILayoutUtility.GetLastRect();

						if (i == 0)
						{
							minY = r.yMin;
						}
						if (i == count - 1)
						{
							maxY = r.yMin + r.height;
						}

						r.xMin += r.width + 2;
						r.width = wif;
						// Only the lower triangle, diagonal included, is drawn, so each pair of
						// groups has one cell; a new entry uses row i as groupA and column j as
						// groupB.
						for (int j = 0; j <= i; j++)
						{
							RalmeTor.Core.Collision.CGInfo info = rule.GetInfo(i, j);
							int mode = 0;
							if (info != null)
							{
								if (info.mode == xde_types.core.collision_mode.MODE_CONTACT)
								{
									GUI.color = contactColor;
									mode = 1;
								}
								else if (info.mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
								{
									GUI.color = interferenceColor;
									mode = 2;
								}
							}
							EditorGUI.BeginChangeCheck();
							mode = EditorGUI.Popup(r, mode, modes, maxium);

							r.position = r.position + new Vector2(gapW, 0);
							GUI.color = baseColor;
							if (EditorGUI.EndChangeCheck())
							{
								if (info == null)
								{
									info = new RalmeTor.Core.Collision.CGInfo();
									info.groupA = rule.groups[i];
									info.groupB = rule.groups[j];
									rule.infos.Add(info);
								}
								if (mode == 0)
								{
									info.mode = xde_types.core.collision_mode.MODE_NONE;
								}
								else if (mode == 1)
								{
									info.mode = xde_types.core.collision_mode.MODE_CONTACT;
								}
								else if (mode == 2)
								{
									info.mode = xde_types.core.collision_mode.MODE_INTERFERENCE;
								}
								changed = true;
							}
						}
						// Runs after each row once any cell so far has changed.
						if (changed)
						{
							serializedObject.Update();
							rule.ResetMatrix();
							EditorUtility.SetDirty(rule);
						}
					}
					Color gridColor = new Color(0.4f, 0.4f, 0.4f);
					Vector2 p = new Vector2(minWidth + 15, rectz.yMax - 6);
					Vector2 d = new Vector2(1, maxY - minY + 20);
					// count + 1 vertical lines bound the count columns.
					for (int i = 0; i <= count; i++)
					{
						EditorGUI.DrawRect(new Rect(p, d), gridColor);
						p.x += gapW;
					}

					GUILayout.Space(20);

				}
				else
				{
					// List view edits the raw infos with the default property drawer.
					EditorGUI.BeginChangeCheck();
					EditorGUILayout.PropertyField(serializedObject.FindProperty("infos"), new GUIContent("Collisions infos"), true);

					if (EditorGUI.EndChangeCheck())
					{
						rule.ResetMatrix();
						changed = true;
						EditorUtility.SetDirty(rule);
					}
					serializedObject.ApplyModifiedProperties();
				}
			}
			// Play-mode edits never dirty the scene.
			if (!Application.isPlaying & changed)
			{
				// We try to flag the touched scene dirty only for presumably local changes.
				if (IsLocal(rule))
				{
					UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
				}
			}
		}
	}

}
