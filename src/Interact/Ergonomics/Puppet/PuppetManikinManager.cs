/*
 * Lets a puppet manikin be placed in a single collision group.
 */
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using xde.unity;

namespace Interact.Ergonomics.Puppet
{
    [UnityEngine.SelectionBase]
    [UnityEngine.IconAttribute("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/player.png")]
    public class PuppetManikinManager : ManikinManager
    {
        [UnityEngine.SerializeField]
        private XdeCollisionGroup m_collisionGroup;

        public void SetCollisionGroup(XdeCollisionGroup p_collisionGroup)
        {
            m_collisionGroup = p_collisionGroup;

            // Each XdeRigidBody found under m_body (active ones only, by Unity's default) has its
            // groups cleared and replaced by this one group, so any earlier membership is lost.
            foreach (var l_rigidBody in m_body.GetComponentsInChildren<XdeRigidBody>())
            {
                XdeBody l_body = l_rigidBody;
                l_body.collisionGroups.Clear();
                l_body.collisionGroups.Add(m_collisionGroup);
            }
        }
    }
}
