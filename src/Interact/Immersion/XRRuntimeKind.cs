/*
 * Which XR runtime is in use: none, OpenXR or another.
 */
namespace Interact.Immersion
{
    public enum XRRuntimeKind
    {
        NONE,
        OPEN_XR,
        OTHER
    }
}
