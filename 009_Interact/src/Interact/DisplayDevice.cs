namespace Interact
{
    public enum DisplayDevice
    {
        HMD = 0,
        DESKTOP = 3,
        CAVE = 5,
        // names other parts use for the same devices
        VR = HMD, XR = HMD, Default = HMD, Simulation = HMD, Desktop = DESKTOP, InteractZeroV3_0 = CAVE
    }
}
