/*
 * Inspects an additional-rules asset by drawing its rule list through a highlighter. When an entry
 * is selected, the selected collision rule's own inspector is embedded below the list.
 */
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core {
	[CustomEditor(typeof(XdeAdditionalRules))]
	public class XdeAdditionalRulesEditor : Editor {
		static GUIStyle AsLabelStyle {
			get {
				return new GUIStyle() {
					margin = { top = 2 },
					normal = { textColor = new Color(0.7f, 0.7f, 1) },
					hover = { textColor = Color.white }
				};
			}
		}

		class RuleEdition {
			public Editor editor;
			public XdeCollisionRule rule;
			public ListHighlighter<XdeCollisionRule> highlighter;
		}

		RuleEdition ruleEdition = new RuleEdition();

		public override void OnInspectorGUI () {
			if (ruleEdition.highlighter == null) {
				// Built on the first draw and kept in this editor, so the selection survives
				// repaints.
				ruleEdition.highlighter = new ListHighlighter<XdeCollisionRule>(serializedObject, (this.target as XdeAdditionalRules).rules, "rules");
			}
			var target = this.target as XdeCollisionRuleSet;
			ruleEdition.highlighter.DrawArray(new GUIContent("Collision Rules"), "colRules");
			var p = ruleEdition.highlighter.Selected;
			if (p != null) {
				var r = p.objectReferenceValue as XdeCollisionRule;
				// A nested editor is created only when the selection moves to a different rule. An
				// empty slot clears both the rule and its editor.
				if (r != null && r != ruleEdition.rule) {
					ruleEdition.rule = r;
					ruleEdition.editor = CreateEditor(r);
				} else if (r == null) {
					ruleEdition.rule = null;
					ruleEdition.editor = null;
				}
			}
			serializedObject.ApplyModifiedProperties();
			DisplayEditors(target);
		}

		private void DisplayEditors (XdeCollisionRuleSet ruleSet) {
			if (ruleEdition.editor != null && ruleEdition.rule != null) {
				ruleEdition.editor.DrawHeader();
				ruleEdition.editor.OnInspectorGUI();
			}
		}
	}
}
