/*
 * Configures a fixed joint in the client and can copy a client joint's settings back into an
 * XdeFixedJoint behaviour. Outside play mode, CreateInNoPlayModeAsync must assign the component
 * before ConfigureInNoPlayMode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    class UCFixedJoint : UnityComponent<xde.client.core.FixedJoint, XdeFixedJoint>, IJointComponent
    {

        public override void Configure()
        {
            JointComponent.ConfigureJoint(this, true);
            m_icc.p_use_multiplier = m_behaviour.useMultiplier;
        }

        /// <summary>
        /// Works in the reverse direction of Configure: shared joint data and useMultiplier flow
        /// from the client component into the behaviour. The as casts yield null for other types,
        /// so both arguments are expected to be fixed-joint types.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var iccFixed = component as xde.client.core.FixedJoint;
            var bhvFixed = behaviour as XdeFixedJoint;

            JointComponent.ConfigureBehaviour(bhvFixed, iccFixed, map);
            bhvFixed.useMultiplier = iccFixed.p_use_multiplier;
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (xde.client.core.FixedJoint)client.CreateComponent(xde.client.core.FixedJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
        
        public xde.client.core.Joint Joint => m_icc;
    }
}
