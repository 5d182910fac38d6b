/*
 * Menu button that spawns the ergonomic puppet prefab, or replaces the puppets already in the
 * scene. OnEnable collects the existing PuppetManikinManager objects, including inactive ones.
 * With two or more, the button is disabled; otherwise the label shows whether a puppet already
 * exists. A click passes those objects to SpawnOrDestroyPhysics with one spawn request and keeps
 * the returned objects as the new set. It then sets up the cotation panel, refreshes the label and
 * closes the menu.
 */
using System.Collections.Generic;
using System.Linq;
using Interact.Immersion.VRMenu;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interact.Ergonomics.Puppet
{
    internal class PuppetSpawnInvoker : MonoBehaviour
    {
        [SerializeField] private MenuController m_menuController;
        [SerializeField] private GameObject m_ergoPuppetPref;
        [SerializeField] private Button m_button;
        private List<GameObject> m_existingPuppetObjects;

        private EventTrigger m_trigger;

        private Text m_textTitle;

        private void OnEnable()
        {
            m_textTitle = m_button.GetComponentInChildren<Text>();
            m_trigger = m_button.GetComponent<EventTrigger>();
            m_button.onClick.AddListener(SpawnPuppet);

            m_existingPuppetObjects = new List<GameObject>();
            m_existingPuppetObjects.AddRange(
                FindObjectsByType<PuppetManikinManager>(
                        FindObjectsInactive.Include, FindObjectsSortMode.None)
                    .Select(x => x.gameObject)
                    .ToList()
            );

            // Two or more puppets disable the button. One shows "RESET\nPUPPET", and none shows
            // "PUPPET".
            if (m_existingPuppetObjects.Count >= 2)
            {
                EnableButton(false);
            }
            else
            {
                UpdateButtonLabel();
            }
        }

        private void OnDisable()
        {
            m_button.onClick.RemoveListener(SpawnPuppet);
        }


        private async void SpawnPuppet()
        {
            // The single puppet is placed 2 units along world z and turned 180 degrees about y.
            var spawnArgs = new[]
            {
                new PhysicsPrefabSpawner.SpawnPhysicArgs(
                    m_ergoPuppetPref, new Vector3(0,0,2), Quaternion.Euler(0, 180, 0))
            };
            var objs = await InteractPhysicsManager.Instance.PhysicsPrefabSpawner.SpawnOrDestroyPhysics(
                spawnArgs, m_existingPuppetObjects.ToArray()
            );

            // Only the returned objects are kept, so the next click replaces these.
            m_existingPuppetObjects.Clear();
            m_existingPuppetObjects.AddRange(objs);

            PuppetCotationInfo cotationInfo = null;

            // cotationInfo comes from the last object in objs; if that object has no
            // PuppetCotationInfo, configuration is skipped even when an earlier object had one.
            foreach (var obj in objs)
            {
                cotationInfo = obj.GetComponent<PuppetCotationInfo>();
            }
            if (cotationInfo)
            {
                PuppetCotationPanel.Configure(cotationInfo);
            }
            
            UpdateButtonLabel();
            m_menuController.CloseMenu();
        }

        private void UpdateButtonLabel()
        {
            if (m_existingPuppetObjects.Count > 0)
            {
                m_textTitle.text = "RESET\nPUPPET";
            }
            else
            {
                m_textTitle.text = "PUPPET";
            }
        }

        private void EnableButton(bool p_enabled)
        {
            m_button.interactable = p_enabled;
            m_trigger.enabled = p_enabled;
            // The title colour follows the button's own colour block, so the text dims along with
            // the disabled button.
            m_textTitle.color = p_enabled ? m_button.colors.normalColor : m_button.colors.disabledColor;
        }
    }
}
