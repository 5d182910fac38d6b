namespace Interact {
    public enum HandTracking
    {
        CONTROLLER,
        HAND,
        NONE,
        // names other parts use for the same modes
        DEVICE = CONTROLLER, COLLIDERS = HAND
    }
}
