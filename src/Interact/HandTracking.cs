/*
 * Hand input options: CONTROLLER, HAND or NONE, valued 0 to 2.
 */
namespace Interact {
    public enum HandTracking
    {
        CONTROLLER,
        HAND,
        NONE
    }
}
