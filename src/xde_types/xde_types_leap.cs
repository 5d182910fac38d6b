using xde.unity.math;

namespace xde_types
{
    /// <summary>
    /// One frame of a Leap Motion device: the hands it tracks (XdeClient.get_leap_frame).
    /// </summary>
    public class leap_frame
    {
        public global::XSMList<leap_hand_data> hands = new global::XSMList<leap_hand_data>();
    }

    /// <summary>
    /// A tracked hand: its side, the tracking confidence (0 to 1), the wrist, palm and elbow frames and its fingers from thumb to pinky.
    /// </summary>
    public class leap_hand_data
    {
        public bool is_left;
        public float confidence;
        public Displacement wrist_position = Displacement.identity;
        public Displacement palm_position = Displacement.identity;
        public Displacement elbow_position = Displacement.identity;
        public global::XSMList<leap_finger_data> fingers = new global::XSMList<leap_finger_data>();
    }

    /// <summary>
    /// A finger: its bones from the palm to the tip.
    /// </summary>
    public class leap_finger_data
    {
        public global::XSMList<leap_bone_data> bones = new global::XSMList<leap_bone_data>();
    }

    /// <summary>
    /// A finger bone: the frame of its far joint, its length and its width.
    /// </summary>
    public class leap_bone_data
    {
        public Displacement next_joint = Displacement.identity;
        public float length;
        public float width;
    }
}
