/*
 * Registers the scene's shared simulation services and one adapter type per behaviour with the
 * scene's Zenject container. Each core service is bound once as itself and again to the lifecycle
 * interfaces it implements, so the container calls its Initialize, Tick and Dispose. Because all
 * these bindings are AsSingle on the same concrete type, every contract resolves to one shared
 * instance. Execution orders then fix which of those services initializes and ticks first. The
 * adapters are bound as transient, so each behaviour that injects one receives a fresh object.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core
{
    using Component;

    /// <summary>
    /// The core installer of a simulation scene: the client configuration, the server, the
    /// client and the scene manager (initialized in this order), the services they use, and one
    /// adapter per core behaviour (transient, so each behaviour gets its own).
    /// </summary>
    [AddComponentMenu("XDE/Xde Installer")]
    public class Installer : MonoInstaller
    {
        /// <summary>
        /// Called by the context that owns this installer before anything is resolved; bindings
        /// only record how to build objects, and instances are made later, on resolution.
        /// </summary>
        public override void InstallBindings()
        {
            // Bound with no lifecycle interface, so it is created only when something injects it,
            // and every injector shares the one instance.
            Container.Bind<ClientConfig>().AsSingle();

            Container.Bind<CommandLine>().AsSingle();
            // The command line only takes part in initialization; the container neither ticks nor
            // disposes it.
            Container.Bind<IInitializable>().To<CommandLine>().AsSingle();

            Container.Bind<XsmServer>().AsSingle();
            // Binding the interfaces with AsSingle on the same concrete type reuses the instance
            // from the line above; the server is initialized and disposed but never ticked.
            Container.Bind<IInitializable>().To<XsmServer>().AsSingle();
            Container.Bind<IDisposable>().To<XsmServer>().AsSingle();

            Container.Bind<XsmClient>().AsSingle();
            Container.Bind<IInitializable>().To<XsmClient>().AsSingle();
            Container.Bind<IDisposable>().To<XsmClient>().AsSingle();

            Container.Bind<XsmSceneManager>().AsSingle();
            Container.Bind<IInitializable>().To<XsmSceneManager>().AsSingle();
            // Of the four ordered services, only the scene manager is also ticked every frame.
            Container.Bind<ITickable>().To<XsmSceneManager>().AsSingle();
            Container.Bind<IDisposable>().To<XsmSceneManager>().AsSingle();

            Container.Bind<XdeInterpolation>().AsSingle();
            // Interpolation and auto-reduction have no lifecycle binding, so they exist only once
            // something injects them.
            Container.Bind<XdeAutoReduction>().AsSingle();
            Container.Bind<XdeStopWatchManager>().AsSingle();
            // The stopwatch manager and the time service tick but have no execution order bound,
            // so they run at the default priority, after the negatively ordered services below,
            // including the scene manager's tick.
            Container.Bind<ITickable>().To<XdeStopWatchManager>().AsSingle();
            Container.Bind<XdeTime>().AsSingle();
            Container.Bind<ITickable>().To<XdeTime>().AsSingle();

            // The command line is read first; the client needs the server started, and the scene
            // manager connects the client.
            Container.BindExecutionOrder<CommandLine>(-40);
            // Lower values run first, and these orders apply to initialization and ticking alike,
            // so each service can rely on the ones with lower values having run before it.
            Container.BindExecutionOrder<XsmServer>(-30);
            Container.BindExecutionOrder<XsmClient>(-20);
            Container.BindExecutionOrder<XsmSceneManager>(-10);

            // Transient: each field that injects one of these adapter types gets its own new
            // instance, so no two behaviours share adapter state. A behaviour whose adapter type
            // is not bound here fails to inject.
            Container.Bind<UCAutoParamMode>().AsTransient();
            Container.Bind<UCBallJoint>().AsTransient();
            Container.Bind<UCBeamCurvatureMonitor>().AsTransient();
            Container.Bind<UCBeamStretcher>().AsTransient();
            Container.Bind<UCBeamSweptVolume>().AsTransient();
            Container.Bind<UCBeamVelocityMonitor>().AsTransient();
            Container.Bind<UCCardanJoint>().AsTransient();
            Container.Bind<UCCartesianPDCoupling>().AsTransient();
            Container.Bind<UCCartesianPDCouplingMonitor>().AsTransient();
            Container.Bind<UCCartesianSlidingModeControl>().AsTransient();
            Container.Bind<UCCircularBeam>().AsTransient();
            Container.Bind<UCCircularBeamAttach>().AsTransient();
            Container.Bind<UCCollisionGroupsMonitor>().AsTransient();
            Container.Bind<UCCollisionRuleSet>().AsTransient();
            Container.Bind<UCContactRuleSet>().AsTransient();
            Container.Bind<UCCubicJoint>().AsTransient();
            Container.Bind<UCCylindricalJoint>().AsTransient();
            Container.Bind<UCDetailedPerformancesMonitor>().AsTransient();
            Container.Bind<UCDistanceMonitor>().AsTransient();
            Container.Bind<UCDryFrictionMonitor>().AsTransient();
            Container.Bind<UCExtWrench>().AsTransient();
            Container.Bind<UCFiniteElementWire>().AsTransient();
            Container.Bind<UCFixedJoint>().AsTransient();
            Container.Bind<UCForceSensor>().AsTransient();
            Container.Bind<UCForceSensorMonitor>().AsTransient();
            Container.Bind<UCFreeJoint>().AsTransient();
            Container.Bind<UCGraspManipulator>().AsTransient();
            Container.Bind<UCGraspManipulatorMonitor>().AsTransient();
            Container.Bind<UCGroupQueryType>().AsTransient();
            Container.Bind<UCHelicalJoint>().AsTransient();
            Container.Bind<UCHingeJoint>().AsTransient();
            Container.Bind<UCInputReplay>().AsTransient();
            Container.Bind<UCInternalPDCoupling>().AsTransient();
            Container.Bind<UCInternalPDCouplingMonitor>().AsTransient();
            Container.Bind<UCJointDryFrictionControl>().AsTransient();
            Container.Bind<UCJointEffort>().AsTransient();
            Container.Bind<UCLMDOverride>().AsTransient();
            Container.Bind<UCLineOnPlaneJoint>().AsTransient();
            Container.Bind<UCMappedJoint>().AsTransient();
            Container.Bind<UCMappedJointMonitor>().AsTransient();
            Container.Bind<UCMeshCollider>().AsTransient();
            Container.Bind<UCMeshColliderUpdater>().AsTransient();
            Container.Bind<UCPerformanceStress>().AsTransient();
            Container.Bind<UCPerformancesTimerMonitor>().AsTransient();
            Container.Bind<UCPhysicalTimeMonitor>().AsTransient();
            Container.Bind<UCPhysicsLogsManager>().AsTransient();
            Container.Bind<UCPlanarJoint>().AsTransient();
            Container.Bind<UCPointOnLineJoint>().AsTransient();
            Container.Bind<UCPointOnPlaneJoint>().AsTransient();
            Container.Bind<UCPositionBasedManipulator>().AsTransient();
            Container.Bind<UCPositionBasedManipulatorMonitor>().AsTransient();
            Container.Bind<UCPrismaticJoint>().AsTransient();
            Container.Bind<UCRaycastCollider>().AsTransient();
            Container.Bind<UCRaycastScene>().AsTransient();
            Container.Bind<UCRectangularJoint>().AsTransient();
            Container.Bind<UCRemoteInputReplay>().AsTransient();
            Container.Bind<UCRigidBody>().AsTransient();
            Container.Bind<UCRigidBodyVelocityMonitor>().AsTransient();
            Container.Bind<UCScene>().AsTransient();
            Container.Bind<UCSerialForceSensor>().AsTransient();
            Container.Bind<UCSerialHinge2>().AsTransient();
            Container.Bind<UCSerialHinge3>().AsTransient();
            Container.Bind<UCSerialHingeMonitor>().AsTransient();
            Container.Bind<UCSerialHingePDController>().AsTransient();
            Container.Bind<UCSkeletonTracker>().AsTransient();
            Container.Bind<UCSnakeJoint>().AsTransient();
            Container.Bind<UCStateSaver>().AsTransient();
            Container.Bind<UCSweptVolume>().AsTransient();
            Container.Bind<UCUnitJointMonitor>().AsTransient();
            Container.Bind<UCUnitJointPDController>().AsTransient();
            Container.Bind<UCUnitJointPIDController>().AsTransient();
            Container.Bind<UCTransformSkeletonDevice>().AsTransient();
            Container.Bind<UCUnitJointPositionMonitor>().AsTransient();
            Container.Bind<UCVelocityBasedManipulator>().AsTransient();
            Container.Bind<UCVelocityProvider>().AsTransient();
            // A new behaviour type needs its adapter added to this list, or its injection fails.
            Container.Bind<UCWeldableJoint>().AsTransient();
        }
    }
}
