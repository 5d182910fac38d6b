/*
 * Client-side proxy of a control/ControlEfforts component. serialize and size write the same fixed
 * map: component data, an empty parent, a model reference, no sub-components, and the
 * ext_wrench_bodies parameter. deserialize reads that layout back and keeps only the model id,
 * which setup_references later turns into the Model. update_state stores the per-body efforts the
 * server publishes. The two write methods stream external wrench frames and wrenches only on
 * change, and call_setExtWrenchBodiesAsync runs the remote operation between the client's started
 * and ended events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;
using xde.client.core;

namespace xde.client.control
{
/// <summary>
/// The joint efforts of a control model (per body name), with external wrenches applied on its bodies at frames.
/// </summary>
public class ControlEfforts : IClientComponent
{
  public static string Type
  {
    get { return "control/ControlEfforts"; }
  }

  protected long m_id;
  protected XdeClient m_client;
  protected int m_client_id;
  /// <summary>
  /// Set by FillComponentData and written first by serialize, under "component_data".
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

  public Model model;
  /// <summary>
  /// -1 until deserialize reads the model reference; setup_references resolves it into model.
  /// </summary>
  protected long m_model_id = -1;
  public xde_types.vector_ref p_ext_wrench_bodies = xde_types.xde_vector_ref.default_value();
  private xde_types.vector_pair_string_vector_double m_published_efforts = xde_types.xde_vector_pair_string_vector_double.default_value();
  private string op_key_setExtWrenchBodies;
  private string subscription_key_ext_wrench_frames;
  private bool ext_wrench_frames_first_write = true;
  private xde_types.vector_pair_int_Displacementd previous_value_ext_wrench_frames;
  private string subscription_key_ext_wrenches;
  private bool ext_wrenches_first_write = true;
  /// <summary>
  /// Last values sent on each stream, paired with first-write flags, used to skip unchanged writes.
  /// </summary>
  private XSMList<xde.unity.math.Wrench> previous_value_ext_wrenches;

  public ControlEfforts(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    // Keys are built once from the constructor id; id 7 gives
    // "xsm.control.ControlEfforts.7.operation.setExtWrenchBodies". m_id is not changed later in
    // this class.
    op_key_setExtWrenchBodies = "xsm.control.ControlEfforts." + getId().ToString() + ".operation.setExtWrenchBodies";
    subscription_key_ext_wrench_frames = "xsm.control.ControlEfforts." + getId().ToString() + ".subscribe.ext_wrench_frames";
    subscription_key_ext_wrenches = "xsm.control.ControlEfforts." + getId().ToString() + ".subscribe.ext_wrenches";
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
  /// Has to match serialize byte for byte: a five-entry map whose parent and sub_components maps
  /// are empty, and whose references and parameters maps have one entry each. A null model counts
  /// as reference -1 in both methods.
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
    key = "model";
    result += xde_string.size(ref key);
    long model_ref = model == null ? -1 : model.getId();
    result += xde_ref.size(ref model_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(1);
    key = "ext_wrench_bodies";
    result += xde_string.size(ref key);
    result += xde_types.xde_vector_ref.size(ref p_ext_wrench_bodies);
    return result;
  }

  /// <summary>
  /// Returns the number of bytes written. dest needs size() free bytes from offset, since nothing
  /// here grows it.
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
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "model", index);
    index += xde_ref.serialize(dest, model == null ? -1 : model.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 1, index);
    index += xde_string.serialize(dest, "ext_wrench_bodies", index);
    index += xde_types.xde_vector_ref.serialize(dest, p_ext_wrench_bodies, index);
    return index - offset;
  }

  /// <summary>
  /// Reads in serialize's order without checking keys or map counts, which go into key and ignore.
  /// The input must follow exactly this layout, and model itself stays unchanged until
  /// setup_references.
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
    index += xde_ref.deserialize(src, ref m_model_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_vector_ref.deserialize(src, ref p_ext_wrench_bodies, index);
    return index - offset;
  }

  public virtual void setup_references()
  {
    // Needs the component with m_model_id already known to m_client. The cast throws if that id
    // belongs to a component that is not a Model.
    model = (Model)m_client.getComponent(m_model_id);
  }

  public virtual int update_state(byte[] buffer, int offset)
  {
    int size = 0;
    int n = 0;
    // The array count read into n is not used; only the efforts vector follows. The return value
    // lets the caller advance past this state.
    size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref n);
    size += xde_types.xde_vector_pair_string_vector_double.deserialize(buffer, ref m_published_efforts, offset + size);
    return size;
  }

  /// <summary>
  /// new_published changes only through Published; update_state leaves it as it is.
  /// </summary>
  private bool new_published = false;
  public bool Published
  {
    get { return new_published; }
    set { new_published = value; }
  }

  public void read_efforts(ref xde_types.vector_pair_string_vector_double value)
  {
    value = m_published_efforts;
  }

  /// <summary>
  /// Sends a new ext_wrench_frames value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_ext_wrench_frames(xde_types.vector_pair_int_Displacementd value, bool force = false)
  {
    // A skipped write leaves the first-write flag set, so the first call after registration always
    // sends.
    if (!m_client.ComponentsRegistered)
      return;
    // The first-write flag forces the first send whatever static Equals says about the unset
    // previous value. After that, only a forced call or a value that is not Equals to the last one
    // is sent.
    if (force || ext_wrench_frames_first_write || !Equals(value, previous_value_ext_wrench_frames))
    {
      ext_wrench_frames_first_write = false;
      // Stored only when sent, so the next comparison is against what the server last received.
      previous_value_ext_wrench_frames = value;
      m_client.XsmClient.send_subscribe<xde_types.vector_pair_int_Displacementd>(subscription_key_ext_wrench_frames, value);
    }
  }

  /// <summary>
  /// Sends a new ext_wrenches value on its stream: on the first call, on a forced call, or when it differs
  /// from the last one sent. Nothing is sent before the components are registered.
  /// </summary>
  public void write_ext_wrenches(XSMList<xde.unity.math.Wrench> value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
      return;
    // Same rule as write_ext_wrench_frames: first call, forced call, or a value not Equals to the
    // last one sent.
    if (force || ext_wrenches_first_write || !Equals(value, previous_value_ext_wrenches))
    {
      ext_wrenches_first_write = false;
      previous_value_ext_wrenches = value;
      m_client.XsmClient.send_subscribe<XSMList<xde.unity.math.Wrench>>(subscription_key_ext_wrenches, value);
    }
  }

  public async Task<bool> call_setExtWrenchBodiesAsync(xde_types.vector_ref arg_1)
  {
    // The started and ended events bracket the awaited remote call, both named
    // "setExtWrenchBodies". The bool result is passed through unchanged.
    m_client.onOperationStarted.Invoke("setExtWrenchBodies");
    var ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_ref>(op_key_setExtWrenchBodies, arg_1);
    m_client.onOperationEnded.Invoke("setExtWrenchBodies");
    return ret;
  }

}

}
