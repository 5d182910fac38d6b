/*
 * Builds a scrollable list with one button per TeleportationAnchor in the scene, sorted by object
 * name, where clicking a button asks that anchor to teleport the user. Populate runs on the first
 * enable that finds it not yet done, and can be called again to rebuild the list. It grows the
 * content rect when there are more anchors than m_maxItemsBeforeResize, removes existing children,
 * then creates a labelled button per anchor wired to the hover menu item and the anchor's visuals.
 * With no anchors, it adds one disabled hint button and turns off vertical scrolling.
 */
using Interact.Immersion.XRITK;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Interact.Immersion.VRMenu
{
    public class TeleportMenu : MonoBehaviour
    {
        public RectTransform m_contentParent;
        public Button m_buttonPrefab;
        public HoverMenuItem m_hoverItem;
        public GameObject m_menuButton;
        /// <summary>
        /// The content rect is resized only when the anchor count is strictly greater than this
        /// value.
        /// </summary>
        public int m_maxItemsBeforeResize;

        /// <summary>
        /// Set only at the end of Populate; the early return leaves it false, so a later enable
        /// tries again.
        /// </summary>
        bool m_initDone = false;

        bool m_clearExistingButtons = true; // For testing purposes; makes it easier to experiment with different settings. 
        List<TeleportationAnchor> m_Anchors = new List<TeleportationAnchor>();
        List<GameObject> m_RuntimeButtons = new List<GameObject>();

        private void OnEnable()
        {
            if (!m_initDone)
            {
                Populate();
            }
        }

        public void Populate()
        {
            m_Anchors.Clear();
            // With the default arguments, inactive anchors are not found.
            m_Anchors.AddRange(FindObjectsByType<TeleportationAnchor>(FindObjectsSortMode.InstanceID));
            // Ordinal comparison sorts by character code, so "Anchor10" comes before "Anchor2" and
            // upper-case names come before lower-case ones.
            m_Anchors.Sort((TeleportationAnchor a, TeleportationAnchor b) => { return String.Compare(a.gameObject.name, b.gameObject.name, StringComparison.Ordinal); });

            if (m_contentParent == null || m_buttonPrefab == null)
            {
                return;

            }

            // Calculate the necessary changed for anchor counts vs. size. 
            float t_spaceNeededPerButton = m_buttonPrefab.GetComponent<RectTransform>().sizeDelta.y + GetComponent<GridLayoutGroup>().spacing.y + 10;

            // Resize menus with item upper or lower limits.
            if (m_Anchors.Count > m_maxItemsBeforeResize)
            {
                // Example: a 40-high button plus 5 spacing plus 10 gives 55 per button, so 12
                // anchors need 660; the height becomes 660 and local y becomes -330.
                float t_neededSpace = m_Anchors.Count * t_spaceNeededPerButton;
                m_contentParent.localPosition = new Vector2(m_contentParent.localPosition.x, (t_neededSpace) / -2);
                m_contentParent.sizeDelta = new Vector2(m_contentParent.rect.width, t_neededSpace);
            }

            if (m_clearExistingButtons)
            {
                // Iterating backwards keeps the remaining indices valid while children are
                // destroyed.
                for (int i = m_contentParent.childCount - 1; i >= 0; i--)
                {
                    Transform t_child = m_contentParent.GetChild(i);

                    // In play mode Destroy is deferred to the end of the frame; outside play mode
                    // DestroyImmediate is used.
                    if (Application.isPlaying)
                    {
                        Destroy(t_child.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(t_child.gameObject);
                    }
                }

                // The runtime button list is cleared only together with the children, so it always
                // matches what was just removed.
                m_RuntimeButtons.Clear();
            }

            foreach (TeleportationAnchor l_anchor in m_Anchors)
            {
                // The local copy is what the click lambda captures, so each button is tied to its
                // own anchor.
                TeleportationAnchor t_anchor = l_anchor;
                AnchorVisuals t_visuals = t_anchor.GetComponent<AnchorVisuals>();

                // Passing false keeps the prefab's local layout values under the content parent.
                Button t_newButton = Instantiate(m_buttonPrefab, m_contentParent, false);
                t_newButton.gameObject.name = "TeleportButton_" + t_anchor.gameObject.name;

                // Give hover menu button referene to menu and animator reference to visuals. 
                t_newButton.GetComponent<HoverMenuTarget>().HoverMenuItem = m_hoverItem;
                // The visuals can be null when the anchor has no AnchorVisuals component.
                t_newButton.GetComponent<AnchorAnimHandler>().m_anchorVisuals = t_visuals;


                // Apply name-tag to button.
                Text t_buttonText = t_newButton.GetComponentInChildren<Text>();

                if (t_buttonText != null)
                {
                    t_buttonText.text = t_anchor.gameObject.name;
                }

                // Add Listener for teleport to the anchor. 
                t_newButton.onClick.AddListener(() =>
                    {
                        // Exceptions are caught and logged, so a failing teleport request does not
                        // escape the click handler.
                        try
                        {
                            t_anchor.RequestTeleport();
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("TeleportMenu: RequestTeleport failed for " + t_anchor.gameObject.name + ": " + e.Message);
                        }
                    });

                m_RuntimeButtons.Add(t_newButton.gameObject);
            }

            // If there are no anchors, let's give the user a hint as to how to make them. 
            // These are included in the addon, rather than the Interact XDK directly, so let us know we need one. 
            if (m_Anchors.Count == 0)
            {
                // The hint button is not interactable; it only shows its text.
                Button t_newButton = Instantiate(m_buttonPrefab, m_contentParent, false);
                t_newButton.gameObject.name = "PlaceHolderNoTP";
                t_newButton.interactable = false;
                t_newButton.GetComponentInChildren<Text>().text = "You can create TP Anchors in INTERACT Menu";

                // Vertical scrolling is turned off on the nearest ScrollRect above this menu.
                GetComponentInParent<ScrollRect>().vertical = false;
            }

            // Reached on the normal path, including when no anchors were found.
            m_initDone = true;
        }

        public void HideMenuButton()
        {
            // Hides only the button object assigned in the inspector; the menu itself is
            // unaffected.
            m_menuButton.SetActive(false);
        }
    }
}
