/*
 * Shows hover, grab and disabled states on the two puppet platform meshes by swapping their shared
 * materials and renderer visibility. Laser pointer hits feed HoveredPlatform, and the
 * PlatformController's grab, ungrab and enable events feed GrabbedPlatform and EnablePlatform.
 * While a platform is held, hover updates are unsubscribed so they cannot repaint it, and the
 * other platform's renderer is hidden. On release, the hover subscription is restored and the
 * pointer's current hit is applied again. m_platformDisabled makes the hover and grab paths leave
 * the disabled material in place.
 */
using System.Linq;
using Interact.Immersion.Modes;
using Interact.Immersion.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace Interact.Ergonomics.Puppet
{
    internal class PuppetPlatformStateManager : MonoBehaviour
    {
        /// <summary>
        /// Found in OnEnable rather than serialized: it is the pointer whose parent carries
        /// VRLaserGrabMode.
        /// </summary>
        private LaserPointer m_laserPointer;
        [SerializeField] private PlatformController m_puppetPlatformGrabbable;
        [SerializeField] private Transform m_puppetInnerPlatform;
        [SerializeField] private Transform m_puppetOuterPlatform;

        [SerializeField] private Material m_innerDefaultMaterial;

        /// <summary>
        /// These attributes let values saved under the older field names load into this field.
        /// </summary>
        [FormerlySerializedAs("m_outerTefaultMaterial")] [FormerlySerializedAs("m_defaultMaterial")] [SerializeField]
        private Material m_outerDefaultMaterial;

        [SerializeField] private Material m_innerHoverMaterial;
        [SerializeField] private Material m_outerHoverMaterial;
        [SerializeField] private Material m_innerGrabbedMaterial;
        [SerializeField] private Material m_outerGrabbedMaterial;
        [SerializeField] private Material m_disabledMaterial;

        private MeshRenderer m_innerPlatformRenderer;
        private MeshRenderer m_outerPlatformRenderer;

        /// <summary>
        /// Set only by EnablePlatform. While true, the hover setter does nothing at all, and the
        /// grab setter still toggles renderers but skips material changes.
        /// </summary>
        private bool m_platformDisabled;

        private Transform m_hoveredPlatform;
        private Transform m_grabbedPlatform;

        /// <summary>
        /// The setter recolours both platforms so that at most one shows its hover material. For
        /// example, hovering the inner platform gives inner hover with outer default. Any transform
        /// that is neither platform clears the stored value to null and restores both defaults.
        /// While disabled, even the stored value is left unchanged.
        /// </summary>
        private Transform HoveredPlatform
        {
            get => m_hoveredPlatform;
            set
            {
                if (m_platformDisabled)
                {
                    return;
                }

                if (value == m_puppetInnerPlatform)
                {
                    m_innerPlatformRenderer.sharedMaterial = m_innerHoverMaterial;
                    m_outerPlatformRenderer.sharedMaterial = m_outerDefaultMaterial;
                    m_hoveredPlatform = value;
                }
                else if (value == m_puppetOuterPlatform)
                {
                    m_innerPlatformRenderer.sharedMaterial = m_innerDefaultMaterial;
                    m_outerPlatformRenderer.sharedMaterial = m_outerHoverMaterial;
                    m_hoveredPlatform = value;
                }
                else
                {
                    m_innerPlatformRenderer.sharedMaterial = m_innerDefaultMaterial;
                    m_outerPlatformRenderer.sharedMaterial = m_outerDefaultMaterial;
                    m_hoveredPlatform = null;
                }
            }
        }

        /// <summary>
        /// Grabbing a platform gives it its grabbed material and hides the other platform's
        /// renderer. Assigning null, or any other transform, reapplies the hover material to a
        /// still-hovered platform and shows both renderers. It does not reset the grabbed
        /// platform's material; HandleUngrabbedPlatform follows with a HoveredPlatform assignment
        /// that does.
        /// </summary>
        private Transform GrabbedPlatform
        {
            get => m_grabbedPlatform;
            set
            {
                if (value == m_puppetInnerPlatform)
                {
                    if (!m_platformDisabled)
                    {
                        m_innerPlatformRenderer.sharedMaterial = m_innerGrabbedMaterial;
                    }

                    m_outerPlatformRenderer.enabled = false;
                    m_grabbedPlatform = value;
                }
                else if (value == m_puppetOuterPlatform)
                {
                    if (!m_platformDisabled)
                    {
                        m_outerPlatformRenderer.sharedMaterial = m_outerGrabbedMaterial;
                    }

                    m_innerPlatformRenderer.enabled = false;
                    m_grabbedPlatform = value;
                }
                else
                {
                    if (HoveredPlatform != null)
                    {
                        if (HoveredPlatform == m_puppetInnerPlatform)
                        {
                            if (!m_platformDisabled)
                            {
                                m_innerPlatformRenderer.sharedMaterial = m_innerHoverMaterial;
                            }
                        }
                        else if (HoveredPlatform == m_puppetOuterPlatform)
                        {
                            if (!m_platformDisabled)
                            {
                                m_outerPlatformRenderer.sharedMaterial = m_outerHoverMaterial;
                            }
                        }
                    }

                    m_outerPlatformRenderer.enabled = true;
                    m_innerPlatformRenderer.enabled = true;
                    m_grabbedPlatform = null;
                }
            }
        }

        private void OnEnable()
        {
            // FindObjectsInactive.Include also finds pointers on inactive objects, such as a grab
            // mode that is currently switched off.
            var laserPointers = FindObjectsByType<LaserPointer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // First returns the first pointer whose parent has VRLaserGrabMode; if none matches,
            // First throws.
            if (laserPointers.Length != 0)
                m_laserPointer =
                    laserPointers
                        .First(p_lp => p_lp.transform.parent.GetComponent<VRLaserGrabMode>());

            // Both platforms are expected to carry a MeshRenderer on the same object; these cached
            // renderers are used by every state change.
            m_innerPlatformRenderer = m_puppetInnerPlatform.GetComponent<MeshRenderer>();
            m_outerPlatformRenderer = m_puppetOuterPlatform.GetComponent<MeshRenderer>();

            // The subscriptions made here are removed in OnDestroy, not in OnDisable.
            m_laserPointer.NewObjectHit += HandleHoverState;
            m_puppetPlatformGrabbable.PlatformGrabbed += HandleGrabState;
            m_puppetPlatformGrabbable.PlatformUngrabbed += HandleUngrabbedPlatform;
            m_puppetPlatformGrabbable.PlatformEnabled += EnablePlatform;
        }

        private void OnDestroy()
        {
            m_laserPointer.NewObjectHit -= HandleHoverState;
            m_puppetPlatformGrabbable.PlatformGrabbed -= HandleGrabState;
            m_puppetPlatformGrabbable.PlatformUngrabbed -= HandleUngrabbedPlatform;
            m_puppetPlatformGrabbable.PlatformEnabled -= EnablePlatform;
        }

        private void HandleHoverState(Transform p_transform)
        {
            HoveredPlatform = p_transform;
        }

        private void HandleGrabState(Transform p_transform)
        {
            // Hover events are ignored while a platform is held, so pointer hits cannot overwrite
            // the grabbed material.
            m_laserPointer.NewObjectHit -= HandleHoverState;
            GrabbedPlatform = p_transform;
        }

        /// <summary>
        /// The order matters. Clearing the grab first re-shows both renderers, then hover is
        /// resubscribed, then the current hit is applied so both materials match what the pointer
        /// is on now.
        /// </summary>
        private void HandleUngrabbedPlatform()
        {
            GrabbedPlatform = null;
            m_laserPointer.NewObjectHit += HandleHoverState;
            HoveredPlatform = m_laserPointer.CurrentHit.transform;
        }

        private void EnablePlatform(bool p_value)
        {
            // Re-enabling puts both platforms on their default materials; any hover is shown only
            // after the next hit event.
            m_platformDisabled = !p_value;
            m_innerPlatformRenderer.sharedMaterial = p_value ? m_innerDefaultMaterial : m_disabledMaterial;
            m_outerPlatformRenderer.sharedMaterial = p_value ? m_outerDefaultMaterial : m_disabledMaterial;
        }
    }
}
