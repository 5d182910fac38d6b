/*
 * Client mirrors of two server-side robot components that carry no fields of their own. Each keeps
 * its server id, a client-side id set separately, the shared component data and a Published flag.
 * Both encode as a five-key msgpack map in which only component_data has content; parent,
 * references, sub_components and parameters are written as empty maps. size, serialize and
 * deserialize must stay aligned entry by entry, and the methods are virtual so a subclass can
 * replace the layout as a whole.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;

namespace xde.client.robots
{
/// <summary>
/// A robot of the scene (recorded and played by the trajectory components).
/// </summary>
public class Robot : IClientComponent
{
  public static string Type
  {
    get { return "robots/Robot"; }
  }

  /// <summary>
  /// Server-side id given at construction; it never changes afterwards.
  /// </summary>
  protected long m_id;
  protected XdeClient m_client;
  /// <summary>
  /// Distinct from m_id; it stays 0 until setClientId is called.
  /// </summary>
  protected int m_client_id;
  /// <summary>
  /// Starts from xde_component_data.default_value and is replaced by FillComponentData or by
  /// deserialize.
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


  public Robot(XdeClient client, long id)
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
  /// Counts exactly the bytes serialize writes: a five-entry header, each key string, the component
  /// data, and four empty map headers.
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
    // "parent" holds an empty map because this class has no base encoding to nest.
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

  /// <summary>
  /// Returns the number of bytes written, so the caller can advance its own offset by it.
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
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the same sequence serialize writes. Key strings and header counts are read only to move
  /// the index, so a payload whose maps are not empty would leave the index short of their
  /// contents.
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

  /// <summary>
  /// Nothing to resolve, since this component holds no references.
  /// </summary>
  public virtual void setup_references()
  {
  }

  /// <summary>
  /// Returns 0, meaning no bytes of the buffer are consumed for live state.
  /// </summary>
  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Starts false and changes only through the Published setter.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

/// <summary>
/// Plays back a recorded robot trajectory.
/// </summary>
public class TrajectoryPlayer : IClientComponent
{
  public static string Type
  {
    get { return "robots/TrajectoryPlayer"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  /// <summary>
  /// Replaced whole by FillComponentData or deserialize; no other field of this class is encoded.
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
  /// Stores the client and id only; the client id and component data keep their defaults until set.
  /// </summary>
  public TrajectoryPlayer(XdeClient client, long id)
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
  /// Same layout as Robot: a five-entry map whose only non-empty value is component_data.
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

  /// <summary>
  /// Writes component_data, then four empty maps; the byte count returned must equal size().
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
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  /// <summary>
  /// Matches entries by position only, and discards key text and header counts.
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

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Plain flag with no side effects; it starts false.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

}

}
