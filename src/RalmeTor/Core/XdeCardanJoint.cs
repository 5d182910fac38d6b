/*
 * Unity side of a two-axis joint with U and V rotations about axes normal to axis. It holds
 * limits, reference and initial angles, damping and dry friction. Its async setters forward values
 * to the injected client component and, where there is none yet, keep them locally. ApplyState
 * loads a generic_joint_state, given in radians, into the initial and reference angles in degrees.
 * A second component, created separately by GetComponentForResolve, serves editor-time resolution.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde_types;
using xde_types.core;
using xde.unity.math;
using Zenject;
using Component = RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Cardan Joint")]
    public class XdeCardanJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private Component.UCCardanJoint m_component;

        [Tooltip("Vector normal to the two rotation axes of the joint")]
        public Vector3 axis = Vector3.forward;
        [HideInInspector] public double minValueU = -90.0;
        [HideInInspector] public double maxValueU = 90.0;
        [HideInInspector] public double minValueV = -90.0;
        [HideInInspector] public double maxValueV = 90.0;
        public Vector2 referenceAngles = Vector2.zero;
        public Vector2 initialAngles = Vector2.zero;

        [Tooltip("[degree/s]")] public Vector2 initialVelocity = Vector2.zero;

        [Tooltip("Joint axis is specified in this transform's space")]
        public Transform configurationTransform;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        [HideInInspector] public bool useMinU;
        [HideInInspector] public bool useMaxU;
        [HideInInspector] public bool useMinV;
        [HideInInspector] public bool useMaxV;
        [HideInInspector] public bool useDamping;
        [HideInInspector] public bool useDryFriction;
        [HideInInspector] public Vector2 damping = Vector2.zero;
        [HideInInspector] public Vector2 dryFriction = Vector2.zero;

        [Inject]
        void Register()
        {
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);
            base.Register(m_component);
        }

        internal Component.UCCardanJoint Component
        {
            get { return m_component; }
        }

        void Reset()
        {
            base.Reset();
            // The joint axis defaults to this object's own frame.
            configurationTransform = gameObject.transform;
        }


        public async Task<Vector2> GetPositionsAsync()
        {
            // Without a client component the position reads as zero.
            return m_component != null && m_component.ClientComponent != null
                ? await m_component.GetPosition()
                : Vector2.zero;
        }


        public async Task SetPositionAsync(Vector2 value)
        {
            // Without the injected component the value is dropped, not stored.
            if (m_component == null)
                return;
            await m_component.SetPosition(value);
        }


        public async Task SetVelocityAsync(Vector2 value)
        {
            if (m_component == null)
                return;
            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// This function is used to tell XDE that the damping should be applied at next sync.
        /// Value is given through @see #damping
        /// </summary>
        public async Task<bool> SetUseDampingAsync(bool enabled)
        {
            // Stored locally when there is no client yet; with a client it is stored only if the
            // call succeeds, otherwise false is returned.
            if (!HasComponent)
            {
                useDamping = enabled;
            } else if (await m_component.ClientComponent.call_setUseDampingAsync(enabled))
            {
                useDamping = enabled;
            } else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SetDamping
        /// if the component is not initialised yet it will be applied
        /// at the initialisation.
        /// </summary>
        public async Task SetDampingAsync(Vector2 damping)
        {
            // The field is updated when there is no client, or when the client call returns 0; any
            // other result leaves it unchanged.
            if (!HasComponent || await m_component.SetDampingAsync(damping) == 0)
            {
                this.damping = damping;
            }
        }


        /// <summary>
        /// This function is used to set the dry friction torques (in Newton-Meters).
        /// </summary>
        public async Task SetDryFrictionAsync(Vector2 dryFriction)
        {
            // Same rule as damping: stored without a client, or on a 0 result.
            if (!HasComponent || await m_component.SetDryFrictionAsync(dryFriction) == 0)
            {
                this.dryFriction = dryFriction;
            }
        }

        /// <summary>
        /// Goes through the Component property, so it checks the injected component and not the
        /// resolve one.
        /// </summary>
        private bool HasComponent
        {
            get { return Component != null && Component.ClientComponent != null; }
        }


        
        private Component.UCCardanJoint m_component_for_resolve;
        internal Component.UCCardanJoint ComponentForResolve
        {
            get
            {
                return m_component_for_resolve;
            }
        }

        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public Component.IUnityEditorComponent GetComponentForResolve()
        {
            // Each call creates and registers a new instance; GetClientComponentForResolve reads
            // the one created here.
            m_component_for_resolve = new Component.UCCardanJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        
        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an exact generic_joint_state matches; any other type returns false and changes
            // nothing.
            if (o.GetType() == typeof(generic_joint_state))
            {
                generic_joint_state state = (generic_joint_state) o;

                Vector2 positionJoint = new Vector2((float) state.r_position.x, (float) state.r_position.y);
                // Radians become degrees, e.g. (π/2, 0) gives (90, 0).
                initialAngles = Mathf.Rad2Deg * positionJoint;
                // The reference is set to the loaded angles as well.
                referenceAngles = initialAngles;
                if (apply_velocity)
                {
                    Vector2 velocityJoint = new Vector2((float) state.r_velocity.x, (float) state.r_velocity.y);
                    initialVelocity = Mathf.Rad2Deg * velocityJoint;
                }
                else
                {
                    // Without apply_velocity the joint starts at rest.
                    initialVelocity = Vector2.zero;
                }

                return true;
            }

            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            generic_joint_state state = xde_generic_joint_state.default_value();
            // The byte count is returned so the caller can advance its offset; the result of
            // ApplyState is not used.
            int bytesRead = xde_generic_joint_state.deserialize(src, ref state, offset);

            ApplyState(state, apply_velocity);

            return bytesRead;
        }
    }
}
