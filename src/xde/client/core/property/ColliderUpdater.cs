/*
 * Mirrors a server component that replaces a collider's mesh while running. size, serialize and
 * deserialize share one positional msgpack layout: a five-entry map of component_data, an empty
 * parent map, references holding the collider id, an empty sub_components map, and parameters
 * holding async. deserialize stores only the collider id, so setup_references must run afterwards
 * to turn it into the Collider through the client. Mesh changes leave either as a stream write
 * that skips unchanged values, or as an awaited remote operation bracketed by the client's start
 * and end callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;
using xde.client.core;

namespace xde.client.core.property
{
/// <summary>
/// Replaces the mesh of a collider at run time: by a call (set_mesh) or on its stream (write_mesh, applied asynchronously when async).
/// </summary>
public class ColliderUpdater : IClientComponent
{
  public static string Type
  {
    get { return "core/ColliderUpdater"; }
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

  public Collider collider;
  /// <summary>
  /// Stays -1 until deserialize reads a reference; setup_references then looks it up.
  /// </summary>
  protected long m_collider_id = -1;
  public bool p_async = xde_types.xde_bool.default_value();
  private string op_key_set_mesh;
  private string subscription_key_mesh;
  /// <summary>
  /// Forces the first write_mesh to send even when the value equals the unset previous_value_mesh.
  /// </summary>
  private bool mesh_first_write = true;
  private xde_types.mesh_batch previous_value_mesh;

  public ColliderUpdater(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    // Keys embed this component's id, so id 42 gives
    // "xsm.core.ColliderUpdater.42.operation.set_mesh" and each instance gets its own operation
    // and stream channel.
    op_key_set_mesh = "xsm.core.ColliderUpdater." + getId().ToString() + ".operation.set_mesh";
    subscription_key_mesh = "xsm.core.ColliderUpdater." + getId().ToString() + ".subscribe.mesh";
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
    // Five top-level entries; each headerSize3 counts a nested map header, and the counts must
    // match those serialize writes.
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "collider";
    result += xde_string.size(ref key);
    // A null collider is counted as reference -1, the same value serialize writes.
    long collider_ref = collider == null ? -1 : collider.getId();
    result += xde_ref.size(ref collider_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "async";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_async);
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
    index += xde_string.serialize(dest, "collider", index);
    index += xde_ref.serialize(dest, collider == null ? -1 : collider.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "async", index);
    index += xde_types.xde_bool.serialize(dest, p_async, index);
    // Returns the bytes written, not the new offset.
    return index - offset;
  }

  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";
    // Map sizes go into ignore and key strings are read only to advance index, so the field order
    // must match serialize.
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    // Only the id is read here; the collider field keeps its old object until setup_references
    // runs.
    index += xde_ref.deserialize(src, ref m_collider_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_async, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    collider = (Collider)m_client.getComponent(m_collider_id);
  }

  /// <summary>
  /// This component has no published state, so it reports zero bytes consumed.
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

  /// <summary>
  /// Sends a new mesh value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_mesh(xde_types.mesh_batch value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    // The static Equals returns true when both are null, otherwise it uses the value's own Equals.
    if (force || mesh_first_write || !Equals(value, previous_value_mesh))
    {
      mesh_first_write = false;
      // Later calls compare against this remembered value, so repeating it sends nothing unless
      // forced.
      previous_value_mesh = value;
      m_client.XsmClient.send_subscribe<xde_types.mesh_batch>(subscription_key_mesh, value);
    }
  }

  public async Task<bool> call_set_meshAsync(xde_types.mesh_batch arg_1)
  {
    // Both callbacks receive the name "set_mesh" around the awaited call.
    m_client.onOperationStarted.Invoke("set_mesh");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.mesh_batch>(op_key_set_mesh, arg_1);
    m_client.onOperationEnded.Invoke("set_mesh");
    return ret;
  }

}

}
