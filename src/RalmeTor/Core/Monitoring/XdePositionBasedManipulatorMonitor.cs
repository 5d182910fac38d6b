/*
 * Draws three spheres for a position-based manipulator: its target, desired and device attach
 * points. The displacements start at identity and are not written by this class. Each Update
 * builds one TRS matrix per point and issues one instanced draw per point. Material and mesh setup
 * matches the grasp manipulator monitor, and the mesh is rebuilt at Start.
 */
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;
using System.Collections.Generic;

namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdePositionBasedManipulator))]
    [AddComponentMenu("XDE/Bodies/Xde Position Based Manipulator Monitor")]
    public class XdePositionBasedManipulatorMonitor : XdeBehaviour
    {
        [Inject] private UCPositionBasedManipulatorMonitor m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// The main Manipulator 
        /// </summary>
        public XdePositionBasedManipulator manipulator;
        
        /// <summary>
        /// Starting at identity means all three spheres are drawn overlapping at the origin until
        /// other code sets these fields.
        /// </summary>
        [HideInInspector]
        public xde.unity.math.Displacement
            target_attach_point = xde.unity.math.Displacement.identity, 
            desired_attach_point = xde.unity.math.Displacement.identity, 
            device_attach_point = xde.unity.math.Displacement.identity;
        /// <summary>
        /// Whether to show Contact Points
        /// </summary>
        public bool showAttachPoints = true;
        public float pointScale = 0.02f;
        /// <summary>
        /// Single-element lists are kept because DrawMeshInstanced takes a list of matrices; they
        /// are cleared and refilled every frame.
        /// </summary>
        List<Matrix4x4> target_attach_matrix = new List<Matrix4x4>();
        List<Matrix4x4> desired_attach_matrix = new List<Matrix4x4>();
        List<Matrix4x4> device_attach_matrix = new List<Matrix4x4>();
        
        // rendering for points
        
        /// <summary>
        /// The displayed material for contact points
        /// </summary>
        public Material pointMaterial;
        /// <summary>
        /// The displaye mesh for contact points
        /// </summary>
        Mesh pointMesh;

        internal UCPositionBasedManipulatorMonitor Component
        {
            get
            {
                return m_component;
            }
        }

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        /// <summary>
        /// Fills the manipulator only when empty, then prepares the point material and mesh.
        /// </summary>
        void Reset()
        {
            if (manipulator == null)
            {
                manipulator = GetComponent<XdePositionBasedManipulator>();
            }
            ResetTemplate();
        }

        /// <summary>
        /// A red, instancing-enabled material is built only when none is assigned, while the sphere
        /// mesh is fetched again on each call.
        /// </summary>
        void ResetTemplate()
        {
            if (pointMaterial == null)
            {
                Shader s = Resources.Load("ContactArrowShader") as Shader;
                if (s != null)
                {
                    pointMaterial = new Material(s);
                    pointMaterial.SetColor("_Color", UnityEngine.Color.red);
                    pointMaterial.enableInstancing = true;
                }
            }
            // The temporary primitive exists only to borrow the built-in sphere mesh, which stays
            // usable after the object is destroyed.
            GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            pointMesh = obj.GetComponent<MeshFilter>().sharedMesh;
            GameObject.DestroyImmediate(obj);
        }

        void Start()
        {
            // pointMesh is a private field that Unity does not serialize, so the mesh set in Reset
            // is not kept; it has to be rebuilt here at runtime.
            ResetTemplate();
        }

        void Update()
        {
            // Drawing is skipped when points are hidden or no mesh is available.
            if (showAttachPoints == false || pointMesh == null)
                return;

            target_attach_matrix.Clear();
            desired_attach_matrix.Clear();
            device_attach_matrix.Clear();

            target_attach_matrix.Add(Matrix4x4.TRS(target_attach_point.position, target_attach_point.rotation, pointScale * Vector3.one));
            desired_attach_matrix.Add(Matrix4x4.TRS(desired_attach_point.position, desired_attach_point.rotation, pointScale * Vector3.one));
            device_attach_matrix.Add(Matrix4x4.TRS(device_attach_point.position, device_attach_point.rotation, pointScale * Vector3.one));
            
            // All three points share one material, so they can be told apart only by position.
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, target_attach_matrix);
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, desired_attach_matrix);
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, device_attach_matrix);
        }
    }
}
