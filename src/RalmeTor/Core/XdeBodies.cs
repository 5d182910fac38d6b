/*
 * MonoBehaviour wrappers that Zenject fills with a backing component, each handing itself to that
 * component from an injection-time Register method, but only while enabled in the hierarchy. The
 * serial hinge types also build a second, separate component on demand for editor-time resolution.
 * Each call to GetComponentForResolve replaces it, and GetClientComponentForResolve reads the most
 * recent one, so it must be called after GetComponentForResolve.
 */
using System;
using UnityEngine;

using RalmeTor.Core.Component;
using Zenject;
using XdeNetwork;
using xde.client;
using Random = UnityEngine.Random;

namespace RalmeTor.Core
{
    /// <summary>
    /// Holds per-axis force and torque limits plus six controller references, and registers itself
    /// with the injected UCSerialForceSensor.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Serial Force Sensor")]
    public class XdeSerialForceSensor : XdeBehaviour
    {
        [Inject]
        private UCSerialForceSensor m_component;

        [Tooltip("Force limitation")]
        public Vector3 maxForce = new Vector3(100, 100, 100);

        [Tooltip("Torque limitation")]
        public Vector3 maxTorque = new Vector3(100, 100, 100);

        /// <summary>
        /// A Unity attribute applies to the single field after it, so this tooltip shows on px
        /// alone; py and pz have none.
        /// </summary>
        [Tooltip("controller of prismatic joint")]
        public XdeUnitJointPDController px;
        public XdeUnitJointPDController py;
        public XdeUnitJointPDController pz;

        [Tooltip("controller of hinge joint")]
        public XdeUnitJointPDController hx;
        public XdeUnitJointPDController hy;
        public XdeUnitJointPDController hz;

        /// <summary>
        /// Zenject calls [Inject] methods after filling [Inject] fields, so m_component is already
        /// set here; a disabled object is never registered.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        internal UCSerialForceSensor Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }
    }

    /// <summary>
    /// An empty menu path keeps the abstract base out of the Add Component menu.
    /// </summary>
    [AddComponentMenu("")]
    public abstract class XdeSerialHinge : XdeJoint
    {


        /// <summary>
        /// Overrides return a fixed count: 2 for XdeSerialHinge2, 3 for XdeSerialHinge3.
        /// </summary>
        public abstract int GetNumHinge();
    }

//------------------------------------------------------------------------------------------------------------------------------------------------------

    [AddComponentMenu("XDE/Joints/Xde Serial Hinge 2")]
    public class XdeSerialHinge2 : XdeSerialHinge, IXdeEditorBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCSerialHinge2 m_component;
        /// <summary>
        /// Stays null until GetComponentForResolve runs, and is unrelated to the injected
        /// m_component.
        /// </summary>
        private RalmeTor.Core.Component.UCSerialHinge2 m_component_for_resolve;

        internal UCSerialHinge2 ComponentForResolve { get { return m_component_for_resolve; } }

        public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            // A new component is created and registered on every call, dropping the previous one.
            m_component_for_resolve = new RalmeTor.Core.Component.UCSerialHinge2();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            // Reads the last component built by GetComponentForResolve; before that call the field
            // is null and this throws.
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                // After the component knows this behaviour, it is also passed to the inherited
                // Register overload.
                Register(m_component);
            }
        }

        internal RalmeTor.Core.Component.UCSerialHinge2 Component { get { return m_component; } }

        private void Reset()
        {
            base.Reset();
        }

        public override int GetNumHinge()
        {
            return 2;
        }
    }

    /// <summary>
    /// Same structure as XdeSerialHinge2, with UCSerialHinge3 as the component and a hinge count of
    /// 3.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Serial Hinge 3")]
    public class XdeSerialHinge3 : XdeSerialHinge, IXdeEditorBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCSerialHinge3 m_component;
        private RalmeTor.Core.Component.UCSerialHinge3 m_component_for_resolve;

        internal UCSerialHinge3 ComponentForResolve { get { return m_component_for_resolve; } }

        public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new RalmeTor.Core.Component.UCSerialHinge3();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
        }

        internal RalmeTor.Core.Component.UCSerialHinge3 Component { get { return m_component; } }

        private void Reset()
        {
            base.Reset();
        }

        public override int GetNumHinge()
        {
            return 3;
        }
    }
}
