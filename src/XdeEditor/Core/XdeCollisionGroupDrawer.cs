/*
 * Draws an inspector field for a collision group reference in one of three ways, chosen on every
 * OnGUI call. When NormalDisplay is set it shows the default property field. When the editor's
 * collision drop-down setting is on it shows a dropdown of known groups. Otherwise it shows an
 * object field with a small button that opens a suggestion popup. Both list modes share a cached
 * group array and a parallel name array built by ComputeGroupSuggestion, where index 0 is "None"
 * and index i+1 names group i.
 */
using UnityEngine;
using UnityEditor;

using System;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(RalmeTor.Core.Collision.XdeCollisionGroup))]    
    public class XdeCollisionGroupDrawer : PropertyDrawer
    {
        /// <summary>
        /// Static, so it switches every field drawn by this drawer type at once, not one field at a
        /// time.
        /// </summary>
        public static bool NormalDisplay { get; set; }


        /// <summary>
        /// A fixed single-line height that fits the one-row layouts drawn in OnGUI, including the
        /// expanded suggestion row.
        /// </summary>
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return 18;
        }

        /// <summary>
        /// Popup entries: entry 0 is "None" and entry i+1 is the name of suggestGroups[i].
        /// </summary>
        string[] suggestedGroupsNames = null;
        RalmeTor.Core.Collision.XdeCollisionGroup[] suggestGroups = null;
        /// <summary>
        /// Popup index in the shifted scheme of suggestedGroupsNames: 0 means no group, and k means
        /// suggestGroups[k-1].
        /// </summary>
        int suggestionG = 0;

        public override void OnGUI(Rect position, SerializedProperty prop, GUIContent label)
        {
            GUIContent l;
            // Array elements get labels such as "Element 0"; those are replaced by a fixed
            // caption, while other labels pass through unchanged.
            if (label.text.StartsWith("Element"))
                l = new GUIContent("Collision Group");
            else
                l = label;

            if (NormalDisplay)
            {
                EditorGUI.PropertyField(position, prop, l);
            }
            else
            {
                if(XsmEditorSettings.EditorSettings.useCollisionDropDown)
                {
                    DisplayGroupChoice(position, prop, l);
                }
                else
                {
                    DisplayGroupSuggestion(position, prop, l);
                }
                
            }
        }

        /// <summary>
        /// Maps the field's current reference to a popup index by linear search. A null or unlisted
        /// reference leaves the index at 0, so it shows as "None". Example: a field holding
        /// suggestGroups[2] gives suggestionG = 3.
        /// </summary>
        private void UpdateIndex(SerializedProperty groupField)
        {
            suggestionG = 0;
            for (int i = 0; i < suggestGroups.Length; i++)
            {
                if (suggestGroups[i] == groupField.objectReferenceValue)
                {
                    suggestionG = i + 1;
                    break;
                }
            }
        }

        public void DisplayGroupChoice(Rect position, SerializedProperty groupField, GUIContent label)
        {
            // In this mode the list is built once and never cleared here, so later changes to the
            // rule set are not picked up by this drawer.
            if (suggestGroups == null)
            {
                ComputeGroupSuggestion();
               
            }

            // Re-synced before every draw, so the popup shows the stored reference rather than an
            // earlier selection.
            UpdateIndex(groupField);
            EditorGUI.BeginChangeCheck();
            suggestionG = EditorGUI.Popup(position, label.text, suggestionG, suggestedGroupsNames);
            // The reference is written only when the user changes the popup, so drawing alone does
            // not modify the property.
            if (EditorGUI.EndChangeCheck())
            {
                if (suggestionG == 0)
                {
                    groupField.objectReferenceValue = null;
                }
                else
                {
                    groupField.objectReferenceValue = suggestGroups[suggestionG - 1];
                }
            }
        }

        public void DisplayGroupSuggestion(Rect position, SerializedProperty groupField, GUIContent label)
        {
            // isExpanded serves as the open/closed flag of the suggestion row. It is stored on the
            // property, so each field keeps its own state.
            if (!groupField.isExpanded)
            {
                Rect orig = position;

                Rect next = position;
                // Takes an 18-pixel button slot from the right end of the row and shrinks the
                // object field by 20 pixels, leaving a 2-pixel gap.
                next.x = next.x + orig.width - 20;
                next.width = 18;

                orig.xMax -= 20;

                EditorGUI.ObjectField(orig, groupField, label);

                if (GUI.Button(next, new GUIContent(" ", "Suggest groups"), Collision.CollisionStyles.GroupButtonStyle))
                {
                    groupField.isExpanded = true;
                }
            }
            else
            {


                // The list and index are rebuilt only on the first draw after the caches were
                // cleared, so the user's popup choice survives repaints until it is confirmed.
                if (suggestedGroupsNames == null)
                {
                    ComputeGroupSuggestion();
                    UpdateIndex(groupField);
                }

                Rect orig = position;

                // The row is split so the popup takes all but 140 pixels, followed by a 10-pixel
                // gap, the 60-pixel "use" button, another 10-pixel gap and the 60-pixel "cancel"
                // button.
                orig.width -= 140;

                suggestionG = EditorGUI.Popup(orig, label.text, suggestionG, suggestedGroupsNames);

                orig.x += orig.width + 10;
                orig.width = 60;

                // Unlike the dropdown mode, the selection is committed only when "use" is pressed.
                if (GUI.Button(orig, "use"))
                {
                    if (suggestionG == 0)
                    {
                        groupField.objectReferenceValue = null;
                    }
                    else
                    {
                        groupField.objectReferenceValue = suggestGroups[suggestionG - 1];
                    }
                    // Clearing both caches forces ComputeGroupSuggestion on the next expansion, so
                    // the list reflects the current rule set.
                    suggestGroups = null;
                    suggestedGroupsNames = null;
                    groupField.isExpanded = false;
                }

                orig.x = orig.x + 70;
                if (GUI.Button(orig, "cancel"))
                {
                    suggestGroups = null;
                    suggestedGroupsNames = null;
                    groupField.isExpanded = false;
                }
            }
        }

        /// <summary>
        /// Reads groups from XdeCollisionRuleSet.Instance, reloading its configuration first
        /// outside play mode. Without an instance it falls back to an empty group array with only
        /// "None", which keeps the shifted indexing valid.
        /// </summary>
        public void ComputeGroupSuggestion()
        {
            
            var rulest = RalmeTor.Core.Collision.XdeCollisionRuleSet.Instance;
            if (rulest != null)
            {
                if (!Application.isPlaying)
                {
                    rulest.LoadConfiguration();
                }

                var uniq = rulest.UniqueGroups;
                suggestGroups = uniq.ToArray();
                // There is one extra slot for the leading "None"; for example, three unique groups
                // give four names.
                suggestedGroupsNames = new string[uniq.Count + 1];
                suggestedGroupsNames[0] = "None";

                for (int i = 0; i < suggestGroups.Length; i++)
                {
                    suggestedGroupsNames[i + 1] = suggestGroups[i].name;
                }
            }
            else
            {
                suggestGroups = new RalmeTor.Core.Collision.XdeCollisionGroup[0];
                suggestedGroupsNames = new string[] { "None" };
                suggestionG = 0;

            }
            
        }
    }
}
