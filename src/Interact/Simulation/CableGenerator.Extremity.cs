using RalmeTor.Core;

namespace Interact.Simulation
{
    public partial class CableGenerator
    {
        /// <summary>
        /// Makes a cable extremity a free rigid body, in the cable's collision group and with its
        /// contact material, for the extremity's beam attach to hold on to.
        /// </summary>
        private void PhysicalizeExtremity(UnityEngine.GameObject p_extremity)
        {
            XdeRigidBody l_body = p_extremity.AddComponent<XdeRigidBody>();
            if (CollisionRule && CollisionRule.groups != null && CollisionRule.groups.Count > 0)
            {
                l_body.collisionGroups.Clear();
                l_body.collisionGroups.Add(CollisionRule.groups[0]);
            }
            l_body.contactMaterial = ContactMaterial;

            p_extremity.AddComponent<XdeFreeJoint>();
        }
    }
}
