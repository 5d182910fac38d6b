using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Transform skeleton device adapter: each write sends the world poses of the tracker transforms as the device's
    /// bones (bone i is trackers[i]); a device without trackers sends none.
    /// </summary>
    internal class UCTransformSkeletonDevice : UnityComponent<TransformSkeletonDevice, XdeTransformSkeletonDevice>
    {
        public override void Write()
        {
            if (m_icc == null || m_behaviour.trackers.Count == 0)
                return;
            var bones = new xde_types.vector_displacementd { positions = new XSMList<xde.unity.math.Displacementd>() };
            foreach (UnityEngine.Transform tracker in m_behaviour.trackers)
                bones.positions.Add(xde.unity.math.Displacementd.FromTransformWorld(tracker));
            m_icc.write_bones(bones);
        }
    }
}
