/*
 * Configures a free joint in the client with its shared joint data and initial velocity. Creation
 * and no-play-mode configuration are virtual, so subclasses can replace them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    class UCFreeJoint : UnityComponent<xde.client.core.FreeJoint, XdeFreeJoint>, IJointComponent
    {
        public override void Configure()
        {
            JointComponent.ConfigureJoint(this, true);
            m_icc.p_velocity = m_behaviour.velocity;
        }

        /// <summary>
        /// Only the shared joint data is copied back into the behaviour. Velocity is not read from
        /// the client component.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var iccFree = component as xde.client.core.FreeJoint;
            var bhvFree = behaviour as XdeFreeJoint;

            JointComponent.ConfigureBehaviour(bhvFree, iccFree, map);
        }

        /// <summary>
        /// Must run before ConfigureInNoPlayMode, which writes into the component created here.
        /// </summary>
        public virtual Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (FreeJoint)client.CreateComponent(FreeJoint.Type);
            return Task.FromResult(0);
        }


        public virtual void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
        
        public xde.client.core.Joint Joint => m_icc;
    }
}
