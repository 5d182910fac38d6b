/*
 * Couples two hinge joints into a snake joint client component. Configure (play mode) and
 * ConfigureInNoPlayMode both require both controlling joints to be enabled in the hierarchy, and
 * then call ConfigureInternal. It runs the shared joint setup, requires each hinge to be reduced,
 * and assigns the hinges and the snake axis. The two paths differ only in where the hinge client
 * components come from. ConfigureBehaviour copies the axis from a component back onto the
 * behaviour.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCSnakeJoint : UnityComponent<xde.client.core.SnakeJoint, XdeSnakeJoint>, IJointComponent
    {
        public xde.client.core.Joint Joint => m_icc;

        /// <summary>
        /// The shared joint setup runs before the reduced checks, so it has already been applied
        /// when a check throws. A null hinge, as from a failed cast in no-play mode, throws
        /// NullReferenceException at p_reduced.
        /// </summary>
        private void ConfigureInternal(xde.client.core.HingeJoint first_joint, xde.client.core.HingeJoint second_joint, bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);
            if (!first_joint.p_reduced)
                throw new System.Exception("Snake Joint : first joint <" + first_joint.p_name + "> is not reduced");
            if (!second_joint.p_reduced)
                throw new System.Exception("Snake Joint : second joint <" + second_joint.p_name + "> is not reduced");
            m_icc.hinge_joint_1 = first_joint;
            m_icc.hinge_joint_2 = second_joint;
            m_icc.p_snake_axis = m_behaviour.axis;
        }

        public override void Configure()
        {
            // A missing or disabled controlling joint stops configuration with an exception naming
            // this snake joint.
            if(!XdeBehaviour.EnabledInHierarchy(m_behaviour.firstControllingJoint))
                throw new System.Exception("SnakeJoint <" + m_behaviour.name + "> doesn't have a first hinge");
            if (!XdeBehaviour.EnabledInHierarchy(m_behaviour.secondControllingJoint))
                throw new System.Exception("SnakeJoint <" + m_behaviour.name + "> doesn't have a second hinge");

            ConfigureInternal(m_behaviour.firstControllingJoint.Component.ClientComponent,m_behaviour.secondControllingJoint.Component.ClientComponent,true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, System.Collections.Generic.Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            xde.client.core.SnakeJoint comp = component as xde.client.core.SnakeJoint;
            JointComponent.ConfigureBehaviour(behaviour as XdeSnakeJoint, comp, map);
            (behaviour as XdeSnakeJoint).axis = comp.p_snake_axis;
        }

        /// <summary>
        /// Virtual, so subclasses can create a different client component; the cast throws if the
        /// client returns another type.
        /// </summary>
        public virtual Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.SnakeJoint)client.CreateComponent(xde.client.core.SnakeJoint.Type);
            return Task.FromResult(0);
        }

        public virtual void ConfigureInNoPlayMode()
        {
            if (!XdeBehaviour.EnabledInHierarchy(m_behaviour.firstControllingJoint))
                throw new System.Exception("SnakeJoint <" + m_behaviour.name + "> doesn't have a first hinge");
            if (!XdeBehaviour.EnabledInHierarchy(m_behaviour.secondControllingJoint))
                throw new System.Exception("SnakeJoint <" + m_behaviour.name + "> doesn't have a second hinge");

            //Client components exists but may not be assigned to the behaviour
            xde.client.IClientComponent c1 = m_behaviour.firstControllingJoint.GetClientComponentForResolve();
            xde.client.IClientComponent c2 = m_behaviour.secondControllingJoint.GetClientComponentForResolve();

            // The as casts give null for components that are not HingeJoints, and
            // ConfigureInternal then throws.
            ConfigureInternal(c1 as xde.client.core.HingeJoint, c2 as xde.client.core.HingeJoint,false);
        }
    }
}
