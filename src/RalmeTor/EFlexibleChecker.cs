/*
 * Scene checker for the eflexible module. It exposes one boolean option, wire checking, through
 * integer indices. When asked to check a scene, it turns each validity error reported by every
 * XdeWireInteraction that FindObjectsByType returns into an error-level issue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor
{
    namespace EFlexible
    {
        public class EFlexibleChecker : RalmeTor.Core.ISceneChecker
        {
            private enum Options
            {
                CHECK_WIRES
            }
            [SerializeField] 
            public bool checkWires = true;

            #region ISceneChecker interface
            List<RalmeTor.Core.Issue> issues = new List<RalmeTor.Core.Issue>();

            /// <summary>
            /// Maps each Options value to its name, so the result is currently {0: "CHECK_WIRES"}.
            /// Adding an enum member adds an entry.
            /// </summary>
            public Dictionary<int, string> GetOptions()
            {
                Dictionary<int, string> dict = new Dictionary<int, string>();
                foreach (var option in System.Enum.GetValues(typeof(Options)))
                {
                    dict.Add((int)option, option.ToString());
                }
                return dict;
            }
            /// <summary>
            /// Any other index reads as false.
            /// </summary>
            public bool GetOption(int index)
            {
                if (index == (int)Options.CHECK_WIRES)
                    return checkWires;
                return false;
            }
            /// <summary>
            /// Any other index is ignored.
            /// </summary>
            public void SetOption(int index, bool value)
            {
                switch (index)
                {
                    case (int)Options.CHECK_WIRES:
                        checkWires = value;
                        break;
                    default:
                        break;
                }
            }

            public void CheckScene(bool dryrun)
            {
                CheckWires(dryrun);
            }
            public void CheckScene(bool dryrun, 
                List<RalmeTor.Core.Issue> issues,
                List<UnityEngine.Component> modifiedComponents)
            {
                // Stores the caller's list so CheckWires appends issues straight into it. The list
                // stays in use for later calls of the one-argument CheckScene.
                this.issues = issues;
                CheckScene(dryrun);
            }

            public string ModuleName
            {
                get
                {
                    return "eflexible";
                }
            }
            #endregion

            /// <summary>
            /// Returns at once when the option is off. Wires are visited in instance ID order, and
            /// each string that CheckValidity puts in errors becomes one issue tied to that wire's
            /// game object.
            /// </summary>
            void CheckWires(bool dryrun = true)
            {
                if (!checkWires)
                    return;
                var wires = GameObject.FindObjectsByType<XdeWireInteraction>(FindObjectsSortMode.InstanceID);
                foreach (var wire in wires)
                {
                    List<string> errors;
                    wire.CheckValidity(out errors);
                    foreach(var error in errors)
                    {
                        issues.Add(new RalmeTor.Core.Issue(error, wire.gameObject, 
                            RalmeTor.Core.Issue.LEVEL.ERROR));
                    }
                }
            }
        }
    }
}
