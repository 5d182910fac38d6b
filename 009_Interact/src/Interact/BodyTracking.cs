namespace Interact {
    public enum BodyTracking
    {
        LSSUIT,
        NONE,
        BODY = LSSUIT // name PlayerItem uses
    }
}
