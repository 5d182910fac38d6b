using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Velocity provider adapter: the velocity a script wrote is sent to the device each write.
    /// </summary>
    internal class UCVelocityProvider : UnityComponent<VelocityDevice, XdeVelocityProvider>
    {
        public override void Write()
        {
            m_icc?.write_velocity(m_behaviour.velocity);
        }
    }
}
