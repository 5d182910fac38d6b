/*
 * Declares inspector components that each point at one simulation object (a joint, beam, coupling,
 * sensor or rigid body) and keep the values monitored for it. Each one gets its own adapter by
 * field injection. Its [Inject] Register method runs after that field is set and hands the
 * behaviour to the adapter, but only if the behaviour is enabled in the hierarchy at that moment.
 * The editor-only Reset fills an empty target from the same GameObject. XdeForceSensor holds the
 * coupling settings, stiffness and saturation, that XdeForceSensorMonitor reads from.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// Position and velocity of a one-axis joint, in the joint's units (degrees for a hinge).
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("XDE/Monitoring/Xde Unit Joint Monitor")]
    public class XdeUnitJointMonitor : XdeBehaviour
    {
        /// <summary>
        /// Filled by Zenject with a new adapter per behaviour, since the installer binds these
        /// types as transient; it stays null until injection has run.
        /// </summary>
        [Inject] private UCUnitJointMonitor m_component;
        /// <summary>
        /// Exposes the injected adapter through the interface the base class declares.
        /// </summary>
        public override IUnityComponent UnityComponent => m_component;

        public XdeUnitJoint targetJoint;
        /// <summary>
        /// Marked read-only because these hold the monitored values rather than settings.
        /// </summary>
        [ReadOnly] public double currentPosition;
        [ReadOnly] public double currentVelocity;

        /// <summary>
        /// Inject methods run after injected fields, so m_component is already set here. The
        /// enabled check happens only at injection: a behaviour that is disabled then is not
        /// registered, and nothing in this class registers it later.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. A target that is
        /// already set is kept; otherwise GetComponent takes a joint on the same GameObject, or
        /// leaves null when there is none.
        /// </summary>
        void Reset()
        {
            if (targetJoint == null)
                targetJoint = GetComponent<XdeUnitJoint>();
        }
    }

    /// <summary>
    /// Position of a one-axis joint, in the joint's units.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("XDE/Monitoring/Xde Unit Joint Position Monitor")]
    public class XdeUnitJointPositionMonitor : XdeBehaviour
    {
        [Inject] private UCUnitJointPositionMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        public XdeUnitJoint targetJoint;
        [ReadOnly] public double currentPosition;

        /// <summary>
        /// Same rule as above: only a behaviour enabled in the hierarchy at injection reaches its
        /// adapter.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (targetJoint == null)
                targetJoint = GetComponent<XdeUnitJoint>();
        }
    }

    /// <summary>
    /// Position and velocity of each hinge of a serial hinge joint.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("XDE/Monitoring/Xde Serial Hinge Monitor")]
    public class XdeSerialHingeMonitor : XdeBehaviour
    {
        [Inject] private UCSerialHingeMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        public XdeSerialHinge targetJoint;
        /// <summary>
        /// Initialized to empty lists, never null, so readers can enumerate them before anything is
        /// stored; they hold one entry per hinge of the target.
        /// </summary>
        [ReadOnly] public List<double> currentPosition = new List<double>();
        [ReadOnly] public List<double> currentVelocity = new List<double>();

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (targetJoint == null)
                targetJoint = GetComponent<XdeSerialHinge>();
        }
    }

    /// <summary>
    /// Velocity of each node of a beam.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Beam Velocity Monitor")]
    public class XdeBeamVelocityMonitor : XdeBehaviour
    {
        [Inject] private UCBeamVelocityMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// Typed as XdeBody so any body can be assigned, although Reset only looks for an
        /// XdeCircularBeam.
        /// </summary>
        public XdeBody beam;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        [ReadOnly] public Twist[] velocities = new Twist[0];

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (beam == null)
                beam = GetComponent<XdeCircularBeam>();
        }
    }

    /// <summary>
    /// Curvature of a beam at each node.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Beam Curvature Monitor")]
    public class XdeBeamCurvatureMonitor : XdeBehaviour
    {
        [Inject] private UCBeamCurvatureMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        public XdeBody beam;
        [ReadOnly] public List<Vector3d> curvatures = new List<Vector3d>();

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (beam == null)
                beam = GetComponent<XdeCircularBeam>();
        }
    }

    /// <summary>
    /// Wrench a cartesian PD coupling applies.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Cartesian PD Coupling Monitor")]
    public class XdeCartesianPDcouplingMonitor : XdeBehaviour
    {
        [Inject] private UCCartesianPDCouplingMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        public XdeCartesianPDcoupling coupling;
        [ReadOnly] public Wrench wrench;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (coupling == null)
                coupling = GetComponent<XdeCartesianPDcoupling>();
        }
    }

    /// <summary>
    /// A stiff coupling between two bodies that measures the wrench between them, saturated at
    /// maxForce and maxTorque; centerOfCoupling is where the wrench is expressed.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Force Sensor")]
    public class XdeForceSensor : XdeBehaviour
    {
        [Inject] private UCForceSensor m_component;
        public override IUnityComponent UnityComponent => m_component;
        /// <summary>
        /// Internal typed access to the adapter for code in the same assembly, whereas
        /// UnityComponent returns it only as the interface.
        /// </summary>
        internal UCForceSensor Component => m_component;

        public XdeRigidBody targetRigidBody1;
        public XdeRigidBody targetRigidBody2;
        public Transform centerOfCoupling;
        [Tooltip("Stiffness of the coupling")]
        public xde.unity.utils.Matrix6s stiffnessMatrix = new xde.unity.utils.Matrix6s();
        [Tooltip("Force saturation (N)")]
        public double maxForce = 1000;
        [Tooltip("Torque saturation (N.m)")]
        public double maxTorque = 1000;

        /// <summary>
        /// Unlike the monitors, the sensor has no Reset, so both bodies and the center must be
        /// assigned by hand.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }
    }

    /// <summary>
    /// Wrench measured by a force sensor.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Force Sensor Monitor")]
    public class XdeForceSensorMonitor : XdeBehaviour
    {
        [Inject] private UCForceSensorMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// The sensor whose wrench is kept here; Reset looks for one on the same GameObject.
        /// </summary>
        public XdeForceSensor forceSensor;
        [ReadOnly] public Wrench wrench;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (forceSensor == null)
                forceSensor = GetComponent<XdeForceSensor>();
        }
    }

    /// <summary>
    /// Velocity of a rigid body.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Rigid Body Velocity Monitor")]
    public class XdeRigidBodyVelocityMonitor : XdeBehaviour
    {
        [Inject] private UCRigidBodyVelocityMonitor m_component;
        public override IUnityComponent UnityComponent => m_component;

        public XdeRigidBody targetRigidBody;
        [ReadOnly] public Twist velocity;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            if (targetRigidBody == null)
                targetRigidBody = GetComponent<XdeRigidBody>();
        }
    }
}
