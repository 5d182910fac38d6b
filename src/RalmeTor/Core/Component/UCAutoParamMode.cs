/*
 * Connects an AutoParamMode behaviour to a client AutoParamMode joint and exposes it as Joint.
 * Outside play mode, CreateInNoPlayModeAsync must run first to create m_icc through the client,
 * and only then can ConfigureInNoPlayMode apply the shared joint setup. ConfigureBehaviour leaves
 * the behaviour untouched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    internal class UCAutoParamMode : UnityComponent<AutoParamMode, XdeAutoParamMode>, IJointComponent
    {
        public Joint Joint { get { return m_icc; } }

        /// <summary>
        /// Play-mode configuration; the edit-mode variant below passes false instead.
        /// </summary>
        public override void Configure() { JointComponent.ConfigureJoint(this, true); }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, 
            Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map) { }

        public virtual Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (AutoParamMode)client.CreateComponent(AutoParamMode.Type);
            // Creation is synchronous; the completed task only fits the async signature.
            return Task.FromResult(0);
        }

        public virtual void ConfigureInNoPlayMode() { JointComponent.ConfigureJoint(this, false); }
    }
}
