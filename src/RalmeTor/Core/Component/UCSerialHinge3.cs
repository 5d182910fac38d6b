/*
 * Wraps a three-hinge serial joint behaviour the same way as the two-hinge wrapper. Joint and
 * JointScale serve the monitor and PD controller. Configure handles play mode, and
 * CreateInNoPlayModeAsync followed by ConfigureInNoPlayMode handles setup outside play mode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSerialHinge3 : UnityComponent<xde.client.core.SerialHinge3, XdeSerialHinge3>,
        ISerialHingeComponent
    {

        public xde.client.core.Joint Joint => m_icc;
        /// <summary>
        /// A scale of 1 leaves positions and velocities unchanged when the monitor divides or the
        /// controller multiplies by it. Subclasses may override it.
        /// </summary>
        public virtual float JointScale
        {
            get { return 1; }
        }

        public override void Configure()
        {
            JointComponent.ConfigureJoint(this,true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // A component of another type becomes null through the as cast and is forwarded as
            // null.
            xde.client.core.SerialHinge3 comp = component as xde.client.core.SerialHinge3;
            JointComponent.ConfigureBehaviour(behaviour as XdeSerialHinge3, comp, map);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // The explicit cast throws if the client returns something other than a SerialHinge3;
            // the returned task is already complete.
            m_icc = (xde.client.core.SerialHinge3)client.CreateComponent(xde.client.core.SerialHinge3.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
    }

}
