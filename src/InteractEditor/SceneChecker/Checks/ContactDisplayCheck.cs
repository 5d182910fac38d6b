/*
 * Finds contact displays missing any of their three materials: active, inactive and violated. In a
 * dry run each such display yields a warning whose proposed solution is to restore the default
 * materials. Otherwise no issue is reported, and the display is reset and recorded as modified
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;

namespace InteractEditor.SceneChecker.Checks
{
    public class ContactDisplayCheck : ISceneCheck
    {
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckContactDisplay(context.ContactDisplays, dryrun, issues, modifiedComponents);
        }

        private static void CheckContactDisplay(XdeContactsDisplay[] displays, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            for(int i = 0; i < displays.Length; i ++)
            {
                XdeContactsDisplay display = displays[i];
                // A single null among the three materials is enough to flag the display.
                if (display.materialActive == null || display.materialInactive == null || display.materialViolated == null)
                {
                    if (dryrun)
                    {
                        issues.Add(new SceneIssue(
                                "'" + display.gameObject.name + "' XdeContactsDisplay has null material(s). " +
                                "This may prevent contact display in built executables.\n" +
                                "Fill those materials or set the value of 'Instancing Variants' in Project Settings > Graphics to 'Keep all'.",
                                display.gameObject, SceneIssueLevel.Warning, "Set the default materials to the XdeContactsDisplay"
                        ));
                    }
                    else
                    {
                        // ResetMaterial applies the proposed solution, and the display is recorded
                        // so the caller can see what the run changed.
                        display.ResetMaterial();
                        modifiedComponents.Add(display);
                    }
                }
            }
        }
    }
}
