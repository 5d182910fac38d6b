using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

using xde.unity.math;
using xde.control.serialisation;
using RalmeTor.Core;
using RalmeTor.Control.Component;

namespace RalmeTor.Control
{    
    /// <summary>
    /// A Unity viewer of a Xde control efforts.
    /// To setup a control efforts viewer:
    /// - create a GO
    /// - attach to it a control efforts
    /// - create and attach this viewer component
    /// - in the control efforts custom editor, resolve the client control efforts
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Efforts Viewer")]
    public class XdeControlEffortsViewer : XdeBehaviour
    {
        [Inject]
        UCControlEffortsViewer m_component; 

        /// <summary>
        /// Handle to the control efforts to view
        /// </summary>
        public XdeControlEfforts efforts;

        /// <summary>
        /// Reused every frame to avoid allocating; cleared before it is refilled.
        /// </summary>
        List<Matrix4x4> effortsToDraw = new List<Matrix4x4>();
        public Material effortsMaterial;
        Mesh effortMesh;

        //flag to use each body maximum torques or one single default max torque.
        [HideInInspector]
        public bool usePredefinedMaxTorques = true;
        //default max torque used if we are not using the predefined torques
        [HideInInspector]
        public float defaultMaxTorque = 50.0f;
        //additional custom torques
        [HideInInspector]
        public List<PairRBDouble> customMaxTorques = new List<PairRBDouble>();

        //the local ratio
        [HideInInspector]
        public xde_types.vector_pair_string_double ratios = new xde_types.vector_pair_string_double();

        //the display representation of each body max torque and ratio
        [Serializable]
        public class XdeControlRatio
        {
            public XdeControlRatio(XdeRigidBody b, Displacement d, bool s)
            {
                body = b;
                localDisp = d;
                show = s;
            }

            public XdeRigidBody body;
            public Displacement localDisp;
            public bool show;
            public float ratio;
        }        
        
        [Serializable]
        public class PairRBDouble
        {
            public PairRBDouble(XdeRigidBody b, double t)
            {
                body = b;
                torque = t;
            }

            public XdeRigidBody body;
            public double torque;
        }

        //visualization parameters
        public float minScale = 0.05f;
        public float maxScale = 0.2f;

        [HideInInspector]
        [SerializeField]
        public List<XdeControlRatio> serializedBodyRatios = new List<XdeControlRatio>();
        /// <summary>
        /// Rebuilt at runtime; only serializedBodyRatios survives serialization, and it carries the
        /// per-body show flags.
        /// </summary>
        public Dictionary<XdeRigidBody, XdeControlRatio> bodyRatios = new Dictionary<XdeRigidBody, XdeControlRatio>();
        public bool showRatios = true;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        internal UCControlEffortsViewer Component { get { return m_component; } }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// Rebuilds the markers once the simulation has started, so they match the model's current
        /// bodies.
        /// </summary>
        public async Task OnSimulationStarted()
        {
            RefreshBodyRatios();

            await Task.FromResult(0);
        }

        #region MonoBehaviour functions
        void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();

            ResetTemplateRatio();
            ResetBodyRatios();
        }

        void Start()
        {
            // Starts with an empty ratio list before the markers are built.
            ratios.data = new XSMList<xde_types.pair_string_double>();

            ResetTemplateRatio();
            RefreshBodyRatios();
        }

        /// <summary>
        /// Resets the representation of the control ratio
        /// </summary>
        void ResetTemplateRatio()
        {
            if (effortsMaterial == null)
            {
                // When no material is assigned, falls back to the shader in Resources; if that is
                // missing too, the material stays null.
                Shader shader = Resources.Load("ControlEffortsShader") as Shader;
                if (shader != null)
                {
                    effortsMaterial = new Material(shader);
                    effortsMaterial.SetColor("_Color", Color.red);
                    // Instancing must be on, because Update draws every marker in one
                    // DrawMeshInstanced call.
                    effortsMaterial.enableInstancing = true;
                }
            }

            // A temporary cube is created only to borrow its mesh and is destroyed at once, so no
            // object stays in the scene.
            var tmp = GameObject.CreatePrimitive(PrimitiveType.Cube);
            effortMesh = tmp.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(tmp);
        }

        private void Update()
        {
            if (showRatios)
            {
                //display the ratio computed from the control efforts values
                effortsToDraw.Clear();

                foreach (var rDisp in bodyRatios.Values)
                {
                    if (!rDisp.show)
                        continue;

                    // Linear map from ratio to marker size; with the defaults, ratio 0 gives 0.05,
                    // ratio 1 gives 0.2 and ratio 0.5 gives 0.125.
                    float scale = minScale + (maxScale - minScale) * rDisp.ratio;
                    Displacement T_w_body = Displacement.FromTransformWorld(rDisp.body.transform) * rDisp.localDisp;
                    effortsToDraw.Add(Matrix4x4.TRS(T_w_body.position, T_w_body.rotation, scale * Vector3.one));
                }

                // One instanced call draws every shown marker.
                Graphics.DrawMeshInstanced(effortMesh, 0, effortsMaterial, effortsToDraw);
            } 
        }
        #endregion

        #region bodies and body ratios display

        /// <summary>
        /// Drops the saved show flags, so every body is shown again after the refresh.
        /// </summary>
        public void ResetBodyRatios()
        {
            serializedBodyRatios.Clear();

            RefreshBodyRatios();
        }

        /// <summary>
        /// Refreshes the displayed body control ratios
        /// </summary>
        public void RefreshBodyRatios()
        {
            //reset the ratio displays
            bodyRatios.Clear();

            //get all sub rigid bodies of the root
            efforts.model.UpdateBodies();

            //add something valid
            for (int i = 0; i < efforts.model.Bodies.Count; i++)
            {
                XdeRigidBody body = efforts.model.Bodies[i];
                RefreshBodyRatio(body);
            }

            //apply any serialized things
            for (int i = 0; i < serializedBodyRatios.Count; i++)
            {
                // Entries whose body is no longer in the model are skipped.
                if (bodyRatios.ContainsKey(serializedBodyRatios[i].body))
                {
                    bodyRatios[serializedBodyRatios[i].body].show = serializedBodyRatios[i].show;
                }
            }

            //reset the serialized items
            serializedBodyRatios.Clear();

            //update the serialized values
            foreach (var d in bodyRatios.Values)
            {
                serializedBodyRatios.Add(d);
            }
        }

        /// <summary>
        /// Refreshes the displayed body control ratios
        /// </summary>
        void RefreshBodyRatio(XdeRigidBody body)
        {
            if (body == null)
                return;

            Displacement d = Displacement.identity;
            // Only hinge joints are handled; any other joint type leaves the marker at the body
            // origin.
            XdeHingeJoint joint = body.GetComponent<XdeJoint>() as XdeHingeJoint;
            if (joint != null)
            {
                Vector3 rotationCenter = joint.center;
                if (joint.configurationTransform != null)
                {
                    // The joint center is local to the configuration transform when one is set,
                    // otherwise local to the parent body; with neither, it is used as it is.
                    rotationCenter = joint.configurationTransform.TransformPoint(rotationCenter);
                }
                else if (joint.parentBody != null)
                {
                    rotationCenter = joint.parentBody.transform.TransformPoint(rotationCenter);
                }
                // Expressed relative to the joint's own transform, so the marker moves with the
                // body in Update.
                d.position = Displacement.FromTransformWorld(joint.transform).inverse * rotationCenter;
            }
            else
            {
                d.position = Vector3.zero;
            }
            d.rotation = Quaternion.identity;

            // Existing entries keep their show flag and ratio; only the offset is updated.
            if (!bodyRatios.ContainsKey(body))
            {
                bodyRatios.Add(body, new XdeControlRatio(body, d, true));
            }
            else
            {
                bodyRatios[body].localDisp = d;
            }
        }
        #endregion
        #region public interface
        public async void UpdateMaxTorques()
        {
            await UpdateMaxTorquesAsync();
        }
        public async Task UpdateMaxTorquesAsync()
        {
            if (m_component != null) {
                await m_component.UpdateMaxTorquesAsync();
            }
        }
        #endregion
    }
}
