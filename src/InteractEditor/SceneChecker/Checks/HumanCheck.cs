/*
 * Reports, and outside a dry run fixes, two human-manager requirements. Each manager needs an
 * XdeRPCApi on its own GameObject, and the scene's replicaAutoStart must be off whenever any
 * manager exists. Both issues are added in either mode, and in a real run the fixes are applied on
 * top. Each fixed component is appended to modifiedComponents before it is changed.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils.Extensions;
using RalmeTor.Human;
using XdeNetwork;

namespace InteractEditor.SceneChecker.Checks
{
    public class HumanCheck : ISceneCheck
    {
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckHumanManager(context.HumanManagers, dryrun, issues, modifiedComponents);
            CheckReplicaAutoStart(context.Scenes, context.HumanManagers, dryrun, issues, modifiedComponents);
        }

        private static void CheckHumanManager(XdeHumanManager[] managers, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            for (int i = 0; i < managers.Length; i ++)
            {
                // GetComponent looks only at the manager's own GameObject, so an XdeRPCApi on a
                // parent or child does not count.
                if (managers[i].GetComponent<XdeRPCApi>() == null)
                {
                    issues.Add(new SceneIssue(
                            "'" + managers[i].name + "' XdeHumanManager now requires a XdeRPCApi",
                            managers[i].gameObject, SceneIssueLevel.Error, "Add a XdeRPCApi component"
                    ));
                    
                    if (!dryrun)
                    {
                        // The manager, not the new XdeRPCApi, is what gets recorded as modified.
                        modifiedComponents.Add(managers[i]);
                        managers[i].gameObject.AddComponent<XdeRPCApi>();
                    }
                }
            }
        }

        private static void CheckReplicaAutoStart(
                XdeScene[] scenes, XdeHumanManager[] managers,
                bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents
        )
        {
            if (managers == null || managers.Length == 0) 
                return;
            
            // Prefers the singleton instance and falls back to the first scene in the
            // InstanceID-sorted array.
            XdeScene sceneInstance = XdeScene.Instance;
            if (sceneInstance == null && scenes.Length != 0) 
                sceneInstance = scenes[0];
            
            // No scene, a scene disabled in the hierarchy, or autostart already off each end the
            // check without an issue.
            if (sceneInstance == null || !sceneInstance.EnabledInHierarchy() || !sceneInstance.replicaAutoStart) 
                return;
            
            issues.Add(new SceneIssue(
                    "'" + sceneInstance.name + "' replicaAutoStart shall be disabled for XdeHumanManager to create all the users",
                    sceneInstance.gameObject, SceneIssueLevel.Warning, "Disable replicaAutoStart"
            ));
            if (!dryrun)
            {
                modifiedComponents.Add(sceneInstance);
                sceneInstance.replicaAutoStart = false;
            }
        }
    }
}
