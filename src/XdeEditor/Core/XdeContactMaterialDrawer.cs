/*
 * Draws a reference to an XdeContactMaterial in one of three ways. With the static NormalDisplay
 * switch it is a plain object field; with the editor's useCollisionDropDown setting it is a popup
 * of known materials; otherwise it is an object field with a button that opens a popup plus "use"
 * and "cancel" buttons. The known materials come from ComputeMaterialSuggestion, which collects
 * them from the contact rule set. The popup index is kept in suggestionM, where 0 means "None" and
 * index i means suggestMaterials[i - 1].
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Collision;
using XdeEditor.Core.Collision;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(XdeContactMaterial))]
    public class XdeContactMaterialDrawer : PropertyDrawer
    {
        /// <summary>
        /// Popup entries: "None" followed by the name of each entry in suggestMaterials, so this
        /// array is always one longer than that one.
        /// </summary>
        string[] suggestedMaterialNames;
        XdeContactMaterial[] suggestMaterials;
        int suggestionM = 0;

        public static bool NormalDisplay { get; set; }

        public override void OnGUI(Rect position, SerializedProperty prop, GUIContent label)
        {
            // Array elements get labels like "Element 0", which are replaced by "Material" here.
            GUIContent newLabel = label.text.StartsWith("Element") ? new GUIContent("Material") : label;
            if (NormalDisplay)
            {
                EditorGUI.PropertyField(position, prop, newLabel);
                return;
            }

            if (XsmEditorSettings.EditorSettings.useCollisionDropDown)
            {
                DisplayMaterialChoice(position, prop, newLabel);
            }
            else
            {
                DisplayMaterialSuggestion(position, prop, newLabel);
            }
        }

        /// <summary>
        /// Sets the popup index to match the field's current reference. For example, with materials
        /// [A, B] and the field holding B, the index is 2. A reference that is not in the list, or
        /// null, gives 0, which is "None".
        /// </summary>
        void UpdateIndex(SerializedProperty groupField)
        {
            this.suggestionM = 0;
            for (int i = 0; i < this.suggestMaterials.Length; ++i)
            {
                if (this.suggestMaterials[i] == groupField.objectReferenceValue)
                {
                    this.suggestionM = i + 1;
                    break;
                }
            }
        }

        public void DisplayMaterialChoice(Rect position, SerializedProperty matField, GUIContent label)
        {
            if (this.suggestMaterials == null)
            {
                // In drop-down mode the list is built once per drawer and kept. The index is
                // rebuilt on every draw, so the popup follows changes made elsewhere.
                ComputeMaterialSuggestion();
            }
            UpdateIndex(matField);
            // Display picker
            EditorGUI.BeginChangeCheck();
            this.suggestionM = EditorGUI.Popup(position, label.text, suggestionM, suggestedMaterialNames);
            if (EditorGUI.EndChangeCheck())
            {
                // Picking "None" clears the reference, and any other entry maps back through the
                // one-slot offset.
                if (this.suggestionM == 0)
                {
                    matField.objectReferenceValue = null;
                }
                else
                {
                    matField.objectReferenceValue = this.suggestMaterials[this.suggestionM - 1];
                }
            }
        }


        public void DisplayMaterialSuggestion(Rect position, SerializedProperty matField, GUIContent label)
        {
            // isExpanded on the property stores whether the suggestion row is open, so the state
            // lasts between repaints.
            if (!matField.isExpanded)
            {
                Rect labelPart = position;
                Rect suggestionPart = position;
                // The last 20 pixels are kept back: an 18-pixel suggest button sits there, and the
                // object field stops before it.
                suggestionPart.x += labelPart.width - 20;
                suggestionPart.width = 18;
                labelPart.xMax -= 20;

                EditorGUI.ObjectField(labelPart, matField, label);
                if (GUI.Button(suggestionPart, new GUIContent(" ", "Suggest materials"), CollisionStyles.MaterialButtonStyle))
                {
                    matField.isExpanded = true;
                }
            }
            else
            {
                // The list and index are built only when the row opens after being closed, so the
                // popup choice made here holds until "use" or "cancel" is pressed.
                if (this.suggestedMaterialNames == null)
                {
                    ComputeMaterialSuggestion();
                    this.UpdateIndex(matField);
                }

                Rect displayPosition = position;

                // 140 pixels are kept for the buttons: a 10-pixel gap and "use" (60), then another
                // 10 and "cancel" (60), hence the step of 70 below.
                displayPosition.width -= 140;



                // In this mode the popup only changes suggestionM; the field itself changes only
                // when "use" is pressed.
                this.suggestionM = EditorGUI.Popup(displayPosition, label.text, suggestionM, this.suggestedMaterialNames);
                displayPosition.x += displayPosition.width + 10;
                displayPosition.width = 60;
                if (GUI.Button(displayPosition, "use"))
                {
                    if (this.suggestionM == 0)
                    {
                        matField.objectReferenceValue = null;
                    }
                    else
                    {
                        matField.objectReferenceValue = this.suggestMaterials[this.suggestionM - 1];
                    }

                    // Clearing both lists makes the next opening rebuild them from the current
                    // rule set.
                    suggestMaterials = null;
                    suggestedMaterialNames = null;
                    matField.isExpanded = false;
                }
                displayPosition.x += 70;
                if (GUI.Button(displayPosition, "cancel"))
                {
                    suggestMaterials = null;
                    suggestedMaterialNames = null;
                    matField.isExpanded = false;
                }
            }
        }
        /// <summary>
        /// Gathers every distinct non-null material from every non-null rule, in the order first
        /// seen. Without a rule set it leaves an empty list with only "None".
        /// </summary>
        public void ComputeMaterialSuggestion()
        {
            XdeContactRuleSet ruleSet = XdeContactRuleSet.Instance;
            if (ruleSet != null)
            {
                List<XdeContactMaterial> contactMaterials = new List<XdeContactMaterial>();
                foreach (XdeContactRule rule in ruleSet.rules)
                {
                    if (rule != null)
                    {
                        foreach (XdeContactMaterial cmat in rule.materials)
                        {
                            if (cmat != null && !contactMaterials.Contains(cmat))
                            {
                                contactMaterials.Add(cmat);
                            }
                        }
                    }
                }

                this.suggestMaterials = contactMaterials.ToArray();
                this.suggestedMaterialNames = new string[contactMaterials.Count + 1];
                this.suggestedMaterialNames[0] = "None";
                for (int i = 0; i < this.suggestMaterials.Length; ++i)
                {
                    this.suggestedMaterialNames[i + 1] = this.suggestMaterials[i].name;
                }
            }
            else
            {
                this.suggestMaterials = new XdeContactMaterial[0];
                this.suggestedMaterialNames = new string[1] { "None" };
                suggestionM = 0;
            }
        }
    }
}
