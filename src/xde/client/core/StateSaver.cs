/*
 * Mirrors a remote state saver on the client. It holds one parameter, initialPhyTime, and encodes
 * it with the component data into a five-entry map record through size, serialize and deserialize.
 * It also exposes one remote operation that returns saved state as bytes. The three encoding
 * methods walk the same fixed sequence of keys and values, so they must change together. The
 * operation key is built once in the constructor and then used by call_save_stateAsync, which
 * raises the client's start and end events around the awaited call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using proto_msgs = xsm.serialization.msgpack;
using xsm.serialization.msgpack;
using xde_types;
using xde_types.core;
using xde.unity.math;
namespace xde.client.core
{
/// <summary>
/// Client-side component for a remote state saver. Its only parameter is initialPhyTime, and its
/// single operation returns saved state as raw bytes.
/// </summary>
public class StateSaver: IClientComponent
{
  /// <summary>
  /// Server-side id, fixed at construction and embedded in the operation key; m_client_id is a
  /// separate value that only setClientId sets.
  /// </summary>
  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
public long getId()
{
return m_id;
}public int getClientId()
{
return m_client_id;
}public void setClientId(int id)
{
m_client_id = id;
}public static string Type
{get { return "core/StateSaver" ;}}
public virtual string getType()
{return Type;}
/// <summary>
/// Replaces the component data wholesale; it is written as the first record entry, so it changes
/// what size returns.
/// </summary>
public void FillComponentData(xde_types.component_data data)
{
  m_xsm_component_data = data;
}
/// <summary>
/// Only parameter of this component; deserialize overwrites it with whatever double follows the
/// parameter key, whatever that key says.
/// </summary>
public double p_initialPhyTime = xde_types.xde_double.default_value();
  protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
  private string op_key_save_state;
  public StateSaver(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    // The key is built once from the id passed to the constructor; for example, an id of 3 gives
    // "xsm.core.StateSaver.3.operation.save_state".
    op_key_save_state = "xsm.core.StateSaver."+getId().ToString()+".operation.save_state";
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
  /// Must equal the bytes serialize writes, entry by entry, so a caller can allocate the buffer
  /// first; each of the three empty maps still costs a header.
  /// </summary>
  public virtual int size()
  {
    int offset = 0;
    offset += xsm_headers.headerSize3(5);
    string key_component_data = "component_data";
    offset += xde_string.size(ref key_component_data);
    offset += xde_component_data.size(ref m_xsm_component_data);
    string key_parent = "parent";
    offset += xde_string.size(ref key_parent);
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_references = "references";
    offset += xde_string.size(ref key_references);
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_sub_components = "sub_components";
    offset += xde_string.size(ref key_sub_components);
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_parameters = "parameters";
    offset += xde_string.size(ref key_parameters);
    // One parameter pair; this count must match the header written in serialize.
    offset += xsm_headers.headerSize3(1);
    string key_initialPhyTime = "initialPhyTime";
    offset += xde_string.size(ref key_initialPhyTime);
    offset += xde_double.size(ref p_initialPhyTime);
    return offset;
  }
  /// <summary>
  /// Writes into dest starting at offset, which needs room for size() bytes, and returns the bytes
  /// written; for example, a record begun at offset 10 whose index ends at 90 returns 80.
  /// </summary>
  public virtual int serialize(byte[] dest, int offset)
  {
    int r = offset;
    r += xsm_headers.serializeMapHeader(dest, 5, r);
    r += xde_string.serialize(dest, "component_data", r); // key
    r += xde_component_data.serialize(dest, m_xsm_component_data, r); // value
    r += xde_string.serialize(dest, "parent", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "references", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "sub_components", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "parameters", r); // key
    r += xsm_headers.serializeMapHeader(dest, 1, r);
    r += xde_string.serialize(dest, "initialPhyTime", r); // key
    r += xde_double.serialize(dest, p_initialPhyTime, r); // value
    return r - offset;
  }
  /// <summary>
  /// Assumes exactly the layout serialize produces: keys go into key_str and map lengths into
  /// map_length without being checked, so reordered, missing or extra entries are misread rather
  /// than rejected.
  /// </summary>
  public virtual int deserialize(byte[] src, int offset)
  {
    int r = offset;
    int map_length = 0;
    string key_str = "";
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xde_component_data.deserialize (src, ref m_xsm_component_data, r); //v
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    string key = "";
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_initialPhyTime, r);
    return r - offset;
  }
  public virtual void setup_references()
  {
  }
  /// <summary>
  /// A caller that advances by the returned count stays at offset, since nothing of buffer is
  /// consumed.
  /// </summary>
  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0; // no serializable state
  }
  /// <summary>
  /// Plain stored flag; nothing in this class reads or changes it.
  /// </summary>
  private bool new_published=false;
  public bool Published
  {
    get{return new_published;}
    set{new_published = value;}
  }

  //Operation call
  public async Task<byte[]> call_save_stateAsync()
  {
    // The two events bracket the awaited call; if call_operation throws, onOperationEnded is not
    // raised for this call.
    m_client.onOperationStarted.Invoke("save_state");
    byte[] result = await
    m_client.XsmClient.call_operation<byte[]>(
      op_key_save_state);
    m_client.onOperationEnded.Invoke("save_state");
    return result;
  }
}
}
