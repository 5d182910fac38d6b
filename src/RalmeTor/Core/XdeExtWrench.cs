/*
 * Ties an external wrench to a target rigid body through the injected UCExtWrench. Register copies
 * enableOnStart into the private enabled flag. SetEnabledAsync updates that flag and then asks the
 * component to enable or disable. Write stores a new wrench and then asks the component to write.
 * ApplyState and ApplySerializedState load a bool into enableOnStart, not into the current enabled
 * flag.
 */
using System;
using System.Threading.Tasks;
using Zenject;
using UnityEngine;
using RalmeTor.Extern;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde External Wrench")]
    public class XdeExtWrench : XdeBehaviour, IXdeStateLoader
    {
        //
        // member variable related to serialized fields have the same name
        // as the serialized field to ease binding
        //

        // UPROPERTIES


        public XdeRigidBody targetRigidBody;
        public bool enableOnStart = true;
        public bool useKoenigFrame;
        public xde.unity.math.Wrench wrench;

        public bool useImplicitIntegration = true;

        bool extWrenchEnabled;
        // PRIVATE METHODS
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            // This assignment is outside the if, so the flag follows enableOnStart even when the
            // behaviour is not registered.
            extWrenchEnabled = (enableOnStart);
        }
        [Inject] // automatic resolve
        UCExtWrench m_component;
        internal UCExtWrench Component => m_component;
        public override IUnityComponent UnityComponent { get { return m_component; } }
        void Reset()
        {
            // A body that is already assigned is kept; only an empty field is filled from this
            // GameObject.
            if (targetRigidBody == null)
            {
                //If no Xde Rigidbody Component specified, we search on the current GameObject and use it if available
                targetRigidBody = GetComponent<XdeRigidBody>();
            }
        }

        public bool Enabled { get { return extWrenchEnabled; } }

        /// <summary>
        /// This is a fire-and-forget wrapper for callers that cannot await, so the caller gets no
        /// Task to observe.
        /// </summary>
        public async void SetEnabled(bool value) { await SetEnabledAsync(value); }
        public async Task SetEnabledAsync(bool value)
        {
            // The flag is set before the await, so Enabled reports the new value while the
            // component call is still pending.
            extWrenchEnabled = value;

            if (value)
            {
                await m_component.Enable();
            }
            else
            {
                await m_component.Disable();
            }
        }

        public void Write(xde.unity.math.Wrench wrench)
        {
            // The wrench is stored on the field before the component's parameterless Write is
            // called.
            this.wrench = wrench;
            m_component.Write();
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(bool))
            {
                // Only enableOnStart changes here, and Register is what reads it. apply_velocity
                // has no effect for this behaviour.
                enableOnStart = (bool)o;
                return true;
            }
            return false;
        }
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool state = false;
            // The state is read as a single bool. The deserialize result is returned, and the
            // result of ApplyState is ignored.
            int res = xde_types.xde_bool.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return res;
        }
    }
}
