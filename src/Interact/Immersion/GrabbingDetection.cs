/*
 * Options for how a grab is detected and how many fingers are colliding.
 */
namespace Interact.Immersion
{
    public enum GrabbingDetection
    {
        ComputeAngle,
        Collisions,
        CollisionsAndAngles,
        CollisionsAndDistance,
        Distance,
        Keyboard
    }

    public enum CollisionState
    {
        NoCollision,
        OneFingerIsColliding,
        TwoFingerAreColliding
    };
}
