/*
 * Builds a client-side model of an upper-body humanoid from eleven segments: thoracic_spine_1,
 * neck, head, and, on each side, clavicular, arm, forearm and hand. Each segment has a rigid body,
 * a joint and a collider, which gives 33 sub-components. The constructor creates all of them
 * through the client and links them into a tree rooted at the thoracic spine. size, serialize and
 * deserialize share one fixed five-entry map layout using the msgpack helpers: component data, the
 * base class as "parent", an empty references map, 33 sub-component ids, and three parameters.
 * Deserialize fills only the id fields, so setup_references must run after it to turn those ids
 * back into objects, and updateMorphology is sent as a remote operation under a key built from
 * this component's id.
 */
using System;
using System.Collections.Generic;
using xsm.serialization.msgpack;
using xde_types;
using System.Threading.Tasks;
using xde.client.core;

namespace xde.client.human {
    /// <summary>
    /// Besides its own state, the class carries two parallel views of its parts: live objects used
    /// by serialize and getSubComponents, and raw ids used only between deserialize and
    /// setup_references.
    /// </summary>
    public class ARTHumanUpperSkeleton : xde.client.core.Humanoid
    {
        /// <summary>
        /// Each segment uses six fields: a body, joint and collider object, plus a long id for
        /// each. The constructor and setup_references write the objects. Only deserialize writes
        /// the ids.
        /// </summary>
        public xde.client.core.RigidBody m_sub_thoracic_spine_1_body;
      /// <summary>
      /// Every *_id field is written only by deserialize and read only by setup_references.
      /// serialize reads getId() from the object instead, so changing an id field alone has no
      /// effect on output.
      /// </summary>
      public long m_sub_thoracic_spine_1_body_id;
      /// <summary>
      /// The spine joint is a FreeJoint, and the constructor never gives it a parent_body. That
      /// makes thoracic_spine_1 the root that every other segment hangs from.
      /// </summary>
      public xde.client.core.FreeJoint m_sub_thoracic_spine_1_joint;
      public long m_sub_thoracic_spine_1_joint_id;
      public xde.client.core.Collider m_sub_thoracic_spine_1_collider;
      public long m_sub_thoracic_spine_1_collider_id;
      public xde.client.core.RigidBody m_sub_neck_body;
      public long m_sub_neck_body_id;
      /// <summary>
      /// Joint types differ by segment: the neck, arms and hands use SerialHinge3, while the head,
      /// clavicles and forearms use SerialHinge2. The casts in the constructor and in
      /// setup_references must name the same type, or an InvalidCastException is thrown.
      /// </summary>
      public xde.client.core.SerialHinge3 m_sub_neck_joint;
      public long m_sub_neck_joint_id;
      public xde.client.core.Collider m_sub_neck_collider;
      public long m_sub_neck_collider_id;
      public xde.client.core.RigidBody m_sub_head_body;
      public long m_sub_head_body_id;
      public xde.client.core.SerialHinge2 m_sub_head_joint;
      public long m_sub_head_joint_id;
      public xde.client.core.Collider m_sub_head_collider;
      public long m_sub_head_collider_id;
      public xde.client.core.RigidBody m_sub_right_clavicular_body;
      public long m_sub_right_clavicular_body_id;
      public xde.client.core.SerialHinge2 m_sub_right_clavicular_joint;
      public long m_sub_right_clavicular_joint_id;
      public xde.client.core.Collider m_sub_right_clavicular_collider;
      public long m_sub_right_clavicular_collider_id;
      public xde.client.core.RigidBody m_sub_right_arm_body;
      public long m_sub_right_arm_body_id;
      public xde.client.core.SerialHinge3 m_sub_right_arm_joint;
      public long m_sub_right_arm_joint_id;
      public xde.client.core.Collider m_sub_right_arm_collider;
      public long m_sub_right_arm_collider_id;
      public xde.client.core.RigidBody m_sub_right_forearm_body;
      public long m_sub_right_forearm_body_id;
      public xde.client.core.SerialHinge2 m_sub_right_forearm_joint;
      public long m_sub_right_forearm_joint_id;
      public xde.client.core.Collider m_sub_right_forearm_collider;
      public long m_sub_right_forearm_collider_id;
      public xde.client.core.RigidBody m_sub_right_hand_body;
      public long m_sub_right_hand_body_id;
      public xde.client.core.SerialHinge3 m_sub_right_hand_joint;
      public long m_sub_right_hand_joint_id;
      public xde.client.core.Collider m_sub_right_hand_collider;
      public long m_sub_right_hand_collider_id;
      public xde.client.core.RigidBody m_sub_left_clavicular_body;
      public long m_sub_left_clavicular_body_id;
      public xde.client.core.SerialHinge2 m_sub_left_clavicular_joint;
      public long m_sub_left_clavicular_joint_id;
      public xde.client.core.Collider m_sub_left_clavicular_collider;
      public long m_sub_left_clavicular_collider_id;
      public xde.client.core.RigidBody m_sub_left_arm_body;
      public long m_sub_left_arm_body_id;
      public xde.client.core.SerialHinge3 m_sub_left_arm_joint;
      public long m_sub_left_arm_joint_id;
      public xde.client.core.Collider m_sub_left_arm_collider;
      public long m_sub_left_arm_collider_id;
      public xde.client.core.RigidBody m_sub_left_forearm_body;
      public long m_sub_left_forearm_body_id;
      public xde.client.core.SerialHinge2 m_sub_left_forearm_joint;
      public long m_sub_left_forearm_joint_id;
      public xde.client.core.Collider m_sub_left_forearm_collider;
      public long m_sub_left_forearm_collider_id;
      public xde.client.core.RigidBody m_sub_left_hand_body;
      public long m_sub_left_hand_body_id;
      public xde.client.core.SerialHinge3 m_sub_left_hand_joint;
      public long m_sub_left_hand_joint_id;
      public xde.client.core.Collider m_sub_left_hand_collider;
      public long m_sub_left_hand_collider_id;

        /// <summary>
        /// Holds the key for the remote updateMorphology call. It is fixed once in the constructor
        /// from getId(), so it does not follow any later change of id.
        /// </summary>
        private string op_key_updateMorphology;

        /// <summary>
        /// getType returns this value, and it follows the same "group/Name" form as the strings
        /// passed to CreateComponent in the constructor.
        /// </summary>
        public static string Type {
            get { return "human/ARTHumanUpperSkeleton"; }
        }
        
        public override string getType()
        {
            return Type;
        }
        
        /// <summary>
        /// Replaces the component data that serialize writes under "component_data". A later
        /// deserialize overwrites it again.
        /// </summary>
        public void FillComponentData(xde_types.component_data data) {
            m_xsm_component_data = data;
        }
      /// <summary>
      /// The three parameters start from each helper's default_value(). size and serialize write
      /// them, and deserialize reads them, in this order: arthuman_file, body_mass,
      /// useInternalHands. Reordering them in one method but not the others breaks the layout.
      /// </summary>
      public string p_arthuman_file=xde_string.default_value();
      public double p_body_mass=xde_double.default_value();
      public bool p_useInternalHands=xde_bool.default_value();

   /// <summary>
   /// All 33 parts are created before any links are set, because a joint can point at another
   /// segment's body. For example, the neck joint's parent is the spine body, and the right
   /// clavicular joint's parent is that same spine body.
   /// </summary>
   public ARTHumanUpperSkeleton(XdeClient client, long id): base(client, id){
      m_sub_thoracic_spine_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_thoracic_spine_1_joint = (xde.client.core.FreeJoint)client.CreateComponent("core/FreeJoint");
      m_sub_thoracic_spine_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_neck_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_neck_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
      m_sub_neck_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_head_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_head_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
      m_sub_head_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_right_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
      m_sub_right_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_right_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_right_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
      m_sub_right_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_right_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
      m_sub_right_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_right_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_right_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
      m_sub_right_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_left_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
      m_sub_left_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_left_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_left_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
      m_sub_left_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_left_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
      m_sub_left_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      m_sub_left_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
      m_sub_left_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
      m_sub_left_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
      // Each collider is attached to its own segment's body, and each joint joins its child body
      // to its parent body. The resulting chains are spine to neck to head, and spine to
      // clavicular to arm to forearm to hand on each side.
      m_sub_thoracic_spine_1_joint.child_body = m_sub_thoracic_spine_1_body;
      m_sub_thoracic_spine_1_collider.rigid_body = m_sub_thoracic_spine_1_body;
      m_sub_neck_joint.child_body = m_sub_neck_body;
      m_sub_neck_joint.parent_body = m_sub_thoracic_spine_1_body;
      m_sub_neck_collider.rigid_body = m_sub_neck_body;
      m_sub_head_joint.child_body = m_sub_head_body;
      m_sub_head_joint.parent_body = m_sub_neck_body;
      m_sub_head_collider.rigid_body = m_sub_head_body;
      m_sub_right_clavicular_joint.child_body = m_sub_right_clavicular_body;
      m_sub_right_clavicular_joint.parent_body = m_sub_thoracic_spine_1_body;
      m_sub_right_clavicular_collider.rigid_body = m_sub_right_clavicular_body;
      m_sub_right_arm_joint.child_body = m_sub_right_arm_body;
      m_sub_right_arm_joint.parent_body = m_sub_right_clavicular_body;
      m_sub_right_arm_collider.rigid_body = m_sub_right_arm_body;
      m_sub_right_forearm_joint.child_body = m_sub_right_forearm_body;
      m_sub_right_forearm_joint.parent_body = m_sub_right_arm_body;
      m_sub_right_forearm_collider.rigid_body = m_sub_right_forearm_body;
      m_sub_right_hand_joint.child_body = m_sub_right_hand_body;
      m_sub_right_hand_joint.parent_body = m_sub_right_forearm_body;
      m_sub_right_hand_collider.rigid_body = m_sub_right_hand_body;
      m_sub_left_clavicular_joint.child_body = m_sub_left_clavicular_body;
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
      // Example: for a component whose getId() returns 42, the key is
      // "xsm.human.ARTHumanUpperSkeleton.42.operation.updateMorphology".
      op_key_updateMorphology = "xsm.human.ARTHumanUpperSkeleton."+ getId().ToString() + ".operation.updateMorphology";
    }
      /// <summary>
      /// Returns the 33 parts in a fixed order: body, joint, then collider for each segment, spine
      /// first and left hand last. The same order is used by the sub_components map in size,
      /// serialize and deserialize.
      /// </summary>
      public override List<IClientComponent> getSubComponents()
    {
        return new List<IClientComponent> {
        m_sub_thoracic_spine_1_body,
        m_sub_thoracic_spine_1_joint,
        m_sub_thoracic_spine_1_collider,
        m_sub_neck_body,
        m_sub_neck_joint,
        m_sub_neck_collider,
        m_sub_head_body,
        m_sub_head_joint,
        m_sub_head_collider,
        m_sub_right_clavicular_body,
        m_sub_right_clavicular_joint,
        m_sub_right_clavicular_collider,
        m_sub_right_arm_body,
        m_sub_right_arm_joint,
        m_sub_right_arm_collider,
        m_sub_right_forearm_body,
        m_sub_right_forearm_joint,
        m_sub_right_forearm_collider,
        m_sub_right_hand_body,
        m_sub_right_hand_joint,
        m_sub_right_hand_collider,
        m_sub_left_clavicular_body,
        m_sub_left_clavicular_joint,
        m_sub_left_clavicular_collider,
        m_sub_left_arm_body,
        m_sub_left_arm_joint,
        m_sub_left_arm_collider,
        m_sub_left_forearm_body,
        m_sub_left_forearm_joint,
        m_sub_left_forearm_collider,
        m_sub_left_hand_body,
        m_sub_left_hand_joint,
        m_sub_left_hand_collider,
    };
    }
    /// <summary>
    /// Runs index for index with getSubComponents: entry i names the segment that owns
    /// sub-component i. That is why each name appears three times, for body, joint and collider.
    /// Adding or removing a part means changing both lists at the same position, or parts are
    /// attributed to the wrong segment.
    /// </summary>
    public override List<string> getSubComponentsEntities()
    {
        return new List<string> {
            "thoracic_spine_1",
            "thoracic_spine_1",
            "thoracic_spine_1",
            "neck",
            "neck",
            "neck",
            "head",
            "head",
            "head",
            "right_clavicular",
            "right_clavicular",
            "right_clavicular",
            "right_arm",
            "right_arm",
            "right_arm",
            "right_forearm",
            "right_forearm",
            "right_forearm",
            "right_hand",
            "right_hand",
            "right_hand",
            "left_clavicular",
            "left_clavicular",
            "left_clavicular",
            "left_arm",
            "left_arm",
            "left_arm",
            "left_forearm",
            "left_forearm",
            "left_forearm",
            "left_hand",
            "left_hand",
            "left_hand",
	    };
    }
    /// <summary>
    /// Computes the exact byte count that serialize will write, by adding up the same keys, headers
    /// and values in the same order. A caller sizing a buffer from this value relies on the two
    /// methods staying in step.
    /// </summary>
    public override int size() { 
      int size = 0;
	  // The top-level map has five entries: component_data, parent, references, sub_components and
	  // parameters. This count must match the five key/value pairs summed below.
	  size += xsm_headers.headerSize3(5);
      string key = "component_data";
      size += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
      key = "parent";
      // The whole base-class encoding becomes the value of the "parent" key, so its size is the
      // full result of base.size().
      size += xde_string.size(ref key) +  base.size();
      key = "references";
      // Only a map header with zero entries is counted for references, because serialize writes an
      // empty map there.
      size += xde_string.size(ref key) + xsm_headers.headerSize3(0);
      key = "sub_components";
	  // The header declares 33 entries, one for each key/id pair summed below. Adding a part means
	  // raising this number here and in serialize.
	  size += xde_string.size(ref key) + xsm_headers.headerSize3(33);
	  // Each entry is a key string plus a reference holding the part's current getId(). The id is
	  // passed in, so its encoded size is worked out from the actual value rather than assumed.
	  string key2 = "thoracic_spine_1_body";
      long val_0 = m_sub_thoracic_spine_1_body.getId();
      // The key and id slot are reused for every part, and the running total grows by key size
      // plus reference size each time.
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "thoracic_spine_1_joint";
      val_0 = m_sub_thoracic_spine_1_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "thoracic_spine_1_collider";
      val_0 = m_sub_thoracic_spine_1_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "neck_body";
      val_0 = m_sub_neck_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "neck_joint";
      val_0 = m_sub_neck_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "neck_collider";
      val_0 = m_sub_neck_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "head_body";
      val_0 = m_sub_head_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "head_joint";
      val_0 = m_sub_head_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "head_collider";
      val_0 = m_sub_head_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_clavicular_body";
      val_0 = m_sub_right_clavicular_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_clavicular_joint";
      val_0 = m_sub_right_clavicular_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_clavicular_collider";
      val_0 = m_sub_right_clavicular_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_arm_body";
      val_0 = m_sub_right_arm_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_arm_joint";
      val_0 = m_sub_right_arm_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_arm_collider";
      val_0 = m_sub_right_arm_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_forearm_body";
      val_0 = m_sub_right_forearm_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_forearm_joint";
      val_0 = m_sub_right_forearm_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_forearm_collider";
      val_0 = m_sub_right_forearm_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_hand_body";
      val_0 = m_sub_right_hand_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_hand_joint";
      val_0 = m_sub_right_hand_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "right_hand_collider";
      val_0 = m_sub_right_hand_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_clavicular_body";
      val_0 = m_sub_left_clavicular_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_clavicular_joint";
      val_0 = m_sub_left_clavicular_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_clavicular_collider";
      val_0 = m_sub_left_clavicular_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_arm_body";
      val_0 = m_sub_left_arm_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_arm_joint";
      val_0 = m_sub_left_arm_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_arm_collider";
      val_0 = m_sub_left_arm_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_forearm_body";
      val_0 = m_sub_left_forearm_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_forearm_joint";
      val_0 = m_sub_left_forearm_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_forearm_collider";
      val_0 = m_sub_left_forearm_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_hand_body";
      val_0 = m_sub_left_hand_body.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_hand_joint";
      val_0 = m_sub_left_hand_joint.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key2 = "left_hand_collider";
      val_0 = m_sub_left_hand_collider.getId();
      size += xde_string.size(ref key2) + xde_ref.size(ref val_0);
      key = "parameters";
	  // The parameters map holds three entries. Its size depends on the length of p_arthuman_file,
	  // so changing that string changes the total.
	  size += xde_string.size(ref key) + xsm_headers.headerSize3(3);
	  string key1 = "arthuman_file";
      size += xde_string.size(ref key1) + xde_string.size(ref p_arthuman_file);
      key1 = "body_mass";
      size += xde_string.size(ref key1) + xde_double.size(ref p_body_mass);
      key1 = "useInternalHands";
      size += xde_string.size(ref key1) + xde_bool.size(ref p_useInternalHands);
      // This total must equal the value serialize returns for the same state.
      return size;
    }
    /// <summary>
    /// Writes the component into dest starting at offset and returns the number of bytes written.
    /// Each helper returns its own byte count, which moves offset forward, so the writes must
    /// follow exactly the order that size counts and deserialize reads.
    /// </summary>
    public override int serialize(byte[] dest, int offset)
    {
      // start is kept so the byte count can be returned as offset minus start, rather than the end
      // position.
      int start = offset;
      // The top-level map header must say 5 to match the five key/value pairs written below.
      offset += xsm_headers.serializeMapHeader(dest, 5, offset);
	  offset += xde_string.serialize(dest, "component_data", offset);
      offset += xde_component_data.serialize(dest, m_xsm_component_data, offset);
      offset += xde_string.serialize(dest, "parent", offset);
      // The base class writes its own encoding as the value of "parent", and its returned length
      // moves the offset past it.
      offset += base.serialize(dest, offset);
      offset += xde_string.serialize(dest, "references", offset);
      // The references map is written as a header with zero entries, so no key/value pairs follow
      // it.
      offset += xsm_headers.serializeMapHeader(dest, 0, offset);
      offset += xde_string.serialize(dest, "sub_components", offset);
      // Declares 33 entries. Keys are the segment name plus _body, _joint or _collider, in the
      // same order as getSubComponents.
      offset += xsm_headers.serializeMapHeader(dest, 33, offset);
      // Ids come from the live objects through getId(), not from the *_id fields, so whatever
      // setup_references or the constructor assigned is what gets written.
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
      offset += xde_string.serialize(dest, "parameters", offset);
      // The last map holds the three parameters, in the same order deserialize reads them back.
      offset += xsm_headers.serializeMapHeader(dest, 3, offset);
      offset += xde_string.serialize(dest, "arthuman_file", offset);
      offset += xde_string.serialize(dest, p_arthuman_file, offset);
      offset += xde_string.serialize(dest, "body_mass", offset);
      offset += xde_double.serialize(dest, p_body_mass, offset);
      offset += xde_string.serialize(dest, "useInternalHands", offset);
      offset += xde_bool.serialize(dest, p_useInternalHands, offset);
      // Returns the length written. For the same state this equals size().
      return offset - start;
    }
  
  /// <summary>
  /// Reads the layout written by serialize purely by position. Keys go into scratch strings that
  /// are overwritten each time, and every map header count is stored in num_elements, which is
  /// overwritten by the next header. Input must therefore follow serialize's order entry for entry.
  /// The method returns the number of bytes consumed.
  /// </summary>
  public override int deserialize(byte[] src, int offset) {
      int start = offset;
      int num_elements = 0;
	  string key_0 = "";
	  offset += xsm_headers.deserializeMapHeader(src, offset, ref num_elements);
	  offset += xde_string.deserialize(src, ref key_0, offset);
      // Replaces the current component data with the value read from the stream.
      offset += xde_component_data.deserialize(src, ref m_xsm_component_data, offset);
      offset += xde_string.deserialize(src, ref key_0, offset);
		    // The base class reads the nested "parent" value and returns how far to advance.
		    offset += base.deserialize(src, offset);
		offset += xde_string.deserialize(src, ref key_0, offset);
      // Only the map header is consumed here, matching serialize, which writes an empty references
      // map.
      offset += xsm_headers.deserializeMapHeader(src, offset, ref num_elements);
	  offset += xde_string.deserialize(src, ref key_0, offset);
	  // The sub_components header is read, then 33 key/id pairs follow in the fixed segment order.
	  offset += xsm_headers.deserializeMapHeader(src, offset, ref num_elements);
	  string key_1 = "";
      offset += xde_string.deserialize(src, ref key_1, offset);
      // Each id goes into the matching *_id field only. The part objects are left untouched until
      // setup_references resolves them.
      offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_neck_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_neck_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_neck_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_head_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_head_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_head_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_clavicular_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_arm_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_arm_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_arm_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_forearm_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_forearm_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_forearm_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_hand_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_hand_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_right_hand_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_clavicular_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_arm_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_arm_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_arm_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_forearm_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_forearm_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_forearm_collider_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_hand_body_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_hand_joint_id, offset);
      offset += xde_string.deserialize(src, ref key_1, offset);
      offset += xde_ref.deserialize(src, ref m_sub_left_hand_collider_id, offset);
		    // This key is "parameters", followed by its three-entry map header.
		    offset += xde_string.deserialize(src, ref key_0, offset);
      offset += xsm_headers.deserializeMapHeader(src, offset, ref num_elements);
	  string key_2 = "";
      offset += xde_string.deserialize(src, ref key_2, offset);
      // p_arthuman_file, p_body_mass and p_useInternalHands are overwritten in the order serialize
      // wrote them.
      offset += xde_string.deserialize(src, ref p_arthuman_file, offset);
      offset += xde_string.deserialize(src, ref key_2, offset);
      offset += xde_double.deserialize(src, ref p_body_mass, offset);
      offset += xde_string.deserialize(src, ref key_2, offset);
      offset += xde_bool.deserialize(src, ref p_useInternalHands, offset);
      // Returns the bytes consumed, so a caller can continue reading right after this component.
      return offset - start;
    }
    /// <summary>
    /// Must run after deserialize. It first lets the base class resolve its own references, then
    /// replaces each of the 33 part objects with the component the client holds under the stored
    /// id. The joint-to-body and collider-to-body links set in the constructor are not reassigned
    /// here, so each fetched object keeps its own state.
    /// </summary>
    public override void setup_references() {
        base.setup_references();  
        // Each lookup is cast to the part's declared type. An id that maps to a component of
        // another kind throws InvalidCastException.
        m_sub_thoracic_spine_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thoracic_spine_1_body_id);
      m_sub_thoracic_spine_1_joint = (xde.client.core.FreeJoint)m_client.getComponent(m_sub_thoracic_spine_1_joint_id);
      m_sub_thoracic_spine_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thoracic_spine_1_collider_id);
      m_sub_neck_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_neck_body_id);
      m_sub_neck_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_neck_joint_id);
      m_sub_neck_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_neck_collider_id);
      m_sub_head_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_head_body_id);
      m_sub_head_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_head_joint_id);
      m_sub_head_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_head_collider_id);
      m_sub_right_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_clavicular_body_id);
      m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_clavicular_joint_id);
      m_sub_right_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_clavicular_collider_id);
      m_sub_right_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_arm_body_id);
      m_sub_right_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_arm_joint_id);
      m_sub_right_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_arm_collider_id);
      m_sub_right_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_forearm_body_id);
      m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_forearm_joint_id);
      m_sub_right_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_forearm_collider_id);
      m_sub_right_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_hand_body_id);
      m_sub_right_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_hand_joint_id);
      m_sub_right_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_hand_collider_id);
      m_sub_left_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_clavicular_body_id);
      m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_clavicular_joint_id);
      m_sub_left_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_clavicular_collider_id);
      m_sub_left_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_arm_body_id);
      m_sub_left_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_arm_joint_id);
      m_sub_left_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_arm_collider_id);
      m_sub_left_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_forearm_body_id);
      m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_forearm_joint_id);
      m_sub_left_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_forearm_collider_id);
      m_sub_left_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_hand_body_id);
      m_sub_left_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_hand_joint_id);
      m_sub_left_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_hand_collider_id);
    }

    /// <summary>
    /// Reports zero bytes consumed and changes nothing, so a caller advancing by the return value
    /// stays at the same offset.
    /// </summary>
    public override int update_state(byte[] buffer, int offset) {
         return 0;
    }
        /// <summary>
        /// Backing field for Published. It starts as false and is only read and written through the
        /// property.
        /// </summary>
        private bool new_published;

        public bool Published {
            get { return new_published; }
            set { new_published = value; }
        }
        

      /// <summary>
      /// Calls the remote updateMorphology operation and returns its int result. It wraps the call
      /// in onOperationStarted and onOperationEnded notifications named "updateMorphology". The
      /// argument types match the parameters: string, double and bool, like arthuman_file,
      /// body_mass and useInternalHands. The method does not change p_arthuman_file, p_body_mass or
      /// p_useInternalHands itself.
      /// </summary>
      public async Task<int> call_updateMorphologyAsync(string arg_1, double arg_2, bool arg_3)
{       m_client.onOperationStarted("updateMorphology");
        // The operation is addressed by op_key_updateMorphology, so it goes to the component id
        // captured at construction. If this await throws, the exception propagates and the end
        // notification below is not sent.
        var ret = await m_client.XsmClient.call_operation<int, string, double, bool>(op_key_updateMorphology, arg_1, arg_2, arg_3);           
        // Sent only after the remote result has arrived, so started/ended pairs bracket the whole
        // round trip.
        m_client.onOperationEnded("updateMorphology");
        return ret;
}
    }
}
