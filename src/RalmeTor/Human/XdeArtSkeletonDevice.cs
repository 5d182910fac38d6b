using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    /// <summary>
    /// ART body tracking as a skeleton device. With useArtHuman the device reports the 21 bones of
    /// the ART human model; without it, the 14 targets of the classic ART set-up (see
    /// XdeHumanTracker's bone mapping).
    /// </summary>
    [AddComponentMenu("XDE/Human/ART Skeleton Device")]
    public class XdeArtSkeletonDevice : XdeSkeletonDevice
    {
        public bool useArtHuman = false;
    }
}
