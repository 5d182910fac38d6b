/*
 * Client mirrors of the upper-body and lower-body human components, each encoded as a fixed
 * msgpack map of component_data, parent, references, sub_components and parameters. The base
 * class's own encoding is nested under "parent". The morphological-parameters link travels as a
 * component id, which setup_references resolves once the client knows all components. The two
 * classes differ only in their boolean parameters, UpperBody carrying startInNPose and
 * useInternalHands and LowerBody only startInNPose, and in whether the updateMorphology operation
 * takes an argument. In both, size, serialize and deserialize must list the same entries in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;
using xde.client.core;

namespace xde.client.human
{
/// <summary>
/// The upper body of a human model, from its morphological parameters.
/// </summary>
public class UpperBody : Humanoid
{
  public static string Type
  {
    get { return "human/UpperBody"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public MorphologicalParameters morphological_parameters;
  protected long m_morphological_parameters_id = -1;
  /// <summary>
  /// Both flags are written under "parameters" in declaration order, and deserialize reads them
  /// back in that order.
  /// </summary>
  public bool p_startInNPose = xde_types.xde_bool.default_value();
  public bool p_useInternalHands = xde_types.xde_bool.default_value();

  private string op_key_updateMorphology;

  public UpperBody(XdeClient client, long id)
    : base(client, id)
  {
    // One key per instance, fixed at construction from the id; for id 12 it is
    // "xsm.human.UpperBody.12.operation.updateMorphology".
    op_key_updateMorphology = "xsm.human.UpperBody." + getId().ToString() + ".operation.updateMorphology";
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
  /// Must stay byte-for-byte equal to what serialize writes, since the caller sizes the destination
  /// buffer from it.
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
    // The base class contributes its whole map as the value of "parent".
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "morphological_parameters";
    result += xde_string.size(ref key);
    // An unset link counts as the ref -1, matching what serialize writes for a null object.
    long morphological_parameters_ref = morphological_parameters == null ? -1 : morphological_parameters.getId();
    result += xde_ref.size(ref morphological_parameters_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    // Two entries here because UpperBody has two parameters; adding a parameter means raising this
    // count and the one in serialize together.
    result += xsm_headers.headerSize3(2);
    key = "startInNPose";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_startInNPose);
    key = "useInternalHands";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_useInternalHands);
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
    index += xde_string.serialize(dest, "morphological_parameters", index);
    // Uses the object's id, not m_morphological_parameters_id, so before setup_references resolves
    // the object the link is written as -1.
    index += xde_ref.serialize(dest, morphological_parameters == null ? -1 : morphological_parameters.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "startInNPose", index);
    index += xde_types.xde_bool.serialize(dest, p_startInNPose, index);
    index += xde_string.serialize(dest, "useInternalHands", index);
    index += xde_types.xde_bool.serialize(dest, p_useInternalHands, index);
    return index - offset;
  }

  /// <summary>
  /// Keys are read into key and discarded and header counts into ignore, so fields are matched
  /// purely by position; a payload with a different key order or count would be misread silently.
  /// </summary>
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
    // Stores only the id; the object is filled in later by setup_references.
    index += xde_ref.deserialize(src, ref m_morphological_parameters_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_startInNPose, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_useInternalHands, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
    // The cast throws InvalidCastException if the component found under that id is not a
    // MorphologicalParameters.
    morphological_parameters = (MorphologicalParameters)m_client.getComponent(m_morphological_parameters_id);
  }

  public override int update_state(byte[] buffer, int offset)
  {
    // Returns 0 bytes consumed: this component reads no live state from update buffers.
    return 0;
  }

  /// <summary>
  /// Raises onOperationStarted, awaits the server's int result with arg_1 as the single argument,
  /// then raises onOperationEnded; if the call throws, the ended event is not raised.
  /// </summary>
  public async Task<int> call_updateMorphologyAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("updateMorphology");
    var ret = await m_client.XsmClient.call_operation<int, bool>(op_key_updateMorphology, arg_1);
    m_client.onOperationEnded.Invoke("updateMorphology");
    return ret;
  }

}

/// <summary>
/// The lower body of a human model, from its morphological parameters.
/// </summary>
public class LowerBody : Humanoid
{
  public static string Type
  {
    get { return "human/LowerBody"; }
  }

  public override string getType()
  {
    return Type;
  }

  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  public MorphologicalParameters morphological_parameters;
  protected long m_morphological_parameters_id = -1;
  public bool p_startInNPose = xde_types.xde_bool.default_value();

  private string op_key_updateMorphology;

  public LowerBody(XdeClient client, long id)
    : base(client, id)
  {
    // For id 3 this reads "xsm.human.LowerBody.3.operation.updateMorphology".
    op_key_updateMorphology = "xsm.human.LowerBody." + getId().ToString() + ".operation.updateMorphology";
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
    // Same five top-level entries as UpperBody, with a parameters map of one entry.
    result += xsm_headers.headerSize3(5);
    result += xde_string.size(ref key);
    result += xde_component_data.size(ref m_xsm_component_data);
    key = "parent";
    result += xde_string.size(ref key);
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "morphological_parameters";
    result += xde_string.size(ref key);
    long morphological_parameters_ref = morphological_parameters == null ? -1 : morphological_parameters.getId();
    result += xde_ref.size(ref morphological_parameters_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    // One entry, startInNPose, which must match the header count written in serialize.
    result += xsm_headers.headerSize3(1);
    key = "startInNPose";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_startInNPose);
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
    index += xde_string.serialize(dest, "morphological_parameters", index);
    // A null link is written as the ref -1.
    index += xde_ref.serialize(dest, morphological_parameters == null ? -1 : morphological_parameters.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "startInNPose", index);
    index += xde_types.xde_bool.serialize(dest, p_startInNPose, index);
    return index - offset;
  }

  /// <summary>
  /// Walks the same sequence serialize writes, ignoring key text and header counts, and returns the
  /// number of bytes read.
  /// </summary>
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
    index += xde_ref.deserialize(src, ref m_morphological_parameters_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_startInNPose, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
    // Needs m_morphological_parameters_id to be set by deserialize first, and the referenced
    // component to be registered with m_client.
    morphological_parameters = (MorphologicalParameters)m_client.getComponent(m_morphological_parameters_id);
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Calls the operation with no argument, bracketed by the client's started and ended events; an
  /// exception skips the ended event.
  /// </summary>
  public async Task<int> call_updateMorphologyAsync()
  {
    m_client.onOperationStarted.Invoke("updateMorphology");
    var ret = await m_client.XsmClient.call_operation<int>(op_key_updateMorphology);
    m_client.onOperationEnded.Invoke("updateMorphology");
    return ret;
  }

}

}
