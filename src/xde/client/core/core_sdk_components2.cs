using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;

namespace xde.client.core
{
/// <summary>
/// A body of the scene (the base of rigid bodies, beams and wires).
/// </summary>
public class Body : IClientComponent
{
  public static string Type
  {
    get { return "core/Body"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  public Body(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// A rigid body: its mass properties, collision groups and contact material; the server publishes its position.
/// </summary>
public class RigidBody : Body
{
  public static string Type
  {
    get { return "core/RigidBody"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public string p_name = xde_types.xde_string.default_value();
  public xde.unity.math.Displacementd p_position = xde_types.xde_displacementd.default_value();
  public double p_mass = xde_types.xde_double.default_value();
  public bool p_weight_enabled = xde_types.xde_bool.default_value();
  public bool p_overwrite_cog = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector3d p_center_of_gravity = xde_types.xde_vector3d.default_value();
  public bool p_custom_inertia = xde_types.xde_bool.default_value();
  public xde_types.matrix_double p_inertia = xde_types.xde_matrix_double.default_value();
  public bool p_has_composite = xde_types.xde_bool.default_value();
  public double p_composite_offset = xde_types.xde_double.default_value();
  public string p_contact_material = xde_types.xde_string.default_value();
  public string p_persistence_file = xde_types.xde_string.default_value();
  public bool p_deprecated_persistence = xde_types.xde_bool.default_value();
  public xde_types.vector_int p_collision_groups = xde_types.xde_vector_int.default_value();
  private xde.unity.math.Displacementd m_published_position = xde_types.xde_displacementd.default_value();
  private string op_key_enableWeight;
  private string op_key_getCenterOfGravity;
  private string op_key_getInertia;
  private string op_key_savePersistence;

  public RigidBody(XdeClient client, long id)
    : base(client, id)
  {
    op_key_enableWeight = "xsm.core.RigidBody." + getId().ToString() + ".operation.enableWeight";
    op_key_getCenterOfGravity = "xsm.core.RigidBody." + getId().ToString() + ".operation.getCenterOfGravity";
    op_key_getInertia = "xsm.core.RigidBody." + getId().ToString() + ".operation.getInertia";
    op_key_savePersistence = "xsm.core.RigidBody." + getId().ToString() + ".operation.savePersistence";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(14);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "position";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_position);
    key = "mass";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_mass);
    key = "weight_enabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_weight_enabled);
    key = "overwrite_cog";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_overwrite_cog);
    key = "center_of_gravity";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_center_of_gravity);
    key = "custom_inertia";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_custom_inertia);
    key = "inertia";
    result += xde_string.size(ref key);
    result += xde_types.xde_matrix_double.size(ref p_inertia);
    key = "has_composite";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_has_composite);
    key = "composite_offset";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_composite_offset);
    key = "contact_material";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_contact_material);
    key = "persistence_file";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_persistence_file);
    key = "deprecated_persistence";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_deprecated_persistence);
    key = "collision_groups";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_int.size(ref p_collision_groups);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 14, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "position", index);
    index += xde_types.xde_displacementd.serialize(dest, p_position, index);
    index += xde_string.serialize(dest, "mass", index);
    index += xde_types.xde_double.serialize(dest, p_mass, index);
    index += xde_string.serialize(dest, "weight_enabled", index);
    index += xde_types.xde_bool.serialize(dest, p_weight_enabled, index);
    index += xde_string.serialize(dest, "overwrite_cog", index);
    index += xde_types.xde_bool.serialize(dest, p_overwrite_cog, index);
    index += xde_string.serialize(dest, "center_of_gravity", index);
    index += xde_types.xde_vector3d.serialize(dest, p_center_of_gravity, index);
    index += xde_string.serialize(dest, "custom_inertia", index);
    index += xde_types.xde_bool.serialize(dest, p_custom_inertia, index);
    index += xde_string.serialize(dest, "inertia", index);
    index += xde_types.xde_matrix_double.serialize(dest, p_inertia, index);
    index += xde_string.serialize(dest, "has_composite", index);
    index += xde_types.xde_bool.serialize(dest, p_has_composite, index);
    index += xde_string.serialize(dest, "composite_offset", index);
    index += xde_types.xde_double.serialize(dest, p_composite_offset, index);
    index += xde_string.serialize(dest, "contact_material", index);
    index += xde_types.xde_string.serialize(dest, p_contact_material, index);
    index += xde_string.serialize(dest, "persistence_file", index);
    index += xde_types.xde_string.serialize(dest, p_persistence_file, index);
    index += xde_string.serialize(dest, "deprecated_persistence", index);
    index += xde_types.xde_bool.serialize(dest, p_deprecated_persistence, index);
    index += xde_string.serialize(dest, "collision_groups", index);
    index += xde_types.xde_vector_int.serialize(dest, p_collision_groups, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_mass, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_weight_enabled, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_overwrite_cog, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_center_of_gravity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_custom_inertia, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_matrix_double.deserialize(src, ref p_inertia, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_has_composite, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_composite_offset, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_contact_material, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_persistence_file, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_deprecated_persistence, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_int.deserialize(src, ref p_collision_groups, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_displacementd.deserialize(buffer, ref m_published_position, offset + size);
    return size;
  }

  public void read_position(ref xde.unity.math.Displacementd value)
  {
    value = m_published_position;
  }

  public async Task<bool> call_enableWeightAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("enableWeight");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableWeight, arg_1);
    m_client.onOperationEnded.Invoke("enableWeight");
    return ret;
  }

  public async Task<xde.unity.math.Vector3d> call_getCenterOfGravityAsync()
  {
    m_client.onOperationStarted.Invoke("getCenterOfGravity");
    var ret = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getCenterOfGravity);
    m_client.onOperationEnded.Invoke("getCenterOfGravity");
    return ret;
  }

  public async Task<xde_types.matrix_double> call_getInertiaAsync()
  {
    m_client.onOperationStarted.Invoke("getInertia");
    var ret = await m_client.XsmClient.call_operation<xde_types.matrix_double>(op_key_getInertia);
    m_client.onOperationEnded.Invoke("getInertia");
    return ret;
  }

  public async Task<bool> call_savePersistenceAsync()
  {
    m_client.onOperationStarted.Invoke("savePersistence");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_savePersistence);
    m_client.onOperationEnded.Invoke("savePersistence");
    return ret;
  }

}

/// <summary>
/// A joint between a parent body (none for a joint to the world) and a child body, reduced or not (solved in reduced coordinates).
/// </summary>
public class Joint : IClientComponent
{
  public static string Type
  {
    get { return "core/Joint"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public Body parent_body;
  protected long m_parent_body_id = -1;
  public Body child_body;
  protected long m_child_body_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public bool p_reduced = xde_types.xde_bool.default_value();

  public Joint(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "parent_body";
    result += xde_string.size(ref key);
    long parent_body_ref = parent_body == null ? -1 : parent_body.getId();
    result += xde_ref.size(ref parent_body_ref);
    key = "child_body";
    result += xde_string.size(ref key);
    long child_body_ref = child_body == null ? -1 : child_body.getId();
    result += xde_ref.size(ref child_body_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "reduced";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_reduced);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "parent_body", index);
    index += xde_ref.serialize(dest, parent_body == null ? -1 : parent_body.getId(), index);
    index += xde_string.serialize(dest, "child_body", index);
    index += xde_ref.serialize(dest, child_body == null ? -1 : child_body.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "reduced", index);
    index += xde_types.xde_bool.serialize(dest, p_reduced, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_parent_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_child_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_reduced, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    parent_body = (Body)m_client.getComponent(m_parent_body_id);
    child_body = (Body)m_client.getComponent(m_child_body_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// A joint that leaves the child body free (six degrees of freedom), starting at velocity.
/// </summary>
public class FreeJoint : Joint
{
  public static string Type
  {
    get { return "core/FreeJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public xde.unity.math.Twist p_velocity = xde_types.xde_twistd.default_value();
  private string op_key_setPosition;

  public FreeJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_setPosition = "xsm.core.FreeJoint." + getId().ToString() + ".operation.setPosition";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_twistd.size(ref p_velocity);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "velocity", index);
    index += xde_types.xde_twistd.serialize(dest, p_velocity, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_twistd.deserialize(src, ref p_velocity, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<bool> call_setPositionAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

}

/// <summary>
/// Attaches a node of a beam or wire to a rigid body.
/// </summary>
public class BeamAttach : IClientComponent
{
  public static string Type
  {
    get { return "core/BeamAttach"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody body;
  protected long m_body_id = -1;
  public int p_node_index = xde_types.xde_int.default_value();

  public BeamAttach(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "body";
    result += xde_string.size(ref key);
    long body_ref = body == null ? -1 : body.getId();
    result += xde_ref.size(ref body_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "node_index";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_node_index);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "body", index);
    index += xde_ref.serialize(dest, body == null ? -1 : body.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "node_index", index);
    index += xde_types.xde_int.serialize(dest, p_node_index, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_node_index, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    body = (RigidBody)m_client.getComponent(m_body_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// A beam (cable) of the scene, held by its attach points; the server publishes its node positions.
/// </summary>
public class Beam : Body
{
  public static string Type
  {
    get { return "core/Beam"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public List<BeamAttach> attach_points = new List<BeamAttach>();
  protected vector_ref m_attach_points_ids = xde_vector_ref.default_value();
  public string p_name = xde_types.xde_string.default_value();
  public string p_contact_material = xde_types.xde_string.default_value();
  public int p_nb_nodes = xde_types.xde_int.default_value();
  public bool p_weigth_enabled = xde_types.xde_bool.default_value();
  public double p_ambient_trans_damping = xde_types.xde_double.default_value();
  public double p_damping_coeff = xde_types.xde_double.default_value();
  public xde_types.core.beam_stiffness_computation_mode p_stiffness_computation_mode = xde_types.core.xde_beam_stiffness_computation_mode.default_value();
  public double p_linear_mass = xde_types.xde_double.default_value();
  public xde_types.core.beam_composition p_composition = xde_types.core.xde_beam_composition.default_value();
  public double p_radius = xde_types.xde_double.default_value();
  public double p_torsional_stiffness = xde_types.xde_double.default_value();
  public double p_axial_stiffness = xde_types.xde_double.default_value();
  public double p_bending_stiffness_Y = xde_types.xde_double.default_value();
  public double p_bending_stiffness_Z = xde_types.xde_double.default_value();
  public double p_transverse_shear_stiffness_Y = xde_types.xde_double.default_value();
  public double p_transverse_shear_stiffness_Z = xde_types.xde_double.default_value();
  public xde_types.core.beam_configuration p_configuration_type = xde_types.core.xde_beam_configuration.default_value();
  public xde.unity.math.Vector3d p_reference_start = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_reference_end = xde_types.xde_vector3d.default_value();
  public xde_types.vector_displacementd p_reference_displacements = xde_types.xde_vector_displacementd.default_value();
  public xde_types.core.beam_velocities p_start_velocities = xde_types.core.xde_beam_velocities.default_value();
  public bool p_custom_start_position = xde_types.xde_bool.default_value();
  public xde_types.vector_displacementd p_start_position = xde_types.xde_vector_displacementd.default_value();
  public xde_types.core.beam_compression p_beam_compression = xde_types.core.xde_beam_compression.default_value();
  private xde_types.core.beam_positions m_published_positions = xde_types.core.xde_beam_positions.default_value();
  private string op_key_enableWeigth;
  private string op_key_setPositions;
  private string op_key_getCurrentConfiguration;

  public Beam(XdeClient client, long id)
    : base(client, id)
  {
    op_key_enableWeigth = "xsm.core.Beam." + getId().ToString() + ".operation.enableWeigth";
    op_key_setPositions = "xsm.core.Beam." + getId().ToString() + ".operation.setPositions";
    op_key_getCurrentConfiguration = "xsm.core.Beam." + getId().ToString() + ".operation.getCurrentConfiguration";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "attach_points";
    result += xde_string.size(ref key);
    vector_ref attach_points_ref = RefIds(attach_points);
    result += xde_vector_ref.size(ref attach_points_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(24);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "contact_material";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_contact_material);
    key = "nb_nodes";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_nb_nodes);
    key = "weigth_enabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_weigth_enabled);
    key = "ambient_trans_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_ambient_trans_damping);
    key = "damping_coeff";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_damping_coeff);
    key = "stiffness_computation_mode";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_stiffness_computation_mode.size(ref p_stiffness_computation_mode);
    key = "linear_mass";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_linear_mass);
    key = "composition";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_composition.size(ref p_composition);
    key = "radius";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_radius);
    key = "torsional_stiffness";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_torsional_stiffness);
    key = "axial_stiffness";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_axial_stiffness);
    key = "bending_stiffness_Y";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_bending_stiffness_Y);
    key = "bending_stiffness_Z";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_bending_stiffness_Z);
    key = "transverse_shear_stiffness_Y";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_transverse_shear_stiffness_Y);
    key = "transverse_shear_stiffness_Z";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_transverse_shear_stiffness_Z);
    key = "configuration_type";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_configuration.size(ref p_configuration_type);
    key = "reference_start";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_reference_start);
    key = "reference_end";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_reference_end);
    key = "reference_displacements";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_displacementd.size(ref p_reference_displacements);
    key = "start_velocities";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_velocities.size(ref p_start_velocities);
    key = "custom_start_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_custom_start_position);
    key = "start_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_displacementd.size(ref p_start_position);
    key = "beam_compression";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_compression.size(ref p_beam_compression);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "attach_points", index);
    index += xde_vector_ref.serialize(dest, RefIds(attach_points), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 24, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "contact_material", index);
    index += xde_types.xde_string.serialize(dest, p_contact_material, index);
    index += xde_string.serialize(dest, "nb_nodes", index);
    index += xde_types.xde_int.serialize(dest, p_nb_nodes, index);
    index += xde_string.serialize(dest, "weigth_enabled", index);
    index += xde_types.xde_bool.serialize(dest, p_weigth_enabled, index);
    index += xde_string.serialize(dest, "ambient_trans_damping", index);
    index += xde_types.xde_double.serialize(dest, p_ambient_trans_damping, index);
    index += xde_string.serialize(dest, "damping_coeff", index);
    index += xde_types.xde_double.serialize(dest, p_damping_coeff, index);
    index += xde_string.serialize(dest, "stiffness_computation_mode", index);
    index += xde_types.core.xde_beam_stiffness_computation_mode.serialize(dest, p_stiffness_computation_mode, index);
    index += xde_string.serialize(dest, "linear_mass", index);
    index += xde_types.xde_double.serialize(dest, p_linear_mass, index);
    index += xde_string.serialize(dest, "composition", index);
    index += xde_types.core.xde_beam_composition.serialize(dest, p_composition, index);
    index += xde_string.serialize(dest, "radius", index);
    index += xde_types.xde_double.serialize(dest, p_radius, index);
    index += xde_string.serialize(dest, "torsional_stiffness", index);
    index += xde_types.xde_double.serialize(dest, p_torsional_stiffness, index);
    index += xde_string.serialize(dest, "axial_stiffness", index);
    index += xde_types.xde_double.serialize(dest, p_axial_stiffness, index);
    index += xde_string.serialize(dest, "bending_stiffness_Y", index);
    index += xde_types.xde_double.serialize(dest, p_bending_stiffness_Y, index);
    index += xde_string.serialize(dest, "bending_stiffness_Z", index);
    index += xde_types.xde_double.serialize(dest, p_bending_stiffness_Z, index);
    index += xde_string.serialize(dest, "transverse_shear_stiffness_Y", index);
    index += xde_types.xde_double.serialize(dest, p_transverse_shear_stiffness_Y, index);
    index += xde_string.serialize(dest, "transverse_shear_stiffness_Z", index);
    index += xde_types.xde_double.serialize(dest, p_transverse_shear_stiffness_Z, index);
    index += xde_string.serialize(dest, "configuration_type", index);
    index += xde_types.core.xde_beam_configuration.serialize(dest, p_configuration_type, index);
    index += xde_string.serialize(dest, "reference_start", index);
    index += xde_types.xde_vector3d.serialize(dest, p_reference_start, index);
    index += xde_string.serialize(dest, "reference_end", index);
    index += xde_types.xde_vector3d.serialize(dest, p_reference_end, index);
    index += xde_string.serialize(dest, "reference_displacements", index);
    index += xde_types.xde_vector_displacementd.serialize(dest, p_reference_displacements, index);
    index += xde_string.serialize(dest, "start_velocities", index);
    index += xde_types.core.xde_beam_velocities.serialize(dest, p_start_velocities, index);
    index += xde_string.serialize(dest, "custom_start_position", index);
    index += xde_types.xde_bool.serialize(dest, p_custom_start_position, index);
    index += xde_string.serialize(dest, "start_position", index);
    index += xde_types.xde_vector_displacementd.serialize(dest, p_start_position, index);
    index += xde_string.serialize(dest, "beam_compression", index);
    index += xde_types.core.xde_beam_compression.serialize(dest, p_beam_compression, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_attach_points_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_contact_material, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_nb_nodes, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_weigth_enabled, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_ambient_trans_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_damping_coeff, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_stiffness_computation_mode.deserialize(src, ref p_stiffness_computation_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_linear_mass, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_composition.deserialize(src, ref p_composition, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_radius, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_torsional_stiffness, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_axial_stiffness, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_bending_stiffness_Y, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_bending_stiffness_Z, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_transverse_shear_stiffness_Y, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_transverse_shear_stiffness_Z, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_configuration.deserialize(src, ref p_configuration_type, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_reference_start, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_reference_end, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_displacementd.deserialize(src, ref p_reference_displacements, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_velocities.deserialize(src, ref p_start_velocities, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_custom_start_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_displacementd.deserialize(src, ref p_start_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_compression.deserialize(src, ref p_beam_compression, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
    attach_points = new List<BeamAttach>();
    foreach (long id in m_attach_points_ids.data)
      attach_points.Add((BeamAttach)m_client.getComponent(id));
  }

  public override int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.core.xde_beam_positions.deserialize(buffer, ref m_published_positions, offset + size);
    return size;
  }

  public void read_positions(ref xde_types.core.beam_positions value)
  {
    value = m_published_positions;
  }

  public async Task<bool> call_enableWeigthAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("enableWeigth");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableWeigth, arg_1);
    m_client.onOperationEnded.Invoke("enableWeigth");
    return ret;
  }

  public async Task<bool> call_setPositionsAsync(xde_types.vector_displacementf arg_1)
  {
    m_client.onOperationStarted.Invoke("setPositions");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_displacementf>(op_key_setPositions, arg_1);
    m_client.onOperationEnded.Invoke("setPositions");
    return ret;
  }

  public async Task<xde_types.vector_displacementf> call_getCurrentConfigurationAsync()
  {
    m_client.onOperationStarted.Invoke("getCurrentConfiguration");
    var ret = await m_client.XsmClient.call_operation<xde_types.vector_displacementf>(op_key_getCurrentConfiguration);
    m_client.onOperationEnded.Invoke("getCurrentConfiguration");
    return ret;
  }

  private static vector_ref RefIds<T>(List<T> components) where T : IClientComponent
  {
    var ids = new vector_ref { data = new XSMList<long>() };
    if (components != null)
      foreach (T c in components)
        ids.data.Add(c == null ? -1 : c.getId());
    return ids;
  }

}

/// <summary>
/// A wire simulated with finite elements, held by its attach points; the server publishes its node positions.
/// </summary>
public class FEWire : Body
{
  public static string Type
  {
    get { return "core/FEWire"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public List<BeamAttach> attach_points = new List<BeamAttach>();
  protected vector_ref m_attach_points_ids = xde_vector_ref.default_value();
  public string p_name = xde_types.xde_string.default_value();
  public string p_contact_material = xde_types.xde_string.default_value();
  public int p_nb_nodes = xde_types.xde_int.default_value();
  public double p_ambient_damping = xde_types.xde_double.default_value();
  public double p_damping_coeff = xde_types.xde_double.default_value();
  public xde_types.core.wire_stiffness_computation_mode p_stiffness_computation_mode = xde_types.core.xde_wire_stiffness_computation_mode.default_value();
  public double p_linear_mass = xde_types.xde_double.default_value();
  public double p_young = xde_types.xde_double.default_value();
  public double p_radius = xde_types.xde_double.default_value();
  public double p_axial_stiffness = xde_types.xde_double.default_value();
  public xde_types.core.wire_configuration p_configuration_type = xde_types.core.xde_wire_configuration.default_value();
  public xde.unity.math.Vector3d p_reference_start = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_reference_end = xde_types.xde_vector3d.default_value();
  public xde_types.vector_displacementf p_reference_positions = xde_types.xde_vector_displacementf.default_value();
  public xde_types.core.wire_velocities p_start_velocities = xde_types.core.xde_wire_velocities.default_value();
  public bool p_custom_start_position = xde_types.xde_bool.default_value();
  public xde_types.vector_displacementf p_start_position = xde_types.xde_vector_displacementf.default_value();
  public xde_types.core.beam_compression p_compression = xde_types.core.xde_beam_compression.default_value();
  private xde_types.core.wire_positions m_published_positions = xde_types.core.xde_wire_positions.default_value();

  public FEWire(XdeClient client, long id)
    : base(client, id)
  {
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "attach_points";
    result += xde_string.size(ref key);
    vector_ref attach_points_ref = RefIds(attach_points);
    result += xde_vector_ref.size(ref attach_points_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(18);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "contact_material";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_contact_material);
    key = "nb_nodes";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_nb_nodes);
    key = "ambient_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_ambient_damping);
    key = "damping_coeff";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_damping_coeff);
    key = "stiffness_computation_mode";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_wire_stiffness_computation_mode.size(ref p_stiffness_computation_mode);
    key = "linear_mass";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_linear_mass);
    key = "young";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_young);
    key = "radius";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_radius);
    key = "axial_stiffness";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_axial_stiffness);
    key = "configuration_type";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_wire_configuration.size(ref p_configuration_type);
    key = "reference_start";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_reference_start);
    key = "reference_end";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_reference_end);
    key = "reference_positions";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_displacementf.size(ref p_reference_positions);
    key = "start_velocities";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_wire_velocities.size(ref p_start_velocities);
    key = "custom_start_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_custom_start_position);
    key = "start_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_displacementf.size(ref p_start_position);
    key = "compression";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_beam_compression.size(ref p_compression);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "attach_points", index);
    index += xde_vector_ref.serialize(dest, RefIds(attach_points), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 18, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "contact_material", index);
    index += xde_types.xde_string.serialize(dest, p_contact_material, index);
    index += xde_string.serialize(dest, "nb_nodes", index);
    index += xde_types.xde_int.serialize(dest, p_nb_nodes, index);
    index += xde_string.serialize(dest, "ambient_damping", index);
    index += xde_types.xde_double.serialize(dest, p_ambient_damping, index);
    index += xde_string.serialize(dest, "damping_coeff", index);
    index += xde_types.xde_double.serialize(dest, p_damping_coeff, index);
    index += xde_string.serialize(dest, "stiffness_computation_mode", index);
    index += xde_types.core.xde_wire_stiffness_computation_mode.serialize(dest, p_stiffness_computation_mode, index);
    index += xde_string.serialize(dest, "linear_mass", index);
    index += xde_types.xde_double.serialize(dest, p_linear_mass, index);
    index += xde_string.serialize(dest, "young", index);
    index += xde_types.xde_double.serialize(dest, p_young, index);
    index += xde_string.serialize(dest, "radius", index);
    index += xde_types.xde_double.serialize(dest, p_radius, index);
    index += xde_string.serialize(dest, "axial_stiffness", index);
    index += xde_types.xde_double.serialize(dest, p_axial_stiffness, index);
    index += xde_string.serialize(dest, "configuration_type", index);
    index += xde_types.core.xde_wire_configuration.serialize(dest, p_configuration_type, index);
    index += xde_string.serialize(dest, "reference_start", index);
    index += xde_types.xde_vector3d.serialize(dest, p_reference_start, index);
    index += xde_string.serialize(dest, "reference_end", index);
    index += xde_types.xde_vector3d.serialize(dest, p_reference_end, index);
    index += xde_string.serialize(dest, "reference_positions", index);
    index += xde_types.xde_vector_displacementf.serialize(dest, p_reference_positions, index);
    index += xde_string.serialize(dest, "start_velocities", index);
    index += xde_types.core.xde_wire_velocities.serialize(dest, p_start_velocities, index);
    index += xde_string.serialize(dest, "custom_start_position", index);
    index += xde_types.xde_bool.serialize(dest, p_custom_start_position, index);
    index += xde_string.serialize(dest, "start_position", index);
    index += xde_types.xde_vector_displacementf.serialize(dest, p_start_position, index);
    index += xde_string.serialize(dest, "compression", index);
    index += xde_types.core.xde_beam_compression.serialize(dest, p_compression, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_attach_points_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_contact_material, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_nb_nodes, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_ambient_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_damping_coeff, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_wire_stiffness_computation_mode.deserialize(src, ref p_stiffness_computation_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_linear_mass, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_young, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_radius, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_axial_stiffness, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_wire_configuration.deserialize(src, ref p_configuration_type, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_reference_start, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_reference_end, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_displacementf.deserialize(src, ref p_reference_positions, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_wire_velocities.deserialize(src, ref p_start_velocities, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_custom_start_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_displacementf.deserialize(src, ref p_start_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_beam_compression.deserialize(src, ref p_compression, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
    attach_points = new List<BeamAttach>();
    foreach (long id in m_attach_points_ids.data)
      attach_points.Add((BeamAttach)m_client.getComponent(id));
  }

  public override int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.core.xde_wire_positions.deserialize(buffer, ref m_published_positions, offset + size);
    return size;
  }

  public void read_positions(ref xde_types.core.wire_positions value)
  {
    value = m_published_positions;
  }

  private static vector_ref RefIds<T>(List<T> components) where T : IClientComponent
  {
    var ids = new vector_ref { data = new XSMList<long>() };
    if (components != null)
      foreach (T c in components)
        ids.data.Add(c == null ? -1 : c.getId());
    return ids;
  }

}

/// <summary>
/// Publishes the curvature at each node of a beam.
/// </summary>
public class BeamCurvatureMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/BeamCurvatureMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public Beam beam;
  protected long m_beam_id = -1;
  private xde_types.vector_vector3d m_published_curvature = xde_types.xde_vector_vector3d.default_value();

  public BeamCurvatureMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "beam";
    result += xde_string.size(ref key);
    long beam_ref = beam == null ? -1 : beam.getId();
    result += xde_ref.size(ref beam_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "beam", index);
    index += xde_ref.serialize(dest, beam == null ? -1 : beam.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_beam_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    beam = (Beam)m_client.getComponent(m_beam_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_vector_vector3d.deserialize(buffer, ref m_published_curvature, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_curvature(ref xde_types.vector_vector3d value)
  {
    value = m_published_curvature;
  }

}

/// <summary>
/// Publishes the velocity of each node of a beam.
/// </summary>
public class BeamVelocityMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/BeamVelocityMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public Beam beam;
  protected long m_beam_id = -1;
  private xde_types.core.beam_velocities m_published_velocities = xde_types.core.xde_beam_velocities.default_value();

  public BeamVelocityMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "beam";
    result += xde_string.size(ref key);
    long beam_ref = beam == null ? -1 : beam.getId();
    result += xde_ref.size(ref beam_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "beam", index);
    index += xde_ref.serialize(dest, beam == null ? -1 : beam.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_beam_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    beam = (Beam)m_client.getComponent(m_beam_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.core.xde_beam_velocities.deserialize(buffer, ref m_published_velocities, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_velocities(ref xde_types.core.beam_velocities value)
  {
    value = m_published_velocities;
  }

}

/// <summary>
/// Stretches a beam towards the reference node positions written to it.
/// </summary>
public class BeamStretcher : IClientComponent
{
  public static string Type
  {
    get { return "core/BeamStretcher"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public Beam beam;
  protected long m_beam_id = -1;
  private string subscription_key_reference;
  private bool reference_first_write = true;
  private xde_types.vector_displacementd previous_value_reference;

  public BeamStretcher(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    subscription_key_reference = "xsm.core.BeamStretcher." + getId().ToString() + ".subscribe.reference";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "beam";
    result += xde_string.size(ref key);
    long beam_ref = beam == null ? -1 : beam.getId();
    result += xde_ref.size(ref beam_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "beam", index);
    index += xde_ref.serialize(dest, beam == null ? -1 : beam.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_beam_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    beam = (Beam)m_client.getComponent(m_beam_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new reference value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_reference(xde_types.vector_displacementd value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || reference_first_write || !Equals(value, previous_value_reference))
    {
      reference_first_write = false;
      previous_value_reference = value;
      m_client.XsmClient.send_subscribe<xde_types.vector_displacementd>(subscription_key_reference, value);
    }
  }

}

/// <summary>
/// A joint whose parameters the server works out from the bodies.
/// </summary>
public class AutoParamMode : Joint
{
  public static string Type
  {
    get { return "core/AutoParamMode"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  private string op_key_setPosition;
  private string op_key_setVelocity;

  public AutoParamMode(XdeClient client, long id)
    : base(client, id)
  {
    op_key_setPosition = "xsm.core.AutoParamMode." + getId().ToString() + ".operation.setPosition";
    op_key_setVelocity = "xsm.core.AutoParamMode." + getId().ToString() + ".operation.setVelocity";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<bool> call_setPositionAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde.unity.math.Twist arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Twist>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

}

/// <summary>
/// A cardan (universal) joint: two rotations about the axes U and V through center.
/// </summary>
public class CardanJoint : Joint
{
  public static string Type
  {
    get { return "core/CardanJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_axisU = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_axisV = xde_types.xde_vector3d.default_value();
  public bool p_use_damping = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector2d p_damping = xde_types.xde_vector2d.default_value();
  public bool p_use_friction = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector2d p_dry_friction_limit = xde_types.xde_vector2d.default_value();
  public xde.unity.math.Vector2d p_reference_angles = xde_types.xde_vector2d.default_value();
  public xde.unity.math.Vector2d p_initial_angles = xde_types.xde_vector2d.default_value();
  public xde.unity.math.Vector2d p_initial_velocity = xde_types.xde_vector2d.default_value();
  public xde_types.core.limit_data p_limitsU = xde_types.core.xde_limit_data.default_value();
  public xde_types.core.limit_data p_limitsV = xde_types.core.xde_limit_data.default_value();
  private string op_key_getPositions;
  private string op_key_setPositions;
  private string op_key_setVelocity;
  private string op_key_setDamping;
  private string op_key_setUseDamping;
  private string op_key_setDryFrictionLimit;

  public CardanJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_getPositions = "xsm.core.CardanJoint." + getId().ToString() + ".operation.getPositions";
    op_key_setPositions = "xsm.core.CardanJoint." + getId().ToString() + ".operation.setPositions";
    op_key_setVelocity = "xsm.core.CardanJoint." + getId().ToString() + ".operation.setVelocity";
    op_key_setDamping = "xsm.core.CardanJoint." + getId().ToString() + ".operation.setDamping";
    op_key_setUseDamping = "xsm.core.CardanJoint." + getId().ToString() + ".operation.setUseDamping";
    op_key_setDryFrictionLimit = "xsm.core.CardanJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(12);
    key = "center";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_center);
    key = "axisU";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axisU);
    key = "axisV";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axisV);
    key = "use_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_damping);
    key = "damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_damping);
    key = "use_friction";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_friction);
    key = "dry_friction_limit";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_dry_friction_limit);
    key = "reference_angles";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_reference_angles);
    key = "initial_angles";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_initial_angles);
    key = "initial_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_initial_velocity);
    key = "limitsU";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_limit_data.size(ref p_limitsU);
    key = "limitsV";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_limit_data.size(ref p_limitsV);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 12, index);
    index += xde_string.serialize(dest, "center", index);
    index += xde_types.xde_vector3d.serialize(dest, p_center, index);
    index += xde_string.serialize(dest, "axisU", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axisU, index);
    index += xde_string.serialize(dest, "axisV", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axisV, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_types.xde_bool.serialize(dest, p_use_damping, index);
    index += xde_string.serialize(dest, "damping", index);
    index += xde_types.xde_vector2d.serialize(dest, p_damping, index);
    index += xde_string.serialize(dest, "use_friction", index);
    index += xde_types.xde_bool.serialize(dest, p_use_friction, index);
    index += xde_string.serialize(dest, "dry_friction_limit", index);
    index += xde_types.xde_vector2d.serialize(dest, p_dry_friction_limit, index);
    index += xde_string.serialize(dest, "reference_angles", index);
    index += xde_types.xde_vector2d.serialize(dest, p_reference_angles, index);
    index += xde_string.serialize(dest, "initial_angles", index);
    index += xde_types.xde_vector2d.serialize(dest, p_initial_angles, index);
    index += xde_string.serialize(dest, "initial_velocity", index);
    index += xde_types.xde_vector2d.serialize(dest, p_initial_velocity, index);
    index += xde_string.serialize(dest, "limitsU", index);
    index += xde_types.core.xde_limit_data.serialize(dest, p_limitsU, index);
    index += xde_string.serialize(dest, "limitsV", index);
    index += xde_types.core.xde_limit_data.serialize(dest, p_limitsV, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_center, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axisU, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axisV, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_friction, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_dry_friction_limit, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_reference_angles, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_initial_angles, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_initial_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_limit_data.deserialize(src, ref p_limitsU, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_limit_data.deserialize(src, ref p_limitsV, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<xde.unity.math.Vector2d> call_getPositionsAsync()
  {
    m_client.onOperationStarted.Invoke("getPositions");
    var ret = await m_client.XsmClient.call_operation<xde.unity.math.Vector2d>(op_key_getPositions);
    m_client.onOperationEnded.Invoke("getPositions");
    return ret;
  }

  public async Task<bool> call_setPositionsAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setPositions");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector2d>(op_key_setPositions, arg_1);
    m_client.onOperationEnded.Invoke("setPositions");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector2d>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

  public async Task<int> call_setDampingAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDamping");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setDamping, arg_1);
    m_client.onOperationEnded.Invoke("setDamping");
    return ret;
  }

  public async Task<bool> call_setUseDampingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseDamping");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
    m_client.onOperationEnded.Invoke("setUseDamping");
    return ret;
  }

  public async Task<int> call_setDryFrictionLimitAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDryFrictionLimit");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setDryFrictionLimit, arg_1);
    m_client.onOperationEnded.Invoke("setDryFrictionLimit");
    return ret;
  }

}

/// <summary>
/// A joint of three translations along the axes U, V and U x V.
/// </summary>
public class CubicJoint : Joint
{
  public static string Type
  {
    get { return "core/CubicJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public xde.unity.math.Vector3d p_axisU = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_axisV = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_reference_positions = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_initial_positions = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_initial_transVelocity = xde_types.xde_vector3d.default_value();
  public bool p_use_damping = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector3d p_damping = xde_types.xde_vector3d.default_value();
  public bool p_use_friction = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector3d p_dry_friction_limit = xde_types.xde_vector3d.default_value();
  private string op_key_getPositions;
  private string op_key_setPositions;
  private string op_key_setVelocity;
  private string op_key_setDamping;
  private string op_key_setUseDamping;
  private string op_key_setDryFrictionLimit;

  public CubicJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_getPositions = "xsm.core.CubicJoint." + getId().ToString() + ".operation.getPositions";
    op_key_setPositions = "xsm.core.CubicJoint." + getId().ToString() + ".operation.setPositions";
    op_key_setVelocity = "xsm.core.CubicJoint." + getId().ToString() + ".operation.setVelocity";
    op_key_setDamping = "xsm.core.CubicJoint." + getId().ToString() + ".operation.setDamping";
    op_key_setUseDamping = "xsm.core.CubicJoint." + getId().ToString() + ".operation.setUseDamping";
    op_key_setDryFrictionLimit = "xsm.core.CubicJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(9);
    key = "axisU";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axisU);
    key = "axisV";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axisV);
    key = "reference_positions";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_reference_positions);
    key = "initial_positions";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_initial_positions);
    key = "initial_transVelocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_initial_transVelocity);
    key = "use_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_damping);
    key = "damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_damping);
    key = "use_friction";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_friction);
    key = "dry_friction_limit";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_dry_friction_limit);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 9, index);
    index += xde_string.serialize(dest, "axisU", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axisU, index);
    index += xde_string.serialize(dest, "axisV", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axisV, index);
    index += xde_string.serialize(dest, "reference_positions", index);
    index += xde_types.xde_vector3d.serialize(dest, p_reference_positions, index);
    index += xde_string.serialize(dest, "initial_positions", index);
    index += xde_types.xde_vector3d.serialize(dest, p_initial_positions, index);
    index += xde_string.serialize(dest, "initial_transVelocity", index);
    index += xde_types.xde_vector3d.serialize(dest, p_initial_transVelocity, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_types.xde_bool.serialize(dest, p_use_damping, index);
    index += xde_string.serialize(dest, "damping", index);
    index += xde_types.xde_vector3d.serialize(dest, p_damping, index);
    index += xde_string.serialize(dest, "use_friction", index);
    index += xde_types.xde_bool.serialize(dest, p_use_friction, index);
    index += xde_string.serialize(dest, "dry_friction_limit", index);
    index += xde_types.xde_vector3d.serialize(dest, p_dry_friction_limit, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axisU, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axisV, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_reference_positions, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_initial_positions, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_initial_transVelocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_friction, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_dry_friction_limit, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<xde.unity.math.Vector3d> call_getPositionsAsync()
  {
    m_client.onOperationStarted.Invoke("getPositions");
    var ret = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getPositions);
    m_client.onOperationEnded.Invoke("getPositions");
    return ret;
  }

  public async Task<bool> call_setPositionsAsync(xde.unity.math.Vector3d arg_1)
  {
    m_client.onOperationStarted.Invoke("setPositions");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector3d>(op_key_setPositions, arg_1);
    m_client.onOperationEnded.Invoke("setPositions");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde.unity.math.Vector3d arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector3d>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

  public async Task<int> call_setDampingAsync(xde.unity.math.Vector3d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDamping");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector3d>(op_key_setDamping, arg_1);
    m_client.onOperationEnded.Invoke("setDamping");
    return ret;
  }

  public async Task<bool> call_setUseDampingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseDamping");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
    m_client.onOperationEnded.Invoke("setUseDamping");
    return ret;
  }

  public async Task<int> call_setDryFrictionLimitAsync(xde.unity.math.Vector3d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDryFrictionLimit");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector3d>(op_key_setDryFrictionLimit, arg_1);
    m_client.onOperationEnded.Invoke("setDryFrictionLimit");
    return ret;
  }

}

/// <summary>
/// A cylindrical joint: a rotation about axis through center and a translation along it (x: angle, y: position).
/// </summary>
public class CylindricalJoint : Joint
{
  public static string Type
  {
    get { return "core/CylindricalJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();
  public bool p_use_damping = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector2d p_damping = xde_types.xde_vector2d.default_value();
  public bool p_use_friction = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector2d p_dry_friction_limit = xde_types.xde_vector2d.default_value();
  public double p_reference_angle = xde_types.xde_double.default_value();
  public double p_reference_position = xde_types.xde_double.default_value();
  public double p_initial_angle = xde_types.xde_double.default_value();
  public double p_initial_position = xde_types.xde_double.default_value();
  public double p_initial_rot_velocity = xde_types.xde_double.default_value();
  public double p_initial_trans_velocity = xde_types.xde_double.default_value();
  public xde_types.core.limit_data p_limitsH = xde_types.core.xde_limit_data.default_value();
  public xde_types.core.limit_data p_limitsP = xde_types.core.xde_limit_data.default_value();
  private string op_key_getPosition;
  private string op_key_setPosition;
  private string op_key_setVelocity;
  private string op_key_setDamping;
  private string op_key_setUseDamping;
  private string op_key_setDryFrictionLimit;

  public CylindricalJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_getPosition = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.getPosition";
    op_key_setPosition = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setPosition";
    op_key_setVelocity = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setVelocity";
    op_key_setDamping = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setDamping";
    op_key_setUseDamping = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setUseDamping";
    op_key_setDryFrictionLimit = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(14);
    key = "center";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_center);
    key = "axis";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axis);
    key = "use_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_damping);
    key = "damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_damping);
    key = "use_friction";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_friction);
    key = "dry_friction_limit";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_dry_friction_limit);
    key = "reference_angle";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_reference_angle);
    key = "reference_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_reference_position);
    key = "initial_angle";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_angle);
    key = "initial_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_position);
    key = "initial_rot_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_rot_velocity);
    key = "initial_trans_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_trans_velocity);
    key = "limitsH";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_limit_data.size(ref p_limitsH);
    key = "limitsP";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_limit_data.size(ref p_limitsP);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 14, index);
    index += xde_string.serialize(dest, "center", index);
    index += xde_types.xde_vector3d.serialize(dest, p_center, index);
    index += xde_string.serialize(dest, "axis", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axis, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_types.xde_bool.serialize(dest, p_use_damping, index);
    index += xde_string.serialize(dest, "damping", index);
    index += xde_types.xde_vector2d.serialize(dest, p_damping, index);
    index += xde_string.serialize(dest, "use_friction", index);
    index += xde_types.xde_bool.serialize(dest, p_use_friction, index);
    index += xde_string.serialize(dest, "dry_friction_limit", index);
    index += xde_types.xde_vector2d.serialize(dest, p_dry_friction_limit, index);
    index += xde_string.serialize(dest, "reference_angle", index);
    index += xde_types.xde_double.serialize(dest, p_reference_angle, index);
    index += xde_string.serialize(dest, "reference_position", index);
    index += xde_types.xde_double.serialize(dest, p_reference_position, index);
    index += xde_string.serialize(dest, "initial_angle", index);
    index += xde_types.xde_double.serialize(dest, p_initial_angle, index);
    index += xde_string.serialize(dest, "initial_position", index);
    index += xde_types.xde_double.serialize(dest, p_initial_position, index);
    index += xde_string.serialize(dest, "initial_rot_velocity", index);
    index += xde_types.xde_double.serialize(dest, p_initial_rot_velocity, index);
    index += xde_string.serialize(dest, "initial_trans_velocity", index);
    index += xde_types.xde_double.serialize(dest, p_initial_trans_velocity, index);
    index += xde_string.serialize(dest, "limitsH", index);
    index += xde_types.core.xde_limit_data.serialize(dest, p_limitsH, index);
    index += xde_string.serialize(dest, "limitsP", index);
    index += xde_types.core.xde_limit_data.serialize(dest, p_limitsP, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_center, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axis, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_friction, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_dry_friction_limit, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_reference_angle, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_reference_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_angle, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_rot_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_trans_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_limit_data.deserialize(src, ref p_limitsH, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_limit_data.deserialize(src, ref p_limitsP, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<xde.unity.math.Vector2d> call_getPositionAsync()
  {
    m_client.onOperationStarted.Invoke("getPosition");
    var ret = await m_client.XsmClient.call_operation<xde.unity.math.Vector2d>(op_key_getPosition);
    m_client.onOperationEnded.Invoke("getPosition");
    return ret;
  }

  public async Task<bool> call_setPositionAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector2d>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector2d>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

  public async Task<int> call_setDampingAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDamping");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setDamping, arg_1);
    m_client.onOperationEnded.Invoke("setDamping");
    return ret;
  }

  public async Task<bool> call_setUseDampingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseDamping");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
    m_client.onOperationEnded.Invoke("setUseDamping");
    return ret;
  }

  public async Task<int> call_setDryFrictionLimitAsync(xde.unity.math.Vector2d arg_1)
  {
    m_client.onOperationStarted.Invoke("setDryFrictionLimit");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setDryFrictionLimit, arg_1);
    m_client.onOperationEnded.Invoke("setDryFrictionLimit");
    return ret;
  }

}

/// <summary>
/// A point of the child body moving on a line (axis through center) of the parent body, free to rotate.
/// </summary>
public class PointOnLineJoint : Joint
{
  public static string Type
  {
    get { return "core/PointOnLineJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();
  public bool p_use_damping = xde_types.xde_bool.default_value();
  public xde.unity.math.Vector2d p_damping = xde_types.xde_vector2d.default_value();
  public double p_reference_position = xde_types.xde_double.default_value();
  public double p_initial_position = xde_types.xde_double.default_value();
  public xde.unity.math.Vector3d p_initial_rot_velocity = xde_types.xde_vector3d.default_value();
  public double p_initial_trans_velocity = xde_types.xde_double.default_value();
  public xde_types.core.limit_data p_limitsP = xde_types.core.xde_limit_data.default_value();
  private string op_key_getPosition;
  private string op_key_setPosition;
  private string op_key_setVelocity;

  public PointOnLineJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_getPosition = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.getPosition";
    op_key_setPosition = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setPosition";
    op_key_setVelocity = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setVelocity";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(9);
    key = "center";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_center);
    key = "axis";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_axis);
    key = "use_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_damping);
    key = "damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector2d.size(ref p_damping);
    key = "reference_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_reference_position);
    key = "initial_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_position);
    key = "initial_rot_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_initial_rot_velocity);
    key = "initial_trans_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_trans_velocity);
    key = "limitsP";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_limit_data.size(ref p_limitsP);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 9, index);
    index += xde_string.serialize(dest, "center", index);
    index += xde_types.xde_vector3d.serialize(dest, p_center, index);
    index += xde_string.serialize(dest, "axis", index);
    index += xde_types.xde_vector3d.serialize(dest, p_axis, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_types.xde_bool.serialize(dest, p_use_damping, index);
    index += xde_string.serialize(dest, "damping", index);
    index += xde_types.xde_vector2d.serialize(dest, p_damping, index);
    index += xde_string.serialize(dest, "reference_position", index);
    index += xde_types.xde_double.serialize(dest, p_reference_position, index);
    index += xde_string.serialize(dest, "initial_position", index);
    index += xde_types.xde_double.serialize(dest, p_initial_position, index);
    index += xde_string.serialize(dest, "initial_rot_velocity", index);
    index += xde_types.xde_vector3d.serialize(dest, p_initial_rot_velocity, index);
    index += xde_string.serialize(dest, "initial_trans_velocity", index);
    index += xde_types.xde_double.serialize(dest, p_initial_trans_velocity, index);
    index += xde_string.serialize(dest, "limitsP", index);
    index += xde_types.core.xde_limit_data.serialize(dest, p_limitsP, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_center, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_axis, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector2d.deserialize(src, ref p_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_reference_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_initial_rot_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_trans_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_limit_data.deserialize(src, ref p_limitsP, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<xde_types.core.generic_joint_position> call_getPositionAsync()
  {
    m_client.onOperationStarted.Invoke("getPosition");
    var ret = await m_client.XsmClient.call_operation<xde_types.core.generic_joint_position>(op_key_getPosition);
    m_client.onOperationEnded.Invoke("getPosition");
    return ret;
  }

  public async Task<bool> call_setPositionAsync(xde_types.core.generic_joint_position arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.core.generic_joint_position>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde_types.core.generic_joint_velocity arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.core.generic_joint_velocity>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

}

/// <summary>
/// A joint that welds the child body to its parent body (or frees it), with optional damping.
/// </summary>
public class WeldableJoint : Joint
{
  public static string Type
  {
    get { return "core/WeldableJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public bool p_weld_at_start = xde_types.xde_bool.default_value();
  public bool p_use_damping = xde_types.xde_bool.default_value();
  public double p_translation_damping = xde_types.xde_double.default_value();
  public double p_rotation_damping = xde_types.xde_double.default_value();
  public xde.unity.math.Twist p_initial_velocity = xde_types.xde_twistd.default_value();
  private string op_key_weld;
  private string op_key_unweld;
  private string op_key_welded;
  private string op_key_reweld;
  private string op_key_setParent;
  private string op_key_setPosition;
  private string op_key_setRelativePosition;
  private string op_key_setVelocity;
  private string op_key_enableDamping;
  private string op_key_setDampingGains;

  public WeldableJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_weld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.weld";
    op_key_unweld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.unweld";
    op_key_welded = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.welded";
    op_key_reweld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.reweld";
    op_key_setParent = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setParent";
    op_key_setPosition = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setPosition";
    op_key_setRelativePosition = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setRelativePosition";
    op_key_setVelocity = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setVelocity";
    op_key_enableDamping = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.enableDamping";
    op_key_setDampingGains = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setDampingGains";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(5);
    key = "weld_at_start";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_weld_at_start);
    key = "use_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_damping);
    key = "translation_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_translation_damping);
    key = "rotation_damping";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_rotation_damping);
    key = "initial_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_twistd.size(ref p_initial_velocity);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "weld_at_start", index);
    index += xde_types.xde_bool.serialize(dest, p_weld_at_start, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_types.xde_bool.serialize(dest, p_use_damping, index);
    index += xde_string.serialize(dest, "translation_damping", index);
    index += xde_types.xde_double.serialize(dest, p_translation_damping, index);
    index += xde_string.serialize(dest, "rotation_damping", index);
    index += xde_types.xde_double.serialize(dest, p_rotation_damping, index);
    index += xde_string.serialize(dest, "initial_velocity", index);
    index += xde_types.xde_twistd.serialize(dest, p_initial_velocity, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_weld_at_start, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_translation_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_rotation_damping, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_twistd.deserialize(src, ref p_initial_velocity, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<bool> call_weldAsync()
  {
    m_client.onOperationStarted.Invoke("weld");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_weld);
    m_client.onOperationEnded.Invoke("weld");
    return ret;
  }

  public async Task<bool> call_unweldAsync()
  {
    m_client.onOperationStarted.Invoke("unweld");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
    m_client.onOperationEnded.Invoke("unweld");
    return ret;
  }

  public async Task<bool> call_weldedAsync()
  {
    m_client.onOperationStarted.Invoke("welded");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_welded);
    m_client.onOperationEnded.Invoke("welded");
    return ret;
  }

  public async Task<bool> call_reweldAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("reweld");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_reweld, arg_1);
    m_client.onOperationEnded.Invoke("reweld");
    return ret;
  }

  public async Task<bool> call_setParentAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("setParent");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_setParent, arg_1);
    m_client.onOperationEnded.Invoke("setParent");
    return ret;
  }

  public async Task<bool> call_setPositionAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

  public async Task<bool> call_setRelativePositionAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setRelativePosition");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setRelativePosition, arg_1);
    m_client.onOperationEnded.Invoke("setRelativePosition");
    return ret;
  }

  public async Task<bool> call_setVelocityAsync(xde.unity.math.Twist arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Twist>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

  public async Task<bool> call_enableDampingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("enableDamping");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableDamping, arg_1);
    m_client.onOperationEnded.Invoke("enableDamping");
    return ret;
  }

  public async Task<bool> call_setDampingGainsAsync(double arg_1, double arg_2)
  {
    m_client.onOperationStarted.Invoke("setDampingGains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setDampingGains, arg_1, arg_2);
    m_client.onOperationEnded.Invoke("setDampingGains");
    return ret;
  }

}

/// <summary>
/// A PD controller of a one-degree-of-freedom joint, following the desired state (position, velocity) written to it.
/// </summary>
public class UnitJointController : IClientComponent
{
  public static string Type
  {
    get { return "core/UnitJointController"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public UnitJoint target_joint;
  protected long m_target_joint_id = -1;
  public bool p_enabled = xde_types.xde_bool.default_value();
  public double p_kp = xde_types.xde_double.default_value();
  public double p_kd = xde_types.xde_double.default_value();
  public double p_initial_desired_position = xde_types.xde_double.default_value();
  private string op_key_enable;
  private string op_key_disable;
  private string op_key_setGains;
  private string subscription_key_desired_state;
  private bool desired_state_first_write = true;
  private xde_types.pair_double_double previous_value_desired_state;

  public UnitJointController(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_enable = "xsm.core.UnitJointController." + getId().ToString() + ".operation.enable";
    op_key_disable = "xsm.core.UnitJointController." + getId().ToString() + ".operation.disable";
    op_key_setGains = "xsm.core.UnitJointController." + getId().ToString() + ".operation.setGains";
    subscription_key_desired_state = "xsm.core.UnitJointController." + getId().ToString() + ".subscribe.desired_state";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_joint";
    result += xde_string.size(ref key);
    long target_joint_ref = target_joint == null ? -1 : target_joint.getId();
    result += xde_ref.size(ref target_joint_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(4);
    key = "enabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enabled);
    key = "kp";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kp);
    key = "kd";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kd);
    key = "initial_desired_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_desired_position);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_joint", index);
    index += xde_ref.serialize(dest, target_joint == null ? -1 : target_joint.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 4, index);
    index += xde_string.serialize(dest, "enabled", index);
    index += xde_types.xde_bool.serialize(dest, p_enabled, index);
    index += xde_string.serialize(dest, "kp", index);
    index += xde_types.xde_double.serialize(dest, p_kp, index);
    index += xde_string.serialize(dest, "kd", index);
    index += xde_types.xde_double.serialize(dest, p_kd, index);
    index += xde_string.serialize(dest, "initial_desired_position", index);
    index += xde_types.xde_double.serialize(dest, p_initial_desired_position, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enabled, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kp, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kd, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_desired_position, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new desired_state value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_desired_state(xde_types.pair_double_double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || desired_state_first_write || !Equals(value, previous_value_desired_state))
    {
      desired_state_first_write = false;
      previous_value_desired_state = value;
      m_client.XsmClient.send_subscribe<xde_types.pair_double_double>(subscription_key_desired_state, value);
    }
  }

  public async Task<bool> call_enableAsync()
  {
    m_client.onOperationStarted.Invoke("enable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_enable);
    m_client.onOperationEnded.Invoke("enable");
    return ret;
  }

  public async Task<bool> call_disableAsync()
  {
    m_client.onOperationStarted.Invoke("disable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_disable);
    m_client.onOperationEnded.Invoke("disable");
    return ret;
  }

  public async Task<bool> call_setGainsAsync(double arg_1, double arg_2)
  {
    m_client.onOperationStarted.Invoke("setGains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setGains, arg_1, arg_2);
    m_client.onOperationEnded.Invoke("setGains");
    return ret;
  }

}

/// <summary>
/// A PID controller of a one-degree-of-freedom joint (the integral term bounded when asked).
/// </summary>
public class UnitJointPIDController : UnitJointController
{
  public static string Type
  {
    get { return "core/UnitJointPIDController"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public double p_ki = xde_types.xde_double.default_value();
  public bool p_enable_integral = xde_types.xde_bool.default_value();
  public double p_initial_integral_term = xde_types.xde_double.default_value();
  public bool p_use_integral_lower_bound = xde_types.xde_bool.default_value();
  public double p_integral_lower_bound = xde_types.xde_double.default_value();
  public bool p_use_integral_upper_bound = xde_types.xde_bool.default_value();
  public double p_integral_upper_bound = xde_types.xde_double.default_value();
  private string op_key_setGains;
  private string op_key_getIntegralTerm;
  private string op_key_resetIntegralTerm;
  private string op_key_pauseIntegral;
  private string op_key_resumeIntegral;

  public UnitJointPIDController(XdeClient client, long id)
    : base(client, id)
  {
    op_key_setGains = "xsm.core.UnitJointPIDController." + getId().ToString() + ".operation.setGains";
    op_key_getIntegralTerm = "xsm.core.UnitJointPIDController." + getId().ToString() + ".operation.getIntegralTerm";
    op_key_resetIntegralTerm = "xsm.core.UnitJointPIDController." + getId().ToString() + ".operation.resetIntegralTerm";
    op_key_pauseIntegral = "xsm.core.UnitJointPIDController." + getId().ToString() + ".operation.pauseIntegral";
    op_key_resumeIntegral = "xsm.core.UnitJointPIDController." + getId().ToString() + ".operation.resumeIntegral";
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public override int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(7);
    key = "ki";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_ki);
    key = "enable_integral";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enable_integral);
    key = "initial_integral_term";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_initial_integral_term);
    key = "use_integral_lower_bound";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_integral_lower_bound);
    key = "integral_lower_bound";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_integral_lower_bound);
    key = "use_integral_upper_bound";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_integral_upper_bound);
    key = "integral_upper_bound";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_integral_upper_bound);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 7, index);
    index += xde_string.serialize(dest, "ki", index);
    index += xde_types.xde_double.serialize(dest, p_ki, index);
    index += xde_string.serialize(dest, "enable_integral", index);
    index += xde_types.xde_bool.serialize(dest, p_enable_integral, index);
    index += xde_string.serialize(dest, "initial_integral_term", index);
    index += xde_types.xde_double.serialize(dest, p_initial_integral_term, index);
    index += xde_string.serialize(dest, "use_integral_lower_bound", index);
    index += xde_types.xde_bool.serialize(dest, p_use_integral_lower_bound, index);
    index += xde_string.serialize(dest, "integral_lower_bound", index);
    index += xde_types.xde_double.serialize(dest, p_integral_lower_bound, index);
    index += xde_string.serialize(dest, "use_integral_upper_bound", index);
    index += xde_types.xde_bool.serialize(dest, p_use_integral_upper_bound, index);
    index += xde_string.serialize(dest, "integral_upper_bound", index);
    index += xde_types.xde_double.serialize(dest, p_integral_upper_bound, index);
    return index - offset;
  }

  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_ki, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enable_integral, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_initial_integral_term, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_integral_lower_bound, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_integral_lower_bound, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_integral_upper_bound, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_integral_upper_bound, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  public async Task<bool> call_setGainsAsync(double arg_1, double arg_2, double arg_3)
  {
    m_client.onOperationStarted.Invoke("setGains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double, double>(op_key_setGains, arg_1, arg_2, arg_3);
    m_client.onOperationEnded.Invoke("setGains");
    return ret;
  }

  public async Task<double> call_getIntegralTermAsync()
  {
    m_client.onOperationStarted.Invoke("getIntegralTerm");
    var ret = await m_client.XsmClient.call_operation<double>(op_key_getIntegralTerm);
    m_client.onOperationEnded.Invoke("getIntegralTerm");
    return ret;
  }

  public async Task<bool> call_resetIntegralTermAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("resetIntegralTerm");
    var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_resetIntegralTerm, arg_1);
    m_client.onOperationEnded.Invoke("resetIntegralTerm");
    return ret;
  }

  public async Task<bool> call_pauseIntegralAsync()
  {
    m_client.onOperationStarted.Invoke("pauseIntegral");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_pauseIntegral);
    m_client.onOperationEnded.Invoke("pauseIntegral");
    return ret;
  }

  public async Task<bool> call_resumeIntegralAsync()
  {
    m_client.onOperationStarted.Invoke("resumeIntegral");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_resumeIntegral);
    m_client.onOperationEnded.Invoke("resumeIntegral");
    return ret;
  }

}

/// <summary>
/// Applies the effort written to it on a one-degree-of-freedom joint.
/// </summary>
public class UnitJointEffort : IClientComponent
{
  public static string Type
  {
    get { return "core/UnitJointEffort"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public UnitJoint target_joint;
  protected long m_target_joint_id = -1;
  private string subscription_key_effort;
  private bool effort_first_write = true;
  private double previous_value_effort;

  public UnitJointEffort(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    subscription_key_effort = "xsm.core.UnitJointEffort." + getId().ToString() + ".subscribe.effort";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_joint";
    result += xde_string.size(ref key);
    long target_joint_ref = target_joint == null ? -1 : target_joint.getId();
    result += xde_ref.size(ref target_joint_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_joint", index);
    index += xde_ref.serialize(dest, target_joint == null ? -1 : target_joint.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new effort value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_effort(double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || effort_first_write || !Equals(value, previous_value_effort))
    {
      effort_first_write = false;
      previous_value_effort = value;
      m_client.XsmClient.send_subscribe<double>(subscription_key_effort, value);
    }
  }

}

/// <summary>
/// A PD controller of each hinge of a serial hinge, following the desired states written to it.
/// </summary>
public class SerialHingeController : IClientComponent
{
  public static string Type
  {
    get { return "core/SerialHingeController"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public SerialHinge target_joint;
  protected long m_target_joint_id = -1;
  public xde_types.core.coupling_mode p_mode = xde_types.core.xde_coupling_mode.default_value();
  public xde_types.vector_double p_proportional_gain = xde_types.xde_vector_double.default_value();
  public xde_types.vector_double p_derived_gain = xde_types.xde_vector_double.default_value();
  public xde_types.vector_double p_initial_desired_position = xde_types.xde_vector_double.default_value();
  public xde_types.vector_bool p_enable_at_start = xde_types.xde_vector_bool.default_value();
  private string op_key_enable;
  private string op_key_disable;
  private string subscription_key_desired_state;
  private bool desired_state_first_write = true;
  private xde_types.vector_pair_double_double previous_value_desired_state;

  public SerialHingeController(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_enable = "xsm.core.SerialHingeController." + getId().ToString() + ".operation.enable";
    op_key_disable = "xsm.core.SerialHingeController." + getId().ToString() + ".operation.disable";
    subscription_key_desired_state = "xsm.core.SerialHingeController." + getId().ToString() + ".subscribe.desired_state";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_joint";
    result += xde_string.size(ref key);
    long target_joint_ref = target_joint == null ? -1 : target_joint.getId();
    result += xde_ref.size(ref target_joint_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(5);
    key = "mode";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_coupling_mode.size(ref p_mode);
    key = "proportional_gain";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_double.size(ref p_proportional_gain);
    key = "derived_gain";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_double.size(ref p_derived_gain);
    key = "initial_desired_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_double.size(ref p_initial_desired_position);
    key = "enable_at_start";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_bool.size(ref p_enable_at_start);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_joint", index);
    index += xde_ref.serialize(dest, target_joint == null ? -1 : target_joint.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "mode", index);
    index += xde_types.core.xde_coupling_mode.serialize(dest, p_mode, index);
    index += xde_string.serialize(dest, "proportional_gain", index);
    index += xde_types.xde_vector_double.serialize(dest, p_proportional_gain, index);
    index += xde_string.serialize(dest, "derived_gain", index);
    index += xde_types.xde_vector_double.serialize(dest, p_derived_gain, index);
    index += xde_string.serialize(dest, "initial_desired_position", index);
    index += xde_types.xde_vector_double.serialize(dest, p_initial_desired_position, index);
    index += xde_string.serialize(dest, "enable_at_start", index);
    index += xde_types.xde_vector_bool.serialize(dest, p_enable_at_start, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_coupling_mode.deserialize(src, ref p_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_double.deserialize(src, ref p_proportional_gain, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_double.deserialize(src, ref p_derived_gain, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_double.deserialize(src, ref p_initial_desired_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_bool.deserialize(src, ref p_enable_at_start, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_joint = (SerialHinge)m_client.getComponent(m_target_joint_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new desired_state value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_desired_state(xde_types.vector_pair_double_double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || desired_state_first_write || !Equals(value, previous_value_desired_state))
    {
      desired_state_first_write = false;
      previous_value_desired_state = value;
      m_client.XsmClient.send_subscribe<xde_types.vector_pair_double_double>(subscription_key_desired_state, value);
    }
  }

  public async Task<bool> call_enableAsync(int arg_1)
  {
    m_client.onOperationStarted.Invoke("enable");
    var ret = await m_client.XsmClient.call_operation<bool, int>(op_key_enable, arg_1);
    m_client.onOperationEnded.Invoke("enable");
    return ret;
  }

  public async Task<bool> call_disableAsync(int arg_1)
  {
    m_client.onOperationStarted.Invoke("disable");
    var ret = await m_client.XsmClient.call_operation<bool, int>(op_key_disable, arg_1);
    m_client.onOperationEnded.Invoke("disable");
    return ret;
  }

}

/// <summary>
/// Publishes the position of a mapped joint.
/// </summary>
public class MappedJointMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/MappedJointMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public MappedJoint target_joint;
  protected long m_target_joint_id = -1;
  private double m_published_position = xde_types.xde_double.default_value();

  public MappedJointMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_joint";
    result += xde_string.size(ref key);
    long target_joint_ref = target_joint == null ? -1 : target_joint.getId();
    result += xde_ref.size(ref target_joint_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_joint", index);
    index += xde_ref.serialize(dest, target_joint == null ? -1 : target_joint.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_joint = (MappedJoint)m_client.getComponent(m_target_joint_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_double.deserialize(buffer, ref m_published_position, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_position(ref double value)
  {
    value = m_published_position;
  }

}

/// <summary>
/// Publishes the velocity of a rigid body.
/// </summary>
public class RigidBodyVelocityMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/RigidBodyVelocityMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body;
  protected long m_target_body_id = -1;
  private xde.unity.math.Twist m_published_velocity = xde_types.xde_twistd.default_value();

  public RigidBodyVelocityMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_body";
    result += xde_string.size(ref key);
    long target_body_ref = target_body == null ? -1 : target_body.getId();
    result += xde_ref.size(ref target_body_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_body", index);
    index += xde_ref.serialize(dest, target_body == null ? -1 : target_body.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body = (RigidBody)m_client.getComponent(m_target_body_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_twistd.deserialize(buffer, ref m_published_velocity, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_velocity(ref xde.unity.math.Twist value)
  {
    value = m_published_velocity;
  }

}

/// <summary>
/// Couples a body to a reference frame (h_ref) with a cartesian PD (stiffness kt, kr and damping bt, br).
/// </summary>
public class CartesianPDCoupling : IClientComponent
{
  public static string Type
  {
    get { return "core/CartesianPDCoupling"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body;
  protected long m_target_body_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public xde.unity.math.Displacementd p_h_ref = xde_types.xde_displacementd.default_value();
  public xde.unity.math.Displacementd p_h_ic_0_t0 = xde_types.xde_displacementd.default_value();
  public xde.unity.math.Displacementd p_h_jc_0_t0 = xde_types.xde_displacementd.default_value();
  public double p_kt = xde_types.xde_double.default_value();
  public double p_kr = xde_types.xde_double.default_value();
  public double p_bt = xde_types.xde_double.default_value();
  public double p_br = xde_types.xde_double.default_value();
  public double p_max_linear_velocity = xde_types.xde_double.default_value();
  public double p_max_angular_velocity = xde_types.xde_double.default_value();
  public bool p_saturation_enabled = xde_types.xde_bool.default_value();
  public double p_linear_saturation_threshold = xde_types.xde_double.default_value();
  public double p_angular_saturation_threshold = xde_types.xde_double.default_value();
  public bool p_enabled_at_startup = xde_types.xde_bool.default_value();
  private string op_key_enable;
  private string op_key_disable;
  private string op_key_set_target;
  private string op_key_set_H_ref;
  private string op_key_set_H_ic_i;
  private string op_key_set_H_jc_j;
  private string op_key_set_gains;
  private string subscription_key_h_ref;
  private bool h_ref_first_write = true;
  private xde.unity.math.Displacementd previous_value_h_ref;

  public CartesianPDCoupling(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_enable = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.enable";
    op_key_disable = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.disable";
    op_key_set_target = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.set_target";
    op_key_set_H_ref = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.set_H_ref";
    op_key_set_H_ic_i = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.set_H_ic_i";
    op_key_set_H_jc_j = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.set_H_jc_j";
    op_key_set_gains = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".operation.set_gains";
    subscription_key_h_ref = "xsm.core.CartesianPDCoupling." + getId().ToString() + ".subscribe.h_ref";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "target_body";
    result += xde_string.size(ref key);
    long target_body_ref = target_body == null ? -1 : target_body.getId();
    result += xde_ref.size(ref target_body_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(14);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "h_ref";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_h_ref);
    key = "h_ic_0_t0";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_h_ic_0_t0);
    key = "h_jc_0_t0";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_h_jc_0_t0);
    key = "kt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kt);
    key = "kr";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kr);
    key = "bt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_bt);
    key = "br";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_br);
    key = "max_linear_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_max_linear_velocity);
    key = "max_angular_velocity";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_max_angular_velocity);
    key = "saturation_enabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_saturation_enabled);
    key = "linear_saturation_threshold";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_linear_saturation_threshold);
    key = "angular_saturation_threshold";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_angular_saturation_threshold);
    key = "enabled_at_startup";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enabled_at_startup);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "target_body", index);
    index += xde_ref.serialize(dest, target_body == null ? -1 : target_body.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 14, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "h_ref", index);
    index += xde_types.xde_displacementd.serialize(dest, p_h_ref, index);
    index += xde_string.serialize(dest, "h_ic_0_t0", index);
    index += xde_types.xde_displacementd.serialize(dest, p_h_ic_0_t0, index);
    index += xde_string.serialize(dest, "h_jc_0_t0", index);
    index += xde_types.xde_displacementd.serialize(dest, p_h_jc_0_t0, index);
    index += xde_string.serialize(dest, "kt", index);
    index += xde_types.xde_double.serialize(dest, p_kt, index);
    index += xde_string.serialize(dest, "kr", index);
    index += xde_types.xde_double.serialize(dest, p_kr, index);
    index += xde_string.serialize(dest, "bt", index);
    index += xde_types.xde_double.serialize(dest, p_bt, index);
    index += xde_string.serialize(dest, "br", index);
    index += xde_types.xde_double.serialize(dest, p_br, index);
    index += xde_string.serialize(dest, "max_linear_velocity", index);
    index += xde_types.xde_double.serialize(dest, p_max_linear_velocity, index);
    index += xde_string.serialize(dest, "max_angular_velocity", index);
    index += xde_types.xde_double.serialize(dest, p_max_angular_velocity, index);
    index += xde_string.serialize(dest, "saturation_enabled", index);
    index += xde_types.xde_bool.serialize(dest, p_saturation_enabled, index);
    index += xde_string.serialize(dest, "linear_saturation_threshold", index);
    index += xde_types.xde_double.serialize(dest, p_linear_saturation_threshold, index);
    index += xde_string.serialize(dest, "angular_saturation_threshold", index);
    index += xde_types.xde_double.serialize(dest, p_angular_saturation_threshold, index);
    index += xde_string.serialize(dest, "enabled_at_startup", index);
    index += xde_types.xde_bool.serialize(dest, p_enabled_at_startup, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_h_ref, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_h_ic_0_t0, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_h_jc_0_t0, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kr, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_bt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_br, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_max_linear_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_max_angular_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_saturation_enabled, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_linear_saturation_threshold, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_angular_saturation_threshold, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enabled_at_startup, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body = (RigidBody)m_client.getComponent(m_target_body_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new h_ref value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_h_ref(xde.unity.math.Displacementd value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || h_ref_first_write || !Equals(value, previous_value_h_ref))
    {
      h_ref_first_write = false;
      previous_value_h_ref = value;
      m_client.XsmClient.send_subscribe<xde.unity.math.Displacementd>(subscription_key_h_ref, value);
    }
  }

  public async Task<bool> call_enableAsync()
  {
    m_client.onOperationStarted.Invoke("enable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_enable);
    m_client.onOperationEnded.Invoke("enable");
    return ret;
  }

  public async Task<bool> call_disableAsync()
  {
    m_client.onOperationStarted.Invoke("disable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_disable);
    m_client.onOperationEnded.Invoke("disable");
    return ret;
  }

  public async Task<bool> call_set_targetAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("set_target");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_set_target, arg_1);
    m_client.onOperationEnded.Invoke("set_target");
    return ret;
  }

  public async Task<bool> call_set_H_refAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("set_H_ref");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_H_ref, arg_1);
    m_client.onOperationEnded.Invoke("set_H_ref");
    return ret;
  }

  public async Task<bool> call_set_H_ic_iAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("set_H_ic_i");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_H_ic_i, arg_1);
    m_client.onOperationEnded.Invoke("set_H_ic_i");
    return ret;
  }

  public async Task<bool> call_set_H_jc_jAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("set_H_jc_j");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_H_jc_j, arg_1);
    m_client.onOperationEnded.Invoke("set_H_jc_j");
    return ret;
  }

  public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2, double arg_3, double arg_4)
  {
    m_client.onOperationStarted.Invoke("set_gains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
    m_client.onOperationEnded.Invoke("set_gains");
    return ret;
  }

}

/// <summary>
/// Publishes the wrench a cartesian PD coupling applies.
/// </summary>
public class CartesianPDCouplingMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/CartesianPDCouplingMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public CartesianPDCoupling coupling;
  protected long m_coupling_id = -1;
  private xde.unity.math.Wrench m_published_wrench = xde_types.xde_wrenchd.default_value();

  public CartesianPDCouplingMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "coupling";
    result += xde_string.size(ref key);
    long coupling_ref = coupling == null ? -1 : coupling.getId();
    result += xde_ref.size(ref coupling_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "coupling", index);
    index += xde_ref.serialize(dest, coupling == null ? -1 : coupling.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_coupling_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    coupling = (CartesianPDCoupling)m_client.getComponent(m_coupling_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_wrench, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_wrench(ref xde.unity.math.Wrench value)
  {
    value = m_published_wrench;
  }

}

/// <summary>
/// Couples two bodies at their frames H_ic_i and H_jc_j with a PD (stiffness kt, kr and damping bt, br).
/// </summary>
public class InternalPDCoupling : IClientComponent
{
  public static string Type
  {
    get { return "core/InternalPDCoupling"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body1;
  protected long m_target_body1_id = -1;
  public RigidBody target_body2;
  protected long m_target_body2_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public xde.unity.math.Displacementd p_H_ic_i = xde_types.xde_displacementd.default_value();
  public xde.unity.math.Displacementd p_H_jc_j = xde_types.xde_displacementd.default_value();
  public double p_kt = xde_types.xde_double.default_value();
  public double p_kr = xde_types.xde_double.default_value();
  public double p_bt = xde_types.xde_double.default_value();
  public double p_br = xde_types.xde_double.default_value();
  public bool p_enabled_at_startup = xde_types.xde_bool.default_value();
  private string op_key_enable;
  private string op_key_disable;
  private string op_key_set_offset_body1;
  private string op_key_set_offset_body2;
  private string op_key_set_gains;

  public InternalPDCoupling(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_enable = "xsm.core.InternalPDCoupling." + getId().ToString() + ".operation.enable";
    op_key_disable = "xsm.core.InternalPDCoupling." + getId().ToString() + ".operation.disable";
    op_key_set_offset_body1 = "xsm.core.InternalPDCoupling." + getId().ToString() + ".operation.set_offset_body1";
    op_key_set_offset_body2 = "xsm.core.InternalPDCoupling." + getId().ToString() + ".operation.set_offset_body2";
    op_key_set_gains = "xsm.core.InternalPDCoupling." + getId().ToString() + ".operation.set_gains";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "target_body1";
    result += xde_string.size(ref key);
    long target_body1_ref = target_body1 == null ? -1 : target_body1.getId();
    result += xde_ref.size(ref target_body1_ref);
    key = "target_body2";
    result += xde_string.size(ref key);
    long target_body2_ref = target_body2 == null ? -1 : target_body2.getId();
    result += xde_ref.size(ref target_body2_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(8);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "H_ic_i";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_H_ic_i);
    key = "H_jc_j";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_H_jc_j);
    key = "kt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kt);
    key = "kr";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kr);
    key = "bt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_bt);
    key = "br";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_br);
    key = "enabled_at_startup";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enabled_at_startup);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "target_body1", index);
    index += xde_ref.serialize(dest, target_body1 == null ? -1 : target_body1.getId(), index);
    index += xde_string.serialize(dest, "target_body2", index);
    index += xde_ref.serialize(dest, target_body2 == null ? -1 : target_body2.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 8, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "H_ic_i", index);
    index += xde_types.xde_displacementd.serialize(dest, p_H_ic_i, index);
    index += xde_string.serialize(dest, "H_jc_j", index);
    index += xde_types.xde_displacementd.serialize(dest, p_H_jc_j, index);
    index += xde_string.serialize(dest, "kt", index);
    index += xde_types.xde_double.serialize(dest, p_kt, index);
    index += xde_string.serialize(dest, "kr", index);
    index += xde_types.xde_double.serialize(dest, p_kr, index);
    index += xde_string.serialize(dest, "bt", index);
    index += xde_types.xde_double.serialize(dest, p_bt, index);
    index += xde_string.serialize(dest, "br", index);
    index += xde_types.xde_double.serialize(dest, p_br, index);
    index += xde_string.serialize(dest, "enabled_at_startup", index);
    index += xde_types.xde_bool.serialize(dest, p_enabled_at_startup, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body1_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body2_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_H_ic_i, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_H_jc_j, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kr, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_bt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_br, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enabled_at_startup, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body1 = (RigidBody)m_client.getComponent(m_target_body1_id);
    target_body2 = (RigidBody)m_client.getComponent(m_target_body2_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public async Task<bool> call_enableAsync()
  {
    m_client.onOperationStarted.Invoke("enable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_enable);
    m_client.onOperationEnded.Invoke("enable");
    return ret;
  }

  public async Task<bool> call_disableAsync()
  {
    m_client.onOperationStarted.Invoke("disable");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_disable);
    m_client.onOperationEnded.Invoke("disable");
    return ret;
  }

  public async Task<bool> call_set_offset_body1Async(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("set_offset_body1");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_offset_body1, arg_1);
    m_client.onOperationEnded.Invoke("set_offset_body1");
    return ret;
  }

  public async Task<bool> call_set_offset_body2Async(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("set_offset_body2");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_offset_body2, arg_1);
    m_client.onOperationEnded.Invoke("set_offset_body2");
    return ret;
  }

  public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2, double arg_3, double arg_4)
  {
    m_client.onOperationStarted.Invoke("set_gains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
    m_client.onOperationEnded.Invoke("set_gains");
    return ret;
  }

}

/// <summary>
/// Publishes the wrench an internal PD coupling applies.
/// </summary>
public class InternalPDCouplingMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/InternalPDCouplingMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public InternalPDCoupling coupling;
  protected long m_coupling_id = -1;
  private xde.unity.math.Wrench m_published_wrench = xde_types.xde_wrenchd.default_value();

  public InternalPDCouplingMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "coupling";
    result += xde_string.size(ref key);
    long coupling_ref = coupling == null ? -1 : coupling.getId();
    result += xde_ref.size(ref coupling_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "coupling", index);
    index += xde_ref.serialize(dest, coupling == null ? -1 : coupling.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_coupling_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    coupling = (InternalPDCoupling)m_client.getComponent(m_coupling_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_wrench, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_wrench(ref xde.unity.math.Wrench value)
  {
    value = m_published_wrench;
  }

}

/// <summary>
/// A force sensor between two bodies, at the frames H_ic_i and H_jc_j, with its stiffness matrix and force and torque ranges.
/// </summary>
public class ForceSensor : IClientComponent
{
  public static string Type
  {
    get { return "core/ForceSensor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body1;
  protected long m_target_body1_id = -1;
  public RigidBody target_body2;
  protected long m_target_body2_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public xde.unity.math.Displacementd p_H_ic_i = xde_types.xde_displacementd.default_value();
  public xde.unity.math.Displacementd p_H_jc_j = xde_types.xde_displacementd.default_value();
  public xde_types.matrix_double p_stiffnessMatrix = xde_types.xde_matrix_double.default_value();
  public double p_maxF = xde_types.xde_double.default_value();
  public double p_maxT = xde_types.xde_double.default_value();

  public ForceSensor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "target_body1";
    result += xde_string.size(ref key);
    long target_body1_ref = target_body1 == null ? -1 : target_body1.getId();
    result += xde_ref.size(ref target_body1_ref);
    key = "target_body2";
    result += xde_string.size(ref key);
    long target_body2_ref = target_body2 == null ? -1 : target_body2.getId();
    result += xde_ref.size(ref target_body2_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(6);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "H_ic_i";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_H_ic_i);
    key = "H_jc_j";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_H_jc_j);
    key = "stiffnessMatrix";
    result += xde_string.size(ref key);
    result += xde_types.xde_matrix_double.size(ref p_stiffnessMatrix);
    key = "maxF";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_maxF);
    key = "maxT";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_maxT);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "target_body1", index);
    index += xde_ref.serialize(dest, target_body1 == null ? -1 : target_body1.getId(), index);
    index += xde_string.serialize(dest, "target_body2", index);
    index += xde_ref.serialize(dest, target_body2 == null ? -1 : target_body2.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 6, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "H_ic_i", index);
    index += xde_types.xde_displacementd.serialize(dest, p_H_ic_i, index);
    index += xde_string.serialize(dest, "H_jc_j", index);
    index += xde_types.xde_displacementd.serialize(dest, p_H_jc_j, index);
    index += xde_string.serialize(dest, "stiffnessMatrix", index);
    index += xde_types.xde_matrix_double.serialize(dest, p_stiffnessMatrix, index);
    index += xde_string.serialize(dest, "maxF", index);
    index += xde_types.xde_double.serialize(dest, p_maxF, index);
    index += xde_string.serialize(dest, "maxT", index);
    index += xde_types.xde_double.serialize(dest, p_maxT, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body1_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body2_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_H_ic_i, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_H_jc_j, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_matrix_double.deserialize(src, ref p_stiffnessMatrix, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_maxF, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_maxT, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body1 = (RigidBody)m_client.getComponent(m_target_body1_id);
    target_body2 = (RigidBody)m_client.getComponent(m_target_body2_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// Publishes the wrench a force sensor measures.
/// </summary>
public class ForceSensorMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/ForceSensorMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public ForceSensor force_sensor;
  protected long m_force_sensor_id = -1;
  private xde.unity.math.Wrench m_published_wrench = xde_types.xde_wrenchd.default_value();

  public ForceSensorMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "force_sensor";
    result += xde_string.size(ref key);
    long force_sensor_ref = force_sensor == null ? -1 : force_sensor.getId();
    result += xde_ref.size(ref force_sensor_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "force_sensor", index);
    index += xde_ref.serialize(dest, force_sensor == null ? -1 : force_sensor.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_force_sensor_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    force_sensor = (ForceSensor)m_client.getComponent(m_force_sensor_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_wrench, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_wrench(ref xde.unity.math.Wrench value)
  {
    value = m_published_wrench;
  }

}

/// <summary>
/// A force sensor made of the controllers of three hinges (Hx, Hy, Hz) and three prismatic joints (Px, Py, Pz), with force and torque ranges per axis.
/// </summary>
public class SerialForceSensor : IClientComponent
{
  public static string Type
  {
    get { return "core/SerialForceSensor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public UnitJointController Hx;
  protected long m_Hx_id = -1;
  public UnitJointController Hy;
  protected long m_Hy_id = -1;
  public UnitJointController Hz;
  protected long m_Hz_id = -1;
  public UnitJointController Px;
  protected long m_Px_id = -1;
  public UnitJointController Py;
  protected long m_Py_id = -1;
  public UnitJointController Pz;
  protected long m_Pz_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public xde.unity.math.Vector3d p_maxF = xde_types.xde_vector3d.default_value();
  public xde.unity.math.Vector3d p_maxT = xde_types.xde_vector3d.default_value();

  public SerialForceSensor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(6);
    key = "Hx";
    result += xde_string.size(ref key);
    long Hx_ref = Hx == null ? -1 : Hx.getId();
    result += xde_ref.size(ref Hx_ref);
    key = "Hy";
    result += xde_string.size(ref key);
    long Hy_ref = Hy == null ? -1 : Hy.getId();
    result += xde_ref.size(ref Hy_ref);
    key = "Hz";
    result += xde_string.size(ref key);
    long Hz_ref = Hz == null ? -1 : Hz.getId();
    result += xde_ref.size(ref Hz_ref);
    key = "Px";
    result += xde_string.size(ref key);
    long Px_ref = Px == null ? -1 : Px.getId();
    result += xde_ref.size(ref Px_ref);
    key = "Py";
    result += xde_string.size(ref key);
    long Py_ref = Py == null ? -1 : Py.getId();
    result += xde_ref.size(ref Py_ref);
    key = "Pz";
    result += xde_string.size(ref key);
    long Pz_ref = Pz == null ? -1 : Pz.getId();
    result += xde_ref.size(ref Pz_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(3);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "maxF";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_maxF);
    key = "maxT";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector3d.size(ref p_maxT);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 6, index);
    index += xde_string.serialize(dest, "Hx", index);
    index += xde_ref.serialize(dest, Hx == null ? -1 : Hx.getId(), index);
    index += xde_string.serialize(dest, "Hy", index);
    index += xde_ref.serialize(dest, Hy == null ? -1 : Hy.getId(), index);
    index += xde_string.serialize(dest, "Hz", index);
    index += xde_ref.serialize(dest, Hz == null ? -1 : Hz.getId(), index);
    index += xde_string.serialize(dest, "Px", index);
    index += xde_ref.serialize(dest, Px == null ? -1 : Px.getId(), index);
    index += xde_string.serialize(dest, "Py", index);
    index += xde_ref.serialize(dest, Py == null ? -1 : Py.getId(), index);
    index += xde_string.serialize(dest, "Pz", index);
    index += xde_ref.serialize(dest, Pz == null ? -1 : Pz.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 3, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "maxF", index);
    index += xde_types.xde_vector3d.serialize(dest, p_maxF, index);
    index += xde_string.serialize(dest, "maxT", index);
    index += xde_types.xde_vector3d.serialize(dest, p_maxT, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Hx_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Hy_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Hz_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Px_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Py_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_Pz_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_maxF, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector3d.deserialize(src, ref p_maxT, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    Hx = (UnitJointController)m_client.getComponent(m_Hx_id);
    Hy = (UnitJointController)m_client.getComponent(m_Hy_id);
    Hz = (UnitJointController)m_client.getComponent(m_Hz_id);
    Px = (UnitJointController)m_client.getComponent(m_Px_id);
    Py = (UnitJointController)m_client.getComponent(m_Py_id);
    Pz = (UnitJointController)m_client.getComponent(m_Pz_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// Grasps a target body with a main body (and grasp bodies) through couplings, at a frame or at the closest points.
/// </summary>
public class GraspManipulator : IClientComponent
{
  public static string Type
  {
    get { return "core/GraspManipulator"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody main_body;
  protected long m_main_body_id = -1;
  public List<RigidBody> grasp_bodies = new List<RigidBody>();
  protected vector_ref m_grasp_bodies_ids = xde_vector_ref.default_value();
  public List<Body> target_bodies = new List<Body>();
  protected vector_ref m_target_bodies_ids = xde_vector_ref.default_value();
  public bool p_autocompute_gains = xde_types.xde_bool.default_value();
  public double p_kt = xde_types.xde_double.default_value();
  public double p_kr = xde_types.xde_double.default_value();
  public double p_bt = xde_types.xde_double.default_value();
  public double p_br = xde_types.xde_double.default_value();
  public double p_tau = xde_types.xde_double.default_value();
  public double p_rot_tau = xde_types.xde_double.default_value();
  public bool p_autocompute_rotation_gains = xde_types.xde_bool.default_value();
  public int p_grasp_offset_mode = xde_types.xde_int.default_value();
  public xde.unity.math.Displacementd p_grasp_offset = xde_types.xde_displacementd.default_value();
  public double p_attach_mindist = xde_types.xde_double.default_value();
  public bool p_use_bilateral_coupling = xde_types.xde_bool.default_value();
  public bool p_enable_saturation = xde_types.xde_bool.default_value();
  public double p_pos_saturation = xde_types.xde_double.default_value();
  public double p_rot_saturation = xde_types.xde_double.default_value();
  private string op_key_attach;
  private string op_key_attachAtFrame;
  private string op_key_attachAtMinDist;
  private string op_key_attachClosestTarget;
  private string op_key_attachClosestTargetAtFrame;
  private string op_key_attachClosestTargetAtMinDist;
  private string op_key_detach;
  private string op_key_isAttached;
  private string op_key_getClosestTarget;
  private string op_key_getCoupledGraspBodies;
  private string op_key_setAutoComputeGains;
  private string op_key_setAutoComputeRotationGains;
  private string op_key_setGains;
  private string op_key_setTau;
  private string op_key_setGraspOffsetMode;
  private string op_key_setGraspOffset;
  private string op_key_setGraspOffsets;
  private string op_key_setAttachMinDist;
  private string op_key_setBilateralCoupling;
  private string op_key_enableSaturation;
  private string op_key_setSaturation;
  private string op_key_setTargets;
  private string op_key_setGraspBodies;

  public GraspManipulator(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_attach = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attach";
    op_key_attachAtFrame = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachAtFrame";
    op_key_attachAtMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachAtMinDist";
    op_key_attachClosestTarget = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTarget";
    op_key_attachClosestTargetAtFrame = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTargetAtFrame";
    op_key_attachClosestTargetAtMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTargetAtMinDist";
    op_key_detach = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.detach";
    op_key_isAttached = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.isAttached";
    op_key_getClosestTarget = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.getClosestTarget";
    op_key_getCoupledGraspBodies = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.getCoupledGraspBodies";
    op_key_setAutoComputeGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAutoComputeGains";
    op_key_setAutoComputeRotationGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAutoComputeRotationGains";
    op_key_setGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGains";
    op_key_setTau = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setTau";
    op_key_setGraspOffsetMode = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffsetMode";
    op_key_setGraspOffset = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffset";
    op_key_setGraspOffsets = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffsets";
    op_key_setAttachMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAttachMinDist";
    op_key_setBilateralCoupling = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setBilateralCoupling";
    op_key_enableSaturation = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.enableSaturation";
    op_key_setSaturation = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setSaturation";
    op_key_setTargets = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setTargets";
    op_key_setGraspBodies = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspBodies";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(3);
    key = "main_body";
    result += xde_string.size(ref key);
    long main_body_ref = main_body == null ? -1 : main_body.getId();
    result += xde_ref.size(ref main_body_ref);
    key = "grasp_bodies";
    result += xde_string.size(ref key);
    vector_ref grasp_bodies_ref = RefIds(grasp_bodies);
    result += xde_vector_ref.size(ref grasp_bodies_ref);
    key = "target_bodies";
    result += xde_string.size(ref key);
    vector_ref target_bodies_ref = RefIds(target_bodies);
    result += xde_vector_ref.size(ref target_bodies_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(15);
    key = "autocompute_gains";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_autocompute_gains);
    key = "kt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kt);
    key = "kr";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_kr);
    key = "bt";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_bt);
    key = "br";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_br);
    key = "tau";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_tau);
    key = "rot_tau";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_rot_tau);
    key = "autocompute_rotation_gains";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_autocompute_rotation_gains);
    key = "grasp_offset_mode";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_grasp_offset_mode);
    key = "grasp_offset";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_grasp_offset);
    key = "attach_mindist";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_attach_mindist);
    key = "use_bilateral_coupling";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_bilateral_coupling);
    key = "enable_saturation";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enable_saturation);
    key = "pos_saturation";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_pos_saturation);
    key = "rot_saturation";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_rot_saturation);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 3, index);
    index += xde_string.serialize(dest, "main_body", index);
    index += xde_ref.serialize(dest, main_body == null ? -1 : main_body.getId(), index);
    index += xde_string.serialize(dest, "grasp_bodies", index);
    index += xde_vector_ref.serialize(dest, RefIds(grasp_bodies), index);
    index += xde_string.serialize(dest, "target_bodies", index);
    index += xde_vector_ref.serialize(dest, RefIds(target_bodies), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 15, index);
    index += xde_string.serialize(dest, "autocompute_gains", index);
    index += xde_types.xde_bool.serialize(dest, p_autocompute_gains, index);
    index += xde_string.serialize(dest, "kt", index);
    index += xde_types.xde_double.serialize(dest, p_kt, index);
    index += xde_string.serialize(dest, "kr", index);
    index += xde_types.xde_double.serialize(dest, p_kr, index);
    index += xde_string.serialize(dest, "bt", index);
    index += xde_types.xde_double.serialize(dest, p_bt, index);
    index += xde_string.serialize(dest, "br", index);
    index += xde_types.xde_double.serialize(dest, p_br, index);
    index += xde_string.serialize(dest, "tau", index);
    index += xde_types.xde_double.serialize(dest, p_tau, index);
    index += xde_string.serialize(dest, "rot_tau", index);
    index += xde_types.xde_double.serialize(dest, p_rot_tau, index);
    index += xde_string.serialize(dest, "autocompute_rotation_gains", index);
    index += xde_types.xde_bool.serialize(dest, p_autocompute_rotation_gains, index);
    index += xde_string.serialize(dest, "grasp_offset_mode", index);
    index += xde_types.xde_int.serialize(dest, p_grasp_offset_mode, index);
    index += xde_string.serialize(dest, "grasp_offset", index);
    index += xde_types.xde_displacementd.serialize(dest, p_grasp_offset, index);
    index += xde_string.serialize(dest, "attach_mindist", index);
    index += xde_types.xde_double.serialize(dest, p_attach_mindist, index);
    index += xde_string.serialize(dest, "use_bilateral_coupling", index);
    index += xde_types.xde_bool.serialize(dest, p_use_bilateral_coupling, index);
    index += xde_string.serialize(dest, "enable_saturation", index);
    index += xde_types.xde_bool.serialize(dest, p_enable_saturation, index);
    index += xde_string.serialize(dest, "pos_saturation", index);
    index += xde_types.xde_double.serialize(dest, p_pos_saturation, index);
    index += xde_string.serialize(dest, "rot_saturation", index);
    index += xde_types.xde_double.serialize(dest, p_rot_saturation, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_main_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_grasp_bodies_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_target_bodies_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_autocompute_gains, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_kr, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_bt, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_br, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_tau, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_rot_tau, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_autocompute_rotation_gains, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_grasp_offset_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_grasp_offset, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_attach_mindist, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_bilateral_coupling, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enable_saturation, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_pos_saturation, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_rot_saturation, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    main_body = (RigidBody)m_client.getComponent(m_main_body_id);
    grasp_bodies = new List<RigidBody>();
    foreach (long id in m_grasp_bodies_ids.data)
      grasp_bodies.Add((RigidBody)m_client.getComponent(id));
    target_bodies = new List<Body>();
    foreach (long id in m_target_bodies_ids.data)
      target_bodies.Add((Body)m_client.getComponent(id));
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public async Task<bool> call_attachAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("attach");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_attach, arg_1);
    m_client.onOperationEnded.Invoke("attach");
    return ret;
  }

  public async Task<bool> call_attachAtFrameAsync(long arg_1, xde.unity.math.Displacementd arg_2)
  {
    m_client.onOperationStarted.Invoke("attachAtFrame");
    var ret = await m_client.XsmClient.call_operation<bool, long, xde.unity.math.Displacementd>(op_key_attachAtFrame, arg_1, arg_2);
    m_client.onOperationEnded.Invoke("attachAtFrame");
    return ret;
  }

  public async Task<bool> call_attachAtMinDistAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("attachAtMinDist");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_attachAtMinDist, arg_1);
    m_client.onOperationEnded.Invoke("attachAtMinDist");
    return ret;
  }

  public async Task<long> call_attachClosestTargetAsync()
  {
    m_client.onOperationStarted.Invoke("attachClosestTarget");
    var ret = await m_client.XsmClient.call_operation<long>(op_key_attachClosestTarget);
    m_client.onOperationEnded.Invoke("attachClosestTarget");
    return ret;
  }

  public async Task<long> call_attachClosestTargetAtFrameAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("attachClosestTargetAtFrame");
    var ret = await m_client.XsmClient.call_operation<long, xde.unity.math.Displacementd>(op_key_attachClosestTargetAtFrame, arg_1);
    m_client.onOperationEnded.Invoke("attachClosestTargetAtFrame");
    return ret;
  }

  public async Task<long> call_attachClosestTargetAtMinDistAsync()
  {
    m_client.onOperationStarted.Invoke("attachClosestTargetAtMinDist");
    var ret = await m_client.XsmClient.call_operation<long>(op_key_attachClosestTargetAtMinDist);
    m_client.onOperationEnded.Invoke("attachClosestTargetAtMinDist");
    return ret;
  }

  public async Task<bool> call_detachAsync()
  {
    m_client.onOperationStarted.Invoke("detach");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_detach);
    m_client.onOperationEnded.Invoke("detach");
    return ret;
  }

  public async Task<bool> call_isAttachedAsync()
  {
    m_client.onOperationStarted.Invoke("isAttached");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
    m_client.onOperationEnded.Invoke("isAttached");
    return ret;
  }

  public async Task<long> call_getClosestTargetAsync()
  {
    m_client.onOperationStarted.Invoke("getClosestTarget");
    var ret = await m_client.XsmClient.call_operation<long>(op_key_getClosestTarget);
    m_client.onOperationEnded.Invoke("getClosestTarget");
    return ret;
  }

  public async Task<xde_types.vector_ref> call_getCoupledGraspBodiesAsync()
  {
    m_client.onOperationStarted.Invoke("getCoupledGraspBodies");
    var ret = await m_client.XsmClient.call_operation<xde_types.vector_ref>(op_key_getCoupledGraspBodies);
    m_client.onOperationEnded.Invoke("getCoupledGraspBodies");
    return ret;
  }

  public async Task<bool> call_setAutoComputeGainsAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setAutoComputeGains");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeGains, arg_1);
    m_client.onOperationEnded.Invoke("setAutoComputeGains");
    return ret;
  }

  public async Task<bool> call_setAutoComputeRotationGainsAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setAutoComputeRotationGains");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeRotationGains, arg_1);
    m_client.onOperationEnded.Invoke("setAutoComputeRotationGains");
    return ret;
  }

  public async Task<bool> call_setGainsAsync(double arg_1, double arg_2, double arg_3, double arg_4)
  {
    m_client.onOperationStarted.Invoke("setGains");
    var ret = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_setGains, arg_1, arg_2, arg_3, arg_4);
    m_client.onOperationEnded.Invoke("setGains");
    return ret;
  }

  public async Task<bool> call_setTauAsync(double arg_1, double arg_2)
  {
    m_client.onOperationStarted.Invoke("setTau");
    var ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setTau, arg_1, arg_2);
    m_client.onOperationEnded.Invoke("setTau");
    return ret;
  }

  public async Task<bool> call_setGraspOffsetModeAsync(int arg_1)
  {
    m_client.onOperationStarted.Invoke("setGraspOffsetMode");
    var ret = await m_client.XsmClient.call_operation<bool, int>(op_key_setGraspOffsetMode, arg_1);
    m_client.onOperationEnded.Invoke("setGraspOffsetMode");
    return ret;
  }

  public async Task<bool> call_setGraspOffsetAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setGraspOffset");
    var ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setGraspOffset, arg_1);
    m_client.onOperationEnded.Invoke("setGraspOffset");
    return ret;
  }

  public async Task<bool> call_setGraspOffsetsAsync(xde_types.vector_displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setGraspOffsets");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_displacementd>(op_key_setGraspOffsets, arg_1);
    m_client.onOperationEnded.Invoke("setGraspOffsets");
    return ret;
  }

  public async Task<bool> call_setAttachMinDistAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setAttachMinDist");
    var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setAttachMinDist, arg_1);
    m_client.onOperationEnded.Invoke("setAttachMinDist");
    return ret;
  }

  public async Task<bool> call_setBilateralCouplingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setBilateralCoupling");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setBilateralCoupling, arg_1);
    m_client.onOperationEnded.Invoke("setBilateralCoupling");
    return ret;
  }

  public async Task<bool> call_enableSaturationAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("enableSaturation");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableSaturation, arg_1);
    m_client.onOperationEnded.Invoke("enableSaturation");
    return ret;
  }

  public async Task<bool> call_setSaturationAsync(double arg_1, double arg_2)
  {
    m_client.onOperationStarted.Invoke("setSaturation");
    var ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setSaturation, arg_1, arg_2);
    m_client.onOperationEnded.Invoke("setSaturation");
    return ret;
  }

  public async Task<bool> call_setTargetsAsync(xde_types.vector_ref arg_1)
  {
    m_client.onOperationStarted.Invoke("setTargets");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_ref>(op_key_setTargets, arg_1);
    m_client.onOperationEnded.Invoke("setTargets");
    return ret;
  }

  public async Task<bool> call_setGraspBodiesAsync(xde_types.vector_ref arg_1)
  {
    m_client.onOperationStarted.Invoke("setGraspBodies");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_ref>(op_key_setGraspBodies, arg_1);
    m_client.onOperationEnded.Invoke("setGraspBodies");
    return ret;
  }

  private static vector_ref RefIds<T>(List<T> components) where T : IClientComponent
  {
    var ids = new vector_ref { data = new XSMList<long>() };
    if (components != null)
      foreach (T c in components)
        ids.data.Add(c == null ? -1 : c.getId());
    return ids;
  }

}

/// <summary>
/// Publishes the attach points of a grasp manipulator on the grasped body and on its grasp bodies.
/// </summary>
public class GraspManipulatorMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/GraspManipulatorMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public GraspManipulator manipulator;
  protected long m_manipulator_id = -1;
  private xde_types.vector_displacementd m_published_coupled_body_attach_points = xde_types.xde_vector_displacementd.default_value();
  private xde_types.vector_displacementd m_published_grasp_body_attach_points = xde_types.xde_vector_displacementd.default_value();

  public GraspManipulatorMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "manipulator";
    result += xde_string.size(ref key);
    long manipulator_ref = manipulator == null ? -1 : manipulator.getId();
    result += xde_ref.size(ref manipulator_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "manipulator", index);
    index += xde_ref.serialize(dest, manipulator == null ? -1 : manipulator.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_manipulator_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    manipulator = (GraspManipulator)m_client.getComponent(m_manipulator_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_vector_displacementd.deserialize(buffer, ref m_published_coupled_body_attach_points, offset + size);
    size += xde_types.xde_vector_displacementd.deserialize(buffer, ref m_published_grasp_body_attach_points, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_coupled_body_attach_points(ref xde_types.vector_displacementd value)
  {
    value = m_published_coupled_body_attach_points;
  }

  public void read_grasp_body_attach_points(ref xde_types.vector_displacementd value)
  {
    value = m_published_grasp_body_attach_points;
  }

}

/// <summary>
/// Drives a body from the velocity of a device, seen from an observation frame when asked.
/// </summary>
public class VelocityBasedManipulator : IClientComponent
{
  public static string Type
  {
    get { return "core/VelocityBasedManipulator"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public double p_tau = xde_types.xde_double.default_value();
  public bool p_use_observation_frame = xde_types.xde_bool.default_value();
  private string op_key_setDevice;
  private string op_key_attach;
  private string op_key_detach;
  private string op_key_isAttached;
  private string subscription_key_observation_frame;
  private bool observation_frame_first_write = true;
  private xde.unity.math.Displacementd previous_value_observation_frame;

  public VelocityBasedManipulator(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_setDevice = "xsm.core.VelocityBasedManipulator." + getId().ToString() + ".operation.setDevice";
    op_key_attach = "xsm.core.VelocityBasedManipulator." + getId().ToString() + ".operation.attach";
    op_key_detach = "xsm.core.VelocityBasedManipulator." + getId().ToString() + ".operation.detach";
    op_key_isAttached = "xsm.core.VelocityBasedManipulator." + getId().ToString() + ".operation.isAttached";
    subscription_key_observation_frame = "xsm.core.VelocityBasedManipulator." + getId().ToString() + ".subscribe.observation_frame";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "tau";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_tau);
    key = "use_observation_frame";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_observation_frame);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "tau", index);
    index += xde_types.xde_double.serialize(dest, p_tau, index);
    index += xde_string.serialize(dest, "use_observation_frame", index);
    index += xde_types.xde_bool.serialize(dest, p_use_observation_frame, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_tau, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_observation_frame, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new observation_frame value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_observation_frame(xde.unity.math.Displacementd value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || observation_frame_first_write || !Equals(value, previous_value_observation_frame))
    {
      observation_frame_first_write = false;
      previous_value_observation_frame = value;
      m_client.XsmClient.send_subscribe<xde.unity.math.Displacementd>(subscription_key_observation_frame, value);
    }
  }

  public async Task<bool> call_setDeviceAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("setDevice");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_setDevice, arg_1);
    m_client.onOperationEnded.Invoke("setDevice");
    return ret;
  }

  public async Task<bool> call_attachAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("attach");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_attach, arg_1);
    m_client.onOperationEnded.Invoke("attach");
    return ret;
  }

  public async Task<bool> call_detachAsync()
  {
    m_client.onOperationStarted.Invoke("detach");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_detach);
    m_client.onOperationEnded.Invoke("detach");
    return ret;
  }

  public async Task<bool> call_isAttachedAsync()
  {
    m_client.onOperationStarted.Invoke("isAttached");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
    m_client.onOperationEnded.Invoke("isAttached");
    return ret;
  }

}

/// <summary>
/// A device giving a velocity that velocity-based manipulators follow (a keyboard, a 3D mouse).
/// </summary>
public class VelocityDevice : IClientComponent
{
  public static string Type
  {
    get { return "core/VelocityDevice"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  private string subscription_key_velocity;

  public VelocityDevice(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    subscription_key_velocity = "xsm.core.VelocityDevice." + getId().ToString() + ".subscribe.velocity";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends the device's velocity on its stream (each write; nothing before the components are registered).
  /// </summary>
  public void write_velocity(xde.unity.math.Twist value)
  {
    if (m_client.ComponentsRegistered)
      m_client.XsmClient.send_subscribe<xde.unity.math.Twist>(subscription_key_velocity, value);
  }

}

/// <summary>
/// The kind of intersection query of a collision group.
/// </summary>
public class GroupQueryType : IClientComponent
{
  public static string Type
  {
    get { return "core/GroupQueryType"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public int p_group = xde_types.xde_int.default_value();
  public xde_types.core.intersect_query_type p_query_type = xde_types.core.xde_intersect_query_type.default_value();
  private string op_key_setQueryType;

  public GroupQueryType(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_setQueryType = "xsm.core.GroupQueryType." + getId().ToString() + ".operation.setQueryType";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "group";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_group);
    key = "query_type";
    result += xde_string.size(ref key);
    result += xde_types.core.xde_intersect_query_type.size(ref p_query_type);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "group", index);
    index += xde_types.xde_int.serialize(dest, p_group, index);
    index += xde_string.serialize(dest, "query_type", index);
    index += xde_types.core.xde_intersect_query_type.serialize(dest, p_query_type, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_group, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.core.xde_intersect_query_type.deserialize(src, ref p_query_type, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public async Task<bool> call_setQueryTypeAsync(xde_types.core.intersect_query_type arg_1)
  {
    m_client.onOperationStarted.Invoke("setQueryType");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.core.intersect_query_type>(op_key_setQueryType, arg_1);
    m_client.onOperationEnded.Invoke("setQueryType");
    return ret;
  }

}

/// <summary>
/// Publishes the distance between two sets of rigid bodies.
/// </summary>
public class DistanceMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/DistanceMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public List<RigidBody> bodies1 = new List<RigidBody>();
  protected vector_ref m_bodies1_ids = xde_vector_ref.default_value();
  public List<RigidBody> bodies2 = new List<RigidBody>();
  protected vector_ref m_bodies2_ids = xde_vector_ref.default_value();
  public string p_name = xde_types.xde_string.default_value();
  private xde_types.core.distance m_published_distance = xde_types.core.xde_distance.default_value();

  public DistanceMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "bodies1";
    result += xde_string.size(ref key);
    vector_ref bodies1_ref = RefIds(bodies1);
    result += xde_vector_ref.size(ref bodies1_ref);
    key = "bodies2";
    result += xde_string.size(ref key);
    vector_ref bodies2_ref = RefIds(bodies2);
    result += xde_vector_ref.size(ref bodies2_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "bodies1", index);
    index += xde_vector_ref.serialize(dest, RefIds(bodies1), index);
    index += xde_string.serialize(dest, "bodies2", index);
    index += xde_vector_ref.serialize(dest, RefIds(bodies2), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_bodies1_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_bodies2_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    bodies1 = new List<RigidBody>();
    foreach (long id in m_bodies1_ids.data)
      bodies1.Add((RigidBody)m_client.getComponent(id));
    bodies2 = new List<RigidBody>();
    foreach (long id in m_bodies2_ids.data)
      bodies2.Add((RigidBody)m_client.getComponent(id));
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.core.xde_distance.deserialize(buffer, ref m_published_distance, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_distance(ref xde_types.core.distance value)
  {
    value = m_published_distance;
  }

  private static vector_ref RefIds<T>(List<T> components) where T : IClientComponent
  {
    var ids = new vector_ref { data = new XSMList<long>() };
    if (components != null)
      foreach (T c in components)
        ids.data.Add(c == null ? -1 : c.getId());
    return ids;
  }

}

/// <summary>
/// Overrides the local minimum distance (LMD) of the contact between two bodies.
/// </summary>
public class LMDOverride : IClientComponent
{
  public static string Type
  {
    get { return "core/LMDOverride"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body1;
  protected long m_target_body1_id = -1;
  public RigidBody target_body2;
  protected long m_target_body2_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public double p_distance = xde_types.xde_double.default_value();
  private string op_key_getLMDThreshold;
  private string subscription_key_lmd_threshold;
  private bool lmd_threshold_first_write = true;
  private double previous_value_lmd_threshold;

  public LMDOverride(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_getLMDThreshold = "xsm.core.LMDOverride." + getId().ToString() + ".operation.getLMDThreshold";
    subscription_key_lmd_threshold = "xsm.core.LMDOverride." + getId().ToString() + ".subscribe.lmd_threshold";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "target_body1";
    result += xde_string.size(ref key);
    long target_body1_ref = target_body1 == null ? -1 : target_body1.getId();
    result += xde_ref.size(ref target_body1_ref);
    key = "target_body2";
    result += xde_string.size(ref key);
    long target_body2_ref = target_body2 == null ? -1 : target_body2.getId();
    result += xde_ref.size(ref target_body2_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "distance";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_distance);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "target_body1", index);
    index += xde_ref.serialize(dest, target_body1 == null ? -1 : target_body1.getId(), index);
    index += xde_string.serialize(dest, "target_body2", index);
    index += xde_ref.serialize(dest, target_body2 == null ? -1 : target_body2.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "distance", index);
    index += xde_types.xde_double.serialize(dest, p_distance, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body1_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body2_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_distance, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body1 = (RigidBody)m_client.getComponent(m_target_body1_id);
    target_body2 = (RigidBody)m_client.getComponent(m_target_body2_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new lmd_threshold value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_lmd_threshold(double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || lmd_threshold_first_write || !Equals(value, previous_value_lmd_threshold))
    {
      lmd_threshold_first_write = false;
      previous_value_lmd_threshold = value;
      m_client.XsmClient.send_subscribe<double>(subscription_key_lmd_threshold, value);
    }
  }

  public async Task<double> call_getLMDThresholdAsync()
  {
    m_client.onOperationStarted.Invoke("getLMDThreshold");
    var ret = await m_client.XsmClient.call_operation<double>(op_key_getLMDThreshold);
    m_client.onOperationEnded.Invoke("getLMDThreshold");
    return ret;
  }

}

/// <summary>
/// A scene of its own for ray casts.
/// </summary>
public class RaycastScene : IClientComponent
{
  public static string Type
  {
    get { return "core/RaycastScene"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public string p_name = xde_types.xde_string.default_value();

  public RaycastScene(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// Puts the colliders of a body into a raycast scene.
/// </summary>
public class RaycastCollider : IClientComponent
{
  public static string Type
  {
    get { return "core/RaycastCollider"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public RigidBody target_body;
  protected long m_target_body_id = -1;
  public RaycastScene raycast_scene;
  protected long m_raycast_scene_id = -1;

  public RaycastCollider(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "target_body";
    result += xde_string.size(ref key);
    long target_body_ref = target_body == null ? -1 : target_body.getId();
    result += xde_ref.size(ref target_body_ref);
    key = "raycast_scene";
    result += xde_string.size(ref key);
    long raycast_scene_ref = raycast_scene == null ? -1 : raycast_scene.getId();
    result += xde_ref.size(ref raycast_scene_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "target_body", index);
    index += xde_ref.serialize(dest, target_body == null ? -1 : target_body.getId(), index);
    index += xde_string.serialize(dest, "raycast_scene", index);
    index += xde_ref.serialize(dest, raycast_scene == null ? -1 : raycast_scene.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_target_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_raycast_scene_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
    target_body = (RigidBody)m_client.getComponent(m_target_body_id);
    raycast_scene = (RaycastScene)m_client.getComponent(m_raycast_scene_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// Publishes the simulated time and the server's real time (s).
/// </summary>
public class PhysicalTimeMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/PhysicalTimeMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  private double m_published_ptime = xde_types.xde_double.default_value();
  private double m_published_rtime = xde_types.xde_double.default_value();

  public PhysicalTimeMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_double.deserialize(buffer, ref m_published_ptime, offset + size);
    size += xde_types.xde_double.deserialize(buffer, ref m_published_rtime, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_ptime(ref double value)
  {
    value = m_published_ptime;
  }

  public void read_rtime(ref double value)
  {
    value = m_published_rtime;
  }

}

/// <summary>
/// Publishes the time spent on each component; echo answers at once (to time a round trip).
/// </summary>
public class PerformancesTimerMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/PerformancesTimerMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  private xde_types.vector_pair_ref_double m_published_timer = xde_types.xde_vector_pair_ref_double.default_value();
  private string op_key_echo;

  public PerformancesTimerMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_echo = "xsm.core.PerformancesTimerMonitor." + getId().ToString() + ".operation.echo";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_vector_pair_ref_double.deserialize(buffer, ref m_published_timer, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_timer(ref xde_types.vector_pair_ref_double value)
  {
    value = m_published_timer;
  }

  public async Task<int> call_echoAsync()
  {
    m_client.onOperationStarted.Invoke("echo");
    var ret = await m_client.XsmClient.call_operation<int>(op_key_echo);
    m_client.onOperationEnded.Invoke("echo");
    return ret;
  }

}

/// <summary>
/// Publishes the server's timers (named by timer_names).
/// </summary>
public class DetailedPerformancesMonitor : IClientComponent
{
  public static string Type
  {
    get { return "core/DetailedPerformancesMonitor"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  private xde_types.vector_float m_published_timer = xde_types.xde_vector_float.default_value();
  private string op_key_timer_names;

  public DetailedPerformancesMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_timer_names = "xsm.core.DetailedPerformancesMonitor." + getId().ToString() + ".operation.timer_names";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_vector_float.deserialize(buffer, ref m_published_timer, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_timer(ref xde_types.vector_float value)
  {
    value = m_published_timer;
  }

  public async Task<xde_types.vector_string> call_timer_namesAsync()
  {
    m_client.onOperationStarted.Invoke("timer_names");
    var ret = await m_client.XsmClient.call_operation<xde_types.vector_string>(op_key_timer_names);
    m_client.onOperationEnded.Invoke("timer_names");
    return ret;
  }

}

/// <summary>
/// Adds bandwidth and CPU time to each step of the server, to test under load.
/// </summary>
public class PerformanceStress : IClientComponent
{
  public static string Type
  {
    get { return "core/PerformanceStress"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public double p_added_bandwidth = xde_types.xde_double.default_value();
  public double p_added_cpu_time = xde_types.xde_double.default_value();
  private string subscription_key_bandwidth;
  private bool bandwidth_first_write = true;
  private double previous_value_bandwidth;
  private string subscription_key_extra_time;
  private bool extra_time_first_write = true;
  private double previous_value_extra_time;

  public PerformanceStress(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    subscription_key_bandwidth = "xsm.core.PerformanceStress." + getId().ToString() + ".subscribe.bandwidth";
    subscription_key_extra_time = "xsm.core.PerformanceStress." + getId().ToString() + ".subscribe.extra_time";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(2);
    key = "added_bandwidth";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_added_bandwidth);
    key = "added_cpu_time";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_added_cpu_time);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "added_bandwidth", index);
    index += xde_types.xde_double.serialize(dest, p_added_bandwidth, index);
    index += xde_string.serialize(dest, "added_cpu_time", index);
    index += xde_types.xde_double.serialize(dest, p_added_cpu_time, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_added_bandwidth, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_added_cpu_time, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends a new bandwidth value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_bandwidth(double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || bandwidth_first_write || !Equals(value, previous_value_bandwidth))
    {
      bandwidth_first_write = false;
      previous_value_bandwidth = value;
      m_client.XsmClient.send_subscribe<double>(subscription_key_bandwidth, value);
    }
  }

  /// <summary>
  /// Sends a new extra_time value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_extra_time(double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    if (force || extra_time_first_write || !Equals(value, previous_value_extra_time))
    {
      extra_time_first_write = false;
      previous_value_extra_time = value;
      m_client.XsmClient.send_subscribe<double>(subscription_key_extra_time, value);
    }
  }

}

/// <summary>
/// Logs the physics of the selected components into CSV files (named by csv_names).
/// </summary>
public class PhysicsLogManager : IClientComponent
{
  public static string Type
  {
    get { return "core/PhysicsLogManager"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public List<IClientComponent> selected_components = new List<IClientComponent>();
  protected vector_ref m_selected_components_ids = xde_vector_ref.default_value();
  public bool p_enabled = xde_types.xde_bool.default_value();
  private string op_key_csv_names;

  public PhysicsLogManager(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_csv_names = "xsm.core.PhysicsLogManager." + getId().ToString() + ".operation.csv_names";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "selected_components";
    result += xde_string.size(ref key);
    vector_ref selected_components_ref = RefIds(selected_components);
    result += xde_vector_ref.size(ref selected_components_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "enabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_enabled);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "selected_components", index);
    index += xde_vector_ref.serialize(dest, RefIds(selected_components), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "enabled", index);
    index += xde_types.xde_bool.serialize(dest, p_enabled, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_vector_ref.deserialize(src, ref m_selected_components_ids, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_enabled, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    selected_components = new List<IClientComponent>();
    foreach (long id in m_selected_components_ids.data)
      selected_components.Add(m_client.getComponent(id));
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public async Task<xde_types.vector_string> call_csv_namesAsync()
  {
    m_client.onOperationStarted.Invoke("csv_names");
    var ret = await m_client.XsmClient.call_operation<xde_types.vector_string>(op_key_csv_names);
    m_client.onOperationEnded.Invoke("csv_names");
    return ret;
  }

  private static vector_ref RefIds<T>(List<T> components) where T : IClientComponent
  {
    var ids = new vector_ref { data = new XSMList<long>() };
    if (components != null)
      foreach (T c in components)
        ids.data.Add(c == null ? -1 : c.getId());
    return ids;
  }

}

/// <summary>
/// Records the inputs of the simulation and replays them (completion 0 to 1), saved to and loaded from a file on the server.
/// </summary>
public class LocalInputRecorder : IClientComponent
{
  public static string Type
  {
    get { return "core/LocalInputRecorder"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public bool p_record_at_startup = xde_types.xde_bool.default_value();
  private float m_published_replay_completion = xde_types.xde_float.default_value();
  private string op_key_startRecording;
  private string op_key_stopRecording;
  private string op_key_replay;
  private string op_key_replayPosition;
  private string op_key_saveReplayData;
  private string op_key_loadReplayData;

  public LocalInputRecorder(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_startRecording = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.startRecording";
    op_key_stopRecording = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.stopRecording";
    op_key_replay = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.replay";
    op_key_replayPosition = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.replayPosition";
    op_key_saveReplayData = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.saveReplayData";
    op_key_loadReplayData = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.loadReplayData";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "record_at_startup";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_record_at_startup);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "record_at_startup", index);
    index += xde_types.xde_bool.serialize(dest, p_record_at_startup, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_record_at_startup, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_float.deserialize(buffer, ref m_published_replay_completion, offset + size);
    return size;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_replay_completion(ref float value)
  {
    value = m_published_replay_completion;
  }

  public async Task<bool> call_startRecordingAsync()
  {
    m_client.onOperationStarted.Invoke("startRecording");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_startRecording);
    m_client.onOperationEnded.Invoke("startRecording");
    return ret;
  }

  public async Task<bool> call_stopRecordingAsync()
  {
    m_client.onOperationStarted.Invoke("stopRecording");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_stopRecording);
    m_client.onOperationEnded.Invoke("stopRecording");
    return ret;
  }

  public async Task<bool> call_replayAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("replay");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_replay, arg_1);
    m_client.onOperationEnded.Invoke("replay");
    return ret;
  }

  public async Task<bool> call_replayPositionAsync()
  {
    m_client.onOperationStarted.Invoke("replayPosition");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_replayPosition);
    m_client.onOperationEnded.Invoke("replayPosition");
    return ret;
  }

  public async Task<bool> call_saveReplayDataAsync(string arg_1)
  {
    m_client.onOperationStarted.Invoke("saveReplayData");
    var ret = await m_client.XsmClient.call_operation<bool, string>(op_key_saveReplayData, arg_1);
    m_client.onOperationEnded.Invoke("saveReplayData");
    return ret;
  }

  public async Task<bool> call_loadReplayDataAsync(string arg_1)
  {
    m_client.onOperationStarted.Invoke("loadReplayData");
    var ret = await m_client.XsmClient.call_operation<bool, string>(op_key_loadReplayData, arg_1);
    m_client.onOperationEnded.Invoke("loadReplayData");
    return ret;
  }

}

/// <summary>
/// Records the inputs of the simulation and replays them, the record data passing through the client.
/// </summary>
public class RemoteInputRecorder : IClientComponent
{
  public static string Type
  {
    get { return "core/RemoteInputRecorder"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public bool p_record_at_startup = xde_types.xde_bool.default_value();
  public double p_record_period = xde_types.xde_double.default_value();
  public double p_replay_period = xde_types.xde_double.default_value();
  private string op_key_startRecording;
  private string op_key_stopRecording;
  private string op_key_replay;
  private string op_key_replayPosition;
  private string op_key_stopReplay;
  private string op_key_getRecordData;
  private string op_key_pushReplayData;

  public RemoteInputRecorder(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_startRecording = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.startRecording";
    op_key_stopRecording = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.stopRecording";
    op_key_replay = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.replay";
    op_key_replayPosition = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.replayPosition";
    op_key_stopReplay = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.stopReplay";
    op_key_getRecordData = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.getRecordData";
    op_key_pushReplayData = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.pushReplayData";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(3);
    key = "record_at_startup";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_record_at_startup);
    key = "record_period";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_record_period);
    key = "replay_period";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_replay_period);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 3, index);
    index += xde_string.serialize(dest, "record_at_startup", index);
    index += xde_types.xde_bool.serialize(dest, p_record_at_startup, index);
    index += xde_string.serialize(dest, "record_period", index);
    index += xde_types.xde_double.serialize(dest, p_record_period, index);
    index += xde_string.serialize(dest, "replay_period", index);
    index += xde_types.xde_double.serialize(dest, p_replay_period, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_record_at_startup, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_record_period, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_replay_period, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public async Task<bool> call_startRecordingAsync()
  {
    m_client.onOperationStarted.Invoke("startRecording");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_startRecording);
    m_client.onOperationEnded.Invoke("startRecording");
    return ret;
  }

  public async Task<bool> call_stopRecordingAsync()
  {
    m_client.onOperationStarted.Invoke("stopRecording");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_stopRecording);
    m_client.onOperationEnded.Invoke("stopRecording");
    return ret;
  }

  public async Task<bool> call_replayAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("replay");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_replay, arg_1);
    m_client.onOperationEnded.Invoke("replay");
    return ret;
  }

  public async Task<bool> call_replayPositionAsync()
  {
    m_client.onOperationStarted.Invoke("replayPosition");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_replayPosition);
    m_client.onOperationEnded.Invoke("replayPosition");
    return ret;
  }

  public async Task<bool> call_stopReplayAsync()
  {
    m_client.onOperationStarted.Invoke("stopReplay");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_stopReplay);
    m_client.onOperationEnded.Invoke("stopReplay");
    return ret;
  }

  public async Task<byte[]> call_getRecordDataAsync()
  {
    m_client.onOperationStarted.Invoke("getRecordData");
    var ret = await m_client.XsmClient.call_operation<byte[]>(op_key_getRecordData);
    m_client.onOperationEnded.Invoke("getRecordData");
    return ret;
  }

  public async Task<bool> call_pushReplayDataAsync(byte[] arg_1)
  {
    m_client.onOperationStarted.Invoke("pushReplayData");
    var ret = await m_client.XsmClient.call_operation<bool, byte[]>(op_key_pushReplayData, arg_1);
    m_client.onOperationEnded.Invoke("pushReplayData");
    return ret;
  }

}

/// <summary>
/// A controller of a gripper (base of the device-driven grippers).
/// </summary>
public class GripperController : IClientComponent
{
  public static string Type
  {
    get { return "core/GripperController"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  public int getClientId()
  {
    return m_client_id;
  }

  public void setClientId(int id)
  {
    m_client_id = id;
  }

  public virtual string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  public GripperController(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  public virtual int size()
  {
    int result = 0;
    string key = "component_data";
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

}
