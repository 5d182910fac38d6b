/*
 * Behaviour linking a wire to a hinge joint with a drum radius; its injected component sends the
 * wire, joint, radius and reference out length to the client.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.EFlexible
{
    using Component;
    using Core;

    [AddComponentMenu("XDE/Bodies/Xde Wire Interaction Winch")]
    public class XdeWireInteractionWinch : XdeBehaviour
    {
        [Inject] UCWireInteractionWinch m_component;

        public XdeWireInteraction wire;
        public XdeHingeJoint joint;
        [Tooltip("Drum Radius (m)")]
        public double drumRadius = 1.0;

        [HideInInspector]
        public double referenceOutLength;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public void Reset()
        {
            wire = GetComponentInParent<XdeWireInteraction>();
        }

        public xde.client.eflexible.WireInteractionWinch Component
        {
            get { return m_component.ClientComponent; }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public void Awake()
        {
            // Captures the wire's rest length as the reference out length; with no wire, the
            // serialized value stays.
            if(wire != null)
                referenceOutLength = wire.restLength;
        }
    }
}
