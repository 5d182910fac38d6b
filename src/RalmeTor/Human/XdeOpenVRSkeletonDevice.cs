using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    /// <summary>
    /// OpenVR trackers as a skeleton device. With useTrackerRoles the trackers are identified by
    /// the role set on them (13 bones); without it, by their order (8 bones), as XdeHumanTracker's
    /// bone mapping reads them.
    /// </summary>
    [AddComponentMenu("XDE/Human/OpenVR Skeleton Device")]
    public class XdeOpenVRSkeletonDevice : XdeSkeletonDevice
    {
        public bool useTrackerRoles = false;
    }
}
