/*
 * Turns a component type string into a new client object for the core plugin. createComponent
 * matches the string against a fixed table and constructs the matching class with the client and
 * id it was given. PluginFactory puts this table, followed by the skeleton one, into a caller's
 * list of factories. Each string here has to equal the static Type of the class it builds, because
 * getType on the created object returns that property.
 */
using System.Collections.Generic;

namespace xde.client.core
{
    /// <summary>
    /// Maps type strings to the core component classes (the skeleton ones are in
    /// skeletonModuleFactory).
    /// </summary>
    public class coreModuleFactory : IModuleFactory
    {
        /// <summary>
        /// Uses exact, case-sensitive matching and returns null for any type not listed.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            // Each case builds a fresh object and nothing is cached, so two calls with the same id
            // give two separate instances; the id passes through unchanged and becomes the number
            // inside the object's operation keys.
            switch (type)
            {
            case "core/Scene": return new Scene(client, id);
            // StateSaver.Type is "core/StateSaver", so getType on the result returns the same
            // string that selected it; renaming one without the other breaks that match.
            case "core/StateSaver": return new StateSaver(client, id);
            case "core/Body": return new Body(client, id);
            case "core/RigidBody": return new RigidBody(client, id);
            // A Collider comes back with rigid_body and parent_collider unset; they are filled
            // only by deserialize followed by setup_references, or by direct assignment.
            case "core/Collider": return new Collider(client, id);
            case "core/Beam": return new Beam(client, id);
            case "core/HingeJoint": return new HingeJoint(client, id);
            case "core/PrismaticJoint": return new PrismaticJoint(client, id);
            case "core/HelicalJoint": return new HelicalJoint(client, id);
            case "core/BallJoint": return new BallJoint(client, id);
            case "core/PlanarJoint": return new PlanarJoint(client, id);
            case "core/PointOnPlaneJoint": return new PointOnPlaneJoint(client, id);
            case "core/RectangularJoint": return new RectangularJoint(client, id);
            case "core/LineOnPlaneJoint": return new LineOnPlaneJoint(client, id);
            case "core/MappedJoint": return new MappedJoint(client, id);
            case "core/SnakeJoint": return new SnakeJoint(client, id);
            // Only the two numbered variants have cases; the base string "core/SerialHinge" has
            // none and falls through to null.
            case "core/SerialHinge2": return new SerialHinge2(client, id);
            case "core/SerialHinge3": return new SerialHinge3(client, id);
            // FixedJoint.Type is "core/FixedJoint", the same string as this case.
            case "core/FixedJoint": return new FixedJoint(client, id);
            case "core/FreeJoint": return new FreeJoint(client, id);
            case "core/UnitJointController": return new UnitJointController(client, id);
            case "core/UnitJointMonitor": return new UnitJointMonitor(client, id);
            case "core/UnitJointPositionMonitor": return new UnitJointPositionMonitor(client, id);
            case "core/SerialHingeMonitor": return new SerialHingeMonitor(client, id);
            case "core/DryFrictionController": return new DryFrictionController(client, id);
            case "core/DryFrictionMonitor": return new DryFrictionMonitor(client, id);
            case "core/CartesianSlidingModeControl": return new CartesianSlidingModeControl(client, id);
            case "core/PositionBasedManipulator": return new PositionBasedManipulator(client, id);
            case "core/VelocityDevice": return new VelocityDevice(client, id);
            case "core/PositionBasedManipulatorMonitor": return new PositionBasedManipulatorMonitor(client, id);
            case "core/ExternalWrench": return new ExternalWrench(client, id);
            case "core/SweptVolume": return new SweptVolume(client, id);
            case "core/CollisionRuleSet": return new CollisionRuleSet(client, id);
            case "core/CollisionMonitor": return new CollisionMonitor(client, id);
            case "core/ContactLawSet": return new ContactLawSet(client, id);
            case "core/FEWire": return new FEWire(client, id);
            case "core/BeamAttach": return new BeamAttach(client, id);
            case "core/BeamCurvatureMonitor": return new BeamCurvatureMonitor(client, id);
            case "core/BeamVelocityMonitor": return new BeamVelocityMonitor(client, id);
            case "core/BeamStretcher": return new BeamStretcher(client, id);
            case "core/AutoParamMode": return new AutoParamMode(client, id);
            case "core/CardanJoint": return new CardanJoint(client, id);
            case "core/CubicJoint": return new CubicJoint(client, id);
            case "core/CylindricalJoint": return new CylindricalJoint(client, id);
            case "core/PointOnLineJoint": return new PointOnLineJoint(client, id);
            case "core/WeldableJoint": return new WeldableJoint(client, id);
            case "core/UnitJointPIDController": return new UnitJointPIDController(client, id);
            case "core/UnitJointEffort": return new UnitJointEffort(client, id);
            case "core/SerialHingeController": return new SerialHingeController(client, id);
            case "core/MappedJointMonitor": return new MappedJointMonitor(client, id);
            case "core/RigidBodyVelocityMonitor": return new RigidBodyVelocityMonitor(client, id);
            case "core/CartesianPDCoupling": return new CartesianPDCoupling(client, id);
            case "core/CartesianPDCouplingMonitor": return new CartesianPDCouplingMonitor(client, id);
            case "core/InternalPDCoupling": return new InternalPDCoupling(client, id);
            case "core/InternalPDCouplingMonitor": return new InternalPDCouplingMonitor(client, id);
            case "core/ForceSensor": return new ForceSensor(client, id);
            case "core/ForceSensorMonitor": return new ForceSensorMonitor(client, id);
            case "core/SerialForceSensor": return new SerialForceSensor(client, id);
            case "core/GraspManipulator": return new GraspManipulator(client, id);
            case "core/GraspManipulatorMonitor": return new GraspManipulatorMonitor(client, id);
            case "core/VelocityBasedManipulator": return new VelocityBasedManipulator(client, id);
            case "core/GroupQueryType": return new GroupQueryType(client, id);
            case "core/DistanceMonitor": return new DistanceMonitor(client, id);
            case "core/LMDOverride": return new LMDOverride(client, id);
            case "core/RaycastScene": return new RaycastScene(client, id);
            case "core/RaycastCollider": return new RaycastCollider(client, id);
            case "core/PhysicalTimeMonitor": return new PhysicalTimeMonitor(client, id);
            case "core/PerformancesTimerMonitor": return new PerformancesTimerMonitor(client, id);
            case "core/DetailedPerformancesMonitor": return new DetailedPerformancesMonitor(client, id);
            case "core/PerformanceStress": return new PerformanceStress(client, id);
            case "core/PhysicsLogManager": return new PhysicsLogManager(client, id);
            case "core/LocalInputRecorder": return new LocalInputRecorder(client, id);
            case "core/RemoteInputRecorder": return new RemoteInputRecorder(client, id);
            // The only case written with a namespace qualifier; its class is resolved through
            // property rather than directly in this namespace.
            case "core/ColliderUpdater": return new property.ColliderUpdater(client, id);
            }
            // Reached for every string without a case, including "core/StateProvider",
            // "core/Skeleton", "core/Humanoid" and the skeleton device types declared with the
            // core components.
            return null;
        }
    }

    /// <summary>
    /// The core plugin, which the client always loads.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
        /// <summary>
        /// The static plugin name "core" differs from the instance name "corePlugin"; code that
        /// compares names must use the matching one.
        /// </summary>
        public static string pluginName { get { return "core"; } }
        public string name { get { return "corePlugin"; } }

        /// <summary>
        /// Appends without clearing, so entries already in factories stay; calling it twice adds
        /// both factories twice.
        /// </summary>
        public void loadFactories(List<IModuleFactory> factories)
        {
            // The core table is added before skeletonModuleFactory, so it sits earlier in the
            // list.
            factories.Add(new coreModuleFactory());
            factories.Add(new skeletonModuleFactory());
        }
    }
}
