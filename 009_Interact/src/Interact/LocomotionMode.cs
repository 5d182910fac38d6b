namespace Interact {
    public enum LocomotionMode
    {
        TELEPORT,
        WALK,
        FLY,
        // the names the locomotion of 006 gives the same modes
        STRICT_FLOOR = TELEPORT, HORIZONTAL = WALK, AIR = FLY,
        Teleport = TELEPORT, Move = WALK, Free = FLY,
    }
}
