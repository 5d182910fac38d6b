using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client;
using xde.client.core;
using xde.unity.utils;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// A rigid body of the simulation: its mass and inertia (computed by the server from the
    /// XdeMeshColliders under it unless overwritten) and its weight. The server moves its
    /// transform while the simulation runs. A saved state puts it back at its saved pose.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Rigid Body")]
    [DisallowMultipleComponent]
    public class XdeRigidBody : XdeBody, IXdeEditorBehaviour, IXdeStateLoader
    {
        [Inject]
        UCRigidBody m_component;

        [Tooltip("The body is subject to gravity at start")]
        public bool weightEnabledOnStart = true;
        [Min(0), Tooltip("Mass (kg)")]
        public double mass = 1;
        [Tooltip("Use centerOfGravity instead of the one computed from the colliders")]
        public bool overwriteCOG = false;
        [Tooltip("Center of gravity in the body frame (m)")]
        public Vector3 centerOfGravity;
        [Tooltip("Use the inertia given here instead of the one computed from the colliders")]
        public bool customMomentsOfInertia = false;
        [Tooltip("Give the whole inertia matrix instead of moments and axes")]
        public bool defineFullInertiaMatrix = false;
        [Tooltip("Principal moments of inertia (kg.m2)")]
        public Vector3 momentsOfInertia = Vector3.one;
        [Tooltip("Principal axes of inertia, one per column, in the body frame")]
        public Matrix3 inertiaAxes = Matrix3.identity();
        [Tooltip("Inertia matrix at the center of gravity, in the body frame (kg.m2)")]
        public Matrix3s inertiaMatrix = new Matrix3s();
        [Tooltip("Offset of the composite collision shape (m)")]
        public double compositeOffset = 0;
        [Tooltip("Keep the composite collision shape in a file to start faster")]
        public bool useMeshColliderPersistence = false;
        [Tooltip("The persistence file is rebuilt at the next start")]
        public bool deprecatedPersistence = false;

        private bool weightEnabled;

        public override IUnityComponent UnityComponent => m_component;
        public override IBodyComponent BodyInterface => m_component;
        public override Body BodyClientComponent => m_component?.ClientComponent;

        /// <summary>
        /// The client rigid body while the simulation runs.
        /// </summary>
        public RigidBody Component => m_component?.ClientComponent;

        /// <summary>
        /// The adapter of this body.
        /// </summary>
        internal UCRigidBody Body => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
            weightEnabled = weightEnabledOnStart;
        }

        public bool WeightEnabled => HasComponent ? weightEnabled : weightEnabledOnStart;

        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        public async void EnableWeight(bool enable)
        {
            await EnableWeightAsync(enable);
        }

        /// <summary>
        /// While the simulation runs the server switches gravity on the body; otherwise the start
        /// value changes.
        /// </summary>
        public async Task EnableWeightAsync(bool enable)
        {
            if (!HasComponent)
            {
                weightEnabledOnStart = enable;
                return;
            }
            await m_component.ClientComponent.call_enableWeightAsync(enable);
            weightEnabled = enable;
        }

        /// <summary>
        /// Name of the composite collision file on the server: the body's path in the hierarchy,
        /// without diacritics.
        /// </summary>
        public string PersistenceFilename => RemoveDiacritics(GetGameObjectPath());

        public void MarkPersistenceAsDeprecated(bool deprecated = true)
        {
            deprecatedPersistence = deprecated;
        }

        public static string GetGameObjectPath(GameObject go)
        {
            return go.transform.parent == null ? go.name : GetGameObjectPath(go.transform.parent.gameObject) + "." + go.name;
        }

        /// <summary>
        /// "Pièce éçà" gives "Piece eca".
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Adds to bodies every body linked under root by joints (root excluded), in breadth-first
        /// order.
        /// </summary>
        public static Task GetAllSubRigidBodiesAsync(XdeRigidBody root, List<XdeRigidBody> bodies)
        {
            var joints = FindObjectsByType<XdeJoint>(FindObjectsSortMode.InstanceID);
            var queue = new Queue<XdeRigidBody>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                XdeRigidBody parent = queue.Dequeue();
                foreach (XdeJoint j in joints)
                {
                    XdeRigidBody child = j.ChildBody;
                    if (j.parentBody == parent && child != null && child != root && !bodies.Contains(child))
                    {
                        bodies.Add(child);
                        queue.Enqueue(child);
                    }
                }
            }
            return Task.CompletedTask;
        }

        public async void ComputeDynamicParameters()
        {
            await ComputeDynamicParametersAsync();
        }

        /// <summary>
        /// Fills the center of gravity, moments and axes of inertia (those not overwritten) from
        /// the server's computation on the colliders: on the running simulation, else on a local
        /// server.
        /// </summary>
        public async Task<bool> ComputeDynamicParametersAsync()
        {
            if (HasComponent)
            {
                await m_component.FetchDynamicParametersAsync(m_component.ClientComponent);
                return true;
            }
            return await RunInLocalServerAsync(() => m_component_for_resolve.FetchDynamicParametersAsync(m_component_for_resolve.ClientComponent), null);
        }

        /// <summary>
        /// Builds the body and its colliders on a local server, which writes the persistence file.
        /// </summary>
        public async Task<bool> GenerateCompositePersistenceFileAsync()
        {
            bool result = await RunInLocalServerAsync(() => m_component_for_resolve.ClientComponent.call_savePersistenceAsync(), null);
            if (result)
                MarkPersistenceAsDeprecated(false);
            return result;
        }

        /// <summary>
        /// A body depends on the colliders that belong to it (not to a body below it).
        /// </summary>
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            var result = new List<IXdeEditorBehaviour>();
            foreach (XdeMeshCollider c in GetComponentsInChildren<XdeMeshCollider>())
                if (c.Body == this && EnabledInHierarchy(c))
                    result.Add(c);
            return result.ToArray();
        }

        /// <summary>
        /// The body itself is created before its colliders, which reference it.
        /// </summary>
        public override IUnitySuperComponent GetSuperComponentForResolve() => null;

        /// <summary>
        /// A body's saved state, [pose, velocity]: its transform takes the pose (the joints' reference positions
        /// follow their saved ones, so this pose is their rest pose), and the free joint moving it the velocity.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity)
        {
            if (!(o is System.ValueTuple<xde.unity.math.Displacementd, xde.unity.math.Twist> st))
                return false;
            st.Item1.ToTransformWorld(transform);
            if (GetComponent<XdeFreeJoint>() is XdeFreeJoint free && free.ChildBody == this)
                free.velocity = apply_velocity ? st.Item2 : default;
            return true;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var pose = xde_types.xde_displacementd.default_value();
            var twist = xde_types.xde_twistd.default_value();
            int n = 0;
            int r = xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref n);
            r += xde_types.xde_displacementd.deserialize(src, ref pose, offset + r);
            r += xde_types.xde_twistd.deserialize(src, ref twist, offset + r);
            ApplyState((pose, twist), apply_velocity);
            return r;
        }

        #region UC Component for editor function
        UCRigidBody m_component_for_resolve;

        internal UCRigidBody ComponentForResolve => m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCRigidBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }
        #endregion
    }
}
