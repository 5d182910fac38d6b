/*
 * Component that hosts a DesktopNavigationController. Awake builds one Navigation per selectable
 * scheme, creates the shared Target and the controller, and binds the camera. OnEnable, OnDisable
 * and Update then forward enabling, disabling and per-frame ticking to the controller, and
 * OnValidate pushes inspector edits to the live controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable 0219 

namespace Interact.Immersion.DesktopNavigation
{
    internal class DesktopNavigation : MonoBehaviour
    {
        #region Fields

        [SerializeField] private Transform m_rootCamera;
        [SerializeField] private NavigationSoftware m_navigation;
        [SerializeField] private Navigation.NavigationCursors m_cursors;
        //LOGIC
        private DesktopNavigationController m_navigationController;
        /// <summary>
        /// Each value needs an entry in the Awake dictionary, because lookups by the selected value
        /// use the indexer and throw on a missing key.
        /// </summary>
        private enum NavigationSoftware
        {
            UNITY,
            CATIA,
            INVENTOR,
            REVIT,
            SOLIDWORKS,
            SKETCHUP
        }
       
        [Range(0.5f, 3.0f)]
        [SerializeField] private float m_sensitivity = 1.0f;
        

        #endregion
        
        #region Private methods

        /// <summary>
        ///  Interact Navigations for each software.
        /// </summary>
        private Dictionary<NavigationSoftware, Navigation> m_interactNavigations;
        
        private void Awake()
        {
            m_interactNavigations = new Dictionary<NavigationSoftware, Navigation> {
                {NavigationSoftware.UNITY, new UnityNavigation()}, 
                {NavigationSoftware.CATIA, new CatiaNavigation()}, 
                {NavigationSoftware.INVENTOR, new InventorNavigation()},
                {NavigationSoftware.REVIT, new RevitNavigation()},
                {NavigationSoftware.SOLIDWORKS, new SolidworksNavigation()},
                {NavigationSoftware.SKETCHUP, new SketchupNavigation()},
            };
            
            Target target = new Target();
            
            // The controller initializes the chosen navigation before any camera is set, so
            // SetCamera follows to place the target ten units ahead in perspective and to reset
            // the navigation with the camera.
            m_navigationController = new DesktopNavigationController(m_interactNavigations[m_navigation], target, m_cursors);
            
            m_navigationController.SetCamera(m_rootCamera);
            
            // Written through the Navigation type, so the value is shared and the last component
            // to set it wins.
            Navigation.UserSensitivity = m_sensitivity;
        }

        #endregion
        
        #region Engine Methods

        private void OnEnable()
        {
            m_navigationController.EnableNavigation();
        }
        
        private void OnDisable()
        {
            m_navigationController.DisableNavigation();
        }
        
        private void Update()
        {
            m_navigationController.UpdateNavigation();
        }
        
        private void OnValidate()
        {
            // The controller is null before Awake has run, so edits made before that are picked up
            // only by Awake.
            if (m_navigationController != null)
            {
                if (m_rootCamera != m_navigationController.RootCamera)
                    m_navigationController.SetCamera(m_rootCamera);

                // Re-initializes the selected navigation on every inspector change, even when the
                // selection is unchanged.
                m_navigationController.SetNavigation(m_interactNavigations[m_navigation]);

                Navigation.UserSensitivity = m_sensitivity;
            }
        }

        #endregion
    }
}
