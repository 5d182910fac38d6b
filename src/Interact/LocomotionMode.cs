/*
 * Locomotion options: TELEPORT, WALK or FLY, valued 0 to 2.
 */
namespace Interact {
    public enum LocomotionMode
    {
        TELEPORT,
        WALK,
        FLY,
    }
}
