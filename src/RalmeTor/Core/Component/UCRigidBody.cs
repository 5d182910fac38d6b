using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde.unity.utils;
using XdeNetwork;
using Zenject;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Rigid body adapter: sends the body's pose, mass, inertia and weight, then moves the
    /// behaviour's transform from the positions the server publishes, interpolated between frames.
    /// </summary>
    internal class UCRigidBody : UnityComponent<RigidBody, XdeRigidBody>, IBodyComponent
    {
        [Inject]
        private XdeInterpolation m_interpolation;

        /// <summary>
        /// Set by the body's colliders when they are created (before any Configure, in any order
        /// with this body's Create): the body's shape is the composite of its colliders.
        /// </summary>
        public bool hasComposite;

        private Displacementd m_position = Displacementd.identity;
        private PositionTriplet m_triplet = new PositionTriplet();

        /// <summary>
        /// The body this adapter stands for.
        /// </summary>
        public XdeRigidBody RigidBody => m_behaviour;

        /// <summary>
        /// The name of the body on the server.
        /// </summary>
        public Task<string> GetRBName()
        {
            return Task.FromResult(m_icc != null ? m_icc.p_name : m_behaviour.name + "_rb_" + m_behaviour.GetInstanceID());
        }

        public override void Create()
        {
            m_triplet = new PositionTriplet();
            base.Create();
        }

        /// <summary>
        /// The colliders set hasComposite again when they are created at the next start.
        /// </summary>
        public override void Destroy()
        {
            hasComposite = false;
            base.Destroy();
        }

        public override void Configure()
        {
            ConfigureInternal();
        }

        private void ConfigureInternal()
        {
            m_icc.p_name = m_behaviour.name + "_rb_" + m_behaviour.GetInstanceID();
            m_icc.p_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            m_icc.p_mass = m_behaviour.mass;
            m_icc.p_weight_enabled = m_behaviour.weightEnabledOnStart;
            m_icc.p_overwrite_cog = m_behaviour.overwriteCOG;
            m_icc.p_center_of_gravity = m_behaviour.centerOfGravity;
            m_icc.p_custom_inertia = m_behaviour.customMomentsOfInertia;
            m_icc.p_inertia = InertiaMatrix(m_behaviour).getAsXsmMatrix();
            m_icc.p_has_composite = hasComposite;
            m_icc.p_composite_offset = m_behaviour.compositeOffset;
            m_icc.p_contact_material = m_behaviour.contactMaterial != null ? m_behaviour.contactMaterial.Id : "";
            m_icc.p_persistence_file = m_behaviour.useMeshColliderPersistence ? m_behaviour.PersistenceFilename : "";
            m_icc.p_deprecated_persistence = m_behaviour.deprecatedPersistence;
            m_icc.p_collision_groups = CollisionGroups();
        }

        /// <summary>
        /// Ids of the body's collision groups in the scene's collision rule set.
        /// </summary>
        private xde_types.vector_int CollisionGroups()
        {
            var ids = new xde_types.vector_int { data = new XSMList<int>() };
            var rules = Collision.XdeCollisionRuleSet.Instance;
            if (rules != null)
                foreach (var g in m_behaviour.collisionGroups)
                {
                    int id = rules.GroupId(g);
                    if (id >= 0)
                        ids.data.Add(id);
                }
            return ids;
        }

        /// <summary>
        /// The inertia at the center of gravity in the body frame: the full matrix given, or
        /// A diag(moments) Aᵀ from the principal moments and axes.
        /// </summary>
        internal static Matrix3s InertiaMatrix(XdeRigidBody b)
        {
            if (b.defineFullInertiaMatrix)
                return b.inertiaMatrix;
            Matrix3 a = b.inertiaAxes;
            double[,] A = { { a.m11, a.m12, a.m13 }, { a.m21, a.m22, a.m23 }, { a.m31, a.m32, a.m33 } };
            double[] d = { b.momentsOfInertia.x, b.momentsOfInertia.y, b.momentsOfInertia.z };
            double I(int i, int j) => A[i, 0] * d[0] * A[j, 0] + A[i, 1] * d[1] * A[j, 1] + A[i, 2] * d[2] * A[j, 2];
            return new Matrix3s { m11 = I(0, 0), m12 = I(0, 1), m13 = I(0, 2), m22 = I(1, 1), m23 = I(1, 2), m33 = I(2, 2) };
        }

        public void RegisterInterpolation()
        {
            m_manager.RegisterBody(m_icc, m_behaviour);
        }

        public override void Read()
        {
            m_icc.read_position(ref m_position);
            m_triplet.SetNewDisplacement((Displacement)m_position);
        }

        /// <summary>
        /// Bodies are moved parent first (XdeRigidBodyStateMap), once per frame.
        /// </summary>
        public void Interpolate(bool published)
        {
            if (published && m_triplet.IsInitialized)
                XdeRigidBodyStateMap.UpdateValue(m_interpolation.UpdatePosition(m_triplet), m_behaviour, Time.frameCount);
            else
                XdeRigidBodyStateMap.KeepValue(m_behaviour, Time.frameCount);
        }

        /// <summary>
        /// Number of manipulators holding this body quasi-statically (haptic manipulators); the
        /// client component has no operation for it, so it is only counted here.
        /// </summary>
        public int QuasiStaticManipulators { get; private set; }

        public Task AddQuasiStaticManipulator()
        {
            QuasiStaticManipulators++;
            return Task.CompletedTask;
        }

        public Task RemoveQuasiStaticManipulator()
        {
            if (QuasiStaticManipulators > 0)
                QuasiStaticManipulators--;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the center of gravity and the inertia the server computed into the values the
        /// behaviour does not overwrite.
        /// </summary>
        public async Task FetchDynamicParametersAsync(RigidBody icc)
        {
            Vector3d cog = await icc.call_getCenterOfGravityAsync();
            xde_types.matrix_double inertia = await icc.call_getInertiaAsync();
            if (!m_behaviour.overwriteCOG)
                m_behaviour.centerOfGravity = (Vector3)cog;
            if (!m_behaviour.customMomentsOfInertia)
            {
                m_behaviour.inertiaMatrix.fillFromXsmMatrix(inertia);
                Diagonalize(m_behaviour.inertiaMatrix, out Vector3 moments, out Matrix3 axes);
                m_behaviour.momentsOfInertia = moments;
                m_behaviour.inertiaAxes = axes;
            }
        }

        /// <summary>
        /// Eigen decomposition of a symmetric 3x3 matrix (cyclic Jacobi rotations): S = A diag(d) Aᵀ.
        /// </summary>
        private static void Diagonalize(Matrix3s s, out Vector3 moments, out Matrix3 axes)
        {
            double[,] m = { { s.m11, s.m12, s.m13 }, { s.m12, s.m22, s.m23 }, { s.m13, s.m23, s.m33 } };
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = m[0, 1] * m[0, 1] + m[0, 2] * m[0, 2] + m[1, 2] * m[1, 2];
                if (off < 1e-24)
                    break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (System.Math.Abs(m[p, q]) < 1e-300)
                            continue;
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = System.Math.Sign(theta == 0 ? 1 : theta) / (System.Math.Abs(theta) + System.Math.Sqrt(theta * theta + 1));
                        double c = 1 / System.Math.Sqrt(t * t + 1), sn = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double mkp = m[k, p], mkq = m[k, q];
                            m[k, p] = c * mkp - sn * mkq;
                            m[k, q] = sn * mkp + c * mkq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double mpk = m[p, k], mqk = m[q, k];
                            m[p, k] = c * mpk - sn * mqk;
                            m[q, k] = sn * mpk + c * mqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - sn * vkq;
                            v[k, q] = sn * vkp + c * vkq;
                        }
                    }
            }
            moments = new Vector3((float)m[0, 0], (float)m[1, 1], (float)m[2, 2]);
            axes = new Matrix3
            {
                m11 = v[0, 0], m12 = v[0, 1], m13 = v[0, 2],
                m21 = v[1, 0], m22 = v[1, 1], m23 = v[1, 2],
                m31 = v[2, 0], m32 = v[2, 1], m33 = v[2, 2]
            };
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (xde.client.core.RigidBody)client.CreateComponent(xde.client.core.RigidBody.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal();
        }

        /// <summary>
        /// A generated body takes its mass and weight from the server component.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var rb = behaviour as XdeRigidBody;
            var icc = component as RigidBody;
            if (rb == null || icc == null)
                return;
            rb.mass = icc.p_mass;
            rb.weightEnabledOnStart = icc.p_weight_enabled;
            ((Displacement)icc.p_position).ToTransformWorld(rb.transform);
        }
    }
}
