/*
 * Display targets with explicit, non-contiguous values: HMD 0, DESKTOP 3, CAVE 5.
 */
namespace Interact
{
    public enum DisplayDevice
    {
        HMD = 0,
        DESKTOP = 3,
        CAVE = 5
    }
}
