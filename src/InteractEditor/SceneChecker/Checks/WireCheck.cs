/*
 * Turns the validity messages each wire interaction reports about itself into Error-level scene
 * issues, one per message, attached to that wire's GameObject. Nothing in the scene is changed.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.SceneChecker.Checks
{
    public class WireCheck : ISceneCheck
    {
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            // CheckValidity must set errorMessages, because the foreach would throw if the list
            // were still null.
            List<string> errorMessages = null;
            for (int i = 0; i < context.WireInteractions.Length; ++i)
            {
                // The out parameter is reassigned on every call, so messages from one wire never
                // carry over to the next.
                context.WireInteractions[i].CheckValidity(out errorMessages);
                foreach (string m in errorMessages)
                {
                    issues.Add(new SceneIssue(m, context.WireInteractions[i].gameObject, SceneIssueLevel.Error));
                }
            }
        }
    }
}
