/*
 * Adds the rules listed on this component to the shared XdeCollisionRuleSet singleton, or removes
 * them again. Each call does nothing when no rule set instance exists, and null list entries are
 * skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using xde_types.core;

namespace RalmeTor.Core.Collision {
    [AddComponentMenu("XDE/Collision/Xde Additional Rules")]
    public class XdeAdditionalRules : MonoBehaviour {
        public List<XdeCollisionRule> rules = new List<XdeCollisionRule>();

        public void IntegrateToRuleSet() {
            // The local name hides the field, so inside the loop this.rules is the component's
            // list and rules is the singleton set.
            XdeCollisionRuleSet rules = XdeCollisionRuleSet.Instance;
            if (rules != null) {
                foreach (var rule in this.rules) {
                    if (rule != null) {
                        rules.IntegrateRule(rule);
                    }
                }
            }
        }

        public void RemoveFromRuleSet() {
            XdeCollisionRuleSet rules = XdeCollisionRuleSet.Instance;
            if (rules != null) {
                foreach (var rule in this.rules) {
                    if (rule != null) {
                        rules.RemoveRule(rule);
                    }
                }
            }
        }
    }
}
