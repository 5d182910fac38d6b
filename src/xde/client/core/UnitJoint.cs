/*
 * Client-side proxy for the joint layer between Joint and HingeJoint, with no parameters of its
 * own. It serializes as a five-entry map holding the Joint form under "parent" and three empty
 * maps. HingeJoint nests this whole map under its own "parent" entry. size, serialize and
 * deserialize share one fixed entry order.
 */
using System;
using System.Collections.Generic;

using xde.unity.math;

using xde_types;
using xde_types.core;

using xsm.serialization.msgpack;

namespace xde.client.core
{ 

public class UnitJoint :Joint
{

  public static string Type
  {
    get { return "core/UnitJoint"; }
  }
  
  public override string getType()
  {
    return Type;
  }

  /// <summary>
  /// Sets the data emitted under "component_data"; call it before size and serialize for the value
  /// to be included.
  /// </summary>
  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }
  public UnitJoint(XdeClient client, long id)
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
  /// Adds the same pieces serialize writes, in the same order. HingeJoint.size counts this total as
  /// its parent value, so any mismatch here also breaks HingeJoint's buffer size.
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
    // Joint's serialized form is nested whole under "parent".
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
  /// Reads by position only. Keys are discarded and header counts go unchecked into ignore, so
  /// input must match serialize's order. The component data read here overwrites what a deriving
  /// class read earlier into the same field.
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
  /// Reports zero bytes consumed and changes no field.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Starts false; only the Published setter changes it.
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
