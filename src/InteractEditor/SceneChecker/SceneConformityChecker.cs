/*
 * Runs the fixed list of scene checks in array order against one shared context. Their issues and
 * the components they change are collected into two fresh lists on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using InteractEditor.SceneChecker.Checks;

namespace InteractEditor.SceneChecker
{
    public static class SceneConformityChecker
    {
        private static readonly ISceneCheck[] s_checks = new ISceneCheck[]
        {
            new SceneGlobalsCheck(),
            new RigidBodyCheck(),
            new JointCheck(),
            new ControllerCheck(),
            new BeamCheck(),
            new MethodCallerCheck(),
            new ContactDisplayCheck(),
            new HumanCheck(),
            new WireCheck(),
        };
        
        public static void Check(bool dryrun, out List<SceneIssue> issues, out List<Component> modifiedComponents)
        {
            issues = new List<SceneIssue>();
            modifiedComponents = new List<Component>();
            
            // The context is built before any check runs, so later checks see the same snapshot
            // even after earlier ones edit the scene.
            var context = new SceneCheckContext();
            foreach (var check in s_checks)
            {
                check.Check(context, dryrun, issues, modifiedComponents);
            }
        }
    }
}
