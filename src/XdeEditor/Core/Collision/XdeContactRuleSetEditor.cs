using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEditor;
using System.IO;

using RalmeTor.Core.Collision;
using RalmeTor.Core;

namespace XdeEditor.Core.Collision
{
    /// <summary>
    /// Custom inspector for a contact rule set: draws the material interaction matrix, edits the
    /// law of the selected pair, and manages local and asset rules.
    /// </summary>
    [CustomEditor(typeof(XdeContactRuleSet))]
    /// inspector dedicated to contact rule display:
    /// displays interaction matrix and so on
    public class XdeContactRuleSetEditor : Editor
    {
        #region members
        // inspector options, shared among all rulesets (static)
        static int toolbarIndex = 0;

        // memory of rule name active in inspector
        class RuleEdition
        {
            public Editor editor;
            public XdeContactRule rule;

            public ListHighlighter<XdeContactRule> highlighter;
        }
        /// <summary>
        /// Keeps the rule shown in the nested editor so a new Editor is only created when the
        /// selected rule changes.
        /// </summary>
        RuleEdition ruleEdition = new RuleEdition();

        string[] toolbarStrings = new string[] { "Matrix", "Materials" };
        /// <summary>
        /// Labels for the tangential contact modes, in the order used by the contact law enum
        /// indices.
        /// </summary>
        string[] Tmodes = new string[] { "None", "Coulomb", "Coulomb-contensou" };
        string[] Nmodes = new string[] { "Signorini", "Compliant" };

        bool toggleShowRules = false;
        bool toggleShowMatrix = false;
        // cached names of valid materials, to pack in matrix
        string[] matNames;
        /// <summary>
        /// True only when matNames was filled from a non-empty material list; the matrix is drawn
        /// only then.
        /// </summary>
        bool valid = false;
        /// <summary>
        /// Row and column indices into UniqueMaterials for the selected pair; they are kept across
        /// redraws and clamped when the material list shrinks.
        /// </summary>
        int selectedmaterial1;
        int selectedmaterial2;
        static Color contactColor = new Color(1f, 0.8f, 0.8f);
        static Color interferenceColor = new Color(0.8f, 1f, 0.8f);

        #endregion

        #region display methods
        public bool DrawContactLaw(XdeContactRuleSet ruleSet, int I, int J)
        {
            ContactInfo info = ruleSet.GetContactRuleSet(I, J);

            XdeContactMaterial mI = ruleSet.UniqueMaterials[I];
            XdeContactMaterial mJ = ruleSet.UniqueMaterials[J];

            bool flag = XdeContactRuleEditor.EditContactLaw(ref info, mI, mJ);
            if (flag)
            {
                ruleSet.SetLaw(info);
            }
            return flag;
        }

        /// <summary>
        /// caches the names of the unique materials of the rule set.
        /// </summary>
        /// <param name="rules"></param>
        private void GetMaterialNames(XdeContactRuleSet rules)
        {
            // Names are refreshed on every repaint so they follow changes to the rule set.
            if (rules.rules != null && rules.UniqueMaterials != null && rules.UniqueMaterials.Count > 0)
            {
                List<XdeContactMaterial> mats = rules.UniqueMaterials;

                 matNames = new string[mats.Count];
                for (int i = 0; i < mats.Count; i++)
                {
                    matNames[i] = mats[i].name;
                }

                selectedmaterial1 = Mathf.Clamp(selectedmaterial1, 0, mats.Count - 1);
                selectedmaterial2 = Mathf.Clamp(selectedmaterial2, 0, mats.Count - 1);
                valid = true;
            }
            else valid = false;
        }
        #endregion

        #region rules asset manager
        /// <summary>
        /// Records undo before the rule set adds a non-asset rule at index id.
        /// </summary>
        public void CreateLocalRule(int id = 0)
        {
            XdeContactRuleSet contactExport = target as XdeContactRuleSet;
            Undo.RecordObject(contactExport, "create local rule");

            contactExport.CreateNewRule(id, false);
        }
        /// <summary>
        /// An empty path means the save dialog was cancelled, and then nothing is written.
        /// </summary>
        public void ExportLocalRule(string path, XdeContactRule rule)
        {
            if (path.Length > 0)
            {
                Undo.RecordObject(target, "ExportLocalRule");

                // save asset file
                AssetDatabase.CreateAsset(rule, path);

                // take action on other materials referenced in the rule
                // materials referenced are not exported to path, instead they are saved in the same folder as their own type
                // in that way, they will be able to be shared by other rule

                EditorUtility.SetDirty(target);
                // Materials are written after the rule asset, next to it, but only those that have
                // no asset path yet.
                ExportMaterials(rule, path);
            }
        }

        /// <summary>
        /// Gives each unsaved material of the rule an asset beside the rule file, named
        /// "&lt;material name&gt;.mat.asset". Two materials with the same name map to the same
        /// path.
        /// </summary>
        private void ExportMaterials(XdeContactRule rule, string path)
        {
            string folder = Path.GetDirectoryName(path);

            for (int i = 0; i < rule.materials.Count; i++)
            {
                XdeContactMaterial mat = rule.materials[i];

                // this material is new to the export folder (material not previously imported from it)
                if (AssetDatabase.GetAssetPath(mat).Length == 0)
                {
                    string matPath = Path.Combine(folder, mat.name + ".mat.asset");
                    AssetDatabase.CreateAsset(mat, matPath);
                }
            }
        }
        /// <summary>
        /// Replaces slot id with a fresh instance copied from the asset rule, so edits stay local
        /// and do not change the shared asset.
        /// </summary>
        public void ImportAssetRule(XdeContactRule rule, int id)
        {
            XdeContactRule newRule = ScriptableObject.CreateInstance<XdeContactRule>();
            newRule.CopyFrom(rule);

            Undo.RecordObject(target, "import asset rule");

            (target as XdeContactRuleSet).rules[id] = newRule;

            // Shared asset materials are then swapped for local copies, so the imported rule no
            // longer shares them with other rules.
            ImportMaterials(newRule);
        }
        private void ImportMaterials(XdeContactRule rule)
        {
            // Maps each asset material to its local copy so every reference can be remapped in one
            // pass.
            Dictionary<XdeContactMaterial, XdeContactMaterial> matDic = new Dictionary<XdeContactMaterial, XdeContactMaterial>();

            // we only change materials of this rule to detach it from others sharing the material
            for (int i = 0; i < rule.materials.Count; i++)
            {
                XdeContactMaterial mat = rule.materials[i];

                // do not create a copy for a {unique instance} material, only copy actual assets existing in assets folder
                // (or else, materials that are currently shared by other rules)
                if (AssetDatabase.GetAssetPath(mat).Length > 0)
                {
                    // The copy only carries the name; no other field of the material is copied
                    // here.
                    XdeContactMaterial mcopy = ScriptableObject.CreateInstance<XdeContactMaterial>();
                    mcopy.name = mat.name;

                    // Materials that are not assets get no entry in matDic.
                    matDic[mat] = mcopy;
                    rule.materials[i] = mcopy;
                }
            }
            // we have to update all references of these material in this rule
            UpdateMaterials(rule, matDic);

            EditorUtility.SetDirty(rule);
        }
        private void UpdateMaterials(XdeContactRule rule, Dictionary<XdeContactMaterial,XdeContactMaterial> matDic)
        {
            // update materials of contact info
            foreach (ContactInfo info in rule.infos)
            {
                // A contact info material that has no entry in matDic, for example one with no
                // asset path, keeps its reference.
                XdeContactMaterial mA, mB;
                if (matDic.TryGetValue(info.materialA, out mA)) info.materialA = mA;
                if (matDic.TryGetValue(info.materialB, out mB)) info.materialB = mB;
            }

            // update materials of bodies in scene
            XdeBody[] bodies = GameObject.FindObjectsByType<XdeBody>(FindObjectsSortMode.InstanceID);

            // recorder operation for Undo, with exhaustive list
            Object[] undos = bodies;
            // All scene bodies are recorded before any change, so one undo step restores every
            // remapped contactMaterial.
            Undo.RecordObjects(undos, "updating materials");

            // update objects
            foreach(XdeBody b in bodies)
            {
                // Only bodies whose material was replaced by a copy are changed; the rest keep
                // their reference.
                if (b.contactMaterial != null && matDic.ContainsKey(b.contactMaterial))
                {
                    b.contactMaterial = matDic[b.contactMaterial];
                }
            }
        }

        /// <summary>
        /// displays buttons and options to manage rules and rule assets
        /// </summary>
        /// <param name="srule"></param>
        /// <param name="id"></param>
        private void RuleManagingOptions(XdeContactRule srule, int id)
        {
            // A negative id means the highlighter has no selection.
            if (id < 0)
            {
                // no active rule
                return;
            }
            // The button shown depends on the slot state: empty, local instance, or project asset.
            if (srule == null)
            {
                // the selected rule is null, we create a new instance with this contact
                if (GUILayout.Button("Create new local rule"))
                {
                    CreateLocalRule(id);
                    // Returns so the rest of this frame does not use the slot's old null value.
                    return;
                }
            }
            else if(AssetDatabase.GetAssetPath(srule).Length == 0)
            {
                // existing rule not in assets
                if (GUILayout.Button("Export selected rule to Assets"))
                {
                    string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

                    // Suggests "<scene name>ContactRules" as the file name. An empty path from a
                    // cancel is ignored.
                    string path = EditorUtility.SaveFilePanelInProject("Pick collision file",
                        sceneName + "ContactRules", "asset", "");

                    if (path.Length > 0)
                        ExportLocalRule(path, srule);
                }
            }
            // existing rule in assets
            else if (GUILayout.Button(new GUIContent("Copy selected rule from Assets", 
                "Will create a locally saved rule copied from one featured in the proeject assets")))
            {
                // create a local rule copying the existing asset rule
                ImportAssetRule(srule, id);
            }
        }

        #endregion

        #region inspector display
        public override void OnInspectorGUI()
        {
            // Created lazily here because serializedObject is needed, and it comes from the
            // inspected target.
            if (ruleEdition.highlighter == null)
            {
                // create the highlighter if not yet instanciated (need a serializedObject)
                ruleEdition.highlighter = new ListHighlighter<XdeContactRule>(serializedObject, (target as XdeContactRuleSet).rules, "rules");
            }


            // if more than one collision rule, use a combobox to select active collision rule
            XdeContactRuleSet ruleSet = target as XdeContactRuleSet;

            // In basic mode only rules[0] is edited and the Materials tab is forced off.
            bool advanced = XsmEditorSettings.EditorSettings.useAdvancedCollisionMode;

            XdeContactRule srule = null;

            // when advanced mode is active, the rule is selected in the list, otherwise, only the first rule is used
            int ruleID = 0;

            if (XdeSceneInspector.IsPhysicActive)
            {
                // Foldout label follows the tab from the previous frame.
                toggleShowMatrix = EditorGUILayout.Foldout(toggleShowMatrix, toolbarIndex == 1 ? "Display Groups" : "Display Matrix");
                if (toggleShowMatrix)
                {

                    // (re)load name cache
                    GetMaterialNames(ruleSet);

                    // if no valid material exist...
                    if (!valid)
                    {
                        EditorGUILayout.LabelField("no material in rules or material names invalid", Styles.InfoLabelStyle);

                    }
                    else
                    {
                        // cache default color
                        Color c = GUI.color;

                        if (advanced)
                            toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);
                        else
                            toolbarIndex = 0;

                        EditorGUILayout.Separator();

                        int n = matNames.Length;
                        // Tab 1 lists every material B as a radio button for the chosen material
                        // A.
                        if (toolbarIndex == 1)
                        {

                            EditorGUILayout.Separator();
                            EditorGUILayout.LabelField("material A", Styles.InfoLabelStyle);

                            selectedmaterial1 = EditorGUILayout.Popup(selectedmaterial1, matNames);

                            EditorGUILayout.Space();
                            GUILayout.Label("material B");
                            EditorGUILayout.Space();

                            for (int i = 0; i < n; i++)
                            {
                                // draw a radio button per material, colored by its contact law
                                ContactInfo info = ruleSet.GetContactRuleSet(selectedmaterial1, i);
                                // A pair with no contact info gets no radio button.
                                if (info != null)
                                {
                                    GUI.color = XdeContactRuleEditor.GetLawColor(info, c);

                                    bool s = (i == selectedmaterial2);
                                    s = EditorGUILayout.Toggle(new GUIContent(matNames[i]), s, EditorStyles.radioButton);
                                    if (s)
                                        selectedmaterial2 = i;

                                    GUI.color = c;
                                }
                                EditorGUILayout.Separator();
                            }
                        }
                        else if (toolbarIndex == 0)
                        {
                            EditorGUILayout.LabelField("Interaction matrix", Styles.InfoLabelStyle);
                            EditorGUILayout.Space();

                            Rect mr = GUILayoutUtility.GetLastRect();

                            // The longest name sets the cell size for the labels and the matrix.
                            string str = "";
                            for (int i = 0; i < n; i++)
                            {
                                string s = matNames[i];
                                if (s.Length > str.Length)
                                    str = s;
                            }

                            GUIStyle labelStyle = new GUIStyle(Styles.InfoLabelStyle);
                            RectOffset offset = labelStyle.margin;
                            // Shifts the label down by 5 px and keeps its total vertical margin
                            // the same.
                            offset.top += 5;
                            offset.bottom -= 5;
                            labelStyle.margin = offset;

                            Vector2 s2 = labelStyle.CalcSize(new GUIContent(str));
                            // Doubled height gives room for the rotated column headers.
                            s2.y = 2 * s2.y;

                            // Header area starts below the last layout rect, leaving room for
                            // names slanted at 60 degrees.
                            mr.yMin += s2.x + s2.y;
                            mr.height = s2.y;
                            mr.width = s2.x;

                            Rect currentRect = new Rect(mr);

                            float contentwidth = s2.x + 20;

                            GUILayoutOption lWidth = GUILayout.Width(contentwidth);


                            // matrix button
                            float h = s2.y;
                            // Button spacing: one cell height plus a 5 px gap. The separators use
                            // the same step.
                            float delta = s2.y + 5;

                            GUIStyle buttonStyle = new GUIStyle(CollisionStyles.MatrixButtonStyle);
                            buttonStyle.fixedHeight = 0.75f * s2.y;
                            GUIStyle selectedButtonStyle = new GUIStyle(CollisionStyles.MatrixSelectedButtonStyle);
                            selectedButtonStyle.fixedHeight = 0.75f * s2.y;

                            // display axis names
                            for (int i = 0; i < n; i++)
                            {
                                // Each column header is placed one cell further right, with a 1.5
                                // cell offset after the row label width.
                                currentRect.xMin = s2.x + (1.5f + i) * s2.y - 10;
                                currentRect.width = s2.x;

                                GUI.BeginGroup(currentRect);
                                // Rotates by -60 degrees to draw the slanted label, then rotates
                                // back so later GUI is drawn upright.
                                GUIUtility.RotateAroundPivot(-60, Vector2.zero);
                                GUI.Label(new Rect(0, 0, currentRect.width, currentRect.height), matNames[i], labelStyle);

                                GUIUtility.RotateAroundPivot(60, Vector2.zero);
                                GUI.EndGroup();
                            }

                            // Reserves the header height in the layout, because the headers were
                            // drawn with absolute GUI calls.
                            GUILayout.Space(s2.x + s2.y + 20);
                            float yLineMin = 0;
                            float yLineMax = 0;
                            for (int i = 0; i < n; i++)
                            {
                                GUILayout.Label(matNames[i], labelStyle, lWidth);

                                // draw matrix button
                                Rect bRect = GUILayoutUtility.GetLastRect();

                                // Vertical extent of the rows, used for the separator height.
                                if (i == 0) yLineMin = bRect.yMin;
                                if (i == n - 1) yLineMax = bRect.yMin + bRect.height;

                                bRect.xMin += bRect.width;
                                bRect.width = h;

                                // Only the lower triangle j <= i is drawn; the contact law is
                                // assumed to be the same for (i,j) and (j,i).
                                for (int j = 0; j <= i; j++)
                                {
                                    GUIStyle style = buttonStyle;

                                    if (i == selectedmaterial1 && j == selectedmaterial2)
                                        style = selectedButtonStyle;

                                    // get color to draw based on contact model
                                    ContactInfo info = ruleSet.GetContactRuleSet(i, j);
                                    if (info != null)
                                        GUI.color = XdeContactRuleEditor.GetLawColor(info, c);

                                    if (GUI.Button(bRect, "", style))
                                    {
                                        selectedmaterial1 = i;
                                        selectedmaterial2 = j;
                                    }

                                    bRect.position = bRect.position + new Vector2(delta, 0);

                                    // Restores the default color so the law color does not leak
                                    // into the next button.
                                    GUI.color = c;
                                }
                            }

                            Color darkColor = new Color(0.4f, 0.4f, 0.4f);

                            // draw separator
                            Vector2 percutMin = new Vector2(contentwidth + 15, mr.yMax - 6);
                            Vector2 percutSize = new Vector2(1, yLineMax - yLineMin + 20);
                            // n+1 vertical lines frame the n columns.
                            for (int i = 0; i <= n; i++)
                            {
                                EditorGUI.DrawRect(new Rect(percutMin, percutSize), darkColor);
                                percutMin.x = percutMin.x + delta;
                            }
                        }


                        // display rule for selected interaction
                        EditorGUILayout.Separator();
                        // Draws the law of the selected pair in both tab modes.
                        if (matNames != null && matNames.Length != 0)
                        {
                            DrawContactLaw(ruleSet, selectedmaterial1, selectedmaterial2);
                        }
                    }
                    EditorGUILayout.LabelField("", GUI.skin.horizontalSlider);
                }

            }

            if (advanced)
            {
                ruleEdition.highlighter.DrawArray(new GUIContent("Contact Rules"), "conRules");

                SerializedProperty sp = ruleEdition.highlighter.Selected;

                // Read even if sp is null; RuleManagingOptions treats a negative index as no
                // selection.
                ruleID = ruleEdition.highlighter.SelectedIndex;
                if (sp != null)
                {
                    srule = sp.objectReferenceValue as XdeContactRule;
                    // Only a changed selection rebuilds the nested editor and opens the foldout.
                    if (srule != null && srule != ruleEdition.rule)
                    {
                        ruleEdition.rule = srule;

                        ruleEdition.editor = Editor.CreateEditor(srule);
                        toggleShowRules = true;
                    }
                    else if (srule == null)
                    {
                        ruleEdition.rule = null;
                        ruleEdition.editor = null;
                    }
                }
            }
            else
            {

                // initialize collision rules if not
                if (ruleSet.rules == null || ruleSet.rules.Count == 0)
                {
                    // Makes sure slot 0 exists so "rules.Array.data[0]" resolves.
                    ruleSet.rules = new List<XdeContactRule>() { null };

                    // immediately synchronize rule set so warnings and errors of serializedObject are removed 
                    // in next instructions
                    serializedObject.Update();
                }
                // Names the field so focus can tell when the user has selected this rule.
                GUI.SetNextControlName("rule0");

                SerializedProperty s = serializedObject.FindProperty("rules.Array.data[0]");
                EditorGUILayout.ObjectField(s, new GUIContent("Contact Rule"));
                XdeContactRule rule = s.objectReferenceValue as XdeContactRule;

                if (GUI.GetNameOfFocusedControl() == "rule0")
                {
                    srule = rule;
                    if (srule != null && srule != ruleEdition.rule)
                    {
                        ruleEdition.rule = srule;

                        ruleEdition.editor = Editor.CreateEditor(srule);
                        toggleShowRules = true;
                    }
                    else if (srule == null)
                    {
                        ruleEdition.rule = null;
                        ruleEdition.editor = null;
                    }
                }
            }
            if (advanced)
            {

                // Asset management changes assets, so it is hidden in play mode.
                if (!Application.isPlaying)
                {
                    RuleManagingOptions(srule, ruleID);
                }

                DisplayOverride(ruleSet);

            }

            if (!Application.isPlaying)
                DisplayRuleEditors(ruleSet);

            // Commits the edits made through serialized properties during this frame.
            serializedObject.ApplyModifiedProperties();
        }
        /// <summary>
        /// Removes the override at i. An index outside the list clears all overrides.
        /// </summary>
        private void RemoveOverride(int i)
        {
            XdeContactRuleSet ruleSet = target as XdeContactRuleSet;

            if (ruleSet.overrideRules.Count > i)
            {
                ruleSet.overrideRules.RemoveAt(i);
            }
            else
            {
                // reset or remove 
                ruleSet.overrideRules.Clear();
            }

            // update the serializedObject
            serializedObject.Update();
        }
        private void DisplayOverride(XdeContactRuleSet ruleSet)
        {
            ListRemovable.DrawRemovableBasicArray(serializedObject.FindProperty("overrideRules"), ruleSet.overrideRules, 
                new GUIContent("rule overrides", "apply contact laws above the rule asset"), new GUIContent("rule"),
                RemoveOverride);

            serializedObject.ApplyModifiedProperties();
        }
        private void DisplayRuleEditors(XdeContactRuleSet ruleSet)
        {
            // show rule in editor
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
        #endregion
    }
}
