/*
 * Validates joint controllers and Cartesian couplings in the scene. PD controllers are checked
 * first, then PID controllers, against one shared list of claimed joints. A joint targeted by both
 * a PD and a PID controller is therefore reported as having multiple controllers from the PID
 * loop. Couplings produce only console warnings, not issues, and neither part edits the scene, so
 * dryrun and modifiedComponents go unused.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils.Extensions;

namespace InteractEditor.SceneChecker.Checks
{
    public class ControllerCheck : ISceneCheck
    {
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckPdControllers(context.PdControllers, context.PidControllers, issues);
            CheckCartesianPDCouplings(context.CartesianPDCouplings);
        }
        
        private static void CheckPdControllers(
            XdeUnitJointPDController[] pdControllers, XdeUnitJointPIDController[] pidControllers,
            List<SceneIssue> issues
        )
        {
            // Holds the joints already claimed by an accepted controller. Only the first
            // controller for a joint claims it; each later one raises an Error.
            var controlledJoints = new List<XdeUnitJoint>();
            for(int i = 0; i < pdControllers.Length; i ++)
            {
                XdeUnitJoint tj = pdControllers[i].targetJoint;
                // A target for which EnabledInHierarchy is false is reported as missing and is not
                // added to the claimed list.
                if (!tj.EnabledInHierarchy())
                {
                    issues.Add(new SceneIssue(
                            "'" + pdControllers[i].gameObject.name + "' XdeUnitJointPDController without target",
                            pdControllers[i].gameObject, SceneIssueLevel.Error
                    ));
                }
                else if (controlledJoints.Contains(tj))
                {
                    // For PD duplicates, the issue points at the joint's GameObject.
                    issues.Add(new SceneIssue(
                            "'" + tj.gameObject.name + "' Unit joint has multiple controllers",
                            tj.gameObject, SceneIssueLevel.Error
                    ));
                }
                else
                {
                    controlledJoints.Add(tj);
                }
            }

            for(int i = 0; i < pidControllers.Length; i ++)
            {
                XdeUnitJoint tj = pidControllers[i].targetJoint;
                if (!tj.EnabledInHierarchy())
                {
                    issues.Add(new SceneIssue(
                            "'" + pidControllers[i].gameObject.name + "' XdeUnitJointPIDController without target",
                            pidControllers[i].gameObject, SceneIssueLevel.Error
                    ));
                }
                else if (controlledJoints.Contains(tj))
                {
                    // Here the issue points at the PID controller's GameObject, while the PD loop
                    // above points at the joint.
                    issues.Add(new SceneIssue(
                            "'" + tj.gameObject.name + "' Unit joint has multiple controllers",
                            pidControllers[i].gameObject, SceneIssueLevel.Error
                    ));
                }
                else
                {
                    controlledJoints.Add(tj);
                }
            }
        }

        private static void CheckCartesianPDCouplings(XdeCartesianPDcoupling[] couplings)
        {
            foreach (var coupling in couplings)
            {
                // Warns only when a target body is set and sits on a different transform than the
                // coupling. A null target, or one on the coupling's own object, stays silent.
                if (coupling.targetRigidBody != null && coupling.targetRigidBody.transform != coupling.transform)
                {
                    Debug.LogWarning(
                        $"'{coupling.gameObject.name}' XdeCartesianPDCoupling: if behaviour is incorrect after " +
                        "upgrade, check targetRigidBody and H_ic_0_t0.",
                        coupling
                    );
                }
            }
        }
    }
}
