/*
 * Marks attach points on a rigid body, stored in this object's local space. Its injected component
 * sends them to the client, and wires read them back in world space through
 * GetAttachPointInWorldSpace. Gizmo spheres show the points either always or only when the object
 * is selected.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.EFlexible
{
    using Component;
    using Core;

    [AddComponentMenu("XDE/Bodies/Xde Wire Attach")]
    public class XdeWireAttach : XdeBehaviour
    {
        [Inject]
        UCWireAttach m_component;

        public Vector3[] attachPoints;
        public XdeRigidBody body;
        public bool alwaysVisible;

        public float displayRadius = 0.1f;
        public Color displayColor = Color.yellow;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public void Reset()
        {
            // Takes the nearest XdeRigidBody on this object or a parent, and a single attach point
            // at the local origin.
            body = GetComponentInParent<XdeRigidBody>();
            attachPoints = new Vector3[1];
        }

        /// <summary>
        /// No bounds check here; wire code tests WirePoint.isValid before calling.
        /// </summary>
        public Vector3 GetAttachPointInWorldSpace(int i)
        {
            return transform.TransformPoint(attachPoints[i]);
        }

        public xde.client.eflexible.WireAttach Component
        {
            get { return m_component.ClientComponent; }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public void OnDrawGizmos()
        {
            if (alwaysVisible)
                Draw();
        }

        /// <summary>
        /// alwaysVisible selects exactly one of the two callbacks, so the spheres are never drawn
        /// twice.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            if (!alwaysVisible)
                Draw();
        }

        void Draw()
        {
            if (attachPoints == null)
                return;

            var previousColor = Gizmos.color;
            Gizmos.color = displayColor;
            foreach (var p in attachPoints)
            {
                Gizmos.DrawSphere(transform.TransformPoint(p), displayRadius);
            }
            Gizmos.color = previousColor;
        }
    }
}
