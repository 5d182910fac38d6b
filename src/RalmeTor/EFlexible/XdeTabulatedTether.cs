/*
 * Defines a tabulated field asset that holds grid parameters and a list of grid values, and a
 * tether behaviour that links two rigid bodies through two application points and refers to such a
 * field. When injected, the tether registers itself with its injected component, but only if it is
 * enabled in the hierarchy. forceA and forceB are only read here. Each frame, when displayForces
 * is set, they are drawn as arrows at the matching application points, using a mesh and material
 * loaded once in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.EFlexible.Component;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.EFlexible
{
    [CreateAssetMenu(menuName = "XDE/Tabulated Field")]
    public class XdeTabulationField : ScriptableObject
    {
        public TGridParams parameters;
        public List<TGridValue> values;
    }

    [AddComponentMenu("XDE/EFlexible/Xde Tabulated Tether")]
    public class XdeTabulatedTether : RalmeTor.Core.XdeBehaviour
    {
        [SerializeField]
        public bool startEnabled = true;
        [SerializeField]
        public bool displayForces = true;
        [SerializeField]
        public float displayScale = 1.0f;
        [SerializeField]
        public Color displayColor = Color.red;

        [Inject] UCTabulatedTether m_component;

        /// <summary>
        /// Zenject calls this after m_component is set, so registration can use it. A tether that
        /// is inactive in the hierarchy at that moment is not registered here.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        
        internal UCTabulatedTether Component
        {
            get
            {
                return m_component;
            }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        public XdeRigidBody bodyA;
        public Transform applicationPointA;
        public XdeRigidBody bodyB;
        public Transform applicationPointB;

        public XdeTabulationField field;

        [ReadOnly]
        public Vector3 forceA;
        [ReadOnly]
        public Vector3 forceB;

        Mesh arrowMesh;
        Material material;
        
        void Start()
        {
            DisplayInit();
        }
        void DisplayInit()
        {
            var shader = UnityEngine.Resources.Load("ContactArrowShader") as Shader;
            // Without the shader the material stays unset. The colour is applied only here, so
            // later changes to displayColor are not shown.
            if (shader != null)
            {
                material = new Material(shader);
                material.SetColor("_Color", displayColor);
            }
            var prefab = UnityEngine.Resources.Load("ContactArrow") as GameObject;
            arrowMesh = prefab.GetComponent<MeshFilter>().sharedMesh;
        }
        void DisplayForce()
        {
            if (applicationPointA == null || applicationPointB == null)
                return;

            // Forces of magnitude 0.01 or less draw nothing.
            if (forceA.magnitude > 0.01f)
            {
                var t = applicationPointA;
                // Example: with displayScale 1 and a force of magnitude 1000, v = 0.001, so the
                // arrow mesh is scaled by 0.001 on every axis. LookRotation(-forceA) turns its
                // local z axis against the force, and q*(0,0,-v) then shifts it by v along the
                // force direction from the application point.
                var m = displayScale * 0.000001f;
                var q = Quaternion.LookRotation(-forceA);
                var v = m * forceA.magnitude;
                var offset = q * (new Vector3(0, 0, -v));
                var transformMatrix = Matrix4x4.TRS(t.position + offset, q, v * Vector3.one);
                Graphics.DrawMesh(arrowMesh, transformMatrix, material, 1);
            }
            if (forceB.magnitude > 0.01f)
            {
                var t = applicationPointB;
                var m = displayScale * 0.000001f;
                var q = Quaternion.LookRotation(-forceB);
                var v = m * forceB.magnitude;
                var offset = q * (new Vector3(0, 0, -v));
                var transformMatrix = Matrix4x4.TRS(t.position + offset, q, v * Vector3.one);
                Graphics.DrawMesh(arrowMesh, transformMatrix, material, 1);
            }
        }
        public void Update()
        {
            if (displayForces)
            {
                DisplayForce();
            }
        }
        /// <summary>
        /// Because this is async void, callers cannot await the change. Nothing happens when no
        /// component was injected.
        /// </summary>
        public async void SetEnabled(bool value)
        {
            if (m_component != null)
                await m_component.CallSetEnabled(value);
        }
    }
}
