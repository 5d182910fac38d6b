/*
 * Draws the grasp manipulator's attach points as instanced spheres and tints its grasp bodies by
 * whether they are coupled. Each Update turns the coupled and grasp attach point lists into TRS
 * matrices and draws them. When the manipulator raises its grasp-bodies-changed event, the
 * previously tinted materials get their original colors back. The current bodies' colors are then
 * saved, and those materials are recolored. Saved colors live in graspMeshes, in the same index
 * order as manipulator.graspBodies.
 */
using System;
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;
using System.Collections.Generic;

namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdeGraspManipulator))]
    [AddComponentMenu("XDE/Bodies/Xde Grasp Manipulator Monitor")]
    public class XdeGraspManipulatorMonitor : XdeBehaviour
    {
        [Inject] private UCGraspManipulatorMonitor m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// The main GraspManipulator 
        /// </summary>
        public XdeGraspManipulator manipulator;

        /// <summary>
        /// Start replaces both position lists with empty ones, so Update draws nothing until they
        /// are filled.
        /// </summary>
        [HideInInspector]
        public xde_types.vector_displacementd coupled_body_attach_points = new xde_types.vector_displacementd();
        [HideInInspector]
        public xde_types.vector_displacementd grasp_body_attach_points = new xde_types.vector_displacementd();
        /// <summary>
        /// Whether to show Contact Points
        /// </summary>
        public bool showAttachPoints = true;
        /// <summary>
        /// Uniform scale applied to the unit sphere mesh for each point; at 0.02 each point sphere
        /// is 0.02 across.
        /// </summary>
        public float pointScale = 0.02f;
        /// <summary>
        /// Matrix buffers are kept across frames and cleared in Update, so no new list is allocated
        /// per frame.
        /// </summary>
        List<Matrix4x4> cbAp = new List<Matrix4x4>();
        List<Matrix4x4> gbAp = new List<Matrix4x4>();
        
        // rendering for points
        
        /// <summary>
        /// The displayed material for contact points
        /// </summary>
        public Material pointMaterial;
        /// <summary>
        /// The displaye mesh for contact points
        /// </summary>
        Mesh pointMesh;

        public bool showGraspBodies = true;
        public Color graspColor = UnityEngine.Color.red;
        public Color coupledColor = UnityEngine.Color.blue;

        /// <summary>
        /// Holds one renderer and its material colors, saved in material slot order.
        /// </summary>
        struct BodyMesh
        {
            public MeshRenderer mesh;
            public List<Color> colors;
        }
        /// <summary>
        /// Renderers for one grasp body; graspMeshes holds one entry per grasp body, in index
        /// order.
        /// </summary>
        struct BodyMeshes
        {
            public List<BodyMesh> meshes;
        }
        
        List<BodyMeshes> graspMeshes = new List<BodyMeshes>();
        

        internal UCGraspManipulatorMonitor Component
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

        void Reset()
        {
            if (manipulator == null)
            {
                manipulator = GetComponent<XdeGraspManipulator>();
            }
            ResetTemplate();
        }

        /// <summary>
        /// Creates a red, instancing-enabled material from a Resources shader only when none is
        /// assigned. The point mesh is rebuilt on every call.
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
            // A temporary sphere primitive is created only to borrow its shared built-in mesh;
            // destroying the object leaves that mesh usable.
            GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            pointMesh = obj.GetComponent<MeshFilter>().sharedMesh;
            GameObject.DestroyImmediate(obj);
        }

        void Awake()
        {
            // Subscribed in Awake; Start also calls the handler once to tint the bodies present at
            // startup.
            manipulator.GraspBodiesChangedEvent += this.GraspBodiesChangedEvent;
        }

        void Start()
        {
            ResetTemplate();
            coupled_body_attach_points.positions = new XSMList<xde.unity.math.Displacementd>();
            grasp_body_attach_points.positions = new XSMList<xde.unity.math.Displacementd>();
            GraspBodiesChangedEvent();
        }

        void Update()
        {
            // Skips all work when points are hidden or no mesh could be made.
            if (showAttachPoints == false || pointMesh == null)
                return;

            cbAp.Clear();
            gbAp.Clear();

            for(int j=0; j<coupled_body_attach_points.positions.Count; ++j)
            {
                // Each stored displacement is cast to the Unity-side type to get a position and
                // rotation.
                xde.unity.math.Displacement p = (xde.unity.math.Displacement)coupled_body_attach_points.positions.Data[j];
                cbAp.Add(Matrix4x4.TRS(p.position, p.rotation, pointScale * Vector3.one));
            }
            for (int j = 0; j < grasp_body_attach_points.positions.Count; ++j)
            {
                xde.unity.math.Displacement p = (xde.unity.math.Displacement)grasp_body_attach_points.positions.Data[j];
                gbAp.Add(Matrix4x4.TRS(p.position, p.rotation, pointScale * Vector3.one));
            }
            // Both sets share one material, so coupled and grasp attach points look the same and
            // differ only by position.
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, cbAp);
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, gbAp);
        }


        void GraspBodiesChangedEvent()
        {
            // When showGraspBodies is false, colors are neither restored nor saved, so bodies keep
            // whatever color they had.
            if(showGraspBodies)
            {
                // Restore must come before save: otherwise the tint from the previous change would
                // be saved as the original color.
                RestoreMeshColors();
                SaveMeshColors();
                SetMeshColors();
            }
        }

        void SaveMeshColors()
        {
            graspMeshes.Clear();
            for(int i=0; i<manipulator.graspBodies.Count;++i)
            {
                // Collects renderers on the body and its children, so multi-part bodies are tinted
                // as a whole.
                MeshRenderer[] meshes = manipulator.graspBodies[i].GetComponentsInChildren<MeshRenderer>();
                BodyMeshes ms;
                ms.meshes = new List<BodyMesh>();
                for(int m=0;m<meshes.Length; ++m)
                {
                    BodyMesh mesh;
                    mesh.mesh = meshes[m];
                    mesh.colors = new List<Color>();

                    if (mesh.mesh != null) 
                    {
                        // Renderer.materials returns per-renderer material instances, so the saved
                        // and tinted colors do not touch shared material assets.
                        for (int p = 0; p < mesh.mesh.materials.Length; ++p)
                        {
                            if (mesh.mesh.materials[p] != null)
                            {
                                mesh.colors.Add(mesh.mesh.materials[p].color);
                            }
                            else
                            {
                                // A placeholder keeps the color list aligned with the material
                                // slot indexes.
                                mesh.colors.Add(UnityEngine.Color.black);
                            }
                        }
                    }
                    ms.meshes.Add(mesh);
                }
                graspMeshes.Add(ms);
            }
        }
        void SetMeshColors()
        {
            List<XdeRigidBody> couple = manipulator.coupledGraspBodies;
            for(int i=0; i< graspMeshes.Count; ++i)
            {
                if(graspMeshes[i].meshes != null)
                {
                    // Index i ties each saved entry back to manipulator.graspBodies[i], which
                    // relies on SaveMeshColors having filled them in the same order.
                    Color c = couple.Contains(manipulator.graspBodies[i]) ? coupledColor : graspColor;
                    for(int m=0; m< graspMeshes[i].meshes.Count; ++m)
                    {
                        if(graspMeshes[i].meshes[m].mesh != null)
                        {
                            for(int p=0; p<graspMeshes[i].meshes[m].mesh.materials.Length; ++p)
                            {
                                if(graspMeshes[i].meshes[m].mesh.materials[p] != null)
                                {
                                    graspMeshes[i].meshes[m].mesh.materials[p].color = c;
                                }
                            }
                        }
                    }
                }
            }
        }

        void RestoreMeshColors()
        {
            for(int i=0; i<graspMeshes.Count; ++i)
            {
                if(graspMeshes[i].meshes != null)
                {
                    for(int m=0; m<graspMeshes[i].meshes.Count; ++m)
                    {
                        if(graspMeshes[i].meshes[m].mesh != null)
                        {
                            for(int p=0; p<graspMeshes[i].meshes[m].mesh.materials.Length; ++p)
                            {
                                // The bound check skips slots added since the colors were saved,
                                // which have no stored color.
                                if(graspMeshes[i].meshes[m].mesh.materials[p] != null &&
                                    p<graspMeshes[i].meshes[m].colors.Count)
                                {
                                    graspMeshes[i].meshes[m].mesh.materials[p].color = graspMeshes[i].meshes[m].colors[p];
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
