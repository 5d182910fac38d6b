/*
 * Maps the joint component found on a transform to its JointTypes value. The component's runtime
 * type is tested against each known joint class in turn, and the first case that matches decides
 * the result.
 */
using Interact;
using RalmeTor.Core;
using UnityEngine;

namespace InteractEditor.IO
{
    internal partial class UrdfUtils
    {
        /// <summary>
        /// The type of the joint on p_target, or null when p_target is null or holds no joint.
        /// </summary>
        public static JointTypes? GetJointTypeFromTarget(Transform p_target)
        {
            XdeJoint joint = p_target == null ? null : p_target.GetComponent<XdeJoint>();
            switch (joint)
            {
                case XdeHingeJoint _: return JointTypes.HINGE;
                case XdePrismaticJoint _: return JointTypes.PRISMATIC;
                case XdeMappedJoint _: return JointTypes.MAPPED;
                case XdeBallJoint _: return JointTypes.BALL;
                case XdeCylindricalJoint _: return JointTypes.CYLINDRICAL;
                case XdeHelicalJoint _: return JointTypes.HELICAL;
                case XdePlanarJoint _: return JointTypes.PLANAR;
                case XdePointOnLineJoint _: return JointTypes.POINTONLINE;
                case XdeFixedJoint _: return JointTypes.FIXED;
                case XdeWeldableJoint _: return JointTypes.WELDABLE;
                case XdeFreeJoint _: return JointTypes.FREE;
                // Any joint component whose type has no case above also yields null, just as a
                // missing component does.
                default: return null;
            }
        }
    }
}
