/*
 * Client-side mirrors of core simulation components. Each class keeps a component's parameters and
 * references and converts them to and from a msgpack map record with five fixed entries:
 * component_data, parent, references, sub_components and parameters. size, serialize and
 * deserialize walk that record in one fixed order, so size returns what serialize writes and
 * deserialize expects exactly that layout back. A subclass nests its base class's whole record as
 * the parent value. References travel as component ids, -1 when null, which setup_references turns
 * back into objects through the client. Operation and stream methods build string keys from the
 * component id and pass them to the client's XsmClient.
 */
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
/// The collision geometry (a trimesh uploaded beforehand) of a rigid body, or of a parent collider, at position_to_parent.
/// </summary>
public class Collider : IClientComponent
{
  /// <summary>
  /// getType returns this value; the operation key built in the constructor spells the same name
  /// with a dot instead of a slash, independently of this property.
  /// </summary>
  public static string Type
  {
    get { return "core/Collider"; }
  }

  /// <summary>
  /// Server-side id, fixed at construction; m_client_id is a separate value that only setClientId
  /// sets.
  /// </summary>
  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  /// <summary>
  /// Written as the first record entry and replaced whole by FillComponentData or deserialize.
  /// </summary>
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

  /// <summary>
  /// Set by callers or by setup_references; size and serialize read this object, not
  /// m_rigid_body_id, and write its id or -1 when it is null.
  /// </summary>
  public RigidBody rigid_body;
  /// <summary>
  /// Holds the id read by deserialize until setup_references resolves it; -1 is the value the
  /// record uses for no reference.
  /// </summary>
  protected long m_rigid_body_id = -1;
  /// <summary>
  /// May name another Collider, which lets colliders form a chain; it is encoded and resolved the
  /// same way as rigid_body.
  /// </summary>
  public Collider parent_collider;
  protected long m_parent_collider_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  public int p_trimesh_id = xde_types.xde_int.default_value();
  public xde.unity.math.Displacementd p_position_to_parent = xde_types.xde_displacementd.default_value();
  public double p_dilation = xde_types.xde_double.default_value();
  public bool p_remove_duplicated_vertices = xde_types.xde_bool.default_value();
  public bool p_remove_duplicated_triangles = xde_types.xde_bool.default_value();
  public bool p_remove_flat_triangles = xde_types.xde_bool.default_value();
  public bool p_remove_zero_length_edges = xde_types.xde_bool.default_value();
  public bool p_remove_isolated_vertices = xde_types.xde_bool.default_value();
  public bool p_watertight_optimization = xde_types.xde_bool.default_value();
  /// <summary>
  /// Built once in the constructor; an id of 5 gives
  /// "xsm.core.Collider.5.operation.getSurfaceMesh".
  /// </summary>
  private string op_key_getSurfaceMesh;

  public Collider(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_getSurfaceMesh = "xsm.core.Collider." + getId().ToString() + ".operation.getSurfaceMesh";
  }

  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  /// <summary>
  /// Adds up the encoded size of every header, key and value that serialize writes, in the same
  /// order, so the buffer can be allocated first. Adding a parameter means changing the count 10
  /// here and in serialize, and adding the matching read to deserialize.
  /// </summary>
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
    key = "rigid_body";
    result += xde_string.size(ref key);
    // Applies the same null-to--1 rule as serialize, so the counted size matches the reference
    // actually written.
    long rigid_body_ref = rigid_body == null ? -1 : rigid_body.getId();
    result += xde_ref.size(ref rigid_body_ref);
    key = "parent_collider";
    result += xde_string.size(ref key);
    long parent_collider_ref = parent_collider == null ? -1 : parent_collider.getId();
    result += xde_ref.size(ref parent_collider_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    // Ten entries follow: name, trimesh_id, position_to_parent, dilation and six bool flags.
    result += xsm_headers.headerSize3(10);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "trimesh_id";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_trimesh_id);
    key = "position_to_parent";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_position_to_parent);
    key = "dilation";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_dilation);
    key = "remove_duplicated_vertices";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_remove_duplicated_vertices);
    key = "remove_duplicated_triangles";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_remove_duplicated_triangles);
    key = "remove_flat_triangles";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_remove_flat_triangles);
    key = "remove_zero_length_edges";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_remove_zero_length_edges);
    key = "remove_isolated_vertices";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_remove_isolated_vertices);
    key = "watertight_optimization";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_watertight_optimization);
    return result;
  }

  /// <summary>
  /// Writes into dest from offset, which must have room for size() bytes, and returns the bytes
  /// written; for example, a record begun at offset 100 whose index ends at 340 returns 240.
  /// </summary>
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
    index += xde_string.serialize(dest, "rigid_body", index);
    // A missing body is written as -1 rather than omitted, so the references map always holds two
    // entries.
    index += xde_ref.serialize(dest, rigid_body == null ? -1 : rigid_body.getId(), index);
    index += xde_string.serialize(dest, "parent_collider", index);
    index += xde_ref.serialize(dest, parent_collider == null ? -1 : parent_collider.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 10, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "trimesh_id", index);
    index += xde_types.xde_int.serialize(dest, p_trimesh_id, index);
    index += xde_string.serialize(dest, "position_to_parent", index);
    index += xde_types.xde_displacementd.serialize(dest, p_position_to_parent, index);
    index += xde_string.serialize(dest, "dilation", index);
    index += xde_types.xde_double.serialize(dest, p_dilation, index);
    index += xde_string.serialize(dest, "remove_duplicated_vertices", index);
    index += xde_types.xde_bool.serialize(dest, p_remove_duplicated_vertices, index);
    index += xde_string.serialize(dest, "remove_duplicated_triangles", index);
    index += xde_types.xde_bool.serialize(dest, p_remove_duplicated_triangles, index);
    index += xde_string.serialize(dest, "remove_flat_triangles", index);
    index += xde_types.xde_bool.serialize(dest, p_remove_flat_triangles, index);
    index += xde_string.serialize(dest, "remove_zero_length_edges", index);
    index += xde_types.xde_bool.serialize(dest, p_remove_zero_length_edges, index);
    index += xde_string.serialize(dest, "remove_isolated_vertices", index);
    index += xde_types.xde_bool.serialize(dest, p_remove_isolated_vertices, index);
    index += xde_string.serialize(dest, "watertight_optimization", index);
    index += xde_types.xde_bool.serialize(dest, p_watertight_optimization, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the layout serialize writes in the same fixed order. Every key goes into key and every
  /// map length into ignore, and neither is checked, so a record with entries reordered, added or
  /// missing is misread rather than rejected.
  /// </summary>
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
    // Only the id is stored; rigid_body keeps its previous object until setup_references runs.
    index += xde_ref.deserialize(src, ref m_rigid_body_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_parent_collider_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_trimesh_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_position_to_parent, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_dilation, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_remove_duplicated_vertices, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_remove_duplicated_triangles, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_remove_flat_triangles, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_remove_zero_length_edges, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_remove_isolated_vertices, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_watertight_optimization, index);
    return index - offset;
  }

  /// <summary>
  /// Turns the ids stored by deserialize into objects through the client, so it must run after
  /// deserialize. The explicit casts throw InvalidCastException if an id names a component of
  /// another type.
  /// </summary>
  public virtual void setup_references()
  {
    rigid_body = (RigidBody)m_client.getComponent(m_rigid_body_id);
    parent_collider = (Collider)m_client.getComponent(m_parent_collider_id);
  }

  /// <summary>
  /// Returns 0 bytes consumed; this component has no streamed state to read from buffer.
  /// </summary>
  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Plain stored flag; nothing in this class reads or sets it.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Raises onOperationStarted, awaits the remote call with arg_1 as its only argument, then raises
  /// onOperationEnded and returns the mesh_batch. If the awaited call throws, the ended event is
  /// not raised.
  /// </summary>
  public async Task<xde_types.mesh_batch> call_getSurfaceMeshAsync(int arg_1)
  {
    m_client.onOperationStarted.Invoke("getSurfaceMesh");
    var ret = await m_client.XsmClient.call_operation<xde_types.mesh_batch, int>(op_key_getSurfaceMesh, arg_1);
    m_client.onOperationEnded.Invoke("getSurfaceMesh");
    return ret;
  }

}

/// <summary>
/// A chain of hinges between two bodies (base of SerialHinge2 and SerialHinge3).
/// </summary>
public class SerialHinge : Joint
{
  /// <summary>
  /// coreModuleFactory has cases for SerialHinge2 and SerialHinge3 but none for this string.
  /// </summary>
  public static string Type
  {
    get { return "core/SerialHinge"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  public SerialHinge(XdeClient client, long id)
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

  /// <summary>
  /// The parent value is Joint's complete record from base.size(), so the total counts both the
  /// outer map and the nested one. The outer references, sub_components and parameters maps are
  /// empty.
  /// </summary>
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
    // Embeds Joint's whole record at this point; deserialize must read it back at the same
    // position with base.deserialize.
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
    // base.deserialize returns its own byte count, which keeps index aligned for the three empty
    // maps that follow.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// This class adds no references, so only Joint's are resolved.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

/// <summary>
/// A joint that keeps the child body fixed to its parent.
/// </summary>
public class FixedJoint : Joint
{
  public static string Type
  {
    get { return "core/FixedJoint"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  /// <summary>
  /// Only parameter of this class, written under "use_multiplier" in the outer parameters map and
  /// not in Joint's nested record.
  /// </summary>
  public bool p_use_multiplier = xde_types.xde_bool.default_value();

  public FixedJoint(XdeClient client, long id)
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

  /// <summary>
  /// The count 1 given to headerSize3 for the parameters map must match the count serialize writes
  /// for that map.
  /// </summary>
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
    key = "use_multiplier";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_use_multiplier);
    return result;
  }

  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    // Joint's record is nested here as the parent value, ahead of this class's own entries.
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "use_multiplier", index);
    index += xde_types.xde_bool.serialize(dest, p_use_multiplier, index);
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
    // The parameter key is read and discarded, so the bool is taken by position alone.
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_use_multiplier, index);
    return index - offset;
  }

  /// <summary>
  /// Resolves only Joint's references; use_multiplier is a plain value with nothing to resolve.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

/// <summary>
/// A component that provides a state (base of devices).
/// </summary>
public class StateProvider : IClientComponent
{
  /// <summary>
  /// coreModuleFactory has no case for this string, so that factory never creates this class.
  /// </summary>
  public static string Type
  {
    get { return "core/StateProvider"; }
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


  /// <summary>
  /// Builds no operation or stream key, since this class declares no operations.
  /// </summary>
  public StateProvider(XdeClient client, long id)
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

  /// <summary>
  /// All entries except component_data are empty maps, so the size depends only on the component
  /// data and the fixed key strings.
  /// </summary>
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

  /// <summary>
  /// Reads back four empty-map headers after the component data; their lengths go into ignore
  /// unchecked.
  /// </summary>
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

  /// <summary>
  /// Returns 0 bytes consumed, leaving buffer untouched.
  /// </summary>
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
/// A skeleton of bodies and joints, placed at skeleton_position (on skeleton_parent when given).
/// </summary>
public class Skeleton : IClientComponent
{
  public static string Type
  {
    get { return "core/Skeleton"; }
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

  /// <summary>
  /// Resolved by setup_references from m_skeleton_parent_id; when null it is written as -1.
  /// </summary>
  public RigidBody skeleton_parent;
  protected long m_skeleton_parent_id = -1;
  public string p_name = xde_types.xde_string.default_value();
  /// <summary>
  /// Travels as the skeleton_position parameter. call_setSkeletonPositionAsync sends its
  /// displacement through an operation and does not change this field.
  /// </summary>
  public xde.unity.math.Displacementd p_skeleton_position = xde_types.xde_displacementd.default_value();
  public string p_skeleton_material = xde_types.xde_string.default_value();
  public bool p_weightEnabled = xde_types.xde_bool.default_value();

  /// <summary>
  /// Builds the key through OperationKey at each call rather than caching it, so the key follows
  /// the runtime type. Raises onOperationStarted and onOperationEnded around the awaited call and
  /// returns the int it yields.
  /// </summary>
  public async Task<int> call_goToResetPostureAsync()
  {
    m_client.onOperationStarted.Invoke("goToResetPosture");
    var ret = await m_client.XsmClient.call_operation<int>(OperationKey("goToResetPosture"));
    m_client.onOperationEnded.Invoke("goToResetPosture");
    return ret;
  }

  /// <summary>
  /// Passes arg_1 as the single operation argument; the started and ended events bracket the call
  /// as in call_goToResetPostureAsync.
  /// </summary>
  public async Task<int> call_setSkeletonPositionAsync(xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setSkeletonPosition");
    var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd>(OperationKey("setSkeletonPosition"), arg_1);
    m_client.onOperationEnded.Invoke("setSkeletonPosition");
    return ret;
  }

  // The operations of a skeleton are those of its concrete type (human/UpperBody, hand/MittenHand...).
  private string OperationKey(string name)
  {
    // getType is virtual, so a Humanoid with id 12 gets
    // "xsm.core.Humanoid.12.operation.goToResetPosture". Replace changes every slash, not only the
    // first.
    return "xsm." + getType().Replace('/', '.') + "." + getId().ToString() + ".operation." + name;
  }

  public Skeleton(XdeClient client, long id)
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

  /// <summary>
  /// One reference entry and four parameter entries; these counts must match the headers serialize
  /// writes.
  /// </summary>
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
    key = "skeleton_parent";
    result += xde_string.size(ref key);
    long skeleton_parent_ref = skeleton_parent == null ? -1 : skeleton_parent.getId();
    result += xde_ref.size(ref skeleton_parent_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(4);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "skeleton_position";
    result += xde_string.size(ref key);
    result += xde_types.xde_displacementd.size(ref p_skeleton_position);
    key = "skeleton_material";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_skeleton_material);
    key = "weightEnabled";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_weightEnabled);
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
    index += xde_string.serialize(dest, "skeleton_parent", index);
    // A missing parent is written as -1, so the references map always holds one entry.
    index += xde_ref.serialize(dest, skeleton_parent == null ? -1 : skeleton_parent.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 4, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "skeleton_position", index);
    index += xde_types.xde_displacementd.serialize(dest, p_skeleton_position, index);
    index += xde_string.serialize(dest, "skeleton_material", index);
    index += xde_types.xde_string.serialize(dest, p_skeleton_material, index);
    index += xde_string.serialize(dest, "weightEnabled", index);
    index += xde_types.xde_bool.serialize(dest, p_weightEnabled, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the skeleton_parent id into m_skeleton_parent_id only; skeleton_parent keeps its old
  /// object until setup_references.
  /// </summary>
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
    index += xde_ref.deserialize(src, ref m_skeleton_parent_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_displacementd.deserialize(src, ref p_skeleton_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_skeleton_material, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_weightEnabled, index);
    return index - offset;
  }

  /// <summary>
  /// Must follow deserialize, which supplies the id; the cast throws InvalidCastException if that
  /// id belongs to a component that is not a RigidBody.
  /// </summary>
  public virtual void setup_references()
  {
    skeleton_parent = (RigidBody)m_client.getComponent(m_skeleton_parent_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Plain stored flag; nothing in this class reads or sets it.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// A humanoid skeleton (base of the human models).
/// </summary>
public class Humanoid : Skeleton
{
  public static string Type
  {
    get { return "core/Humanoid"; }
  }

  /// <summary>
  /// Overrides the virtual getType, which also makes the inherited OperationKey build keys with
  /// "core.Humanoid".
  /// </summary>
  public override string getType()
  {
    return Type;
  }

  /// <summary>
  /// Skeleton.FillComponentData is not virtual, so this method hides it; a call through a Skeleton
  /// reference runs the base version, which sets the same field.
  /// </summary>
  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  public Humanoid(XdeClient client, long id)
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

  /// <summary>
  /// Nests Skeleton's whole record as the parent value, including its reference and four
  /// parameters; the component data is counted twice, once here and once inside the nested record.
  /// </summary>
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
    // Skeleton.serialize writes the same m_xsm_component_data again inside the nested record, so
    // the component data appears twice in the bytes.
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
    // Skeleton.deserialize reads the nested component data into the same field, replacing the
    // value read just above, and also reads the skeleton_parent id and the four parameters.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// Resolves skeleton_parent through Skeleton; Humanoid adds no references of its own.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

/// <summary>
/// A device that tracks a skeleton (base of the tracking devices).
/// </summary>
public class SkeletonDevice : IClientComponent
{
  /// <summary>
  /// coreModuleFactory has no case for this string, nor for the two device subclasses below.
  /// </summary>
  public static string Type
  {
    get { return "core/SkeletonDevice"; }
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


  /// <summary>
  /// Builds no keys; the stream key belongs to TransformSkeletonDevice.
  /// </summary>
  public SkeletonDevice(XdeClient client, long id)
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

  /// <summary>
  /// Five entries, all empty maps except component_data, the same shape as StateProvider's record.
  /// </summary>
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

  /// <summary>
  /// Reads the component data, then four empty-map headers whose lengths are ignored.
  /// </summary>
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

  /// <summary>
  /// Returns 0 bytes consumed from buffer.
  /// </summary>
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
/// A skeleton device driven by transforms.
/// </summary>
public class TransformSkeletonDevice : SkeletonDevice
{
  public static string Type
  {
    get { return "core/TransformSkeletonDevice"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  /// <summary>
  /// Built from the fixed text "core.TransformSkeletonDevice" rather than getType; an id of 4 gives
  /// "xsm.core.TransformSkeletonDevice.4.subscribe.bones".
  /// </summary>
  private string subscription_key_bones;

  public TransformSkeletonDevice(XdeClient client, long id)
    : base(client, id)
  {
    subscription_key_bones = "xsm.core.TransformSkeletonDevice." + getId().ToString() + ".subscribe.bones";
  }

  /// <summary>
  /// Sends the poses of the device's bones (its tracker transforms, by index) on its stream (nothing before the
  /// components are registered).
  /// </summary>
  public void write_bones(xde_types.vector_displacementd value)
  {
    // When the client reports components not yet registered, value is neither sent nor kept by
    // this method.
    if (m_client.ComponentsRegistered)
      m_client.XsmClient.send_subscribe<xde_types.vector_displacementd>(subscription_key_bones, value);
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  /// <summary>
  /// The parent value is SkeletonDevice's whole record, so the component data is counted twice; the
  /// outer maps are empty.
  /// </summary>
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
    // SkeletonDevice.serialize writes the component data again inside this nested record.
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
    // SkeletonDevice.deserialize reads the nested component data into the same field, replacing
    // the outer value read earlier.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// Neither this class nor SkeletonDevice has references, so this resolves nothing.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  /// <summary>
  /// Bone poses go out through write_bones, not through this method, which consumes 0 bytes.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

/// <summary>
/// A skeleton device fusing several devices.
/// </summary>
public class FusionSkeletonDevice : SkeletonDevice
{
  /// <summary>
  /// getType returns this value in place of SkeletonDevice's.
  /// </summary>
  public static string Type
  {
    get { return "core/FusionSkeletonDevice"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }


  /// <summary>
  /// Builds no stream or operation keys; this class declares none.
  /// </summary>
  public FusionSkeletonDevice(XdeClient client, long id)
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

  /// <summary>
  /// Nests SkeletonDevice's record as the parent value, so the component data is counted twice; the
  /// outer maps are empty.
  /// </summary>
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
    // The nested base record repeats the component data written just above.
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
    // The nested read replaces the component data read from the outer entry with the copy inside
    // the base record.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// Neither this class nor SkeletonDevice declares references, so nothing is resolved.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  /// <summary>
  /// Returns 0 bytes consumed; this device declares no streamed state.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

}
