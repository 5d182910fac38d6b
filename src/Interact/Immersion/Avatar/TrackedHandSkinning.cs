using xde.unity.math;

using System.Collections.Generic;

using UnityEngine;



namespace Interact.Immersion.Avatar
{
    public class TrackedHandSkinning : MonoBehaviour
    {
        public bool m_shiftRotations = false;

        public List<Transform> m_trackers = null;
        public List<Transform> m_skinBones = null;
        public List<Displacement> m_offsets = null;

        private void Update()
        {
            UpdateTrackedSkinBones();
        }

        private void UpdateTrackedSkinBones()
        {
            // Bones with no matching tracker or offset, or with a null entry, are skipped rather
            // than throwing, so the lists may differ in length.
            for (int i=0; i<m_skinBones.Count; ++i)
            {
                if (m_skinBones[i]!= null && i < m_trackers.Count && m_trackers[i] != null && i < m_offsets.Count)
                {
                    Displacement displacement = Displacement.FromTransformWorld(m_trackers[i].transform);

                    // Indices that are not a multiple of 4 take the rotation of the next tracker.
                    // When m_trackers has no entry at i + 1, the bone keeps its own tracker's rotation.
                    if( i % 4 != 0 && m_shiftRotations && i + 1 < m_trackers.Count)
                    {
                        displacement.rotation = Displacement.FromTransformWorld(m_trackers[i + 1].transform).rotation;
                    }
                  
                    // The offset is applied in the tracker's local frame, on the right of the
                    // product.
                    displacement = displacement*m_offsets[i];
                    displacement.ToTransformWorld(m_skinBones[i].transform);
                }
            }
        }
    }
}
