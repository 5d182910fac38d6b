/*
 * Body tracking options: LSSUIT or NONE, valued 0 and 1.
 */
namespace Interact {
    public enum BodyTracking
    {
        LSSUIT,
        NONE
    }
}
