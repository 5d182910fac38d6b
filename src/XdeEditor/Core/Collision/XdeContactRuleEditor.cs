/*
 * Custom inspector for a contact rule asset: it edits the list of contact materials and the
 * contact law used for each pair of them. Each inspector pass applies list edits, then rebuilds
 * the rule with CleanUp, ResetMatrix and UpdateMatNames when something changed. It then shows
 * material creation and renaming, and one of three views of the pair laws: a lower-triangle
 * matrix, an A/B picker or the raw infos list. The cached names and the valid flag from
 * UpdateMatNames decide whether the matrix and pair views can be drawn. When the rule has no asset
 * path, edits mark the active scene dirty.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using xde_types.core;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;

namespace XdeEditor.Core.Collision
{
    [CustomEditor(typeof(XdeContactRule))]
    public class XdeContactRuleEditor : Editor
    {
        /// <summary>
        /// Static, so every open inspector of this type shares the chosen tab; 0 is the matrix, 1
        /// the pairs picker, 2 the raw list.
        /// </summary>
        static int toolbarIndex = 0;
        private string[] toolbarStrings = { "Matrix", "Pairs", "List" };

        /// <summary>
        /// Rebuilds the cached popup labels and sets valid, which is false for an empty list, any
        /// null entry or any material listed twice. For example, with [A, B, A] the inner loop at i
        /// = 2 finds j = 0 equal and stops. On an early return matNames keeps the new array with
        /// its later entries unset, and the views check valid before using it.
        /// </summary>
        private void UpdateMatNames(XdeContactRule rule)
        {
            if (rule.materials == null || rule.materials.Count == 0)
            {
                valid = false;
                matNames = new string[] { "no materials " };
                return;
            }
            matNames = new string[rule.materials.Count];
            for (int i = 0; i < rule.materials.Count; i++)
            {
                if (rule.materials[i] == null)
                {
                    valid = false;
                    return;
                }
                for (var j = 0; j < i; ++j)
                {
                    if (rule.materials[j] == rule.materials[i])
                    {
                        valid = false;
                        return;
                    }
                }
                matNames[i] = rule.materials[i].name;
            }
            valid = true;
        }

        /// <summary>
        /// Draws the tangential and normal law editors for one material pair and returns whether
        /// any field changed. A null ci is replaced through the ref with a new info for mA and mB,
        /// starting with both laws at enum value 0. The caller must store that new info, as
        /// DrawContactLaw does through AddInfo.
        /// </summary>
        public static bool EditContactLaw(ref ContactInfo ci, XdeContactMaterial mA, XdeContactMaterial mB)
        {
            if (ci == null)
            {
                ci = new ContactInfo();
                ci.materialA = mA;
                ci.materialB = mB;
                ci.normalLaw = 0;
                ci.frictionLaw = 0;
            }

            EditorGUILayout.LabelField("", GUI.skin.horizontalSlider);
            EditorGUILayout.LabelField(string.Format("{0} against {1}", mA.name, mB.name), EditorStyles.boldLabel);

            EditorGUILayout.LabelField(new GUIContent("Tangential law", "law detailing the tangential reaction to a contact"));
            EditorGUI.indentLevel++;
            EditorGUI.BeginChangeCheck();
            // The popup index is cast straight to the enum, so the order of Tmodes must follow the
            // enum's numeric order.
            ci.frictionLaw = (contact_friction_law)EditorGUILayout.Popup((int)ci.frictionLaw, Tmodes, GUILayout.Width(200));
            if (ci.frictionLaw != contact_friction_law.law_none)
            {
                // The friction factor applies to both Coulomb variants, while the radius is only
                // asked for the Contensou variant.
                if (ci.frictionLaw == contact_friction_law.law_coulomb || ci.frictionLaw == contact_friction_law.law_coulomb_contensou)
                {
                    ci.frictionFactor = EditorGUILayout.FloatField(new GUIContent("Friction factor"), ci.frictionFactor);
                }
                if (ci.frictionLaw == contact_friction_law.law_coulomb_contensou)
                {
                    ci.radius = EditorGUILayout.FloatField(new GUIContent("Contact radius"), ci.radius);
                }
            }
            // Per-contact solver tolerances are shown only when the editor settings ask for them,
            // and the slide tolerance only when a friction law is active.
            if (XsmEditorSettings.EditorSettings.diplaySpecificSolverTolerances)
            {
                ci.customNormalTolerance = EditorGUILayout.Toggle(new GUIContent("Specific Normal Pos Error"), ci.customNormalTolerance);
                if (ci.customNormalTolerance)
                    ci.normalPositionTolerance = EditorGUILayout.FloatField(new GUIContent("Normal Position Tolerance"), ci.normalPositionTolerance);

                if (ci.frictionLaw != contact_friction_law.law_none)
                {
                    ci.customSlideTolerance = EditorGUILayout.Toggle(new GUIContent("Specific Slide Vel Error"), ci.customSlideTolerance);
                    if (ci.customSlideTolerance)
                        ci.slideVelocityTolerance = EditorGUILayout.FloatField(new GUIContent("Slide Velocity Tolerance"), ci.slideVelocityTolerance);
                }
            }
            EditorGUI.indentLevel--;
            EditorGUILayout.Separator();
            EditorGUILayout.LabelField(new GUIContent("Normal law", "law detailing the normal reaction to a contact"));
            EditorGUI.indentLevel++;
            // As with Tmodes, the order of Nmodes must match the normal-law enum values.
            ci.normalLaw = (contact_normal_law)EditorGUILayout.Popup((int)ci.normalLaw, Nmodes, GUILayout.Width(200));
            if (ci.normalLaw == contact_normal_law.law_compliant)
            {
                ci.compliance = EditorGUILayout.FloatField(new GUIContent("Compliance", "Inverse of normal contact stiffness,  in m/N. 0 = infinitely rigid, like Signorini"), ci.compliance);
            }
            // The change check opened before the friction popup also covers the normal law, so
            // edits in either section count as a change.
            var changed = EditorGUI.EndChangeCheck();
            EditorGUI.indentLevel--;

            return changed;
        }

        static GUIContent[] Tmodes = new GUIContent[]
        {
            new GUIContent("No friction", "No friction applied"),
            new GUIContent("Coulomb", "Friction proportional to normal force"),
            new GUIContent("Coulomb-contensou", "Coulomb and friction resulting from rotation speed")
        };
        static GUIContent[] Nmodes = new GUIContent[]
        {
            new GUIContent("Signorini", "Perfectly rigid resistance to penetration"),
            new GUIContent("Compliant", "Elastic reaction to normal penetration")
        };

        static Color coulombColor = new Color(1, 0.8f, 0.8f);
        static Color contensouColor = new Color(0.8f, 1, 0.8f);
        static Color compliantColor = new Color(0.7f, 0.8f, 1);

        /// <summary>
        /// Picks a tint for a pair cell or radio button, with friction laws taking priority over
        /// the normal law. For example, Coulomb friction with a compliant normal law gives
        /// coulombColor, and no friction with a compliant law gives compliantColor. A null info or
        /// Signorini without friction keeps baseColor.
        /// </summary>
        public static Color GetLawColor(ContactInfo ci, Color baseColor)
        {
            Color color = baseColor;
            if (ci == null)
                return color;
            if (ci.frictionLaw == contact_friction_law.law_coulomb)
                color = coulombColor;
            else if (ci.frictionLaw == contact_friction_law.law_coulomb_contensou)
                color = contensouColor;
            else if (ci.normalLaw == contact_normal_law.law_compliant)
                color = compliantColor;
            return color;
        }

        public bool DrawContactLaw(XdeContactRule rule, int I, int J)
        {
            ContactInfo ci = rule.GetInfo(I, J);

            var mA = rule.materials[I];
            var mB = rule.materials[J];
            var changed = EditContactLaw(ref ci, mA, mB);
            if (changed)
            {
                rule.AddInfo(ci, I, J);
                serializedObject.Update();
                EditorUtility.SetDirty(rule);
            }
            return changed;
        }

        /// <summary>
        /// Popup labels matching rule.materials by index; null until the first inspector pass
        /// builds them.
        /// </summary>
        string[] matNames;
        bool valid;
        /// <summary>
        /// Indices of the pair being edited, shared by the matrix and pairs views.
        /// </summary>
        int selectedmaterial1 = 0;
        int selectedmaterial2 = 0;
        /// <summary>
        /// Last drawn rect of the create button, used to anchor the creation popup window.
        /// </summary>
        Rect createMatRect;
        bool ismaterialBeingCreated = false;
        string createdMaterialName = "";

        /// <summary>
        /// Row selected in the materials list, or -1 for none; it drives the rename controls.
        /// </summary>
        int selectedMaterialInArray = -1;
        bool isRenaming = false;
        string renamingName = "";

        /// <summary>
        /// Called by the removable list with the row to drop. It nulls the entry and lets CleanUp
        /// rebuild the list instead of removing it directly. It then shifts the stored selections
        /// down so they keep pointing at the same materials.
        /// </summary>
        private void RemoveMaterial(int i)
        {
            var rule = target as XdeContactRule;
            if (rule.materials.Count > i)
            {
                //NOTE: as the array contains AssetReference, we need to nullify before refreshing materials to avoid misalignment
                // we can't delete the asset yet as we don't know if it's also used by other assets
                rule.materials[i] = null;
                rule.CleanUp(true);
                serializedObject.Update();
            }
            if (selectedmaterial1 >= i)
            {
                // Clamped at 0, so removing row 0 while it is selected leaves the pair selection
                // on the new first material.
                selectedmaterial1 = Mathf.Max(0, selectedmaterial1 - 1);
            }
            if (selectedmaterial2 >= i)
            {
                selectedmaterial2 = Mathf.Max(0, selectedmaterial2 - 1);
            }
            if (selectedMaterialInArray >= i)
            {
                // Not clamped, so removing the selected row 0 gives -1 and hides the rename
                // controls.
                selectedMaterialInArray--;
            }
            UpdateMatNames(rule);
        }

        /// <summary>
        /// Duplicates the material at copyFrom into a new asset at path, or creates a blank one
        /// when copyFrom is negative or that slot is null. The rule is then rebuilt and the names
        /// refreshed.
        /// </summary>
        public void CreateNewMaterial(XdeContactRule rule, string path, int copyFrom)
        {
            if (copyFrom >= 0 && rule.materials[copyFrom] != null)
                XdeCollisionHelpers.DuplicateMaterial(rule, rule.materials[copyFrom], path, true);
            else
                XdeCollisionHelpers.CreateMaterial(rule, path, true);
            // CleanUp and serializedObject.Update must run before UpdateMatNames so the cached
            // names see the new list.
            rule.CleanUp(false);
            serializedObject.Update();
            UpdateMatNames(rule);
        }

        /// <summary>
        /// Adds a material that lives inside the rule rather than as a separate asset file.
        /// </summary>
        public void CreateNewLocalMaterial(XdeContactRule rule, string name)
        {
            XdeCollisionHelpers.CreateLocalMaterial(rule, name);
            rule.CleanUp(false);
            serializedObject.Update();
            UpdateMatNames(rule);
        }

        public override void OnInspectorGUI()
        {
            var rule = target as XdeContactRule;
            var isAdvanced = XsmEditorSettings.EditorSettings.useAdvancedCollisionMode;

            EditorGUI.BeginChangeCheck();
            // NormalDisplay is switched on only while the materials list is drawn and switched off
            // right after.
            XdeContactMaterialDrawer.NormalDisplay = true;

            ListRemovable.DrawRemovableObjectArray<XdeContactMaterial>(
                serializedObject.FindProperty("materials"),
                rule.materials, new GUIContent("materials"),
                RemoveMaterial, selectedMaterialInArray, OnSelectMaterial);

            XdeContactMaterialDrawer.NormalDisplay = false;

            serializedObject.ApplyModifiedProperties();

            bool changed = false;
            // A null matNames means this is the first pass since the inspector was created, so the
            // cache is built even without an edit.
            if (EditorGUI.EndChangeCheck() || matNames == null)
            {
                rule.CleanUp(false);
                serializedObject.Update();
                UpdateMatNames(rule);
                changed = true;
                // Any change to the material list resets the pair matrix.
                rule.ResetMatrix();
            }

            DisplayNewMaterial(rule, isAdvanced);
            DisplayRename(rule);



            var prev = GUI.color;

            EditorGUILayout.LabelField("", GUI.skin.horizontalSlider);
            // Without the advanced collision mode the toolbar is hidden and the matrix view is
            // forced.
            if (isAdvanced)
                toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);
            else
                toolbarIndex = 0;

            if (toolbarIndex == 1)
            {
                if (!valid)
                {
                    EditorGUILayout.LabelField("some materials are null or duplicated", Styles.InfoLabelStyle);
                }
                else
                {
                    //one by one
                    EditorGUILayout.Separator();
                    EditorGUILayout.LabelField("Material A", Styles.InfoLabelStyle);
                    selectedmaterial1 = EditorGUILayout.Popup(selectedmaterial1, matNames);
                    EditorGUILayout.Space();

                    GUILayout.Label(" Material B", Styles.InfoLabelStyle);
                    EditorGUILayout.Space();
                    int n = rule.materials.Count;
                    for (int j = 0; j < n; j++)
                    {
                        // Each radio button is tinted by the law between material A and that
                        // candidate B, and the previous GUI color is restored after each one.
                        GUI.color = GetLawColor(rule.GetInfo(selectedmaterial1, j), prev);
                        bool v = (j == selectedmaterial2);
                        v = EditorGUILayout.Toggle(new GUIContent(rule.materials[j].name), v, EditorStyles.radioButton);
                        if (v)
                            selectedmaterial2 = j;
                        GUI.color = prev;
                    }
                    EditorGUILayout.Separator();

                    changed |= DrawContactLaw(rule, selectedmaterial1, selectedmaterial2);
                }
            }
            else if (toolbarIndex == 0)
            {
                if (!valid)
                {
                    EditorGUILayout.LabelField("some materials are null or duplicated", Styles.InfoLabelStyle);
                    // Returning here skips the scene-dirty step at the end of the method for this
                    // pass.
                    return;
                }
                int count = rule.materials.Count;
                //matrix
                EditorGUILayout.LabelField("Interaction matrix", Styles.InfoLabelStyle);
                EditorGUILayout.Space();
                Rect xR = GUILayoutUtility.GetLastRect();
                // The longest name sizes both the rotated column headers and the row label column,
                // so every label fits.
                string longestName = "";
                for (int k = 0; k < count; k++)
                {
                    var name = rule.materials[k].name;
                    //label height fix
                    if (name.Length > longestName.Length)
                        longestName = name;
                }

                var infoLabelStyle = new GUIStyle(Styles.InfoLabelStyle);
                var margin = infoLabelStyle.margin;
                margin.top += 5; margin.bottom -= 5;
                infoLabelStyle.margin = margin;

                // The label height is doubled to make room for the rotated text. For example, a
                // size of (80, 16) gives a height of 32, a row label width space = 100, a column
                // step gap = 37 and buttons 24 high. The header area starts 112 below the last
                // rect.
                var sizeV = infoLabelStyle.CalcSize(new GUIContent(longestName));
                sizeV.y = 2 * sizeV.y;
                xR.yMin += sizeV.x + sizeV.y;
                xR.height = sizeV.y;
                xR.width = sizeV.x;
                Rect hR = new Rect(xR);
                float space = sizeV.x + 20;
                float w = sizeV.y;
                float gap = (sizeV.y + 5);
                var matrixButtonStyle = new GUIStyle(CollisionStyles.MatrixButtonStyle);
                matrixButtonStyle.fixedHeight = sizeV.y * .75f;
                var matrixSelectedButtonStyle = new GUIStyle(CollisionStyles.MatrixSelectedButtonStyle);
                matrixSelectedButtonStyle.fixedHeight = sizeV.y * .75f;
                for (int i = 0; i < count; i++)
                {
                    // Column i starts space + i * gap to the right, so with the numbers above
                    // column 2 sits 174 past the left edge.
                    hR.xMin = xR.xMin + space + i * gap;
                    hR.width = sizeV.x;
                    GUI.BeginGroup(hR);
                    // therer's no resizing if word wrap is active -_-
                    GUIUtility.RotateAroundPivot(-60, new Vector2(0, 0));
                    GUI.Label(new UnityEngine.Rect(0, 0, hR.width, hR.height), rule.materials[i].name, infoLabelStyle);
                    GUIUtility.RotateAroundPivot(60, new Vector2(0, 0));

                    GUI.EndGroup();
                }
                // Reserves the layout height taken by the rotated headers, which are placed by
                // hand outside the layout.
                GUILayout.Space(sizeV.x + sizeV.y + 20);
                float topY = 0;
                float bottomY = 0;
                for (int i = 0; i < count; i++)
                {
                    GUILayout.Label(rule.materials[i].name, infoLabelStyle, GUILayout.Width(space));
                    Rect eR = GUILayoutUtility.GetLastRect();

                    // topY and bottomY record the vertical extent of the rows, which sets the
                    // length of the border lines.
                    if (i == 0)
                        topY = eR.yMin;
                    if (i == count - 1)
                        bottomY = eR.yMin + eR.height;

                    eR.xMin += eR.width;
                    eR.width = w;
                    // Only cells with j <= i are drawn, which gives the lower triangle including
                    // the diagonal; clicking a cell selects that pair for editing below.
                    for (int j = 0; j <= i; j++)
                    {
                        var style = matrixButtonStyle;
                        if (i == selectedmaterial1 && j == selectedmaterial2)
                            style = matrixSelectedButtonStyle;
                        GUI.color = GetLawColor(rule.GetInfo(i, j), prev);
                        EditorGUI.BeginChangeCheck();
                        if (GUI.Button(eR, "", style))
                        {
                            selectedmaterial1 = i;
                            selectedmaterial2 = j;
                        }
                        eR.position += new Vector2(gap, 0);
                        GUI.color = prev;
                    }
                    if (changed)
                    {
                        serializedObject.Update();
                        rule.ResetMatrix();
                    }
                }

                var borderLineColor = new Color(0.4f, 0.4f, 0.4f);
                Vector2 borderlinePos = new Vector2(space + 15, xR.yMax - 6);
                Vector2 borderLineSize = new Vector2(1, bottomY - topY + 20);
                // Draws count + 1 vertical lines one gap apart, so each column gets a line on both
                // sides.
                for (int i = 0; i <= count; ++i)
                {
                    EditorGUI.DrawRect(new Rect(borderlinePos, borderLineSize), borderLineColor);
                    borderlinePos.x += gap;
                }

                EditorGUILayout.Separator();

                changed |= DrawContactLaw(rule, selectedmaterial1, selectedmaterial2);

            }
            else
            {
                EditorGUI.BeginChangeCheck();
                // Raw view of the stored infos; any edit here invalidates the matrix.
                EditorGUILayout.PropertyField(serializedObject.FindProperty("infos"), new GUIContent("Collisions infos"), true);
                if (EditorGUI.EndChangeCheck())
                {
                    rule.ResetMatrix();
                }
                serializedObject.ApplyModifiedProperties();
            }

            // A rule with no asset path is stored in the scene, so only the scene needs marking
            // dirty. This is skipped in play mode.
            if (!Application.isPlaying && changed)
            {
                if (isLocal(rule))
                    EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
            }
        }

        /// <summary>
        /// AssetDatabase.GetAssetPath returns an empty string for an object that is not an asset,
        /// so local means the rule is saved with the scene.
        /// </summary>
        private static bool isLocal(XdeContactRule rule)
        {
            var path = AssetDatabase.GetAssetPath(rule);
            return path.Length == 0;
        }

        /// <summary>
        /// Offers three ways to add a material. Advanced mode opens a popup window. A local rule
        /// gets an inline name field. An asset rule gets a save dialog that starts in the rule's
        /// folder.
        /// </summary>
        private void DisplayNewMaterial(XdeContactRule rule, bool advanced)
        {
            if (ismaterialBeingCreated)
            {
                createdMaterialName = EditorGUILayout.TextField(new GUIContent("New Material Name"), createdMaterialName);
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Create material"))
                {
                    // An empty name is ignored, so the field stays open until a name is typed or
                    // the action is cancelled.
                    if (createdMaterialName.Length > 0)
                    {
                        CreateNewLocalMaterial(rule, createdMaterialName);
                        ismaterialBeingCreated = false;
                    }
                }
                if (GUILayout.Button("Cancel"))
                {
                    ismaterialBeingCreated = false;
                }
                GUILayout.EndHorizontal();
            }
            else if (GUILayout.Button("Create new material"))
            {
                if (advanced)
                {
                    var content = new MaterialCreationContent();
                    content.Init(this, matNames);
                    PopupWindow.Show(createMatRect, content);
                }
                else if (isLocal(rule))
                {
                    ismaterialBeingCreated = true;
                    // The default name counts from the current list, so three materials suggest
                    // Material_4.
                    createdMaterialName = "Material_" + (matNames.Length + 1);
                }
                else
                {
                    var file = AssetDatabase.GetAssetPath(rule);
                    string path = "";
                    if (file.Length > 0)
                        path = Path.GetDirectoryName(file);
                    var result = EditorUtility.SaveFilePanelInProject("Save material as", "New Contact Material", "asset", "", path);
                    if (result.Length > 0)
                    {
                        CreateNewMaterial(rule, result, -1);
                    }
                }
            }
            // GetLastRect is read only during Repaint, since layout rects are placeholders in
            // other events. The stored rect is widened to 400 to size the popup.
            if (Event.current.type == EventType.Repaint)
            {
                createMatRect = GUILayoutUtility.GetLastRect();
                createMatRect.width = 400;
            }
        }

        void OnSelectMaterial(int index)
        {
            selectedMaterialInArray = index;
        }

        private void DisplayRename(XdeContactRule rule)
        {
            if (selectedMaterialInArray >= 0)
            {
                // The name comes from the cached labels, so it depends on matNames matching the
                // list index for index.
                string name = matNames[selectedMaterialInArray];
                if (!isRenaming)
                {
                    if (GUILayout.Button("Rename " + name, GUILayout.MaxWidth(30000) ))
                    {
                        isRenaming = true;
                        renamingName = name;
                    }
                }
                else
                {
                    GUILayout.BeginHorizontal();
                    renamingName = EditorGUILayout.TextField(renamingName);
                    if (GUILayout.Button("Rename"))
                    {                        
                        rule.materials[selectedMaterialInArray].name = renamingName;
                        EditorUtility.SetDirty(rule.materials[selectedMaterialInArray]);
                        // The material object is marked dirty, and a local rule also marks the
                        // scene dirty, since the material then lives in the scene.
                        if (!Application.isPlaying && isLocal(rule))
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                        isRenaming = false;
                        UpdateMatNames(rule);
                    }
                    if (GUILayout.Button("Cancel"))
                    {
                        isRenaming = false;
                    }                    
                    GUILayout.EndHorizontal();
                }
            }
        }
    }
}
