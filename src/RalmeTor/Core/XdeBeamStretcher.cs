/*
 * Lengthens a circular beam in small steps and lets it settle between them. Each step rebuilds the
 * node reference positions along the straight line between the first and last reference node.
 * InitState must run first: it captures the original references, the initial length, the node
 * count and the line's end points. IncreaseLength only sets a target relative stretch and raises
 * runStretch. Each Update then calls CheckStrech, which counts down a cool-down and, once every
 * monitored node speed is at or below speedThreshold, adds one intermediate step and pushes the
 * new positions through the injected component. The permission filter gates both the command and
 * each step.
 */
using System;
using UnityEngine;
using xde;
using xde.unity.math;
using xde.unity.utils;
using xde_types;
using RalmeTor.Core.Monitoring;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Beam Stretcher")]
    public class XdeBeamStretcher : XdeBehaviour, IXdePermissionUser
    {
        public enum StretchMode
        {
            RelativeSize,
            Length
        }

        [Inject]
        private Component.UCBeamStretcher m_component;
        /// <summary>
        /// Found in Awake by UpdatePermission; when it is null, CheckPermission allows everything.
        /// </summary>
        private IXdePermissionFilter permissionFilter;


        public override Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public XdeCircularBeam beam;
        public XdeBeamVelocityMonitor velMonitor;

        [Tooltip("Operation mode for beam stretching, relative to initial length or in absolute value")]
        public StretchMode stretchMode = StretchMode.RelativeSize;
        
        [Tooltip("In RelativeSize  mode, the length added to the beam when a lengthen command is called")]
        public float relativeSizeIncrement = 0.1f;
        
        [Tooltip("In Length mode, the length added to the beam when a lengthen command is called")]
        public float lengthIncrement;

        [Tooltip("Speed above which the stretcher won't try to add more length to a beam")]
        public float speedThreshold = 0.001f;

        [Tooltip("Amount of relative beam length added in atomic steps with speed threshold checks in between")]
        public float intermediateSizeIncrement = 0.01f;


        /// <summary>
        /// The next three fields show stretching progress in the inspector: the relative stretch
        /// reached so far, the target and whether a stretch is running.
        /// </summary>
        [ReadOnly]
        public float relStretching;
        [ReadOnly]
        public float targetStretching;
        [ReadOnly]
        public bool runStretch;

        /// <summary>
        /// Frames left to wait after a step before velocities are checked again; it starts at 0, so
        /// the first check happens on the first Update.
        /// </summary>
        int coolDownSteps;

        float initialLength;
        int nbNodes;
        Vector3 straightStart;
        Vector3 straightEnd;

        /// <summary>
        /// The originals keep each node's orientation; the stretched list is rebuilt from them at
        /// every step.
        /// </summary>
        vector_displacementd originalReferences;
        vector_displacementd strechedReferences;

        [Inject]
        void Register()
        {
            // Disabled behaviours are never registered with the component.
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);
        }


        public void Reset()
        {
            beam = GetComponent<XdeCircularBeam>();
        }

        void Awake()
        {
            UpdatePermission();
        }

        public vector_displacementd StretchedPositions
        {
            get
            {
                return strechedReferences;
            }
        }

        public float CurrentLength
        {
            get
            {
                // Relative stretch scales the length captured in InitState, e.g. relStretching
                // 0.25 with initialLength 2 gives 2.5.
                return (1 + relStretching) * initialLength;
            }
        }


        public void InitState()
        {
            if (!EnabledInHierarchy(velMonitor))
                Debug.LogWarning("<XdeBeam Stretcher> Beam velocity monitor not available, stretching can't't be performed",this);


            relStretching = 0;

            Displacement[] refDisps = beam.ReferenceDisplacement;
            originalReferences = xde_vector_displacementd.default_value();
            strechedReferences = xde_vector_displacementd.default_value();

            // On a missing reference configuration the originals stay empty and the length, node
            // count and end points keep their previous values.
            if (refDisps == null)
            {
                Debug.LogError("Xde Beam Stretcher : invalid start configuration, aborting",this);
                return;
            }

            foreach (var d in refDisps)
                originalReferences.positions.Add(Displacementd.CastAndNormalize(d));


            beam.UpdateLengths();
            initialLength = beam.BeamLength;
            nbNodes = beam.NbNodes;

            // Only the first and last references define the stretch line, and the start stays
            // fixed, so the beam grows from its end side.
            straightStart = refDisps[0].position;
            straightEnd = refDisps[nbNodes - 1].position;
        }

        public void IncreaseLength()
        {
            if (!CheckPermission())
                return;

            if (!EnabledInHierarchy(velMonitor))
                return;

            switch (stretchMode)
            {    
                case StretchMode.RelativeSize:
                    // The target is counted from the stretch reached so far, so a call during a
                    // running stretch replaces the previous target rather than adding to it.
                    targetStretching = relStretching + relativeSizeIncrement;
                    break;

                case StretchMode.Length:
                    // An absolute length becomes a relative stretch, e.g. lengthIncrement 0.5 on
                    // initialLength 2 adds 0.25.
                    targetStretching = relStretching + lengthIncrement / initialLength;
                    break;
            }
            

            runStretch = true;
        }

        private void IncrementalIncreaseLength()
        {
            if (!CheckPermission())
                return;

            if (!EnabledInHierarchy(velMonitor))
                return;

            // Stretching stops once relStretching reaches or passes the target, so it can end up
            // to one intermediate step above it.
            relStretching += intermediateSizeIncrement;

            // Nodes are spaced evenly, e.g. initialLength 2, relStretching 0.1 and 11 nodes give
            // (1.1 × 2) / 10 = 0.22 between nodes.
            float newLengthStep = ((relStretching + 1)*initialLength) / (nbNodes - 1);
            Vector3 xcenter = straightEnd - straightStart;
            xcenter.Normalize();

            strechedReferences = xde_vector_displacementd.default_value(); // a new value each step: the client sends a reference only when it differs from the last one sent
            for (int i = 0; i < nbNodes; i++)
            {
                // Orientation is copied from the original reference; only the position is
                // replaced.
                Displacementd newDisp = originalReferences.positions[i];
                newDisp.position = (Vector3d)(straightStart + i * newLengthStep * xcenter);
                strechedReferences.positions.Add(newDisp);
            }
            
            m_component.UpdatePositions();
            coolDownSteps = 5; //arbitrary value for now

        }

        private bool CheckStrech()
        {
            // Returns false while the target is not yet reached, so Update keeps runStretch
            // raised.
            if (relStretching < targetStretching)
            {
                //wait for beam to relax a bit
                if(coolDownSteps > 0)
                    coolDownSteps--;
                else if (CheckVelocities())
                    IncrementalIncreaseLength();

                return false;
            }

            return true;
        }

        private bool CheckVelocities()
        {
            if (!EnabledInHierarchy(velMonitor))
                return false;

            // A single node moving faster than the threshold blocks the step.
            foreach (var vel in velMonitor.velocities)
            {
                if (vel.linearVelocity.magnitude > speedThreshold)
                {
                    return false;
                }
            }

            return true;
        }

        void Update()
        {
            if(runStretch && CheckStrech())
                runStretch = false;
        }

        #region PERMISSION

        public bool CheckPermission()
        {
            bool permission = true;
            if (permissionFilter != null)
                permission = permissionFilter.HasPermission();

            return permission;
        }



        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        #endregion
    }
}
