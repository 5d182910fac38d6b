using UnityEngine;
using System;
using RalmeTor.Core.Component;
using xde.client.core;
using xde;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Core
{
    /*! Enum defining the kinematic reduction status of a joint.
     */
    public enum ReductionMode
    {
        AUTO, REDUCED, NOT_REDUCED
    }

    /*! \brief Abstract joint class for actuated and passive joints.
     * 
     * <p>Abstract class which represents the mechanical links between rigid bodies.</p>
     */
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AddComponentMenu("")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/kinematic_joint16.png")]
    public class XdeJoint : XdeBehaviour
    {
        #region DELEGATE FUNCTIONS

        public delegate void RegisterAxis(XdeJoint j);

        public static event RegisterAxis OnRegisterPickAxisCallback;

        #endregion

        #region INTERNALS

        // Associated joint structure in XDE
        IJointComponent m_joint;

        #endregion

        #region POST-MORTEM ANALYSIS REPORT

        [NonSerialized]
        public int cycleId = -1; 
        [NonSerialized]
        public int graphConfigurationVersion = -1;

        [NonSerialized]
        public bool reductionIssue;

        [NonSerialized]
        public bool cyclePresent;

        [NonSerialized]
        public bool geometryIssue;

        #endregion

        #region INITIALIZATION

        void OnEnable()
        {
            // Forces the post-mortem graph data to be recomputed after the joint is re-enabled.
            graphConfigurationVersion = -1;
            // In edit mode, enabling or disabling a joint changes the kinematic graph, so the
            // analysis is marked dirty and its configuration version is bumped.
            if (Application.isEditor && !Application.isPlaying)
            {
                XdeGraphAnalysis.SetDirty();
                XdeGraphAnalysis.BumpConfiguration();
            }
        }

        protected void OnDisable()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                XdeGraphAnalysis.SetDirty();
                XdeGraphAnalysis.BumpConfiguration();
            }
        }
        #endregion

        #region INSPECTOR

        /*! Child body of the joint */
        [HideInInspector]
        public XdeRigidBody childBody;

        /*! Parent body of the joint, if any */
        [UnityEngine.Serialization.FormerlySerializedAs("connectedBody")]
        public XdeRigidBody parentBody;

        [HideInInspector]
        public ReductionMode reductionMode;

        /*! Transitive spring stiffness of the constraint violation regulator on the translational axes. */
        [Tooltip("transitive stiffness of the constraint violation")]
        [HideInInspector]
        public double transStiffness = 1e8;

        /*! Rotational spring stiffness of the constraint violation regulator on the joint anchors. */
        [Tooltip("rotational stiffness of the constraint violation")]
        [HideInInspector]
        public double rotStiffness = 1e6;

        /* Transitive damping coefficient of the constraint violation regulator on translational axes. */
        [Tooltip("transitive damping of the constraint violation")]
        [HideInInspector]
        public double transDamping = 2e4;

        /*! Rotational damping coefficient of the constraint violation regulator on the joint anchors. */
        [Tooltip("rotational damping of the constraint violation")]
        [HideInInspector]
        public double rotDamping = 2e3;

        #endregion

        #region PUBLIC METHODS
        // Default value for the reduced status (overriden in case of generic joint)
        public virtual bool IsAlwaysReduced() { return true; }

        public virtual bool HasReducedFeatures() { return false; }

        /*! Return true if this is a always reduced or is classified as one at runtime.
         */
        public bool IsReduced
        { 
            get
            {
                if (IsAlwaysReduced())
                    return true;
                // A runtime classification takes precedence over the inspector setting; the
                // reduction mode is used only when the runtime reports NOT_SUPPORTED.
                if (ReductionStatus != ReductionStatus.NOT_SUPPORTED)
                    return ReductionStatus == ReductionStatus.REDUCED;
                return reductionMode == ReductionMode.REDUCED;
            }
        }

        /*! Return true when this joint can be reduced. */
        public bool CanBeReduced { get { return IsAlwaysReduced() || reductionMode != ReductionMode.NOT_REDUCED; }  }

        /*! Getter for the client joint object.
         * 
         * \return the client joint
         */
        public xde.client.core.Joint Joint { get { return m_joint.Joint; } }

        public virtual xde.client.IClientComponent GetClientComponentForResolve() 
        {
            // Joints that support editor resolution override this; the base version only logs an
            // error and returns null.
            Debug.LogError("This method should not be called " + GetType ());
            return null; 
        }

        /*! RalmeTor interface accessor.
         */
        public IJointComponent JointComponent { get { return m_joint; } }
        public override IUnityComponent UnityComponent { get { return m_joint; } }

        /*! Access the owner body.
         * 
         * @return the owner body.
         */
        public XdeRigidBody ChildBody
        {
            get
            {
                if (childBody == null)
                    childBody = GetComponent<XdeRigidBody>();
                return childBody;
            }
        }

        /*! Reduction status of the joint classified at runtime. */
        public ReductionStatus ReductionStatus { get; set; }
        #endregion

        #region PUBLIC METHODS

        /*! Reset method for elements of the inspector.
         *
         */
        public void Reset()
        {
            reductionMode = ReductionMode.AUTO;
            // Reset uses the same regulator gains as the field initializers.
            transStiffness = 1e8;
            rotStiffness = 1e6;
            transDamping = 2e4;
            rotDamping = 2e3;
            childBody = GetComponent<XdeRigidBody>();
        }
        #endregion

        #region RALMETOR INTERFACE

        /*! Register method of the UCJoint component
         *
         * \param joint a XdeUCJoint instance.
         */
        public virtual void Register(IJointComponent joint) { m_joint = joint; }

        public Displacement ParentPosition
        {
            get
            {
                // A missing or disabled parent means the joint is attached to the world, whose
                // frame is the identity.
                if (!EnabledInHierarchy(parentBody))
                    return Displacement.identity;
                return Displacement.FromTransformWorld(parentBody.transform);
            }
        }

        /// Compute the position of the body2 in the frame of body1.
        public Displacementd RelPosition
        {
            get
            {
                if (childBody == null)
                    return Displacementd.identity;
                Displacementd A01 = Displacementd.FromTransformWorld(childBody.transform);
                if (EnabledInHierarchy(parentBody))
                    A01 = Displacementd.FromTransformWorld(parentBody.transform).inverse * A01;
                return A01;
            }
        }

        /// Returns true when the pick axis button should be enabled
        protected bool IsPickAxisButtonEnabled()
        {
            if (OnRegisterPickAxisCallback==null)
                return false;

            // editor case always enable pick axis callback
            if (!Application.isPlaying)
                return true;

            XdeScene scene = XdeScene.Instance;
            // At runtime, picking an axis is allowed only while the simulation is inactive.
            return scene != null && scene.SimulationState==SIMULATION_STATE.INACTIVE;
        }

        /*! Add buton to the inspector and to the scene to highlight this axis */
        protected void AddPickAxisButton()
        {
            // callback for inspector handling
            OnRegisterPickAxisCallback?.Invoke(this);
        }

        #endregion
    }
}
