/*
 * Links an attach point to a circular beam and records where on the beam it sits, either as a node
 * index or as a proportion along the beam, together with the rigid body tied to it. Zenject fills
 * m_component first and then calls Register, so the injected component exists before it receives
 * this behaviour. Both accessors read through that component. In the editor, Reset fills in the
 * body from the same GameObject and adds this attach to the beam's attachPoints array when a beam
 * is present.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Circular Beam Attach"), IconAttribute("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/circular_beam_attach.png")]
    public class XdeCircularBeamAttach : XdeBehaviour
    {
        //
        // member variable related to serialized fields have the same name
        // as the serialized field to ease binding
        //

        // UPROPERTIES

        [Inject] // automatic resolve
        UCCircularBeamAttach m_component;

        [UnityEngine.Tooltip("index directly used when in node_index mode")]
        public int nodeId;

        [UnityEngine.Tooltip("proportion of the beam where to attach this (0 = beginning, 1 = end)")]
        [UnityEngine.RangeAttribute(0f, 1f)]
        public float                proportion;

        public XdeRigidBody         body;         //a reference to the xde rigid body object that is attached to this part.

        // Not UPROPERTIES

        [NonSerialized]
        public int                  computedIndex;   // computed (even if the mode is cached_index),

        // PRIVATE METHODS
        [Inject]
        void Register()
        {
            // Disabled objects are not registered, so the component never receives behaviours that
            // are inactive in the hierarchy.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        void Reset()
        {
            if (body == null)
            {
                // An explicitly assigned body is kept; only an empty slot is filled from this
                // GameObject.
                body = GetComponent<XdeRigidBody>();
            }

            var beam = GetComponent<XdeCircularBeam>();
            if (beam != null)
            {
                // A null or empty array falls to the else branch and is replaced by a one-element
                // array holding this attach.
                if (beam.attachPoints != null && beam.attachPoints.Length > 0)
                {
                    // The Contains check stops duplicates when Reset runs more than once on the
                    // same component.
                    if (!(beam.attachPoints.Contains(this)))
                    {
                        // Arrays have a fixed size, so the entries are copied into a list, this
                        // attach is appended, and the array is rebuilt; for example, two entries
                        // become three, with this one last.
                        System.Collections.Generic.List<XdeCircularBeamAttach> points = new System.Collections.Generic.List<XdeCircularBeamAttach>(beam.attachPoints);
                        points.Add(this);
                        beam.attachPoints = points.ToArray();
                    }
                }
                else
                {
                    beam.attachPoints = new XdeCircularBeamAttach[] { this };
                }

            }
        }

        // ACCESSORS
        public xde.client.core.BeamAttach Component
        {
            get { return m_component.ClientComponent; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// Defaults to beam_attach_mode.Pos when the component is first added.
        /// </summary>
        public xde_types.core.beam_attach_mode mode = xde_types.core.beam_attach_mode.Pos;
    }
}
