/*
 * Adapts a two-hinge serial joint behaviour to its client component through the shared
 * JointComponent helpers. Through ISerialHingeComponent it exposes m_icc as Joint and a
 * JointScale, which the hinge monitor and the PD controller use to convert values. In play mode
 * the component is set up by Configure. Outside play mode, CreateInNoPlayModeAsync builds the
 * client component directly from an XdeClient, and ConfigureInNoPlayMode must follow it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSerialHinge2 : UnityComponent<xde.client.core.SerialHinge2, XdeSerialHinge2>,
        ISerialHingeComponent
    {
        public xde.client.core.Joint Joint => m_icc;

        /// <summary>
        /// The monitor divides read values by this scale and the PD controller multiplies desired
        /// values by it, so a scale of 1 passes values through unchanged. It is virtual so a
        /// subclass can change it; with 2, a desired 0.5 would be sent as 1.0.
        /// </summary>
        public virtual float JointScale
        {
            get
            {
                return 1;
            }
        }

        public override void Configure()
        {
            JointComponent.ConfigureJoint(this, true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // If the component is not a SerialHinge2, the as cast yields null, and that null is
            // passed on.
            xde.client.core.SerialHinge2 comp = component as xde.client.core.SerialHinge2;
            JointComponent.ConfigureBehaviour(behaviour as XdeSerialHinge2, comp, map);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // Completes synchronously. The cast throws InvalidCastException if the client creates
            // some other component type.
            m_icc = (xde.client.core.SerialHinge2)client.CreateComponent(xde.client.core.SerialHinge2.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
    }
}
