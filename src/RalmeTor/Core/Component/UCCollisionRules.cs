/*
 * Adapts collision and contact settings to their server components. The collision rule set sends
 * its group names and a flattened group-by-group mode matrix at configuration. At run time it adds
 * or removes bodies, which take effect only after UpdateCollisions. The contact rule set keeps a
 * local symmetric matrix of contact laws per material pair and pushes single changes through
 * SetLaw. The group query type resolves its group through the collision rule set's instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalmeTor.Core.Collision;
using xde.client;
using xde.client.core;
using xde_types.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Collision rule set adapter: sends the collision groups and the group-versus-group modes;
    /// bodies send their own groups (UCRigidBody). Changes while running go through operations.
    /// </summary>
    internal class UCCollisionRuleSet : UnityComponent<CollisionRuleSet, XdeCollisionRuleSet>
    {
        public override void Configure()
        {
            // The body collision data is prepared first because UniqueGroups and InteractionMatrix
            // are read from it just after.
            m_behaviour.PrepareBodyCollisionData();
            List<XdeCollisionGroup> groups = m_behaviour.UniqueGroups;
            collision_mode[,] matrix = m_behaviour.InteractionMatrix;
            var names = new xde_types.vector_string { data = new XSMList<string>() };
            var modes = new xde_types.vector_int { data = new XSMList<int>() };
            // The matrix is sent row by row. With 3 groups there are 3 names and 9 modes, and the
            // mode for groups (1, 2) sits at index 1·3 + 2 = 5.
            for (int i = 0; i < groups.Count; i++)
            {
                // A null group still gets an empty name, so names keep the same positions as the
                // matrix rows.
                names.data.Add(groups[i] != null ? groups[i].name : "");
                for (int j = 0; j < groups.Count; j++)
                    modes.data.Add((int)matrix[i, j]);
            }
            m_icc.p_group_names = names;
            m_icc.p_interaction_matrix = modes;
        }

        public async Task<bool> SetInteraction(int groupA, int groupB, collision_mode mode)
        {
            return m_icc != null && await m_icc.call_setInteractionAsync(groupA, groupB, mode);
        }

        public async Task<bool> AddBody(XdeCollisionGroup group, XdeBody body)
        {
            long id = BodyId(body);
            // Nothing is sent, and the result is false, when the adapter is not created or the
            // body has no client component (id -1).
            return m_icc != null && id >= 0 && await m_icc.call_addBodyAsync(m_behaviour.GroupId(group), id);
        }

        public async Task<bool> RemoveBody(XdeCollisionGroup group, XdeBody body)
        {
            long id = BodyId(body);
            return m_icc != null && id >= 0 && await m_icc.call_removeBodyAsync(m_behaviour.GroupId(group), id);
        }

        /// <summary>
        /// Applies the group changes made since the last update.
        /// </summary>
        public async Task<bool> UpdateCollisions()
        {
            return m_icc != null && await m_icc.call_updateCollisionsAsync();
        }

        /// <summary>
        /// Operations run one after another in list order, and their results are ignored. A single
        /// UpdateCollisions at the end applies them all at once.
        /// </summary>
        public async Task MultiGroupOperation(List<BodyGroupOperation> operations)
        {
            foreach (BodyGroupOperation op in operations)
            {
                if (op.type == BodyGroupOperation.Type.Adding)
                    await AddBody(op.group, op.body);
                else
                    await RemoveBody(op.group, op.body);
            }
            await UpdateCollisions();
        }

        private static long BodyId(XdeBody body)
        {
            IClientComponent c = body != null ? body.UnityComponent?.ICComponent : null;
            return c != null ? c.getId() : -1;
        }
    }

    /// <summary>
    /// Contact rule set adapter: the contact law of each pair of contact materials, kept as a
    /// matrix over the materials of the rules (overrides last).
    /// </summary>
    internal class UCContactRuleSet : UnityComponent<ContactLawSet, XdeContactRuleSet>
    {
        /// <summary>
        /// Holds each distinct non-null material once, in first-seen order; its indices are the
        /// rows and columns of InteractionMatrix.
        /// </summary>
        private List<XdeContactMaterial> materials = new List<XdeContactMaterial>();

        public ContactInfo[,] InteractionMatrix { get; private set; }

        public override void Configure()
        {
            materials.Clear();
            var infos = new List<ContactInfo>();
            foreach (XdeContactRule rule in m_behaviour.rules)
            {
                if (rule == null)
                    continue;
                foreach (XdeContactMaterial m in rule.materials)
                    if (m != null && !materials.Contains(m))
                        materials.Add(m);
                infos.AddRange(rule.infos);
            }
            // Overrides are added after every rule's infos, and Store overwrites, so an override
            // wins over a rule for the same pair.
            infos.AddRange(m_behaviour.overrideRules);
            InteractionMatrix = new ContactInfo[materials.Count, materials.Count];
            foreach (ContactInfo info in infos)
                Store(info);
        }

        private bool Store(ContactInfo info)
        {
            if (info == null || InteractionMatrix == null)
                return false;
            int a = materials.IndexOf(info.materialA), b = materials.IndexOf(info.materialB);
            // An info whose materials are missing from the list is dropped, and the result is
            // false.
            if (a < 0 || b < 0)
                return false;
            InteractionMatrix[a, b] = info;
            // Both halves are written, so the matrix stays symmetric whichever material is named
            // first.
            InteractionMatrix[b, a] = info;
            return true;
        }

        /// <summary>
        /// Changes the law of a pair of materials while the simulation runs.
        /// </summary>
        public async Task<bool> SetLaw(ContactInfo info)
        {
            // The m_icc check comes first, so the local matrix is not changed when there is no
            // server component. Store also rejects unknown pairs before anything is sent.
            if (m_icc == null || !Store(info))
                return false;
            var law = new advanced_contact_law
            {
                material_a = info.materialA.Id,
                material_b = info.materialB.Id,
                friction_law = info.frictionLaw,
                normal_law = info.normalLaw,
                friction_factor = info.frictionFactor,
                radius = info.radius,
                compliance = info.compliance,
                normal_position_tolerance = info.customNormalTolerance ? info.normalPositionTolerance : -1,
                slide_velocity_tolerance = info.customSlideTolerance ? info.slideVelocityTolerance : -1
            };
            return await m_icc.call_setLawModeAsync(law);
        }
    }

    /// <summary>
    /// How the contacts of a collision group are queried (boolean intersection, distance...).
    /// </summary>
    internal class UCGroupQueryType : UnityComponent<GroupQueryType, XdeGroupQueryType>
    {
        public override void Configure()
        {
            m_icc.p_query_type = m_behaviour.queryType;
            // The group id is -1 when no collision rule set instance exists.
            m_icc.p_group = XdeCollisionRuleSet.Instance != null ? XdeCollisionRuleSet.Instance.GroupId(m_behaviour.group) : -1;
        }
    }
}
