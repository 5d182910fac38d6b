/*
 * Client-side mirrors of the hand components (a hand-tracker device, a hand-parameter set and two
 * skeleton hands) that are written to and read from a msgpack byte buffer. They also forward named
 * operations through the client's XsmClient. Every component writes the same five-key map:
 * component_data, parent, references, sub_components and parameters. size must count exactly the
 * bytes serialize writes, and deserialize must read the same fields in the same order, because it
 * reads each key but never checks it. References are kept as ids while deserializing and become
 * objects only when setup_references runs afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;
using xde.client.core;

namespace xde.client.hand
{
/// <summary>
/// A Leap Motion hand tracker driving a hand skeleton.
/// </summary>
public class LeapSkeletonDevice : SkeletonDevice
{
  /// <summary>
  /// The type name is shared by this static property and by getType, so a component kind can be
  /// matched without an instance.
  /// </summary>
  public static string Type
  {
    get { return "hand/LeapSkeletonDevice"; }
  }

  public override string getType()
  {
    return Type;
  }

  /// <summary>
  /// Replaces the component_data block that size counts and serialize writes first; a later
  /// deserialize overwrites it again.
  /// </summary>
  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }

  /// <summary>
  /// Parameters start at their type's default value, so size and serialize give a valid encoding
  /// even before any deserialize has run.
  /// </summary>
  public int p_device_id = xde_types.xde_int.default_value();
  public bool p_is_left = xde_types.xde_bool.default_value();
  /// <summary>
  /// Operation keys are built once in the constructor from getId; for example, id 7 gives
  /// xsm.hand.LeapSkeletonDevice.7.operation.generateHandXmlFile.
  /// </summary>
  private string op_key_generateHandXmlFile;
  private string op_key_setHandSide;

  public LeapSkeletonDevice(XdeClient client, long id)
    : base(client, id)
  {
    op_key_generateHandXmlFile = "xsm.hand.LeapSkeletonDevice." + getId().ToString() + ".operation.generateHandXmlFile";
    op_key_setHandSide = "xsm.hand.LeapSkeletonDevice." + getId().ToString() + ".operation.setHandSide";
  }

  /// <summary>
  /// Returns a new empty list on each call, so a caller that adds to it changes nothing in this
  /// component.
  /// </summary>
  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }

  /// <summary>
  /// Counts the bytes serialize will write, in the same order: a 5-entry map header, then each key
  /// string followed by its value. The parent value is the whole SkeletonDevice encoding from
  /// base.size. references and sub_components are empty maps, and parameters is a 2-entry map. A
  /// field added to serialize must also be added here, or a buffer sized from this result will be
  /// too short.
  /// </summary>
  public override int size()
  {
    int result = 0;
    // One local is reused for every key because the size helpers take their argument by ref.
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
    result += xsm_headers.headerSize3(2);
    key = "device_id";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_device_id);
    key = "is_left";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_is_left);
    return result;
  }

  /// <summary>
  /// Writes the component starting at offset and returns the number of bytes written; dest must
  /// already have room for size() bytes from offset. The SkeletonDevice encoding is nested whole
  /// under the parent key, so the device's own fields come after it.
  /// </summary>
  public override int serialize(byte[] dest, int offset)
  {
    int index = offset;
    // The 5 must equal the number of top-level key/value pairs written below.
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
    // 2 entries: device_id and is_left, in that order.
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "device_id", index);
    index += xde_types.xde_int.serialize(dest, p_device_id, index);
    index += xde_string.serialize(dest, "is_left", index);
    index += xde_types.xde_bool.serialize(dest, p_is_left, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the layout serialize writes and returns the number of bytes consumed. Keys go into key
  /// and map counts into ignore, and neither is checked, so fields must arrive in exactly this
  /// order; a reordered or extra entry shifts every later read.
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
    // base.deserialize returns its own length, which moves index past the whole nested parent map.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_device_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_is_left, index);
    return index - offset;
  }

  public override void setup_references()
  {
    base.setup_references();
  }

  /// <summary>
  /// Returns 0 without reading buffer, so this component takes no bytes from it.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Raises onOperationStarted with the operation name, awaits call_operation with this instance's
  /// key and the string argument, raises onOperationEnded, then returns the boolean reply.
  /// </summary>
  public async Task<bool> call_generateHandXmlFileAsync(string arg_1)
  {
    m_client.onOperationStarted.Invoke("generateHandXmlFile");
    var ret = await m_client.XsmClient.call_operation<bool, string>(op_key_generateHandXmlFile, arg_1);
    m_client.onOperationEnded.Invoke("generateHandXmlFile");
    return ret;
  }

  /// <summary>
  /// Follows the same start, call, end order as call_generateHandXmlFileAsync, with a boolean
  /// argument. It does not change p_is_left on this object.
  /// </summary>
  public async Task<bool> call_setHandSideAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setHandSide");
    var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setHandSide, arg_1);
    m_client.onOperationEnded.Invoke("setHandSide");
    return ret;
  }

}

/// <summary>
/// The dimensions of a hand: built in, read from an XML or DRF file, or given (internal_params).
/// </summary>
public class HandParameters : IClientComponent
{
  /// <summary>
  /// Type name returned by getType, which subclasses can override.
  /// </summary>
  public static string Type
  {
    get { return "hand/HandParameters"; }
  }

  /// <summary>
  /// Identity and client fields are declared here because this class implements IClientComponent
  /// directly and has no base class to hold them.
  /// </summary>
  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  /// <summary>
  /// Starts at the default block, so serializing before FillComponentData still writes a complete
  /// component_data entry.
  /// </summary>
  protected component_data m_xsm_component_data = xde_component_data.default_value();

  public long getId()
  {
    return m_id;
  }

  /// <summary>
  /// m_client_id is stored and returned as given; nothing else in this class reads it.
  /// </summary>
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
  public bool p_is_left = xde_types.xde_bool.default_value();
  /// <summary>
  /// generator_mode, xml_file, drf_file, drf_handId and internal_params are all serialized every
  /// time; this class does not pick which of them is used.
  /// </summary>
  public xde_types.hand.hand_parameters_generator p_generator_mode = xde_types.hand.xde_hand_parameters_generator.default_value();
  public string p_xml_file = xde_types.xde_string.default_value();
  public string p_drf_file = xde_types.xde_string.default_value();
  public int p_drf_handId = xde_types.xde_int.default_value();
  public xde_types.hand.hand_parameters p_internal_params = xde_types.hand.xde_hand_parameters.default_value();
  private string op_key_updateParams;

  /// <summary>
  /// No base constructor runs, so the client and id must be stored before the operation key is
  /// built from getId.
  /// </summary>
  public HandParameters(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_updateParams = "xsm.hand.HandParameters." + getId().ToString() + ".operation.updateParams";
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
  /// Uses the same five-key layout as the other components. parent is an empty map here, since
  /// there is no base encoding to nest. parameters is a 7-entry map: name, is_left, generator_mode,
  /// xml_file, drf_file, drf_handId and internal_params. That 7, here and in serialize, must match
  /// the number of pairs that follow.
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
    result += xsm_headers.headerSize3(7);
    key = "name";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_name);
    key = "is_left";
    result += xde_string.size(ref key);
    result += xde_types.xde_bool.size(ref p_is_left);
    key = "generator_mode";
    result += xde_string.size(ref key);
    result += xde_types.hand.xde_hand_parameters_generator.size(ref p_generator_mode);
    key = "xml_file";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_xml_file);
    key = "drf_file";
    result += xde_string.size(ref key);
    result += xde_types.xde_string.size(ref p_drf_file);
    key = "drf_handId";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_drf_handId);
    key = "internal_params";
    result += xde_string.size(ref key);
    result += xde_types.hand.xde_hand_parameters.size(ref p_internal_params);
    return result;
  }

  /// <summary>
  /// Writes the same bytes that size counts and returns the number written, measured from offset.
  /// </summary>
  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    // An empty parent map keeps the five-key shape shared with derived components; deserialize
    // reads only its header.
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 7, index);
    index += xde_string.serialize(dest, "name", index);
    index += xde_types.xde_string.serialize(dest, p_name, index);
    index += xde_string.serialize(dest, "is_left", index);
    index += xde_types.xde_bool.serialize(dest, p_is_left, index);
    index += xde_string.serialize(dest, "generator_mode", index);
    index += xde_types.hand.xde_hand_parameters_generator.serialize(dest, p_generator_mode, index);
    index += xde_string.serialize(dest, "xml_file", index);
    index += xde_types.xde_string.serialize(dest, p_xml_file, index);
    index += xde_string.serialize(dest, "drf_file", index);
    index += xde_types.xde_string.serialize(dest, p_drf_file, index);
    index += xde_string.serialize(dest, "drf_handId", index);
    index += xde_types.xde_int.serialize(dest, p_drf_handId, index);
    index += xde_string.serialize(dest, "internal_params", index);
    index += xde_types.hand.xde_hand_parameters.serialize(dest, p_internal_params, index);
    return index - offset;
  }

  /// <summary>
  /// Mirrors serialize. The three empty maps are read as headers only, with their counts discarded,
  /// and each parameter is read back in the order it was written.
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
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_name, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_bool.deserialize(src, ref p_is_left, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.hand.xde_hand_parameters_generator.deserialize(src, ref p_generator_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_xml_file, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_string.deserialize(src, ref p_drf_file, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_drf_handId, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.hand.xde_hand_parameters.deserialize(src, ref p_internal_params, index);
    return index - offset;
  }

  /// <summary>
  /// Nothing to resolve, because this component has no references.
  /// </summary>
  public virtual void setup_references()
  {
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// A plain flag with no side effects; nothing in this class reads it.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  /// <summary>
  /// Sends the generator mode, two strings, an int and a hand_parameters value under the
  /// updateParams key, and returns the hand_parameters from the reply. The arguments go in the same
  /// order as the generic type list. The p_ fields on this object are not changed by the call.
  /// </summary>
  public async Task<xde_types.hand.hand_parameters> call_updateParamsAsync(xde_types.hand.hand_parameters_generator arg_1, string arg_2, string arg_3, int arg_4, xde_types.hand.hand_parameters arg_5)
  {
    m_client.onOperationStarted.Invoke("updateParams");
    var ret = await m_client.XsmClient.call_operation<xde_types.hand.hand_parameters, xde_types.hand.hand_parameters_generator, string, string, int, xde_types.hand.hand_parameters>(op_key_updateParams, arg_1, arg_2, arg_3, arg_4, arg_5);
    m_client.onOperationEnded.Invoke("updateParams");
    return ret;
  }

}

/// <summary>
/// A hand skeleton built from hand parameters.
/// </summary>
public class ParametricHand : Skeleton
{
  public static string Type
  {
    get { return "hand/ParametricHand"; }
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
  /// hand_parameters holds the resolved object, while m_hand_parameters_id holds the id read by
  /// deserialize until setup_references looks it up; -1 marks no reference.
  /// </summary>
  public HandParameters hand_parameters;
  protected long m_hand_parameters_id = -1;

  private string op_key_updateMorphology;

  public ParametricHand(XdeClient client, long id)
    : base(client, id)
  {
    // Built once from getId, under the ParametricHand prefix.
    op_key_updateMorphology = "xsm.hand.ParametricHand." + getId().ToString() + ".operation.updateMorphology";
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
  /// parent is the whole Skeleton encoding from base.size. references is a 1-entry map holding
  /// hand_parameters as an id, and parameters is an empty map.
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
    result += xsm_headers.headerSize3(1);
    key = "hand_parameters";
    result += xde_string.size(ref key);
    // The ref helper needs a long variable, so the id is copied into a local first. A null
    // reference becomes -1, the same rule serialize uses, so the counted value and the written
    // value match.
    long hand_parameters_ref = hand_parameters == null ? -1 : hand_parameters.getId();
    result += xde_ref.size(ref hand_parameters_ref);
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
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "hand_parameters", index);
    // Writes the referenced component's id, not its contents; -1 when hand_parameters is null.
    index += xde_ref.serialize(dest, hand_parameters == null ? -1 : hand_parameters.getId(), index);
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
    // The nested Skeleton encoding is read in full before the references map.
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    // The id goes into m_hand_parameters_id, not hand_parameters, so the object field keeps its
    // previous value until setup_references runs.
    index += xde_ref.deserialize(src, ref m_hand_parameters_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// Resolves the skeleton's own references first, then looks up the stored id on the client. The
  /// cast throws InvalidCastException if that id belongs to a component that is not a
  /// HandParameters. This must run only after the referenced component is known to the client.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
    hand_parameters = (HandParameters)m_client.getComponent(m_hand_parameters_id);
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Takes no argument, since the per-instance key alone identifies this hand; returns the int
  /// reply.
  /// </summary>
  public async Task<int> call_updateMorphologyAsync()
  {
    m_client.onOperationStarted.Invoke("updateMorphology");
    var ret = await m_client.XsmClient.call_operation<int>(op_key_updateMorphology);
    m_client.onOperationEnded.Invoke("updateMorphology");
    return ret;
  }

}

/// <summary>
/// A mitten hand (fingers joined) built from hand parameters.
/// </summary>
public class MittenHand : Skeleton
{
  /// <summary>
  /// MittenHand has the same layout, references and operation as ParametricHand; only the Type
  /// string and the operation key prefix differ.
  /// </summary>
  public static string Type
  {
    get { return "hand/MittenHand"; }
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
  /// The resolved object and the raw id follow the same rules as in ParametricHand, with -1 meaning
  /// unset.
  /// </summary>
  public HandParameters hand_parameters;
  protected long m_hand_parameters_id = -1;

  private string op_key_updateMorphology;

  public MittenHand(XdeClient client, long id)
    : base(client, id)
  {
    op_key_updateMorphology = "xsm.hand.MittenHand." + getId().ToString() + ".operation.updateMorphology";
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
  /// Counts the Skeleton encoding under parent, a 1-entry references map holding the
  /// hand_parameters id (-1 when null), and two empty maps.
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
    result += xsm_headers.headerSize3(1);
    key = "hand_parameters";
    result += xde_string.size(ref key);
    long hand_parameters_ref = hand_parameters == null ? -1 : hand_parameters.getId();
    result += xde_ref.size(ref hand_parameters_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    return result;
  }

  /// <summary>
  /// Writes the layout size counts and returns the byte count; the reference is written as an id.
  /// </summary>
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
    index += xde_string.serialize(dest, "hand_parameters", index);
    index += xde_ref.serialize(dest, hand_parameters == null ? -1 : hand_parameters.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    return index - offset;
  }

  /// <summary>
  /// Reads back the layout and stores the reference id in m_hand_parameters_id for
  /// setup_references.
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
    index += xde_ref.deserialize(src, ref m_hand_parameters_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    return index - offset;
  }

  /// <summary>
  /// Looks up the stored id after the base references are resolved; the cast throws if the id names
  /// another kind of component.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
    hand_parameters = (HandParameters)m_client.getComponent(m_hand_parameters_id);
  }

  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Brackets the call with the client's start and end events and returns the int reply.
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
