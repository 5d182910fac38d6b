using UnityEngine;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// A script to update a [game-object owned] XdeMeshCollider given a new mesh (eg provided by a different script).
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Mesh Collider Updater")]
    public class XdeMeshColliderUpdater : XdeBehaviour
    {
        [Inject]
        UCMeshColliderUpdater m_component;

        public XdeMeshCollider meshCollider;
        public MeshFilter targetMesh;

        [Inject]
        void Register()
        {
            // Inactive updaters are never registered with the backend component.
            if (EnabledInHierarchy(this))
            {
                this.m_component.RegisterBehaviour(this);
            }
        }

        internal UCMeshColliderUpdater Component => m_component;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent => m_component;

        void Reset()
        {
            // The updater defaults to a mesh collider on the same object, and is null if there is
            // none.
            meshCollider = GetComponent<XdeMeshCollider>();
        }

        /// <summary>
        /// Asynchronously trigger the update using the original mesh.
        /// </summary>
        public async Task SetMeshAsync()
        {
            if (m_component != null)
            {
                // A missing target filter passes a null mesh to the backend component rather than
                // skipping the update.
                await m_component.SetMeshAsync(targetMesh != null ? targetMesh.sharedMesh : null);
            }
        }

        /// <summary>
        /// Asynchronously trigger the update using the post-transformed mesh (workaround to address the update of a mesh of which only the transformation has changed).
        /// </summary>
        public async Task SetTransformedMeshAsync()
        {
            if (m_component != null)
            {
                // The filter itself is passed, not its mesh, so its transform can be applied to
                // the mesh.
                await m_component.SetTransformedMeshAsync(targetMesh);
            }
        }

        /// <summary>
        /// Synchronously write the collider's mesh for persistency, using the original mesh.
        /// </summary>
        public void WriteMesh()
        {
            if (m_component != null)
            {
                // Synchronous counterpart of SetMeshAsync with the same null handling, for runs
                // without a Unity main thread.
                m_component.WriteMesh(targetMesh != null ? targetMesh.sharedMesh : null);
            }
        }

        /// <summary>
        /// Synchronously write the collider's mesh for persistency, using the post-transformed mesh (workaround to address the update of a mesh of which only the transformation has changed).
        /// </summary>
        public void WriteTransformedMesh()
        {
            if (m_component != null)
            {
                // Synchronous counterpart of SetTransformedMeshAsync, for writing the persistence
                // mesh.
                m_component.WriteTransformedMesh(targetMesh);
            }
        }

        /// <summary>
        /// True, if update triggered must be performed asynchronously. False, for synchronous mode
        /// (synchronous mode must be used in the absence of Unity main thread such as when using xde-batch or
        /// in an automated scene generation from java-classes).
        /// </summary>
        public bool asyncMode = true;
    }
}
