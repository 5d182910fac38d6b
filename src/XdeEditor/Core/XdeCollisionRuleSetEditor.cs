/*
 * Custom inspector for XdeCollisionRuleSet. In play mode it shows how collision groups interact,
 * either as a lower-triangular matrix of popups or, in advanced mode, optionally as a list for one
 * chosen group, and it writes each edit through SetInteractionMode. It then picks the rule to
 * inspect, from a highlighted list in advanced mode or from the first slot otherwise, and keeps a
 * nested editor for that rule, drawn outside play mode. In advanced mode outside play mode it
 * offers to create a local rule, export a scene-local rule and its groups as assets, or copy an
 * asset rule locally; the copy step then rewires scene references from asset groups to fresh
 * copies.
 */
using UnityEngine;
using UnityEditor;

using System.Collections.Generic;
using System.Reflection;
using System;


using System.IO;
using UnityEngine.SceneManagement;
using RalmeTor.Core.Collision;
using xde_types.core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core;


namespace XdeEditor.Core
{



    [CustomEditor(typeof(XdeCollisionRuleSet))]
    public class XdeCollisionRuleSetEditor : Editor
    {

        /// <summary>
        /// Cached state for the rule shown in the nested editor: the rule, the Editor created for
        /// it, and the highlighter that tracks which entry of the rules list is selected.
        /// </summary>
        class RuleEdition
        {
            public Editor editor;
            public XdeCollisionRule rule;
            public ListHighlighter<XdeCollisionRule> highlighter;
        }

        /// <summary>
        /// Result of the per-type reflection scan in ImportGroups. relevant is true when the type
        /// has at least one public instance field of type XdeCollisionGroup or XdeCollisionGroup[],
        /// and each list holds those fields or stays null when there are none.
        /// </summary>
        class GroupChangeInfo
        {
            public bool relevant;
            public List<FieldInfo> groupFieldInfos;
            public List<FieldInfo> groupArrayFieldInfos;
        }

        RuleEdition ruleEdition = new RuleEdition();

        bool toggleShowRules;
        bool toggleShowMatrix;

        /// <summary>
        /// Static, so the chosen tab is kept across inspector instances.
        /// </summary>
        static int toolbarIndex = 0;
        string[] toolbarStrings = new string[] {"Matrix", "Pairs" };

        /// <summary>
        /// The popup index is the mode code used throughout: 0 is none, 1 is contact and 2 is
        /// interference.
        /// </summary>
        string[] modes = new string[] { "N none", "C contact", " I interference" };

        static Color contactColor = new Color(1,0.8f, 0.8f);
        static Color interferenceColor = new Color(0.8f,1,0.8f);


        /// <summary>
        /// Indices into this array are used directly as row and column indices of InteractionMatrix
        /// and SetInteractionMode below.
        /// </summary>
        string[] grNames = null;
        /// <summary>
        /// When false, the interaction UI is replaced by an information message.
        /// </summary>
        bool valid;
        int selectedGroup = 0;


        /// <summary>
        /// Requires both the rules list and UniqueGroups to be non-null. Otherwise only valid is
        /// cleared, and grNames keeps whatever it held before.
        /// </summary>
        void GetGroupNames(XdeCollisionRuleSet rules)
        {
            if(rules.rules != null && rules.UniqueGroups!=null)
            {
                var myGroups = rules.UniqueGroups;
                grNames = new string[myGroups.Count];
                for (int i = 0; i < myGroups.Count; i++)
                    grNames[i] = myGroups[i].name;
                valid = true;
            }else
            {
                valid = false;
            }			
        }

        /// <summary>
        /// Undo is recorded before CreateNewRule so the new rule can be reverted. The id selects
        /// the slot and defaults to 0.
        /// </summary>
        public void CreateLocalRule(int id=0)
        {
            var xCollRule = target as XdeCollisionRuleSet;
            Undo.RecordObject(xCollRule, "create local rule");
            xCollRule.CreateNewRule(id, false);
           
        }


        /// <summary>
        /// An empty path, which is what the save dialog returns on cancel, does nothing. Otherwise
        /// the rule becomes an asset at path, and its groups that are not yet assets are saved next
        /// to it.
        /// </summary>
        public void ExportLocalRule(string path, XdeCollisionRule rule)
        {		
            if (path.Length > 0) {			
                Undo.RecordObject (target, "ExportLocalRule");

                AssetDatabase.CreateAsset(rule, path);
                EditorUtility.SetDirty(target);
                Exportgroups(rule, path);
            }
        }
		
		void Exportgroups(XdeCollisionRule rule, string path)
		{    
            // Each group without an asset path is saved in the rule's folder under the group's
            // name. Groups already backed by an asset keep their existing path.
            string targetFolder= Path.GetDirectoryName(path);

            for (int i=0;i< rule.groups.Count;i++)
			{
				var g = rule.groups[i];
				if(AssetDatabase.GetAssetPath(g).Length == 0)
				{		
                    string ruleGroupPath = Path.Combine(targetFolder, g.name + ".asset");
					AssetDatabase.CreateAsset(g,ruleGroupPath);
				}
			}		
		}
		
        
        /// <summary>
        /// The asset rule itself is left unchanged. A fresh instance copies it and replaces slot id
        /// of the rule set, then ImportGroups detaches the copy from its asset groups.
        /// </summary>
        public void ImportAssetRule(XdeCollisionRule rule, int id)
        {
            var copy = ScriptableObject.CreateInstance<XdeCollisionRule>();
            copy.CopyFrom(rule);
            Undo.RecordObject(target, "import asset rule");
            (target as XdeCollisionRuleSet).rules[id] = copy;
            ImportGroups(copy);

        }

        void ImportGroups(XdeCollisionRule rule)
        {
			 // Maps each asset-backed group of the copied rule to a new in-memory group that
			 // carries only the name. Groups that are not assets are not duplicated and stay
			 // shared.
			 Dictionary<XdeCollisionGroup, XdeCollisionGroup> duplicates = new Dictionary<XdeCollisionGroup, XdeCollisionGroup>();
			
			//first duplicate "replicants" groups
			for(int i=0;i< rule.groups.Count;i++)
			{
				var g = rule.groups[i];
				if(AssetDatabase.GetAssetPath(g).Length!=0)
				{
					XdeCollisionGroup copy = ScriptableObject.CreateInstance<XdeCollisionGroup>();
					copy.name =g.name;					
					duplicates[g] = copy;
					// The copied rule's group list is repointed in place, so it no longer
					// references the assets.
					rule.groups[i] = copy;
				}
			}
			
			//replace rule dependencies
			foreach(var info in rule.infos)
			{
                // A group that was not duplicated, such as a group that is not an asset, is kept.
                XdeCollisionGroup dup;
                // The interaction entries of the copied rule get the same replacement, keeping
                // them consistent with rule.groups.
                if (info.groupA != null && duplicates.TryGetValue(info.groupA, out dup))
                    info.groupA = dup;
                if (info.groupB != null && duplicates.TryGetValue(info.groupB, out dup))
                    info.groupB = dup;
			}
			
			// Bodies and group monitors in the loaded scenes are updated by explicit loops. Undo
			// is recorded before writing so the swap can be reverted.
			var bodies = UnityEngine.Object.FindObjectsByType<XdeBody>(FindObjectsSortMode.InstanceID);
			Undo.RecordObjects(bodies, "updating groups");
			foreach(var body in bodies)
			{
				for(int i=0;i< body.collisionGroups.Count;i++)
				{
					if(body.collisionGroups[i]!=null)
					{						
						// Only groups that were duplicated are replaced; nulls and unrelated
						// groups are left as they are.
						if(duplicates.ContainsKey(body.collisionGroups[i])) //checks if the group has been duplicated
						{
							body.collisionGroups[i] = duplicates[body.collisionGroups[i]];
						}
					}
				}
			}
			
			var monitors = UnityEngine.Object.FindObjectsByType<XdeCollisionGroupsMonitor>(FindObjectsSortMode.InstanceID);
			Undo.RecordObjects(monitors, "updating groups");
			
			foreach(var monitor in monitors)
			{
				for(int i=0;i< monitor.groups.Length;i++)
				{
					if(monitor.groups[i]!=null)
					{	
						if(duplicates.ContainsKey(monitor.groups[i]))
						{
							monitor.groups[i] = duplicates[monitor.groups[i]];
						}
					}
				}
				
				// Both ends of each monitored pair are replaced independently, so a pair with one
				// asset group and one local group gets only the asset end swapped.
				for(int i=0;i< monitor.groupPairs.Length;i++)
				{
					var gA = monitor.groupPairs[i].groupA;
					var gB = monitor.groupPairs[i].groupB;
					
					if(gA!=null)
					{	
						if(duplicates.ContainsKey(gA))
						{
							monitor.groupPairs[i].groupA = duplicates[gA];
						}
					}
					if(gB!=null)
					{	
						if(duplicates.ContainsKey(gB))
						{
							monitor.groupPairs[i].groupB = duplicates[gB];
						}
					}
				}
				
			}
			
					
			
			// Marks the rule dirty so its replaced group references are saved.
			EditorUtility.SetDirty(rule);
			
			

            // Any other component with public group fields is handled by reflection. Results are
            // cached per concrete type, so each type is scanned once even when many components
            // share it.
            Dictionary<Type, GroupChangeInfo> trackTypes = new Dictionary<Type, GroupChangeInfo>();
            //find all interesting objects
            Type singleGroup = typeof(XdeCollisionGroup);
            Type groupArray = typeof(XdeCollisionGroup[]);
            
            var components = UnityEngine.Object.FindObjectsByType<Component>(FindObjectsSortMode.InstanceID);
            List<Component> comps = new List<Component>();
            List<GroupChangeInfo> infos = new List<GroupChangeInfo>();
            foreach (var comp in components)
            {
                // These types are skipped by the generic scan; the monitors were already updated
                // above.
                if(!(comp is XdeRigidBody) && !(comp is XdeCollisionGroupsMonitor) && !(comp is XdeCollisionRuleSet))
                {
                    Type tp = comp.GetType();
                    if (trackTypes.ContainsKey(tp))
                    {
                        GroupChangeInfo info = trackTypes[tp];
                        if(info.relevant)
                        {
                            comps.Add(comp);
                            infos.Add(info);
                        }

                    }else
                    {
                        // Only public instance fields are scanned. Properties, non-public fields
                        // and list-typed fields are not considered.
                        var fields = tp.GetFields(BindingFlags.Instance | BindingFlags.Public);
                        GroupChangeInfo info = new GroupChangeInfo();
                        info.relevant = false;

                        List<FieldInfo> singles = new List<FieldInfo>();
                        List<FieldInfo> arrays = new List<FieldInfo>();

                        foreach(var field in fields)
                        {
                            var ftp = field.FieldType;
                            // The match is on the exact type, so fields declared with a base or
                            // derived type of XdeCollisionGroup are not included.
                            if(ftp == singleGroup)
                            {
                                singles.Add(field);
                            }
                            else if(ftp == groupArray)
                            {
                                arrays.Add(field);
                            }
                        }

                        if(singles.Count>0)
                        {
                            info.relevant = true;
                            info.groupFieldInfos = singles;
                        }

                        if (arrays.Count > 0)
                        {
                            info.relevant = true;
                            info.groupArrayFieldInfos = arrays;
                        }
                        // Irrelevant types are cached too, so later components of that type are
                        // rejected without scanning again.
                        trackTypes.Add(tp, info);
                        if(info.relevant)
                        {
                            comps.Add(comp);
                            infos.Add(info);
                        }
                    }
                    
                }
            }

            // comps and infos are parallel lists: infos[j] describes the fields of comps[j].
            if(comps.Count>0)
            {
                //save modif for undo
                Undo.RecordObjects(comps.ToArray(), "importing groups");
                //switch old groups with duplicate 
                for(int j=0;j< comps.Count;j++)
                {
                    var com = comps[j];
                    var tp = infos[j];
                    // Single fields are replaced only when they hold a group that was duplicated.
                    if (tp.groupFieldInfos != null)
                    {
                        foreach (var infoField in tp.groupFieldInfos)
                        {
                            XdeCollisionGroup c = infoField.GetValue(com) as XdeCollisionGroup;
                            XdeCollisionGroup cp;
                            if(c != null && duplicates.TryGetValue(c,out cp))
                            {
                                infoField.SetValue(com, cp);
                            }
                        }
                    }
                    if (tp.groupArrayFieldInfos != null)
                    {
                        foreach (var infoField in tp.groupArrayFieldInfos)
                        {
                            // The array is edited in place, element by element, with the same
                            // duplicate lookup.
                            XdeCollisionGroup[] c = infoField.GetValue(com) as XdeCollisionGroup[];
                            if (c != null)
                            {
                                bool updatedList = false;
                                for (int i = 0; i < c.Length; i++)
                                {
                                    XdeCollisionGroup cp;
                                    if (c[i] != null && duplicates.TryGetValue(c[i], out cp))
                                    {
                                        c[i] = cp;
                                        updatedList = true;
                                    }
                                }
                                // The array is assigned back only when at least one element was
                                // swapped, so unchanged fields are left untouched.
                                if (updatedList)
                                {
                                    infoField.SetValue(com, c);
                                }
                            }
                        }
                    }

                }
                
            }
        }
       
		/// <summary>
		/// Shows one action for the rule in slot id. An empty slot offers a new local rule, a rule
		/// without an asset path offers export, and an asset rule offers a local copy. A negative
		/// id, meaning nothing is selected, shows nothing.
		/// </summary>
		void RuleManagingOptions(XdeCollisionRule srule, int id)
		{
			if(id < 0)
			{
				return;
			}
			if(srule == null)
			{
				if(GUILayout.Button("Create new local rule"))
				{
					CreateLocalRule(id);					
					return;
				}
			}else
			{
				if(AssetDatabase.GetAssetPath(srule).Length == 0)
				{				
					if(GUILayout.Button("Export selected rule to Assets"))
					{
						var activeScene = SceneManager.GetActiveScene();
						var basename = activeScene.name;
						// The suggested file name is the active scene's name followed by
						// "CollisionRules". An empty result means the dialog was cancelled.
						string saveFileAs = EditorUtility.SaveFilePanelInProject("Pick collision file", basename + "CollisionRules", "asset", "");
						if(saveFileAs.Length>0)
						{
							ExportLocalRule(saveFileAs, srule);							
							return;
						}
					}
				}else
				{				
					if(GUILayout.Button(new GUIContent("Copy selected rule from Assets", "Will create a locally saved rule copied from one featured in the proeject assets")))
					{
						ImportAssetRule(srule, id);
					}
				}
			}
		}
		
	
        /// <summary>
        /// The drawing order is the play-mode interaction view, rule selection, advanced options
        /// and overrides, applying serialized changes, and finally the nested rule editor outside
        /// play mode.
        /// </summary>
        public override void OnInspectorGUI()
        {
            // The highlighter is created on the first draw and bound to the rule set's rules list
            // and its "rules" property.
            if(ruleEdition.highlighter == null)
            {
                ruleEdition.highlighter = new ListHighlighter<XdeCollisionRule>(serializedObject, (target as XdeCollisionRuleSet).rules, "rules");
            }

            var ruleSet = target as XdeCollisionRuleSet;
          

            bool isAdvanced = XsmEditorSettings.EditorSettings.useAdvancedCollisionMode;
            


            if(Application.isPlaying)
            {
                toggleShowMatrix = EditorGUILayout.Foldout(toggleShowMatrix, toolbarIndex==1?"Display Groups":"Display Matrix" );
                if(toggleShowMatrix)
                {
					// Names are rebuilt when they are missing or when the number of unique groups
					// changes; only that count is compared.
					if(grNames == null || grNames.Length != ruleSet.UniqueGroups.Count)
					{
						GetGroupNames(ruleSet);
					}
                    
                    if(!valid)
                    {
                        EditorGUILayout.LabelField("no groups in rules or groupnames invalid", Styles.InfoLabelStyle);
                    }
                    else
                    {
                        if(isAdvanced)
                        {
                            // Outside advanced mode the tab is forced back to 0, so only the
                            // matrix view can be shown.
                            toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);
                        }else
                        {
                            toolbarIndex = 0;
                        }
                        
                        EditorGUILayout.Separator();
                        // L is the group count taken from grNames; it bounds every row and column
                        // loop below.
                        int L = grNames.Length;

                        var matrix = ruleSet.InteractionMatrix;
                        


                        // List view: one popup per group, showing how selectedGroup interacts with
                        // that group.
                        if(toolbarIndex==1)
                        {
                          


                            EditorGUILayout.Separator();
                            EditorGUILayout.LabelField("Selected group", Styles.InfoLabelStyle);
                            selectedGroup = EditorGUILayout.Popup(selectedGroup, grNames);
                            

                            EditorGUILayout.Space(10);
                            EditorGUILayout.LabelField("Interaction with...");
                            EditorGUILayout.Space();
                            EditorGUILayout.Space();
                            EditorGUI.indentLevel = 1;                            
                            Color preCol = GUI.color;
                            for (int X = 0; X < L; X++)
                            {
                                int mode = 0;
                                // The cell value becomes a popup index: contact gives 1 with a red
                                // tint, interference gives 2 with a green tint, and anything else
                                // gives 0 with the current colour. For example, MODE_INTERFERENCE
                                // gives mode 2.
                                collision_mode val = matrix[selectedGroup,X];
                                if(val==collision_mode.MODE_CONTACT)
                                {
                                    GUI.color = contactColor;
                                    mode = 1;
                                }
                                else if(val==collision_mode.MODE_INTERFERENCE)
                                {
                                    GUI.color = interferenceColor;     
                                    mode = 2;
                                }

                                // -1 marks an untouched cell. Only a user change sets it to the
                                // chosen index, so SetInteractionMode runs only for edited cells.
                                int changed = -1;
                                EditorGUI.BeginChangeCheck();
                                mode = EditorGUILayout.Popup(
                                    new GUIContent(grNames[X]),
                                    mode, modes, GUILayout.MaxWidth(300f));

                                GUILayout.Space(5);
                                // The colour is restored after each popup, so the tint applies
                                // only to that control.
                                GUI.color = preCol;
                                if(EditorGUI.EndChangeCheck())
                                {
                                    changed = mode;
                                }

                                if (changed >= 0)
                                {
                                    if (changed == 0)
                                        val = collision_mode.MODE_NONE;
                                    else if (changed == 1)
                                        val = collision_mode.MODE_CONTACT;
                                    else if (changed == 2)
                                        val = collision_mode.MODE_INTERFERENCE;

                                    ruleSet.SetInteractionMode(selectedGroup, X, val);
                                }                               
                            }
                            EditorGUI.indentLevel = 0;
                        }
                                              
                        else
                        {
                            EditorGUILayout.LabelField("Interaction matrix", Styles.InfoLabelStyle);
                            EditorGUILayout.Space();
                            Rect r = GUILayoutUtility.GetLastRect();
                            
                            // The longest name by character count sets the size of the rotated
                            // column headers and the row labels.
                            string longest = "";
                            for (int i = 0; i < L; i++)
                            {
                                string name = grNames[i];
                                if(name.Length > longest.Length)
                                {
                                    longest = name;
                                }
                            }

                            var gStyle = Styles.InfoLabelStyle;
                            var l = gStyle.CalcSize(new GUIContent(longest));

                            // In l, x is the width of the longest name and y is doubled to serve
                            // as the cell height. The header area below r is l.x + l.y tall,
                            // because rotated names stand l.x pixels high.
                            l.y = 2 * l.y;
                            r.yMin += l.x + l.y;
                            r.height = l.y;
                            r.width = l.x;

                            // Column pitch is the cell size plus 3.1 pixels; for example, l.y = 32
                            // puts columns 35.1 pixels apart.
                            float l_r = l.y + 3.1f;
                            
                            Rect vals = new Rect(r);

                            for (int X = 0; X < L; X++)
                            {
                               
                                vals.xMin = r.xMin + l.x + 22 + X* l_r;
                                vals.width = l.x;
                                GUI.BeginGroup(vals);
                                // Rotating by -90 degrees about the group's origin draws each name
                                // vertically. The +90 rotation undoes it so later controls are not
                                // rotated.
                                GUIUtility.RotateAroundPivot(-90, Vector2.zero);
                                GUI.Label(new Rect(0, 0, vals.width, vals.height), grNames[X], gStyle);
                                GUIUtility.RotateAroundPivot(90, Vector2.zero);
                                GUI.EndGroup();
                            }
                            
                            // Reserves layout space for the header that was drawn with absolute
                            // rects, so the rows start below it.
                            GUILayout.Space(l.x+l.y);

                            Color preCol = GUI.color;
                            GUIStyle ps = new GUIStyle(EditorStyles.popup);
                            ps.fixedHeight = 0.75f*l.y;
                            var width = GUILayout.Width(l.x + 20);
                            var height = GUILayout.MinHeight(l.y);
                            var width2 = GUILayout.Width(l.y);
                            
                            Color bgCol = new Color(0.4f, 0.4f, 0.4f);

                            // L+1 thin vertical lines, spaced by the column pitch, separate the L
                            // columns, starting one pixel left of the first cell.
                            Vector2 dStart = new Vector2(r.xMin + l.x + 21, r.yMax - l.y);
                            Vector2 dSize = new Vector2(0.5f, L * l.y +  13);
                            for (int X = 0; X <= L; X++)
                            {                               
                                EditorGUI.DrawRect(new Rect(dStart, dSize), bgCol);
                                dStart.x += l_r;
                            }


                            for (int Y = 0; Y < L; Y++)
                            {
                                GUILayout.BeginHorizontal();
                                GUILayout.Label(grNames[Y], gStyle, width);

                                // X <= Y limits the grid to the lower triangle, diagonal included;
                                // only matrix[Y, X] cells of that triangle are read and edited
                                // here.
                                for (int X = 0; X <= Y; X++)
                                {
                                    collision_mode val = matrix[Y, X];

                                    int mode = 0;
                                    if (val == collision_mode.MODE_CONTACT)
                                    {
                                        GUI.color = contactColor;
                                        mode = 1;
                                    }
                                    else if (val == collision_mode.MODE_INTERFERENCE)
                                    {
                                        GUI.color = interferenceColor;
                                        mode = 2;
                                    }
                                    EditorGUI.BeginChangeCheck();
                                    mode = EditorGUILayout.Popup(mode, modes, ps, width2, height);
                                    GUI.color = preCol;
                                    if(EditorGUI.EndChangeCheck())
                                    {
                                        // The chosen index is turned back into a collision_mode
                                        // with the same 0/1/2 mapping used when reading.
                                        if (mode == 0)
                                            val = collision_mode.MODE_NONE;
                                        else if (mode == 1)
                                            val = collision_mode.MODE_CONTACT;
                                        else if (mode == 2)
                                            val = collision_mode.MODE_INTERFERENCE;

                                        ruleSet.SetInteractionMode(Y, X, val);

                                    }
                                }
                                GUILayout.EndHorizontal();
                            }
                        }
                        
                    }

                    EditorGUILayout.LabelField("", GUI.skin.horizontalSlider);
                }
                
            }

            XdeCollisionRule srule = null;

            // mysel stays 0 outside advanced mode; RuleManagingOptions, which uses it, is called
            // only in advanced mode.
            int mysel = 0;
            if (isAdvanced)
            {
                ruleEdition.highlighter.DrawArray(new GUIContent("Collision Rules"), "colRules");
               


                var sel = ruleEdition.highlighter.Selected;
                mysel = ruleEdition.highlighter.SelectedIndex;

                // A new Editor is created only when the selected rule differs from the cached one,
                // so the nested editor keeps its state across repaints. Choosing a new rule also
                // opens the rules foldout.
                if (sel!=null)
                {
                    var rul = sel.objectReferenceValue as XdeCollisionRule;
                    srule = rul;
                    if(rul!=null && rul!=ruleEdition.rule)
                    {
                        ruleEdition.rule = rul;
                        ruleEdition.editor = Editor.CreateEditor(rul);
                        toggleShowRules = true;
                    } else if(rul==null)
                    {
                        ruleEdition.rule = null;
                        ruleEdition.editor = null;
                    }
                }
            }
            else
            {
                // Simple mode always edits element 0. An empty or null list is given one null
                // slot, and the serialized object is refreshed so the property path below exists.
                if(ruleSet.rules == null|| ruleSet.rules.Count == 0)
                {
                    ruleSet.rules = new List<XdeCollisionRule> { null };
                    serializedObject.Update();
                }
                // Naming the control lets the focus check below tell whether this field has
                // keyboard focus.
                GUI.SetNextControlName("rule0");
                var prop = serializedObject.FindProperty("rules.Array.data[0]");
                EditorGUILayout.ObjectField(prop, new GUIContent("Collision Rule"));
                var rule = prop.objectReferenceValue as XdeCollisionRule;


                // The nested editor follows this field only while it has focus; otherwise the
                // previous editor and rule stay cached.
                if (GUI.GetNameOfFocusedControl() == "rule0")
                {
                    srule = rule;
                    if (rule != null && rule != ruleEdition.rule)
                    {
                        ruleEdition.rule = rule;
                        ruleEdition.editor = Editor.CreateEditor(rule);
                        toggleShowRules = true;
                    }
                    else if (rule == null)
                    {
                        ruleEdition.rule = null;
                        ruleEdition.editor = null;
                    }
                }
            }

            
            if (isAdvanced)
            {
                if (!Application.isPlaying)
                {
                    RuleManagingOptions(srule, mysel);
                }

                DisplayOverride(ruleSet);
            }
			
            // Commits edits from the rule list or the object field made during this draw.
            serializedObject.ApplyModifiedProperties();
            

            if (!Application.isPlaying)
            {
                DisplayEditors(ruleSet);

            }
           
        }


        /// <summary>
        /// Callback from the removable list. It removes entry i when it exists and clears the whole
        /// list when i is past the end. serializedObject.Update reloads the changed list before it
        /// is drawn again.
        /// </summary>
        void RemoveOverride(int i)
        {
            var rulSet = target as XdeCollisionRuleSet;
            if (rulSet.overrideRules.Count > i)
            {
                rulSet.overrideRules.RemoveAt(i);
            }
            else
            {
                rulSet.overrideRules.Clear();
            }
            serializedObject.Update();
        }

        void DisplayOverride(XdeCollisionRuleSet ruleSet)
        {
            var prop = serializedObject.FindProperty("overrideRules");
            ListRemovable.DrawRemovableBasicArray(prop, ruleSet.overrideRules, new GUIContent("rule overrides", "apply collision rules above the rule asset"), new GUIContent("rule"),
                                                                RemoveOverride);
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Draws the cached rule's own inspector under a foldout. Nothing is shown until a rule has
        /// been selected.
        /// </summary>
        void DisplayEditors(XdeCollisionRuleSet ruleSet)
        {
            if (ruleEdition.editor != null && ruleEdition.rule != null)
            {
                toggleShowRules = EditorGUILayout.Foldout(toggleShowRules, "Display rules");
                if (toggleShowRules)
                {
                    ruleEdition.editor.DrawHeader();
                    ruleEdition.editor.OnInspectorGUI();
                }
            }
        }
    }
}
