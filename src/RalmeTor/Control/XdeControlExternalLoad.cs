/*
 * Each frame while the scene simulation is active, turns a mass into a weight of mass times
 * gravity along world Y, rotates it into the wrench's frame (or its body when no frame is set),
 * and writes it into the chosen external wrench of the efforts.
 */
using System;
using UnityEngine;

using xde.unity.math;
using xde.control;
using RalmeTor.Core;

namespace RalmeTor.Control
{
    /// <summary>
    /// External wrench load
    /// </summary>
    public class XdeControlExternalLoad : MonoBehaviour
    {
        [Tooltip("The mass input (kg) to compute the external force to apply")]
        public float mass = 10.0f;

        [Tooltip("The efforts where the external wrench is defined")]
        public XdeControlEfforts efforts;

        [Tooltip("The external wrench id to update")]
        public int extWrenchId;

        /// <summary>
        /// Used as is when Awake finds no scene; otherwise Awake replaces it with the scene's
        /// gravity.
        /// </summary>
        float gravity = 9.81f;
        XdeScene xdeScene;

        #region MonoBehaviour functions
        void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();
        }

        void Awake()
        {
            xdeScene = XdeScene.Instance;
            if (xdeScene != null)
            {
                gravity = (float)xdeScene.gravity;
            }
        }

        void Update()
        {
            if (efforts == null)
                return;

            // An id outside extWrench leaves the wrench untouched, so ids must be refreshed when
            // wrenches are removed.
            if (extWrenchId < 0 || extWrenchId >= efforts.extWrench.Count)
                return;

            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE) {
                return;
            }

            Vector3 weight = new Vector3(0.0f, mass * gravity, 0.0f);
            // E.g. mass 10 and gravity 9.81 give (0, 98.1, 0) in world, then expressed in the
            // frame's local axes.
            Vector3 localwExt = Quaternion.Inverse((efforts.extWrench[extWrenchId].frame != null ? efforts.extWrench[extWrenchId].frame : efforts.extWrench[extWrenchId].body.transform).rotation) * weight;

            // Only the last three wrench components receive the rotated weight; the first three
            // are zeroed.
            efforts.SetWext(extWrenchId, new xde.unity.math.Wrench(0.0f, 0.0f, 0.0f, localwExt.x, localwExt.y, localwExt.z));
        }
        #endregion
    }
}
