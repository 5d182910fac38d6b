/*
 * Client-side proxy for a serial hinge variant that adds no parameters of its own. It writes and
 * reads a five-entry map whose "parent" entry holds the SerialHinge form and whose references,
 * sub_components and parameters entries are empty maps. size, serialize and deserialize follow
 * that one fixed order and must be changed together.
 */
using System;
using System.Collections.Generic;

using xde.unity.math;

using xde_types;
using xde_types.core;

using xsm.serialization.msgpack;

namespace xde.client.core
{ 

public class SerialHinge2 :SerialHinge
{

  public static string Type
  {
    get { return "core/SerialHinge2"; }
  }
  
  public override string getType()
  {
    return Type;
  }

  /// <summary>
  /// Sets the value written under "component_data", so it must be called before size and serialize
  /// to take effect.
  /// </summary>
  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }
  public SerialHinge2(XdeClient client, long id)
    : base(client, id)
  {
  }

  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>{};
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>{};
  }

  /// <summary>
  /// Sums the same pieces serialize writes, in the same order, so a buffer of this size past offset
  /// fits the output. The three empty maps add only their headers.
  /// </summary>
  public override int size()
  {
    int result = 0;
    result += xsm_headers.headerSize3(5);
    string key = "component_data";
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
    index += xde_component_data.serialize(dest, this.m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    // SerialHinge's own serialized form is nested whole as the "parent" value.
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index-offset; 
  }

  /// <summary>
  /// Matches entries only by position. Keys are read and thrown away, and header counts go
  /// unchecked into ignore, so the input must follow serialize's order exactly. Returns index minus
  /// offset, the bytes consumed.
  /// </summary>
  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";

    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);

    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref this.m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index-offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  /// <summary>
  /// Consumes zero bytes and leaves every field unchanged.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Starts false and is changed only through the Published setter.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get
    {
      return this.new_published;
    }
    set
    {
      this.new_published = value;
    }
  }
};
};
