/*
 * Popup content that lets the user create a new contact material for the rule edited by an
 * XdeContactRuleEditor, optionally copying an existing material. Init must run before drawing: it
 * stores the editor, the rule and the material names, and derives a default save folder. OnGUI
 * asks for a save path and passes it to the editor's CreateNewMaterial.
 */
using System.IO;
using UnityEditor;
using UnityEditor.VersionControl;
using UnityEngine;

using RalmeTor.Core.Collision;
using RalmeTor.Core;

namespace XdeEditor.Core.Collision
{
    public class MaterialCreationContent : PopupWindowContent
    {
        XdeContactRuleEditor ruleEditor;
        XdeContactRule rule;

        bool copyMaterial = false;
        /// <summary>
        /// Index into matNames; it is sent as the template only when copyMaterial is on, otherwise
        /// -1 is sent.
        /// </summary>
        int selectedTemplate = 0;

        string[] matNames;

        /// <summary>
        /// Stays empty when the rule has no asset path, for example a rule that is not saved in the
        /// project.
        /// </summary>
        string suggestedFolder = "";
        public void Init(XdeContactRuleEditor re, string[] maNames)
        {

            ruleEditor = re;
            matNames = maNames;
            rule = re.target as XdeContactRule;

            string path = AssetDatabase.GetAssetPath(rule);
            if(path.Length > 0)
            {
                // suggest the same folder for the new material as the rule folder
                suggestedFolder = Path.GetDirectoryName(path);
            }
            
        }

        public override void OnGUI(Rect rect)
        {
            if (ruleEditor == null) return;

            EditorGUILayout.LabelField("creating material", EditorStyles.boldLabel);

            if (matNames.Length > 0 && rule.materials.Count > 0)
            {
                copyMaterial = EditorGUILayout.Toggle(new GUIContent("copy from"), copyMaterial);
                selectedTemplate = EditorGUILayout.Popup(selectedTemplate, matNames);
            }

            if (GUILayout.Button("Create new material"))
            {
                string path = EditorUtility.SaveFilePanelInProject("Save material as", "NewMaterial", "asset", "", suggestedFolder);
                // An empty path means the save dialog was cancelled, so nothing is created.
                if (path.Length > 0)
                {
                    ruleEditor.CreateNewMaterial(rule, path, copyMaterial ? selectedTemplate : -1);
                    // Clearing the editor makes later OnGUI calls return at once, so one popup
                    // creates at most one material.
                    ruleEditor = null;

                }
            }
        }
    }
}
