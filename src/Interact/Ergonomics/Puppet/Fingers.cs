using xde_types.human;

namespace Interact.Ergonomics.Puppet
{
    /// <summary>
    /// Target ids of the skeleton controller (its bone ids) for the parts a puppet's hand pulls
    /// on: the hands, the scapulas (upper-arm targets) and the spine (waist target).
    /// </summary>
    public static class Fingers
    {
        public const int rightHand = (int)controller_bone.right_hand;
        public const int rightScapula = (int)controller_bone.right_upperarm;
        public const int leftHand = (int)controller_bone.left_hand;
        public const int leftScapula = (int)controller_bone.left_upperarm;
        public const int spine = (int)controller_bone.waist;
    }
}
