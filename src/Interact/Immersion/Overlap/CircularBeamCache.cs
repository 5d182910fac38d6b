/*
 * Collects every XdeCircularBeam in the scene once in Awake, inactive ones included and in no set
 * order; beams created later are not added.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;


namespace Interact.Immersion.Overlap
{
    public class CircularBeamCache : MonoBehaviour
    {

        private List<XdeCircularBeam> m_items;
        public IReadOnlyList<XdeCircularBeam> Items => m_items;

        private void Awake()
        {
            m_items =
                new List<XdeCircularBeam>(FindObjectsByType<XdeCircularBeam>(FindObjectsInactive.Include, FindObjectsSortMode.None));
        }
    }
}
