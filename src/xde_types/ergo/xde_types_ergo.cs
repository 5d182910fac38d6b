namespace xde_types.ergo
{
    /// <summary>
    /// The 46 posture parameters of a human (XdePosture.parameters), angles in degrees unless named otherwise:
    /// those of the right side, the same of the left side, then those of the neck and trunk.
    /// </summary>
    public enum posture_parameters : int
    {
        right_shoulder_flexion = 0,
        right_shoulder_abduction = 1,
        right_shoulder_rotation = 2,
        right_shoulder_elevation = 3,
        right_arm_supported = 4,
        right_elbow_flexion = 5,
        right_forearm_rotation = 6,
        right_wrist_flexion = 7,
        right_wrist_deviation = 8,
        right_wrist_twist = 9,
        right_hand_height = 10,
        right_hand_reach = 11,
        right_hand_across_midline = 12,
        right_hip_flexion = 13,
        right_hip_abduction = 14,
        right_hip_rotation = 15,
        right_knee_flexion = 16,
        right_ankle_flexion = 17,
        right_ankle_inversion = 18,
        right_leg_supported = 19,
        left_shoulder_flexion = 20,
        left_shoulder_abduction = 21,
        left_shoulder_rotation = 22,
        left_shoulder_elevation = 23,
        left_arm_supported = 24,
        left_elbow_flexion = 25,
        left_forearm_rotation = 26,
        left_wrist_flexion = 27,
        left_wrist_deviation = 28,
        left_wrist_twist = 29,
        left_hand_height = 30,
        left_hand_reach = 31,
        left_hand_across_midline = 32,
        left_hip_flexion = 33,
        left_hip_abduction = 34,
        left_hip_rotation = 35,
        left_knee_flexion = 36,
        left_ankle_flexion = 37,
        left_ankle_inversion = 38,
        left_leg_supported = 39,
        neck_flexion = 40,
        neck_lateral_bending = 41,
        neck_rotation = 42,
        trunk_flexion = 43,
        trunk_lateral_bending = 44,
        trunk_rotation = 45
    }

    /// <summary>
    /// The 25 score slots of a posture cotation (RULA): right arm and wrist (upper arm, lower arm, wrist, wrist twist,
    /// posture score A, muscle use, force, score C), the same for the left side, then neck, trunk, legs, posture score B,
    /// muscle use, force, score D, and the grand scores of the right and left sides.
    /// </summary>
    public enum score_id : int
    {
        right_upper_arm = 0,
        right_lower_arm = 1,
        right_wrist = 2,
        right_wrist_twist = 3,
        right_posture_a = 4,
        right_muscle_a = 5,
        right_force_a = 6,
        right_score_c = 7,
        left_upper_arm = 8,
        left_lower_arm = 9,
        left_wrist = 10,
        left_wrist_twist = 11,
        left_posture_a = 12,
        left_muscle_a = 13,
        left_force_a = 14,
        left_score_c = 15,
        neck = 16,
        trunk = 17,
        legs = 18,
        posture_b = 19,
        muscle_b = 20,
        force_b = 21,
        score_d = 22,
        right_grand_score = 23,
        left_grand_score = 24
    }

    /// <summary>
    /// A name that files give an alias (using Strings = ...) but never use: the strings of another version.
    /// </summary>
    public static class strings { }
}
