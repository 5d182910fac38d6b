/*
 * Configure names the client scene after the game object plus "_sensor_scene", so "Arm" gives
 * "Arm_sensor_scene".
 */
using UnityEngine;
using XDE;

namespace RalmeTor.Core.Component
{
    internal class UCRaycastScene : UnityComponent<xde.client.core.RaycastScene, XdeRaycastScene>
    {
        public override void Configure()
        {
            m_icc.p_name = this.m_behaviour.gameObject.name + "_sensor_scene";
        }
    }
}
