/*
 * Configure links the client collider to the behaviour's rigid body component and to the client
 * component of its raycast scene.
 */
using UnityEngine;
using XDE;

namespace RalmeTor.Core.Component
{
    internal class UCRaycastCollider : UnityComponent<xde.client.core.RaycastCollider, XdeRaycastCollider>
    {
        public override void Configure()
        {
            m_icc.target_body = m_behaviour.rigidBody.Component;
            m_icc.raycast_scene = m_behaviour.raycastScene.Component.ClientComponent;
        }
    }
}
