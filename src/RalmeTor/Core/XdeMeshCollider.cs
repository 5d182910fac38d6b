/*
 * Holds a collision mesh, its dilation and its mesh-cleanup options, and registers with an
 * injected UCMeshCollider when enabled in the hierarchy. Hidden serialized fields remember the
 * last seen lossy scale and activation state, so CorrectPersistenceFile can tell the parent
 * XdeRigidBody that its persisted data is stale. A separately created component serves editor-side
 * resolution.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Mesh Collider"), IconAttribute("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/collisions_tarnished.png")]
    public class XdeMeshCollider : XdeBehaviour, IXdeEditorBehaviour
    {
        [Inject]
        UCMeshCollider m_component;

        public Mesh mesh;

        [Min(0f), Tooltip("Dilation radius on geometry (m)")]
        public double dilation = 0.0f;
        public bool removeDuplicatedVertices = true;
        public bool removeDuplicatedTriangles = false;
        public bool removeIsolatedVertices = false;
        public bool removeFlatTriangles = true;
        public bool removeZeroLengthEdges = true;
        public bool watertightOptimization = false;

        [SerializeField, HideInInspector] Vector3 lossyScale;
        [SerializeField, HideInInspector] bool enabledInHierarchy = true;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                this.m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// Copies the shared mesh from a sibling MeshFilter; if there is none, mesh keeps its value
        /// and only a warning is logged.
        /// </summary>
        public void Reset()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            if (f != null)
            {
                this.mesh = f.sharedMesh;
            }
            else
            {
                Debug.LogWarning("XdeMeshCollider : no mesh found on game object '" + gameObject.name + "'");
            }
        }

        public XdeRigidBody Body => GetComponentInParent<XdeRigidBody>();

        public xde.client.core.Collider Component => m_component.ClientComponent;

        /// <summary>
        /// Force the persistence file to be re-generated when the scale or the 
        /// activation state of this game object has been recently changed.
        /// </summary>
        /// <returns></returns>
        public bool CorrectPersistenceFile()
        {
            var currentState = EnabledInHierarchy(this);
            var body = GetComponentInParent<XdeRigidBody>();
            // Fires on any scale change, but on an activation change only when the parent body is
            // enabled. Both cached values are refreshed even without a body, in which case the
            // method still returns false.
            if (transform.lossyScale != lossyScale || (XdeBehaviour.EnabledInHierarchy(body) && enabledInHierarchy != currentState))
            {
                lossyScale = transform.lossyScale;
                enabledInHierarchy = currentState;
                if (body != null)
                {
                    body.MarkPersistenceAsDeprecated(true);
                    return true;
                }
            }
            return false;
        }

        void Awake()
        {
            // necessary to restore lossyScale correctly, Reset is not called when duplication the parent body only...
            if (lossyScale == new Vector3(0.0f, 0.0f, 0.0f))
            {
                lossyScale = transform.lossyScale;
            }
        }

        #region UC Component for editor function

        UCMeshCollider m_component_for_resolve;

        internal UCMeshCollider ComponentForResolve => m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces any earlier instance; call it before
            // GetClientComponentForResolve, which reads this field.
            m_component_for_resolve = new UCMeshCollider();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        #endregion
    }
}
