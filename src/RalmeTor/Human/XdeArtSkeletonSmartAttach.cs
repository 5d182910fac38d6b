using UnityEngine;

namespace RalmeTor.Human
{
    /// <summary>
    /// Settings of the automatic attach of an ART tracked skeleton: the skeleton is attached after
    /// being tracked for attachTimer seconds and detached after being lost for detachTimer seconds
    /// (when detachWhenNotVisible). Edited by its inspector under "Advanced".
    /// </summary>
    [AddComponentMenu("XDE/Human/ART Skeleton Smart Attach")]
    public class XdeArtSkeletonSmartAttach : MonoBehaviour
    {
        [HideInInspector]
        public float attachTimer = 0.5f;
        [HideInInspector]
        public float detachTimer = 0.5f;
        [HideInInspector]
        public bool detachWhenNotVisible = false;
    }
}
