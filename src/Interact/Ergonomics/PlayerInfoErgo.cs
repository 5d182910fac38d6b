/*
 * Extends PlayerInfo setup so that configuring a player also builds a fresh posture cotation panel
 * from the "Prefabs/ErgoCotation" resource. It then passes this player's cotation and exporter to
 * the popup inside that panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RalmeTor.Core.Collision;
using XdeNetwork;
using RalmeTor.Ergo;

namespace Interact.Ergonomics
{
    /// <summary>
    /// Inherits from the Player Info interface for ergonomics module
    /// </summary>
    public class PlayerInfoErgo : PlayerInfo
    {
        [SerializeField]
        private XdePostureCotation         m_postureCotation;
        [SerializeField]
        private XdePostureCotationExporter m_postureCotationExporter;

        public override void Configure(int p_playerID, XdeCollisionGroup p_collisionGroup)
        {
            // Base configuration runs first, and the panel is created afterwards.
            base.Configure(p_playerID, p_collisionGroup);

            CreateErgoCotationPanel();
        }

        private void CreateErgoCotationPanel()
        {
            // Any existing panel with this name is destroyed immediately, so each Configure call
            // replaces the previous panel instead of adding a second one.
            if (GameObject.Find("ErgoCotationPanel") != null)
            {
                DestroyImmediate(GameObject.Find("ErgoCotationPanel"));
            }

            GameObject t_menuPrefab = Instantiate(Resources.Load("Prefabs/ErgoCotation")) as GameObject;
            // The as cast yields null if the loaded asset is not a GameObject, and in that case no
            // panel is built.
            if (t_menuPrefab != null)
            {
                t_menuPrefab.name = "ErgoCotationPanel";
                // The prefab must contain a child named XdePostureCotationPopup, because Find
                // returns null otherwise and the next call would throw.
                var xdePostureCotationPopup = t_menuPrefab.transform.Find("XdePostureCotationPopup").GetComponentInChildren<XdePostureCotationPopup>();
                xdePostureCotationPopup.cotation = m_postureCotation;
                xdePostureCotationPopup.cotationExporter = m_postureCotationExporter;
                // the popup subscribes to their events as it is enabled, which Instantiate did before they were set
                xdePostureCotationPopup.enabled = false;
                xdePostureCotationPopup.enabled = true;
            }
        }
    }
}
