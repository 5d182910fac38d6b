/*
 * Finds the circular beams that touch a sphere with the SphereOverlap's radius, centred at this
 * object's position, among the beams held by a CircularBeamCache. Each beam must first pass a
 * coarse test against its renderer bounds and then a distance test against its graphical
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;


namespace Interact.Immersion.Overlap
{
    [RequireComponent(typeof(SphereOverlap))]
    public class CircularBeamOverlap : MonoBehaviour
    {
        [SerializeField] private CircularBeamCache m_cache;

        private SphereOverlap m_sphereOverlap;

        private void Awake()
        {
            m_sphereOverlap = GetComponent<SphereOverlap>();
            // Falls back to a cache on a parent object; if there is none, Run yields nothing.
            if (!m_cache) {
                m_cache = GetComponentInParent<CircularBeamCache>();
            }
        }

        /// <summary>
        /// Lazy iterator: nothing is checked until the result is enumerated, and the break yields
        /// each beam at most once.
        /// </summary>
        public IEnumerable<XdeCircularBeam> Run()
        {
            if (m_sphereOverlap)
            {
                if (!m_cache) {
                    yield break;
                }

                // Bounds takes a full size, so this box is the sphere's diameter wide;
                // it is only a coarse first filter.
                Bounds l_selfBounds = new Bounds(transform.position, 2f * m_sphereOverlap.Radius * Vector3.one);
                
                foreach (var b in m_cache.Items) {
                    if (b.GetComponent<MeshRenderer>().bounds.Intersects(
                            l_selfBounds)) {
                        float l_radiusSum = b.beamMaterial.Radius + m_sphereOverlap.Radius;
                        // The squared comparison avoids a square root. Example: a beam radius of
                        // 0.02 and a sphere radius of 0.15 give 0.0289, so a point 0.16 away
                        // (0.0256) counts as a hit.
                        float l_threshold = l_radiusSum * l_radiusSum;
                        if (b.GraphicalPositions != null) {
                            foreach (var p in b.GraphicalPositions) {
                                Vector3 l_pos = p.position;
                                if ((l_selfBounds.center - l_pos).sqrMagnitude < l_threshold) {
                                    yield return b;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
