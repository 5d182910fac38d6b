/*
 * Draws one external wrench of an efforts component as an arrow. Every frame it places
 * forceDisplay at the wrench frame and aims it along the stored force or its opposite. It then
 * scales and colours the arrow from green to red by the force magnitude relative to maxForce.
 */
using System;
using UnityEngine;
using Zenject;

using xde.unity.math;
using xde.control.serialisation;
using RalmeTor.Core;
using RalmeTor.Control.Component;

namespace RalmeTor.Control
{
    /// <summary>
    /// A Unity viewer of an external wrench of a Xde control efforts.
    /// </summary>
    public class XdeControlExternalWrenchViewer : MonoBehaviour
    {
        [Tooltip("The max scale of the display")]
        public float maxScale = 0.4f;

        [Tooltip("The efforts where the external wrench is defined")]
        public XdeControlEfforts efforts;

        [Tooltip("The max force at which the max scale is displayed")]
        public float maxForce = 50.0f;

        [Tooltip("The external wrench id to display")]
        public int extWrenchId;

        [Tooltip("Check this to display the opposite external wrench")]
        public bool showOpposite;

        [Tooltip("The display GO which position and scale will be updated")]
        public Transform forceDisplay;

        /// <summary>
        /// Filled once in Start, so forceDisplay must be assigned before Start runs.
        /// </summary>
        MeshRenderer[] forceDisplayRenderers;

        #region MonoBehaviour functions
        void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();
        }

        void Start()
        {
            forceDisplayRenderers = forceDisplay.GetComponentsInChildren<MeshRenderer>();
        }

        void Update()
        {
            if (efforts == null)
                return;

            // An id outside extWrench skips drawing, leaving the arrow where it was last placed.
            if (extWrenchId < 0 || extWrenchId >= efforts.extWrench.Count)
                return;

            Vector3 forceToDisplay = efforts.extWrench[extWrenchId].wrench.force;
            if (showOpposite)
            {
                forceToDisplay = -forceToDisplay;
            }

            Transform externalWrenchFrame = efforts.extWrench[extWrenchId].frame;
            forceDisplay.position = externalWrenchFrame.position;
            // The force is treated as frame-local, so TransformDirection turns it into a world
            // direction for the look-at target.
            forceDisplay.LookAt(externalWrenchFrame.position + externalWrenchFrame.TransformDirection(forceToDisplay));
            // E.g. a magnitude of 25 with maxForce 50 gives 0.5 and a scale of 0.5 × 0.4 = 0.2;
            // any force above maxForce is clamped to 1.
            float effortRatioToMax = Mathf.Min(forceToDisplay.magnitude / maxForce, 1.0f);
            forceDisplay.localScale = effortRatioToMax * maxScale * Vector3.one;

            // Ratio 0 is green, 1 is red, and 0.5 gives (0.5, 0.5, 0).
            Color forceColor = new Color(effortRatioToMax, 1.0f - effortRatioToMax, 0.0f);
            for (int i = 0; i < forceDisplayRenderers.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so the colour
                // change does not touch the shared asset.
                forceDisplayRenderers[i].material.color = forceColor;
            }
        }
        #endregion
    }
}
