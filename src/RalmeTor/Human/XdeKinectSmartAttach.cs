using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    /// <summary>
    /// Settings of the automatic attach of Kinect tracked skeletons: one entry per tracker, with
    /// whether it is detached when the skeleton is no longer visible. Both arrays are kept the
    /// same length by the inspector.
    /// </summary>
    [AddComponentMenu("XDE/Human/Kinect Smart Attach")]
    public class XdeKinectSmartAttach : MonoBehaviour
    {
        public XdeSkeletonTracker[] skeletonTrackers = new XdeSkeletonTracker[0];
        public bool[] detachWhenNotVisible = new bool[0];
        public float attachTimer = 0.5f;
        public float detachTimer = 0.5f;
    }
}
