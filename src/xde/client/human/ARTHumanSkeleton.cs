/*
 * Builds a humanoid skeleton of 23 segments, each with a rigid body, a joint and a collider, and
 * serializes it. The constructor creates the segments through the client and wires them into one
 * tree rooted at the waist. The same 69 components are exposed twice in index-aligned form, once
 * as objects and once as segment names. size(), serialize() and deserialize() share one fixed
 * MessagePack map layout and walk it in lockstep. deserialize() stores only sub-component ids, so
 * setup_references() must follow to turn them back into objects. Three parameters travel in that
 * map, and call_updateMorphologyAsync sends them to the server under a key built from this
 * component's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde_types;
using xde.client.core;
namespace xde.client.human
{
/// <summary>
/// Each of the 23 segments is held as three component fields, each paired with a long id field,
/// giving 69 object fields and 69 id fields. The rest of the class reads the object fields. The id
/// fields only carry values from deserialize() to setup_references().
/// </summary>
public class ARTHumanSkeleton : Humanoid
{
    public override string getType()
    { return Type; }

    /// <summary>
    /// Type string that getType() returns for every instance.
    /// </summary>
    public static string Type { get { return "human/ARTHumanSkeleton"; } }

/// <summary>used internally</summary>
public void FillComponentData(xde_types.component_data data)
{
    // This assignment and deserialize() are the only writers of m_xsm_component_data in this
    // class. size() and serialize() read whatever it holds when they run, and it is the first
    // value written under the component_data key.
    m_xsm_component_data = data;
}


/// <summary>
/// Every segment field pair follows one rule. The constructor sets the object field and
/// setup_references() replaces it, while size() and serialize() read the object's getId() rather
/// than the paired id field. Between deserialize() and setup_references() the two can disagree.
/// </summary>
public RigidBody m_sub_waist_body;
/// <summary>
/// Only deserialize() writes this and only setup_references() reads it. The constructor leaves it
/// at 0, the default for a long field, so setup_references() on a freshly built skeleton would pass
/// 0 to getComponent for this slot.
/// </summary>
public long      m_sub_waist_body_id;

/// <summary>
/// The waist is the only segment with a FreeJoint. The field type, the string passed to
/// CreateComponent and the cast in setup_references() must all name the same class.
/// </summary>
public FreeJoint m_sub_waist_joint;
public long      m_sub_waist_joint_id;

public Collider m_sub_waist_collider;
public long     m_sub_waist_collider_id;

public RigidBody m_sub_lumbar_spine_5_body;
public long      m_sub_lumbar_spine_5_body_id;

/// <summary>
/// SerialHinge3 is used by eleven joints: the four spine segments, the head, both arms, both hands
/// and both thighs. Changing one of these types means changing the matching CreateComponent string
/// and the setup_references() cast as well.
/// </summary>
public SerialHinge3 m_sub_lumbar_spine_5_joint;
public long         m_sub_lumbar_spine_5_joint_id;

public Collider m_sub_lumbar_spine_5_collider;
public long     m_sub_lumbar_spine_5_collider_id;

public RigidBody m_sub_lumbar_spine_1_body;
public long      m_sub_lumbar_spine_1_body_id;

public SerialHinge3 m_sub_lumbar_spine_1_joint;
public long         m_sub_lumbar_spine_1_joint_id;

public Collider m_sub_lumbar_spine_1_collider;
public long     m_sub_lumbar_spine_1_collider_id;

public RigidBody m_sub_thoracic_spine_4_body;
public long      m_sub_thoracic_spine_4_body_id;

public SerialHinge3 m_sub_thoracic_spine_4_joint;
public long         m_sub_thoracic_spine_4_joint_id;

public Collider m_sub_thoracic_spine_4_collider;
public long     m_sub_thoracic_spine_4_collider_id;

public RigidBody m_sub_thoracic_spine_1_body;
public long      m_sub_thoracic_spine_1_body_id;

public SerialHinge3 m_sub_thoracic_spine_1_joint;
public long         m_sub_thoracic_spine_1_joint_id;

public Collider m_sub_thoracic_spine_1_collider;
public long     m_sub_thoracic_spine_1_collider_id;

/// <summary>
/// The neck is the only segment between thoracic_spine_1 and the head, so the head joint takes
/// m_sub_neck_body as its parent.
/// </summary>
public RigidBody m_sub_neck_body;
public long      m_sub_neck_body_id;

/// <summary>
/// SerialHinge2 is used by nine joints: the neck, both clavicular segments, both forearms, both
/// legs and both ankles. Together with the one FreeJoint, the eleven SerialHinge3 joints and the
/// two FixedJoints, that accounts for all 23 joints.
/// </summary>
public SerialHinge2 m_sub_neck_joint;
public long         m_sub_neck_joint_id;

public Collider m_sub_neck_collider;
public long     m_sub_neck_collider_id;

public RigidBody m_sub_head_body;
public long      m_sub_head_body_id;

public SerialHinge3 m_sub_head_joint;
public long         m_sub_head_joint_id;

public Collider m_sub_head_collider;
public long     m_sub_head_collider_id;

/// <summary>
/// The right clavicular segment starts the right arm chain of clavicular, arm, forearm and hand,
/// each segment being the parent of the next.
/// </summary>
public RigidBody m_sub_right_clavicular_body;
public long      m_sub_right_clavicular_body_id;

public SerialHinge2 m_sub_right_clavicular_joint;
public long         m_sub_right_clavicular_joint_id;

public Collider m_sub_right_clavicular_collider;
public long     m_sub_right_clavicular_collider_id;

public RigidBody m_sub_right_arm_body;
public long      m_sub_right_arm_body_id;

public SerialHinge3 m_sub_right_arm_joint;
public long         m_sub_right_arm_joint_id;

public Collider m_sub_right_arm_collider;
public long     m_sub_right_arm_collider_id;

public RigidBody m_sub_right_forearm_body;
public long      m_sub_right_forearm_body_id;

public SerialHinge2 m_sub_right_forearm_joint;
public long         m_sub_right_forearm_joint_id;

public Collider m_sub_right_forearm_collider;
public long     m_sub_right_forearm_collider_id;

/// <summary>
/// Hand components are created, wired, listed and serialized like every other segment. None of
/// these steps reads p_useInternalHands, so every instance has a hand body, joint and collider on
/// each side.
/// </summary>
public RigidBody m_sub_right_hand_body;
public long      m_sub_right_hand_body_id;

public SerialHinge3 m_sub_right_hand_joint;
public long         m_sub_right_hand_joint_id;

public Collider m_sub_right_hand_collider;
public long     m_sub_right_hand_collider_id;

public RigidBody m_sub_left_clavicular_body;
public long      m_sub_left_clavicular_body_id;

public SerialHinge2 m_sub_left_clavicular_joint;
public long         m_sub_left_clavicular_joint_id;

public Collider m_sub_left_clavicular_collider;
public long     m_sub_left_clavicular_collider_id;

public RigidBody m_sub_left_arm_body;
public long      m_sub_left_arm_body_id;

public SerialHinge3 m_sub_left_arm_joint;
public long         m_sub_left_arm_joint_id;

public Collider m_sub_left_arm_collider;
public long     m_sub_left_arm_collider_id;

public RigidBody m_sub_left_forearm_body;
public long      m_sub_left_forearm_body_id;

public SerialHinge2 m_sub_left_forearm_joint;
public long         m_sub_left_forearm_joint_id;

public Collider m_sub_left_forearm_collider;
public long     m_sub_left_forearm_collider_id;

public RigidBody m_sub_left_hand_body;
public long      m_sub_left_hand_body_id;

public SerialHinge3 m_sub_left_hand_joint;
public long         m_sub_left_hand_joint_id;

public Collider m_sub_left_hand_collider;
public long     m_sub_left_hand_collider_id;

/// <summary>
/// The right thigh starts the right leg chain of thigh, leg, ankle and toes. Its joint takes the
/// waist as parent, not any spine body.
/// </summary>
public RigidBody m_sub_right_thigh_body;
public long      m_sub_right_thigh_body_id;

public SerialHinge3 m_sub_right_thigh_joint;
public long         m_sub_right_thigh_joint_id;

public Collider m_sub_right_thigh_collider;
public long     m_sub_right_thigh_collider_id;

public RigidBody m_sub_right_leg_body;
public long      m_sub_right_leg_body_id;

public SerialHinge2 m_sub_right_leg_joint;
public long         m_sub_right_leg_joint_id;

public Collider m_sub_right_leg_collider;
public long     m_sub_right_leg_collider_id;

public RigidBody m_sub_right_ankle_body;
public long      m_sub_right_ankle_body_id;

public SerialHinge2 m_sub_right_ankle_joint;
public long         m_sub_right_ankle_joint_id;

public Collider m_sub_right_ankle_collider;
public long     m_sub_right_ankle_collider_id;

/// <summary>
/// Each foot has one toes segment, and these two are the only segments joined by a FixedJoint. They
/// are the leaves of the two leg chains.
/// </summary>
public RigidBody m_sub_right_toes_body;
public long      m_sub_right_toes_body_id;

public FixedJoint m_sub_right_toes_joint;
public long       m_sub_right_toes_joint_id;

public Collider m_sub_right_toes_collider;
public long     m_sub_right_toes_collider_id;

public RigidBody m_sub_left_thigh_body;
public long      m_sub_left_thigh_body_id;

public SerialHinge3 m_sub_left_thigh_joint;
public long         m_sub_left_thigh_joint_id;

public Collider m_sub_left_thigh_collider;
public long     m_sub_left_thigh_collider_id;

public RigidBody m_sub_left_leg_body;
public long      m_sub_left_leg_body_id;

public SerialHinge2 m_sub_left_leg_joint;
public long         m_sub_left_leg_joint_id;

public Collider m_sub_left_leg_collider;
public long     m_sub_left_leg_collider_id;

public RigidBody m_sub_left_ankle_body;
public long      m_sub_left_ankle_body_id;

public SerialHinge2 m_sub_left_ankle_joint;
public long         m_sub_left_ankle_joint_id;

public Collider m_sub_left_ankle_collider;
public long     m_sub_left_ankle_collider_id;

public RigidBody m_sub_left_toes_body;
public long      m_sub_left_toes_body_id;

public FixedJoint m_sub_left_toes_joint;
public long       m_sub_left_toes_joint_id;

public Collider m_sub_left_toes_collider;
public long     m_sub_left_toes_collider_id;


/// Path to a ARTHuman MsgPack parameter file
public string p_arthuman_file = xde_string.default_value();


/// Humanoid body body mass, excluding external objects (kg) - can be altered via updateMorphology, but not changed dynamically
public double p_body_mass = xde_double.default_value();


/// Determines whether hand segments are included in the skeleton
public bool p_useInternalHands = xde_bool.default_value();

/// <summary>
/// Operation key for updateMorphology. It embeds this component's id and is set once in the
/// constructor.
/// </summary>
string op_key_updateMorphology;
/// <summary>
/// It starts false, the default for a bool field, and changes only when Published is set.
/// </summary>
bool new_published;

/// <summary>
/// Creates one body, joint and collider per segment, then wires them into a tree rooted at the
/// waist. All components are created before any links are set, so every link target already exists.
/// </summary>
public ARTHumanSkeleton(XdeClient client, long id)
    : base(client, id)
{

    // Components are created per segment in the order body, joint, collider, starting at the
    // waist. getSubComponents(), size(), serialize() and deserialize() use the same order. Each
    // result is cast to the class its string names, so if the two disagree the cast throws
    // InvalidCastException.
    m_sub_waist_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_waist_joint = (FreeJoint)client.CreateComponent("core/FreeJoint");
    m_sub_waist_collider = (Collider)client.CreateComponent("core/Collider");
    // The spine segments follow the waist in the order lumbar_spine_5, lumbar_spine_1,
    // thoracic_spine_4, thoracic_spine_1. Their joints are linked in that same order further down.
    m_sub_lumbar_spine_5_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_lumbar_spine_5_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_lumbar_spine_5_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_lumbar_spine_1_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_lumbar_spine_1_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_lumbar_spine_1_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_thoracic_spine_4_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_thoracic_spine_4_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_thoracic_spine_4_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_thoracic_spine_1_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_thoracic_spine_1_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_thoracic_spine_1_collider = (Collider)client.CreateComponent("core/Collider");
    // The neck gets a SerialHinge2, while both of its chain neighbours, thoracic_spine_1 and head,
    // get a SerialHinge3.
    m_sub_neck_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_neck_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_neck_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_head_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_head_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_head_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_clavicular_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_clavicular_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_right_clavicular_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_arm_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_arm_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_right_arm_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_forearm_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_forearm_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_right_forearm_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_hand_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_hand_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_right_hand_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_clavicular_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_clavicular_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_left_clavicular_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_arm_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_arm_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_left_arm_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_forearm_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_forearm_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_left_forearm_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_hand_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_hand_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_left_hand_collider = (Collider)client.CreateComponent("core/Collider");
    // Leg components are created after both arms. They therefore fill the second part of the
    // creation order and of every list and map that copies that order.
    m_sub_right_thigh_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_thigh_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_right_thigh_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_leg_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_leg_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_right_leg_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_right_ankle_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_ankle_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_right_ankle_collider = (Collider)client.CreateComponent("core/Collider");
    // core/FixedJoint is created only for the two toes segments, and the FixedJoint field type has
    // to stay in step with this string.
    m_sub_right_toes_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_right_toes_joint = (FixedJoint)client.CreateComponent("core/FixedJoint");
    m_sub_right_toes_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_thigh_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_thigh_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
    m_sub_left_thigh_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_leg_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_leg_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_left_leg_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_ankle_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_ankle_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
    m_sub_left_ankle_collider = (Collider)client.CreateComponent("core/Collider");
    m_sub_left_toes_body = (RigidBody)client.CreateComponent("core/RigidBody");
    m_sub_left_toes_joint = (FixedJoint)client.CreateComponent("core/FixedJoint");
    // This is the last of the creations: 23 segments at three components each gives 23 × 3 = 69,
    // the same count size() and serialize() put in the sub_components header.
    m_sub_left_toes_collider = (Collider)client.CreateComponent("core/Collider");
    // The waist joint is a FreeJoint and gets only a child body. It is the root of the tree, so no
    // parent is set.
    m_sub_waist_joint.child_body = m_sub_waist_body;
    // Every collider is linked only to the body of its own segment. No collider in this
    // constructor points at a neighbouring segment's body.
    m_sub_waist_collider.rigid_body = m_sub_waist_body;
    // From here on, each joint takes its own segment as child and the segment above it as parent.
    // Each collider is attached to its segment's body.
    m_sub_lumbar_spine_5_joint.child_body = m_sub_lumbar_spine_5_body;
    // lumbar_spine_5 is one of three joints whose parent is the waist body; the other two are the
    // thigh joints set further down.
    m_sub_lumbar_spine_5_joint.parent_body = m_sub_waist_body;
    m_sub_lumbar_spine_5_collider.rigid_body = m_sub_lumbar_spine_5_body;
    m_sub_lumbar_spine_1_joint.child_body = m_sub_lumbar_spine_1_body;
    m_sub_lumbar_spine_1_joint.parent_body = m_sub_lumbar_spine_5_body;
    m_sub_lumbar_spine_1_collider.rigid_body = m_sub_lumbar_spine_1_body;
    m_sub_thoracic_spine_4_joint.child_body = m_sub_thoracic_spine_4_body;
    // Each spine joint takes the previous spine body as parent, giving the chain waist,
    // lumbar_spine_5, lumbar_spine_1, thoracic_spine_4, thoracic_spine_1.
    m_sub_thoracic_spine_4_joint.parent_body = m_sub_lumbar_spine_1_body;
    m_sub_thoracic_spine_4_collider.rigid_body = m_sub_thoracic_spine_4_body;
    m_sub_thoracic_spine_1_joint.child_body = m_sub_thoracic_spine_1_body;
    m_sub_thoracic_spine_1_joint.parent_body = m_sub_thoracic_spine_4_body;
    m_sub_thoracic_spine_1_collider.rigid_body = m_sub_thoracic_spine_1_body;
    m_sub_neck_joint.child_body = m_sub_neck_body;
    // The neck's parent is thoracic_spine_1, the top of the spine. Both clavicular joints use the
    // same parent, so three joints branch from that body.
    m_sub_neck_joint.parent_body = m_sub_thoracic_spine_1_body;
    m_sub_neck_collider.rigid_body = m_sub_neck_body;
    m_sub_head_joint.child_body = m_sub_head_body;
    // The head is a leaf of the tree: no joint in this constructor takes m_sub_head_body as
    // parent.
    m_sub_head_joint.parent_body = m_sub_neck_body;
    m_sub_head_collider.rigid_body = m_sub_head_body;
    // Both clavicular segments hang from thoracic_spine_1, the same parent as the neck, so the
    // chain branches there.
    m_sub_right_clavicular_joint.child_body = m_sub_right_clavicular_body;
    m_sub_right_clavicular_joint.parent_body = m_sub_thoracic_spine_1_body;
    m_sub_right_clavicular_collider.rigid_body = m_sub_right_clavicular_body;
    m_sub_right_arm_joint.child_body = m_sub_right_arm_body;
    // From the clavicular segment down, each right-arm joint takes as parent the body created just
    // before it in the same chain.
    m_sub_right_arm_joint.parent_body = m_sub_right_clavicular_body;
    m_sub_right_arm_collider.rigid_body = m_sub_right_arm_body;
    m_sub_right_forearm_joint.child_body = m_sub_right_forearm_body;
    m_sub_right_forearm_joint.parent_body = m_sub_right_arm_body;
    m_sub_right_forearm_collider.rigid_body = m_sub_right_forearm_body;
    m_sub_right_hand_joint.child_body = m_sub_right_hand_body;
    // The hand is the leaf of the right arm, since no joint takes m_sub_right_hand_body as parent.
    m_sub_right_hand_joint.parent_body = m_sub_right_forearm_body;
    m_sub_right_hand_collider.rigid_body = m_sub_right_hand_body;
    m_sub_left_clavicular_joint.child_body = m_sub_left_clavicular_body;
    // The left arm mirrors the right exactly, with the same parents and the same joint types; only
    // the field names differ.
    m_sub_left_clavicular_joint.parent_body = m_sub_thoracic_spine_1_body;
    m_sub_left_clavicular_collider.rigid_body = m_sub_left_clavicular_body;
    m_sub_left_arm_joint.child_body = m_sub_left_arm_body;
    m_sub_left_arm_joint.parent_body = m_sub_left_clavicular_body;
    m_sub_left_arm_collider.rigid_body = m_sub_left_arm_body;
    m_sub_left_forearm_joint.child_body = m_sub_left_forearm_body;
    m_sub_left_forearm_joint.parent_body = m_sub_left_arm_body;
    m_sub_left_forearm_collider.rigid_body = m_sub_left_forearm_body;
    m_sub_left_hand_joint.child_body = m_sub_left_hand_body;
    m_sub_left_hand_joint.parent_body = m_sub_left_forearm_body;
    m_sub_left_hand_collider.rigid_body = m_sub_left_hand_body;
    // Both thighs take the waist as parent, in parallel with lumbar_spine_5, so the legs do not
    // depend on the spine chain.
    m_sub_right_thigh_joint.child_body = m_sub_right_thigh_body;
    m_sub_right_thigh_joint.parent_body = m_sub_waist_body;
    m_sub_right_thigh_collider.rigid_body = m_sub_right_thigh_body;
    m_sub_right_leg_joint.child_body = m_sub_right_leg_body;
    // The thigh, leg, ankle and toes form a straight chain with no branch, and each joint's parent
    // is the previous body in that chain.
    m_sub_right_leg_joint.parent_body = m_sub_right_thigh_body;
    m_sub_right_leg_collider.rigid_body = m_sub_right_leg_body;
    m_sub_right_ankle_joint.child_body = m_sub_right_ankle_body;
    // The ankle's parent is the leg body. The ankle body in turn becomes the parent of the toes'
    // FixedJoint.
    m_sub_right_ankle_joint.parent_body = m_sub_right_leg_body;
    m_sub_right_ankle_collider.rigid_body = m_sub_right_ankle_body;
    // The toes use a FixedJoint, so they stay rigid relative to the ankle.
    m_sub_right_toes_joint.child_body = m_sub_right_toes_body;
    m_sub_right_toes_joint.parent_body = m_sub_right_ankle_body;
    m_sub_right_toes_collider.rigid_body = m_sub_right_toes_body;
    m_sub_left_thigh_joint.child_body = m_sub_left_thigh_body;
    // The left thigh also hangs directly from the waist, so the waist body has three child joints:
    // lumbar_spine_5 and both thighs.
    m_sub_left_thigh_joint.parent_body = m_sub_waist_body;
    m_sub_left_thigh_collider.rigid_body = m_sub_left_thigh_body;
    m_sub_left_leg_joint.child_body = m_sub_left_leg_body;
    m_sub_left_leg_joint.parent_body = m_sub_left_thigh_body;
    m_sub_left_leg_collider.rigid_body = m_sub_left_leg_body;
    m_sub_left_ankle_joint.child_body = m_sub_left_ankle_body;
    m_sub_left_ankle_joint.parent_body = m_sub_left_leg_body;
    m_sub_left_ankle_collider.rigid_body = m_sub_left_ankle_body;
    m_sub_left_toes_joint.child_body = m_sub_left_toes_body;
    // This closes the last chain. The waist and thoracic_spine_1 each have three child joints and
    // every other inner segment has one. The five leaves are the head, both hands and both toes,
    // and the 22 joints besides the waist's each have a parent.
    m_sub_left_toes_joint.parent_body = m_sub_left_ankle_body;
    m_sub_left_toes_collider.rigid_body = m_sub_left_toes_body;

// Built from getId(), so it runs after the base constructor has set the id. Each skeleton
// therefore addresses its own operation.
op_key_updateMorphology = "xsm.human.ARTHumanSkeleton." + getId() + ".operation.updateMorphology";
}

/// <summary>
/// Parallel to getSubComponentsEntities(): both lists hold 69 entries in the same body, joint,
/// collider order per segment. Index i of one list pairs with index i of the other.
/// </summary>
public override System.Collections.Generic.List<IClientComponent> getSubComponents()
{
    // A new list is built on every call from the current field values, so it reflects
    // setup_references() once that has run, and changing the returned list does not change the
    // fields. Index i holds segment i / 3 and kind i % 3, where 0 is body, 1 joint and 2 collider.
    // For example, index 25 gives segment 8, right_arm, kind 1, which is its joint.
    return new System.Collections.Generic.List<IClientComponent>() {m_sub_waist_body, m_sub_waist_joint, m_sub_waist_collider, m_sub_lumbar_spine_5_body, m_sub_lumbar_spine_5_joint, m_sub_lumbar_spine_5_collider, m_sub_lumbar_spine_1_body, m_sub_lumbar_spine_1_joint, m_sub_lumbar_spine_1_collider, m_sub_thoracic_spine_4_body, m_sub_thoracic_spine_4_joint, m_sub_thoracic_spine_4_collider, m_sub_thoracic_spine_1_body, m_sub_thoracic_spine_1_joint, m_sub_thoracic_spine_1_collider, m_sub_neck_body, m_sub_neck_joint, m_sub_neck_collider, m_sub_head_body, m_sub_head_joint, m_sub_head_collider, m_sub_right_clavicular_body, m_sub_right_clavicular_joint, m_sub_right_clavicular_collider, m_sub_right_arm_body, m_sub_right_arm_joint, m_sub_right_arm_collider, m_sub_right_forearm_body, m_sub_right_forearm_joint, m_sub_right_forearm_collider, m_sub_right_hand_body, m_sub_right_hand_joint, m_sub_right_hand_collider, m_sub_left_clavicular_body, m_sub_left_clavicular_joint, m_sub_left_clavicular_collider, m_sub_left_arm_body, m_sub_left_arm_joint, m_sub_left_arm_collider, m_sub_left_forearm_body, m_sub_left_forearm_joint, m_sub_left_forearm_collider, m_sub_left_hand_body, m_sub_left_hand_joint, m_sub_left_hand_collider, m_sub_right_thigh_body, m_sub_right_thigh_joint, m_sub_right_thigh_collider, m_sub_right_leg_body, m_sub_right_leg_joint, m_sub_right_leg_collider, m_sub_right_ankle_body, m_sub_right_ankle_joint, m_sub_right_ankle_collider, m_sub_right_toes_body, m_sub_right_toes_joint, m_sub_right_toes_collider, m_sub_left_thigh_body, m_sub_left_thigh_joint, m_sub_left_thigh_collider, m_sub_left_leg_body, m_sub_left_leg_joint, m_sub_left_leg_collider, m_sub_left_ankle_body, m_sub_left_ankle_joint, m_sub_left_ankle_collider, m_sub_left_toes_body, m_sub_left_toes_joint, m_sub_left_toes_collider};
}

/// <summary>
/// Each segment name appears three times, once for its body, once for its joint and once for its
/// collider, to stay index-aligned with getSubComponents().
/// </summary>
public override System.Collections.Generic.List<string> getSubComponentsEntities()
{
    // Index i names the segment of entry i in getSubComponents(); index 25 is right_arm, matching
    // the right_arm joint there. These names lack the _body, _joint and _collider suffixes that
    // serialize() uses as map keys.
    return new System.Collections.Generic.List<string>() {"waist", "waist", "waist", "lumbar_spine_5", "lumbar_spine_5", "lumbar_spine_5", "lumbar_spine_1", "lumbar_spine_1", "lumbar_spine_1", "thoracic_spine_4", "thoracic_spine_4", "thoracic_spine_4", "thoracic_spine_1", "thoracic_spine_1", "thoracic_spine_1", "neck", "neck", "neck", "head", "head", "head", "right_clavicular", "right_clavicular", "right_clavicular", "right_arm", "right_arm", "right_arm", "right_forearm", "right_forearm", "right_forearm", "right_hand", "right_hand", "right_hand", "left_clavicular", "left_clavicular", "left_clavicular", "left_arm", "left_arm", "left_arm", "left_forearm", "left_forearm", "left_forearm", "left_hand", "left_hand", "left_hand", "right_thigh", "right_thigh", "right_thigh", "right_leg", "right_leg", "right_leg", "right_ankle", "right_ankle", "right_ankle", "right_toes", "right_toes", "right_toes", "left_thigh", "left_thigh", "left_thigh", "left_leg", "left_leg", "left_leg", "left_ankle", "left_ankle", "left_ankle", "left_toes", "left_toes", "left_toes"};
}

/// <summary>
/// Byte count of the serialize() output, used to size the buffer before writing.
/// </summary>
public override int size()
{
    // Both helpers take a copy because the size functions require a ref argument.
    int key_size(string key) { return xde_string.size(ref key); }
    // The two helpers measure exactly the kinds of value serialize() writes: key strings through
    // xde_string and ids through xde_ref. Changing how a key or id is written therefore means
    // changing both methods.
    int ref_size(long id) { return xde_ref.size(ref id); }

    // This total must match serialize() byte for byte, so every key, header and value written
    // there needs the same entry here, in the same order. The header counts 5, 0, 69 and 3 must
    // match the number of pairs in each map.
    int size = 0
    + xsm.serialization.msgpack.xsm_headers.headerSize3(5)
    + key_size("component_data")
    + xde_component_data.size(ref m_xsm_component_data)
    + key_size("parent")
    + base.size()
    + key_size("references")
    + xsm.serialization.msgpack.xsm_headers.headerSize3(0)
    + key_size("sub_components")
    + xsm.serialization.msgpack.xsm_headers.headerSize3(69)
    + key_size("waist_body")
    + ref_size(m_sub_waist_body.getId())
    + key_size("waist_joint")
    + ref_size(m_sub_waist_joint.getId())
    + key_size("waist_collider")
    + ref_size(m_sub_waist_collider.getId())
    + key_size("lumbar_spine_5_body")
    + ref_size(m_sub_lumbar_spine_5_body.getId())
    + key_size("lumbar_spine_5_joint")
    + ref_size(m_sub_lumbar_spine_5_joint.getId())
    + key_size("lumbar_spine_5_collider")
    + ref_size(m_sub_lumbar_spine_5_collider.getId())
    + key_size("lumbar_spine_1_body")
    + ref_size(m_sub_lumbar_spine_1_body.getId())
    + key_size("lumbar_spine_1_joint")
    + ref_size(m_sub_lumbar_spine_1_joint.getId())
    + key_size("lumbar_spine_1_collider")
    + ref_size(m_sub_lumbar_spine_1_collider.getId())
    + key_size("thoracic_spine_4_body")
    + ref_size(m_sub_thoracic_spine_4_body.getId())
    + key_size("thoracic_spine_4_joint")
    + ref_size(m_sub_thoracic_spine_4_joint.getId())
    + key_size("thoracic_spine_4_collider")
    + ref_size(m_sub_thoracic_spine_4_collider.getId())
    + key_size("thoracic_spine_1_body")
    + ref_size(m_sub_thoracic_spine_1_body.getId())
    + key_size("thoracic_spine_1_joint")
    + ref_size(m_sub_thoracic_spine_1_joint.getId())
    + key_size("thoracic_spine_1_collider")
    + ref_size(m_sub_thoracic_spine_1_collider.getId())
    + key_size("neck_body")
    + ref_size(m_sub_neck_body.getId())
    + key_size("neck_joint")
    + ref_size(m_sub_neck_joint.getId())
    + key_size("neck_collider")
    + ref_size(m_sub_neck_collider.getId())
    + key_size("head_body")
    + ref_size(m_sub_head_body.getId())
    + key_size("head_joint")
    + ref_size(m_sub_head_joint.getId())
    + key_size("head_collider")
    + ref_size(m_sub_head_collider.getId())
    + key_size("right_clavicular_body")
    + ref_size(m_sub_right_clavicular_body.getId())
    + key_size("right_clavicular_joint")
    + ref_size(m_sub_right_clavicular_joint.getId())
    + key_size("right_clavicular_collider")
    + ref_size(m_sub_right_clavicular_collider.getId())
    + key_size("right_arm_body")
    + ref_size(m_sub_right_arm_body.getId())
    + key_size("right_arm_joint")
    + ref_size(m_sub_right_arm_joint.getId())
    + key_size("right_arm_collider")
    + ref_size(m_sub_right_arm_collider.getId())
    + key_size("right_forearm_body")
    + ref_size(m_sub_right_forearm_body.getId())
    + key_size("right_forearm_joint")
    + ref_size(m_sub_right_forearm_joint.getId())
    + key_size("right_forearm_collider")
    + ref_size(m_sub_right_forearm_collider.getId())
    + key_size("right_hand_body")
    + ref_size(m_sub_right_hand_body.getId())
    + key_size("right_hand_joint")
    + ref_size(m_sub_right_hand_joint.getId())
    + key_size("right_hand_collider")
    + ref_size(m_sub_right_hand_collider.getId())
    + key_size("left_clavicular_body")
    + ref_size(m_sub_left_clavicular_body.getId())
    + key_size("left_clavicular_joint")
    + ref_size(m_sub_left_clavicular_joint.getId())
    + key_size("left_clavicular_collider")
    + ref_size(m_sub_left_clavicular_collider.getId())
    + key_size("left_arm_body")
    + ref_size(m_sub_left_arm_body.getId())
    + key_size("left_arm_joint")
    + ref_size(m_sub_left_arm_joint.getId())
    + key_size("left_arm_collider")
    + ref_size(m_sub_left_arm_collider.getId())
    + key_size("left_forearm_body")
    + ref_size(m_sub_left_forearm_body.getId())
    + key_size("left_forearm_joint")
    + ref_size(m_sub_left_forearm_joint.getId())
    + key_size("left_forearm_collider")
    + ref_size(m_sub_left_forearm_collider.getId())
    + key_size("left_hand_body")
    + ref_size(m_sub_left_hand_body.getId())
    + key_size("left_hand_joint")
    + ref_size(m_sub_left_hand_joint.getId())
    + key_size("left_hand_collider")
    + ref_size(m_sub_left_hand_collider.getId())
    + key_size("right_thigh_body")
    + ref_size(m_sub_right_thigh_body.getId())
    + key_size("right_thigh_joint")
    + ref_size(m_sub_right_thigh_joint.getId())
    + key_size("right_thigh_collider")
    + ref_size(m_sub_right_thigh_collider.getId())
    + key_size("right_leg_body")
    + ref_size(m_sub_right_leg_body.getId())
    + key_size("right_leg_joint")
    + ref_size(m_sub_right_leg_joint.getId())
    + key_size("right_leg_collider")
    + ref_size(m_sub_right_leg_collider.getId())
    + key_size("right_ankle_body")
    + ref_size(m_sub_right_ankle_body.getId())
    + key_size("right_ankle_joint")
    + ref_size(m_sub_right_ankle_joint.getId())
    + key_size("right_ankle_collider")
    + ref_size(m_sub_right_ankle_collider.getId())
    + key_size("right_toes_body")
    + ref_size(m_sub_right_toes_body.getId())
    + key_size("right_toes_joint")
    + ref_size(m_sub_right_toes_joint.getId())
    + key_size("right_toes_collider")
    + ref_size(m_sub_right_toes_collider.getId())
    + key_size("left_thigh_body")
    + ref_size(m_sub_left_thigh_body.getId())
    + key_size("left_thigh_joint")
    + ref_size(m_sub_left_thigh_joint.getId())
    + key_size("left_thigh_collider")
    + ref_size(m_sub_left_thigh_collider.getId())
    + key_size("left_leg_body")
    + ref_size(m_sub_left_leg_body.getId())
    + key_size("left_leg_joint")
    + ref_size(m_sub_left_leg_joint.getId())
    + key_size("left_leg_collider")
    + ref_size(m_sub_left_leg_collider.getId())
    + key_size("left_ankle_body")
    + ref_size(m_sub_left_ankle_body.getId())
    + key_size("left_ankle_joint")
    + ref_size(m_sub_left_ankle_joint.getId())
    + key_size("left_ankle_collider")
    + ref_size(m_sub_left_ankle_collider.getId())
    + key_size("left_toes_body")
    + ref_size(m_sub_left_toes_body.getId())
    + key_size("left_toes_joint")
    + ref_size(m_sub_left_toes_joint.getId())
    + key_size("left_toes_collider")
    + ref_size(m_sub_left_toes_collider.getId())
    + key_size("parameters")
    + xsm.serialization.msgpack.xsm_headers.headerSize3(3)
    + key_size("arthuman_file")
    + xde_string.size(ref p_arthuman_file)
    + key_size("body_mass")
    + xde_double.size(ref p_body_mass)
    + key_size("useInternalHands")
    + xde_bool.size(ref p_useInternalHands)
    ;
    // The sum has 155 terms. There is one map header, then five top-level keys and their five
    // values, of which the references, sub_components and parameters values are map headers. The
    // 69 pairs add 138 key and id terms, and the three parameters add six terms. serialize() makes
    // the same 155 writes, and deserialize() the same 155 reads.
    return size;
}

/// <summary>
/// Writes a five-entry map: component_data, parent (the base payload), an empty references map, 69
/// sub-component ids, and three parameters. Returns the number of bytes written from offset.
/// </summary>
public override int serialize(byte[] dest, int offset)
{
    // Saved so the method returns how many bytes it wrote rather than where it stopped, which lets
    // the caller add the result to its own offset.
    int offset0 = offset;
    // The 5 must equal the number of top-level key/value pairs written below.
    offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, offset);
    // Each value is preceded by its key string. deserialize() skips keys by position, so within
    // this class the key text does not affect reading, but the order of the pairs does.
    offset += xde_string.serialize(dest, "component_data", offset);
    offset += xde_component_data.serialize(dest, m_xsm_component_data, offset);
    offset += xde_string.serialize(dest, "parent", offset);
    // The base class writes its payload inline at the current offset, and its return value, the
    // bytes it wrote, moves the offset on. size() counts the same bytes through base.size().
    offset += base.serialize(dest, offset);
    offset += xde_string.serialize(dest, "references", offset);
    // This skeleton has no references, so an empty map is written to keep the layout fixed.
    offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset);
    offset += xde_string.serialize(dest, "sub_components", offset);
    // 69 pairs follow. Each one is a key and the id of a component created in the constructor or
    // resolved in setup_references().
    offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 69, offset);
    // Sub-component keys join the segment name with _body, _joint or _collider, such as waist_body
    // here. The per-segment order matches getSubComponents(), so pair k of this map holds entry k
    // of that list.
    offset += xde_string.serialize(dest, "waist_body", offset);
    // The id is taken from the live object through getId(), so the written ids always follow the
    // current object fields, whatever the id fields hold.
    offset += xde_ref.serialize(dest, m_sub_waist_body.getId(), offset);
    offset += xde_string.serialize(dest, "waist_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_waist_joint.getId(), offset);
    offset += xde_string.serialize(dest, "waist_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_waist_collider.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_5_body", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_5_body.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_5_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_5_joint.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_5_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_5_collider.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_1_body", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_1_body.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_1_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_1_joint.getId(), offset);
    offset += xde_string.serialize(dest, "lumbar_spine_1_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_lumbar_spine_1_collider.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_4_body", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_4_body.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_4_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_4_joint.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_4_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_4_collider.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_1_body", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_1_body.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_1_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_1_joint.getId(), offset);
    offset += xde_string.serialize(dest, "thoracic_spine_1_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_thoracic_spine_1_collider.getId(), offset);
    offset += xde_string.serialize(dest, "neck_body", offset);
    offset += xde_ref.serialize(dest, m_sub_neck_body.getId(), offset);
    offset += xde_string.serialize(dest, "neck_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_neck_joint.getId(), offset);
    offset += xde_string.serialize(dest, "neck_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_neck_collider.getId(), offset);
    offset += xde_string.serialize(dest, "head_body", offset);
    offset += xde_ref.serialize(dest, m_sub_head_body.getId(), offset);
    offset += xde_string.serialize(dest, "head_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_head_joint.getId(), offset);
    offset += xde_string.serialize(dest, "head_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_head_collider.getId(), offset);
    // The right_clavicular triple fills entries 21 to 23 of the 69, that is 7 × 3 through 7 × 3 +
    // 2, just as in getSubComponents().
    offset += xde_string.serialize(dest, "right_clavicular_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_clavicular_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_clavicular_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_clavicular_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_clavicular_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_clavicular_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_arm_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_arm_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_arm_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_arm_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_arm_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_arm_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_forearm_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_forearm_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_forearm_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_forearm_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_forearm_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_forearm_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_hand_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_hand_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_hand_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_hand_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_hand_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_hand_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_clavicular_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_clavicular_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_clavicular_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_clavicular_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_clavicular_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_clavicular_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_arm_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_arm_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_arm_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_arm_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_arm_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_arm_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_forearm_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_forearm_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_forearm_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_forearm_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_forearm_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_forearm_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_hand_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_hand_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_hand_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_hand_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_hand_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_hand_collider.getId(), offset);
    // The leg entries start at index 45, segment 15 (right_thigh), because the 15 upper-body
    // segments take the first 45 places.
    offset += xde_string.serialize(dest, "right_thigh_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_thigh_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_thigh_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_thigh_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_thigh_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_thigh_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_leg_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_leg_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_leg_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_leg_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_leg_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_leg_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_ankle_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_ankle_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_ankle_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_ankle_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_ankle_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_ankle_collider.getId(), offset);
    offset += xde_string.serialize(dest, "right_toes_body", offset);
    offset += xde_ref.serialize(dest, m_sub_right_toes_body.getId(), offset);
    offset += xde_string.serialize(dest, "right_toes_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_right_toes_joint.getId(), offset);
    offset += xde_string.serialize(dest, "right_toes_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_right_toes_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_thigh_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_thigh_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_thigh_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_thigh_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_thigh_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_thigh_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_leg_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_leg_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_leg_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_leg_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_leg_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_leg_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_ankle_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_ankle_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_ankle_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_ankle_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_ankle_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_ankle_collider.getId(), offset);
    offset += xde_string.serialize(dest, "left_toes_body", offset);
    offset += xde_ref.serialize(dest, m_sub_left_toes_body.getId(), offset);
    offset += xde_string.serialize(dest, "left_toes_joint", offset);
    offset += xde_ref.serialize(dest, m_sub_left_toes_joint.getId(), offset);
    offset += xde_string.serialize(dest, "left_toes_collider", offset);
    offset += xde_ref.serialize(dest, m_sub_left_toes_collider.getId(), offset);
    // The parameters map comes last, after all 69 sub-component pairs, and size() adds its header
    // and its three pairs in the same place.
    offset += xde_string.serialize(dest, "parameters", offset);
    // Three parameter pairs follow, in the order arthuman_file, body_mass, useInternalHands.
    // deserialize() reads them in the same order.
    offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, offset);
    offset += xde_string.serialize(dest, "arthuman_file", offset);
    // The string is written as held. size() measures the same field, so the two byte counts agree
    // only if p_arthuman_file does not change between the size() call and this write.
    offset += xde_string.serialize(dest, p_arthuman_file, offset);
    offset += xde_string.serialize(dest, "body_mass", offset);
    // Body mass is written as a double with no range check here, so zero or a negative value is
    // sent as it stands.
    offset += xde_double.serialize(dest, p_body_mass, offset);
    offset += xde_string.serialize(dest, "useInternalHands", offset);
    // The boolean is the last value in the payload; nothing follows it at this level.
    offset += xde_bool.serialize(dest, p_useInternalHands, offset);
    // The return value is the number of bytes written, which must equal size() for the same state,
    // or the caller's buffer and the next offset will be wrong.
    return offset - offset0;
}

/// <summary>
/// Reads fields by position and ignores every key string and map count. The read order must
/// therefore match serialize() exactly, and a reordered or extended payload will be misread without
/// any error.
/// </summary>
public override int deserialize(byte[] src, int offset)
{
    // Like serialize(), this method returns a byte count rather than an end position, so a caller
    // can advance past this component in a larger buffer.
    int offset0 = offset;
    int map_size = 0;
    // temp_string receives the top-level keys in turn: component_data, parent, references,
    // sub_components and parameters. Only the bytes each read consumes matter.
    string temp_string = "";
    // The map count is read only to advance the offset. map_size is overwritten by each later
    // header and never checked.
    offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, ref map_size);
    offset += xde_string.deserialize(src, ref temp_string, offset);
    // The "component_data" key was read into temp_string just above and then discarded. The same
    // happens for each key below.
    offset += xde_component_data.deserialize(src, ref m_xsm_component_data, offset);
    offset += xde_string.deserialize(src, ref temp_string, offset);
    // The base class reads its own payload from the current offset and returns the bytes it
    // consumed. If that length differs from what base.serialize() wrote, every later field shifts.
    offset += base.deserialize(src, offset);
    offset += xde_string.deserialize(src, ref temp_string, offset);
    // No entries are read under this header, which agrees with serialize() always writing a count
    // of 0 for references.
    offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, ref map_size);
    offset += xde_string.deserialize(src, ref temp_string, offset);
    // Sub-component entries are read as ids only. The component objects are looked up in
    // setup_references(), so the fields stay stale until that method runs.
    offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, ref map_size);
    // sub_component_key receives each sub-component key and is never compared. Entry order alone decides which
    // id field is filled.
    string sub_component_key = "";
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    // The waist id read here is what setup_references() later passes to getComponent to fetch the
    // waist RigidBody.
    offset += xde_ref.deserialize(src, ref m_sub_waist_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_waist_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_waist_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_1_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_1_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_lumbar_spine_1_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_neck_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_neck_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_neck_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_head_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_head_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_head_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    // This is entry 21 of 69 in read order, the right_clavicular body, the same position
    // serialize() writes it at.
    offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_arm_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_arm_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_arm_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_forearm_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_forearm_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_forearm_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_hand_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_hand_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_hand_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_arm_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_arm_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_arm_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_forearm_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_forearm_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_forearm_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_hand_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_hand_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_hand_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_thigh_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_thigh_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_thigh_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_leg_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_leg_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_leg_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_ankle_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_ankle_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_ankle_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    // The right toes ids occupy entries 54 to 56 (segment 18 × 3 = 54), the same slots serialize()
    // uses.
    offset += xde_ref.deserialize(src, ref m_sub_right_toes_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_toes_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_right_toes_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_thigh_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_thigh_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_thigh_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_leg_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_leg_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_leg_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_ankle_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_ankle_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_ankle_collider_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_toes_body_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    offset += xde_ref.deserialize(src, ref m_sub_left_toes_joint_id, offset);
    offset += xde_string.deserialize(src, ref sub_component_key, offset);
    // This is entry 68, the last of the 69 (segment 22 × 3 + 2), and the parameters key follows
    // directly.
    offset += xde_ref.deserialize(src, ref m_sub_left_toes_collider_id, offset);
    // This reads the "parameters" key. The three values that follow are read positionally as
    // string, double and bool.
    offset += xde_string.deserialize(src, ref temp_string, offset);
    // The parameter count is also ignored: exactly three values are read next, whatever this
    // header holds.
    offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, ref map_size);
    // param_key receives arthuman_file, body_mass and useInternalHands in turn and is never
    // compared, so only position decides the type read for each value.
    string param_key = "";
    offset += xde_string.deserialize(src, ref param_key, offset);
    // p_arthuman_file is overwritten in place through ref, so its previous value is gone once this
    // read returns.
    offset += xde_string.deserialize(src, ref p_arthuman_file, offset);
    offset += xde_string.deserialize(src, ref param_key, offset);
    // The double is read without validation, so a zero or negative mass is accepted as written.
    offset += xde_double.deserialize(src, ref p_body_mass, offset);
    offset += xde_string.deserialize(src, ref param_key, offset);
    offset += xde_bool.deserialize(src, ref p_useInternalHands, offset);
    // This count must equal what serialize() returned for the same payload. Otherwise a caller
    // reading several components from one buffer would start the next one at the wrong offset.
    return offset - offset0;
}

/// <summary>
/// Must run after deserialize(), and only once the client knows every referenced id. Each lookup
/// result is cast straight to the expected type, so an id of the wrong kind throws
/// InvalidCastException.
/// </summary>
public override void setup_references()
{
    // Base references are resolved first, matching the order in which deserialize() reads the
    // parent before these ids.
    base.setup_references();
    // Each lookup replaces the object created in the constructor. The constructor's body, joint
    // and collider links are not set again here, so any linking comes from the looked-up
    // components themselves.
    m_sub_waist_body = (RigidBody)m_client.getComponent(m_sub_waist_body_id);
    // If getComponent returns null, a C# reference cast succeeds and the field becomes null. A
    // later getId() call in size() or serialize() would then throw NullReferenceException.
    m_sub_waist_joint = (FreeJoint)m_client.getComponent(m_sub_waist_joint_id);
    m_sub_waist_collider = (Collider)m_client.getComponent(m_sub_waist_collider_id);
    m_sub_lumbar_spine_5_body = (RigidBody)m_client.getComponent(m_sub_lumbar_spine_5_body_id);
    m_sub_lumbar_spine_5_joint = (SerialHinge3)m_client.getComponent(m_sub_lumbar_spine_5_joint_id);
    m_sub_lumbar_spine_5_collider = (Collider)m_client.getComponent(m_sub_lumbar_spine_5_collider_id);
    m_sub_lumbar_spine_1_body = (RigidBody)m_client.getComponent(m_sub_lumbar_spine_1_body_id);
    m_sub_lumbar_spine_1_joint = (SerialHinge3)m_client.getComponent(m_sub_lumbar_spine_1_joint_id);
    m_sub_lumbar_spine_1_collider = (Collider)m_client.getComponent(m_sub_lumbar_spine_1_collider_id);
    m_sub_thoracic_spine_4_body = (RigidBody)m_client.getComponent(m_sub_thoracic_spine_4_body_id);
    m_sub_thoracic_spine_4_joint = (SerialHinge3)m_client.getComponent(m_sub_thoracic_spine_4_joint_id);
    m_sub_thoracic_spine_4_collider = (Collider)m_client.getComponent(m_sub_thoracic_spine_4_collider_id);
    m_sub_thoracic_spine_1_body = (RigidBody)m_client.getComponent(m_sub_thoracic_spine_1_body_id);
    m_sub_thoracic_spine_1_joint = (SerialHinge3)m_client.getComponent(m_sub_thoracic_spine_1_joint_id);
    m_sub_thoracic_spine_1_collider = (Collider)m_client.getComponent(m_sub_thoracic_spine_1_collider_id);
    m_sub_neck_body = (RigidBody)m_client.getComponent(m_sub_neck_body_id);
    // Every cast must match the joint kind the constructor uses. Here the neck is a SerialHinge2,
    // so an id that resolves to another joint kind throws at this point.
    m_sub_neck_joint = (SerialHinge2)m_client.getComponent(m_sub_neck_joint_id);
    m_sub_neck_collider = (Collider)m_client.getComponent(m_sub_neck_collider_id);
    m_sub_head_body = (RigidBody)m_client.getComponent(m_sub_head_body_id);
    m_sub_head_joint = (SerialHinge3)m_client.getComponent(m_sub_head_joint_id);
    m_sub_head_collider = (Collider)m_client.getComponent(m_sub_head_collider_id);
    m_sub_right_clavicular_body = (RigidBody)m_client.getComponent(m_sub_right_clavicular_body_id);
    m_sub_right_clavicular_joint = (SerialHinge2)m_client.getComponent(m_sub_right_clavicular_joint_id);
    m_sub_right_clavicular_collider = (Collider)m_client.getComponent(m_sub_right_clavicular_collider_id);
    m_sub_right_arm_body = (RigidBody)m_client.getComponent(m_sub_right_arm_body_id);
    m_sub_right_arm_joint = (SerialHinge3)m_client.getComponent(m_sub_right_arm_joint_id);
    m_sub_right_arm_collider = (Collider)m_client.getComponent(m_sub_right_arm_collider_id);
    m_sub_right_forearm_body = (RigidBody)m_client.getComponent(m_sub_right_forearm_body_id);
    m_sub_right_forearm_joint = (SerialHinge2)m_client.getComponent(m_sub_right_forearm_joint_id);
    m_sub_right_forearm_collider = (Collider)m_client.getComponent(m_sub_right_forearm_collider_id);
    m_sub_right_hand_body = (RigidBody)m_client.getComponent(m_sub_right_hand_body_id);
    m_sub_right_hand_joint = (SerialHinge3)m_client.getComponent(m_sub_right_hand_joint_id);
    m_sub_right_hand_collider = (Collider)m_client.getComponent(m_sub_right_hand_collider_id);
    m_sub_left_clavicular_body = (RigidBody)m_client.getComponent(m_sub_left_clavicular_body_id);
    m_sub_left_clavicular_joint = (SerialHinge2)m_client.getComponent(m_sub_left_clavicular_joint_id);
    m_sub_left_clavicular_collider = (Collider)m_client.getComponent(m_sub_left_clavicular_collider_id);
    m_sub_left_arm_body = (RigidBody)m_client.getComponent(m_sub_left_arm_body_id);
    m_sub_left_arm_joint = (SerialHinge3)m_client.getComponent(m_sub_left_arm_joint_id);
    m_sub_left_arm_collider = (Collider)m_client.getComponent(m_sub_left_arm_collider_id);
    m_sub_left_forearm_body = (RigidBody)m_client.getComponent(m_sub_left_forearm_body_id);
    m_sub_left_forearm_joint = (SerialHinge2)m_client.getComponent(m_sub_left_forearm_joint_id);
    m_sub_left_forearm_collider = (Collider)m_client.getComponent(m_sub_left_forearm_collider_id);
    m_sub_left_hand_body = (RigidBody)m_client.getComponent(m_sub_left_hand_body_id);
    m_sub_left_hand_joint = (SerialHinge3)m_client.getComponent(m_sub_left_hand_joint_id);
    m_sub_left_hand_collider = (Collider)m_client.getComponent(m_sub_left_hand_collider_id);
    m_sub_right_thigh_body = (RigidBody)m_client.getComponent(m_sub_right_thigh_body_id);
    m_sub_right_thigh_joint = (SerialHinge3)m_client.getComponent(m_sub_right_thigh_joint_id);
    m_sub_right_thigh_collider = (Collider)m_client.getComponent(m_sub_right_thigh_collider_id);
    m_sub_right_leg_body = (RigidBody)m_client.getComponent(m_sub_right_leg_body_id);
    m_sub_right_leg_joint = (SerialHinge2)m_client.getComponent(m_sub_right_leg_joint_id);
    m_sub_right_leg_collider = (Collider)m_client.getComponent(m_sub_right_leg_collider_id);
    m_sub_right_ankle_body = (RigidBody)m_client.getComponent(m_sub_right_ankle_body_id);
    m_sub_right_ankle_joint = (SerialHinge2)m_client.getComponent(m_sub_right_ankle_joint_id);
    m_sub_right_ankle_collider = (Collider)m_client.getComponent(m_sub_right_ankle_collider_id);
    m_sub_right_toes_body = (RigidBody)m_client.getComponent(m_sub_right_toes_body_id);
    // The toes joint is cast to FixedJoint, matching the core/FixedJoint string used in the
    // constructor.
    m_sub_right_toes_joint = (FixedJoint)m_client.getComponent(m_sub_right_toes_joint_id);
    m_sub_right_toes_collider = (Collider)m_client.getComponent(m_sub_right_toes_collider_id);
    m_sub_left_thigh_body = (RigidBody)m_client.getComponent(m_sub_left_thigh_body_id);
    m_sub_left_thigh_joint = (SerialHinge3)m_client.getComponent(m_sub_left_thigh_joint_id);
    m_sub_left_thigh_collider = (Collider)m_client.getComponent(m_sub_left_thigh_collider_id);
    m_sub_left_leg_body = (RigidBody)m_client.getComponent(m_sub_left_leg_body_id);
    m_sub_left_leg_joint = (SerialHinge2)m_client.getComponent(m_sub_left_leg_joint_id);
    m_sub_left_leg_collider = (Collider)m_client.getComponent(m_sub_left_leg_collider_id);
    m_sub_left_ankle_body = (RigidBody)m_client.getComponent(m_sub_left_ankle_body_id);
    m_sub_left_ankle_joint = (SerialHinge2)m_client.getComponent(m_sub_left_ankle_joint_id);
    m_sub_left_ankle_collider = (Collider)m_client.getComponent(m_sub_left_ankle_collider_id);
    m_sub_left_toes_body = (RigidBody)m_client.getComponent(m_sub_left_toes_body_id);
    m_sub_left_toes_joint = (FixedJoint)m_client.getComponent(m_sub_left_toes_joint_id);
    // A cast that throws stops the method at that slot. Fields before it are already replaced, and
    // fields after it still hold their previous objects.
    m_sub_left_toes_collider = (Collider)m_client.getComponent(m_sub_left_toes_collider_id);
}

/// <summary>
/// Consumes no bytes: the return value is always 0, so a caller's offset is left unchanged for
/// whatever follows.
/// </summary>
public override int update_state(byte[] buffer, int offset)
{
    // Unlike serialize() and deserialize(), this override does not call the base version, so no
    // base state is read from the buffer here.
    int offset0 = offset;
    return offset - offset0;
}

/// <summary>
/// Only reads and writes new_published. Nothing else in this class uses it.
/// </summary>
public bool Published { get => new_published; set => new_published = value; }

/// <summary>
/// arg_1, arg_2 and arg_3 map to a string, a double and a bool in that order, as the call_operation
/// type arguments require. The result is the int returned by the server.
/// </summary>
public async Task<int> call_updateMorphologyAsync(string arg_1, double arg_2, bool arg_3)
{
    // The start and end notifications bracket the awaited server call using the same operation
    // name.
    m_client.onOperationStarted("updateMorphology");
    // The type arguments fix the result as int and the arguments as string, double and bool, sent
    // in the order arg_1, arg_2, arg_3. None of the three is checked before being passed on.
    int r = await m_client.XsmClient.call_operation<int, string, double, bool>(op_key_updateMorphology, arg_1, arg_2, arg_3);
    // onOperationEnded runs only after the await completes normally. If call_operation throws, the
    // exception reaches the caller and this notification does not run.
    m_client.onOperationEnded("updateMorphology");
    // The server's int is returned without interpretation. This method assigns none of the p_
    // fields, so p_body_mass and the other parameters keep their values after the call.
    return r;
}
}
}
