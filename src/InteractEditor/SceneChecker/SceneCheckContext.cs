/*
 * Gathers, once, every component of each type the scene checks inspect, into read-only arrays that
 * all checks share. Each array comes from FindObjectsByType sorted by InstanceID, so checks see
 * components in a stable order from run to run, and issues come out in that order. The arrays are
 * a snapshot: components a check adds or removes after construction do not appear in them, and
 * with this overload inactive objects are left out.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Device;
using RalmeTor.Core.UI;
using RalmeTor.EFlexible;
using RalmeTor.Human;
using XdeNetwork;

namespace InteractEditor.SceneChecker
{
    /// <summary>
    /// The properties have no setters, so only the constructor fills the arrays. A type with no
    /// instances gives an empty array, which the checks loop over without special cases.
    /// </summary>
    public class SceneCheckContext
    {
        public XdeScene[] Scenes { get; }
        public XdeCollisionRuleSet[] CollisionRuleSets { get; }
        public XdeContactRuleSet[] ContactRuleSets { get; }
        
        public XdeRigidBody[] RigidBodies { get; }
        public XdeJoint[] Joints { get; }
        public XdeMeshCollider[] MeshColliders { get; }
        public XdeCircularBeam[] Beams { get; }
        public XdeUnitJointPDController[] PdControllers { get; }
        public XdeUnitJointPIDController[] PidControllers { get; }
        public XdeCartesianPDcoupling[] CartesianPDCouplings { get; }
        public XdeJointDryFrictionControl[] DryFrictionControls { get; }
        
        public XdeContactsDisplay[] ContactDisplays { get; }

        public XdeHumanManager[] HumanManagers { get; }
        
        public XdeWireInteraction[] WireInteractions { get; }
        
        public XdeKeyMatcher[] KeyMatchers { get; }
        public XdeSpaceMouseMatcher[] SpaceMouseMatchers { get; }
        public ArtFlystickMatcher[] ArtFlystickMatchers { get; }
        public OpenVRButtonMatcher[] OpenVrButtonMatchers { get; }
        
        public SceneCheckContext()
        {
            // Scenes supplies the fallback when XdeScene.Instance is null in the human check.
            Scenes = GameObject.FindObjectsByType<XdeScene>(FindObjectsSortMode.InstanceID);
            CollisionRuleSets = GameObject.FindObjectsByType<XdeCollisionRuleSet>(FindObjectsSortMode.InstanceID);
            ContactRuleSets = GameObject.FindObjectsByType<XdeContactRuleSet>(FindObjectsSortMode.InstanceID);
            
            RigidBodies = GameObject.FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.InstanceID);
            Joints = GameObject.FindObjectsByType<XdeJoint>(FindObjectsSortMode.InstanceID);
            MeshColliders = GameObject.FindObjectsByType<XdeMeshCollider>(FindObjectsSortMode.InstanceID);
            Beams = GameObject.FindObjectsByType<XdeCircularBeam>(FindObjectsSortMode.InstanceID);
            // PD and PID controllers are kept apart because the controller check walks them in
            // that order against one shared list.
            PdControllers = GameObject.FindObjectsByType<XdeUnitJointPDController>(FindObjectsSortMode.InstanceID);
            PidControllers = GameObject.FindObjectsByType<XdeUnitJointPIDController>(FindObjectsSortMode.InstanceID);
            CartesianPDCouplings = GameObject.FindObjectsByType<XdeCartesianPDcoupling>(FindObjectsSortMode.InstanceID);
            DryFrictionControls = GameObject.FindObjectsByType<XdeJointDryFrictionControl>(FindObjectsSortMode.InstanceID);
            
            ContactDisplays = GameObject.FindObjectsByType<XdeContactsDisplay>(FindObjectsSortMode.InstanceID);

            // HumanManagers drives both the RPC check and whether the autostart check runs at all.
            HumanManagers = GameObject.FindObjectsByType<XdeHumanManager>(FindObjectsSortMode.InstanceID);
            
            WireInteractions = GameObject.FindObjectsByType<XdeWireInteraction>(FindObjectsSortMode.InstanceID);
            
            KeyMatchers = GameObject.FindObjectsByType<XdeKeyMatcher>(FindObjectsSortMode.InstanceID);
            SpaceMouseMatchers = GameObject.FindObjectsByType<XdeSpaceMouseMatcher>(FindObjectsSortMode.InstanceID);
            ArtFlystickMatchers = GameObject.FindObjectsByType<ArtFlystickMatcher>(FindObjectsSortMode.InstanceID);
            OpenVrButtonMatchers = GameObject.FindObjectsByType<OpenVRButtonMatcher>(FindObjectsSortMode.InstanceID);
        }
    }
}
