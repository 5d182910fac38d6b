/*
 * Builds a MittenHand skeleton as a super component whose sub-components are filled in by the
 * behaviour. In play mode, Create builds it through the base class, and Configure links the hand
 * parameters and skeleton parent through their Component references. In the editor,
 * CreateInNoPlayModeAsync and ConfigureInNoPlayMode do the same through ComponentForResolve. Both
 * configure paths set the name, weight flag, world pose from the transform and contact material.
 */
using System;
using System.Collections.Generic;

using xde.client.core;
using xde.client.hand;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using UnityEngine;

using System.Threading.Tasks;

using xde.unity.math;

namespace RalmeTor.Hand.Component
{
    internal class UCMittenHand : UnityComponent<MittenHand, XdeMittenHand>, IUnitySuperComponent, IUnityEditorComponent
    {
		public Skeleton skeleton_component
		{
			get
			{
				return m_icc;
			}
		}

		public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
		{
			m_icc = (MittenHand)client.CreateComponent(MittenHand.Type);
			m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult<int>(0);
        }

		public override void Create()
		{
			base.Create();
			// Sub-components are filled after the base creation step, the same order the editor
			// path uses with FillSubComponentsForResolve.
			m_behaviour.FillSubComponents(this);
		}

        public override void Configure()
        {
			m_icc.p_name = GetSuperName();
            m_icc.hand_parameters = m_behaviour.parameters.Component.ClientComponent;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
			m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
			if (m_behaviour.contactMaterial != null)
			{
				m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
			}
			else
			{
				// Without a contact material, an empty material id is sent.
				m_icc.p_skeleton_material = "";
			}
			m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }

        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            m_icc.hand_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = "";
            }
            // Either link may be missing here; the null-conditional chain then leaves the parent
            // null.
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<xde.client.IClientComponent> GetSubComponents()
		{
			return m_icc.getSubComponents();
		}

		public List<string> GetSubEntities()
		{
			return m_icc.getSubComponentsEntities();
		}

		public string GetSuperName()
		{
			return "MittenHand" + m_behaviour.GetInstanceID().ToString();
		}

    }
}
