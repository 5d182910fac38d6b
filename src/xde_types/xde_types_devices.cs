namespace xde_types
{
    /// <summary>
    /// Kind of device an ART tracker gives: a tracked body, a flystick, or a glove tracking the hand and its fingers.
    /// </summary>
    public enum art_device : int
    {
        XDE_DEVICE_DTRACK_BODY = 0,
        XDE_DEVICE_FLYSTICK = 1,
        ART_FINGER = 2
    }

    /// <summary>
    /// How an OpenVR tracker is chosen: by its role index or by its role name.
    /// </summary>
    public enum openvr_device : int
    {
        OPENVR_ROLE = 0,
        OPENVR_ROLE_STRING = 1
    }

    /// <summary>
    /// Side of a Leap Motion hand; a hand's 23 joints come after those of the hands of lower value.
    /// </summary>
    public enum leap_hands : int
    {
        RIGHT = 0,
        LEFT = 1
    }

    /// <summary>
    /// Joints of a Leap Motion hand in the order of a frame: wrist, palm, the 4 joints of each finger from thumb to pinky (4: the tip), elbow.
    /// </summary>
    public enum leap_bones : int
    {
        WRIST = 0,
        xleap_bone_plam = 1,
        xleap_bone_thumb1 = 2,
        PROXIMAL = 3,
        xleap_bone_thumb3 = 4,
        xleap_bone_thumb4 = 5,
        xleap_bone_index1 = 6,
        xleap_bone_index2 = 7,
        xleap_bone_index3 = 8,
        xleap_bone_index4 = 9,
        xleap_bone_middle1 = 10,
        xleap_bone_middle2 = 11,
        xleap_bone_middle3 = 12,
        xleap_bone_middle4 = 13,
        xleap_bone_ring1 = 14,
        xleap_bone_ring2 = 15,
        xleap_bone_ring3 = 16,
        xleap_bone_ring4 = 17,
        xleap_bone_pinky1 = 18,
        xleap_bone_pinky2 = 19,
        xleap_bone_pinky3 = 20,
        xleap_bone_pinky4 = 21,
        xleap_bone_elbow = 22
    }
}
