/*
 * Holds a posture cotation and its exporter and hands both to the popup inside a spawned
 * ergonomics panel.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Ergo;

namespace Interact.Ergonomics.Puppet
{
    public class PuppetCotationInfo : MonoBehaviour
    {
        [SerializeField] private XdePostureCotation m_postureCotation;
        [SerializeField] private XdePostureCotationExporter m_postureCotationExporter;

        public void Configure(GameObject p_ergoCotation)
        {

            // A null or destroyed panel is ignored. Otherwise the popup must sit under a child
            // named XdePostureCotationPopup, or Find returns null and the chained call throws.
            if (p_ergoCotation)
            {
                XdePostureCotationPopup l_cotationPopup = p_ergoCotation.transform
                          .Find("XdePostureCotationPopup").GetComponentInChildren<XdePostureCotationPopup>();

                l_cotationPopup.cotation = m_postureCotation;
                l_cotationPopup.cotationExporter = m_postureCotationExporter;
                // the popup subscribes to their events as it is enabled, which Instantiate did before they were set
                l_cotationPopup.enabled = false;
                l_cotationPopup.enabled = true;
            }
        }
    }
}
