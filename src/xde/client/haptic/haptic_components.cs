/*
 * Client-side mirrors of two haptic controllers, each linking a VirtuoseCartesian component to a
 * controller through a trigger, with open and closed values. They use the same five-key serialized
 * map as the other components: component_data, parent, references, sub_components and parameters.
 * References travel as ids, with -1 for none; deserialize only stores those ids, and
 * setup_references must run afterwards to look them up on the client and cast them. size,
 * serialize and deserialize must walk the fields in identical order, since keys are read but never
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;
using xde_types.core;
using xsm.serialization.msgpack;
using xde.client.core;

namespace xde.client.haptic
{
/// <summary>
/// Drives a joint controller from a trigger of a Virtuose arm (open to closed value).
/// </summary>
public class VirtuoseUnitJointController : IClientComponent
{
  /// <summary>
  /// Type name returned by getType.
  /// </summary>
  public static string Type
  {
    get { return "haptic/VirtuoseUnitJointController"; }
  }

  /// <summary>
  /// Declared here because this class implements IClientComponent directly and has no base class to
  /// keep its id, client and client id.
  /// </summary>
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
  /// Each reference pairs a resolved object with the id read by deserialize; the ids stay -1 until
  /// deserialize fills them.
  /// </summary>
  public VirtuoseCartesian virtuose;
  protected long m_virtuose_id = -1;
  public UnitJointController controller;
  protected long m_controller_id = -1;
  /// <summary>
  /// Parameters start at their type defaults, so the component encodes validly before any
  /// deserialize.
  /// </summary>
  public double p_open_value = xde_types.xde_double.default_value();
  public double p_closed_value = xde_types.xde_double.default_value();
  public xde_types.haptic.trigger_input p_trigger_input = xde_types.haptic.xde_trigger_input.default_value();
  public int p_trigger_index = xde_types.xde_int.default_value();
  /// <summary>
  /// Built in the constructor from getId; for example, id 3 gives
  /// xsm.haptic.VirtuoseUnitJointController.3.operation.set_controller.
  /// </summary>
  private string op_key_set_controller;

  public VirtuoseUnitJointController(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    op_key_set_controller = "xsm.haptic.VirtuoseUnitJointController." + getId().ToString() + ".operation.set_controller";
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
  /// Counts the bytes serialize writes. parent is an empty map. references is a 2-entry map,
  /// virtuose then controller, each counted as an id with -1 for null. parameters is a 4-entry map:
  /// open_value, closed_value, trigger_input and trigger_index. Counts and order must match
  /// serialize exactly.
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
    key = "virtuose";
    result += xde_string.size(ref key);
    // The ref helper needs a long variable, so each id goes through a local, using the same
    // null-to-minus-one rule as serialize.
    long virtuose_ref = virtuose == null ? -1 : virtuose.getId();
    result += xde_ref.size(ref virtuose_ref);
    key = "controller";
    result += xde_string.size(ref key);
    long controller_ref = controller == null ? -1 : controller.getId();
    result += xde_ref.size(ref controller_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(4);
    key = "open_value";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_open_value);
    key = "closed_value";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_closed_value);
    key = "trigger_input";
    result += xde_string.size(ref key);
    result += xde_types.haptic.xde_trigger_input.size(ref p_trigger_input);
    key = "trigger_index";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_trigger_index);
    return result;
  }

  /// <summary>
  /// Writes the layout counted by size and returns the number of bytes written from offset.
  /// </summary>
  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    // An empty parent map, because there is no base encoding to nest.
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "references", index);
    // 2 entries, and the order virtuose then controller must match deserialize.
    index += xsm_headers.serializeMapHeader(dest, 2, index);
    index += xde_string.serialize(dest, "virtuose", index);
    index += xde_ref.serialize(dest, virtuose == null ? -1 : virtuose.getId(), index);
    index += xde_string.serialize(dest, "controller", index);
    index += xde_ref.serialize(dest, controller == null ? -1 : controller.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 4, index);
    index += xde_string.serialize(dest, "open_value", index);
    index += xde_types.xde_double.serialize(dest, p_open_value, index);
    index += xde_string.serialize(dest, "closed_value", index);
    index += xde_types.xde_double.serialize(dest, p_closed_value, index);
    index += xde_string.serialize(dest, "trigger_input", index);
    index += xde_types.haptic.xde_trigger_input.serialize(dest, p_trigger_input, index);
    index += xde_string.serialize(dest, "trigger_index", index);
    index += xde_types.xde_int.serialize(dest, p_trigger_index, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the layout serialize writes and returns the bytes consumed. Keys and map counts are
  /// discarded, so a change of order on either side misassigns every later field.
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
    // Only the ids are kept here; the virtuose and controller fields are left unchanged until
    // setup_references.
    index += xde_ref.deserialize(src, ref m_virtuose_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_ref.deserialize(src, ref m_controller_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_open_value, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_closed_value, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.haptic.xde_trigger_input.deserialize(src, ref p_trigger_input, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_trigger_index, index);
    return index - offset;
  }

  /// <summary>
  /// Looks up both stored ids on the client. Either cast throws InvalidCastException if its id
  /// belongs to a component of another type.
  /// </summary>
  public virtual void setup_references()
  {
    virtuose = (VirtuoseCartesian)m_client.getComponent(m_virtuose_id);
    controller = (UnitJointController)m_client.getComponent(m_controller_id);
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
  /// Sends a component id under the set_controller key, brackets the call with the client's start
  /// and end events, and returns the boolean reply. Neither controller nor m_controller_id on this
  /// object is changed by the call.
  /// </summary>
  public async Task<bool> call_set_controllerAsync(long arg_1)
  {
    m_client.onOperationStarted.Invoke("set_controller");
    var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_set_controller, arg_1);
    m_client.onOperationEnded.Invoke("set_controller");
    return ret;
  }

}

/// <summary>
/// Drives the gripper of a Virtuose arm from one of its triggers (open to closed value).
/// </summary>
public class VirtuoseGripperController : GripperController
{
  /// <summary>
  /// Type name returned by the override of getType.
  /// </summary>
  public static string Type
  {
    get { return "haptic/VirtuoseGripperController"; }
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
  /// virtuose is the only reference declared here; whatever GripperController holds is written
  /// inside the parent entry by the base encoding.
  /// </summary>
  public VirtuoseCartesian virtuose;
  protected long m_virtuose_id = -1;
  public double p_open_value = xde_types.xde_double.default_value();
  public double p_closed_value = xde_types.xde_double.default_value();
  public xde_types.haptic.trigger_input p_trigger_input = xde_types.haptic.xde_trigger_input.default_value();
  public int p_trigger_index = xde_types.xde_int.default_value();

  /// <summary>
  /// No operation key is built, because this class declares no operations.
  /// </summary>
  public VirtuoseGripperController(XdeClient client, long id)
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
  /// parent is the whole GripperController encoding from base.size. references is a 1-entry map
  /// with the virtuose id (-1 when null), and parameters is a 4-entry map.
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
    key = "virtuose";
    result += xde_string.size(ref key);
    long virtuose_ref = virtuose == null ? -1 : virtuose.getId();
    result += xde_ref.size(ref virtuose_ref);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(4);
    key = "open_value";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_open_value);
    key = "closed_value";
    result += xde_string.size(ref key);
    result += xde_types.xde_double.size(ref p_closed_value);
    key = "trigger_input";
    result += xde_string.size(ref key);
    result += xde_types.haptic.xde_trigger_input.size(ref p_trigger_input);
    key = "trigger_index";
    result += xde_string.size(ref key);
    result += xde_types.xde_int.size(ref p_trigger_index);
    return result;
  }

  /// <summary>
  /// Writes the base encoding under parent before this class's own references and parameters,
  /// matching the order size counts.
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
    index += xde_string.serialize(dest, "virtuose", index);
    index += xde_ref.serialize(dest, virtuose == null ? -1 : virtuose.getId(), index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    index += xsm_headers.serializeMapHeader(dest, 4, index);
    index += xde_string.serialize(dest, "open_value", index);
    index += xde_types.xde_double.serialize(dest, p_open_value, index);
    index += xde_string.serialize(dest, "closed_value", index);
    index += xde_types.xde_double.serialize(dest, p_closed_value, index);
    index += xde_string.serialize(dest, "trigger_input", index);
    index += xde_types.haptic.xde_trigger_input.serialize(dest, p_trigger_input, index);
    index += xde_string.serialize(dest, "trigger_index", index);
    index += xde_types.xde_int.serialize(dest, p_trigger_index, index);
    return index - offset;
  }

  /// <summary>
  /// Reads the nested base encoding first, then the virtuose id and the four parameters, in
  /// serialize's order.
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
    index += xde_ref.deserialize(src, ref m_virtuose_id, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_open_value, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_double.deserialize(src, ref p_closed_value, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.haptic.xde_trigger_input.deserialize(src, ref p_trigger_input, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_types.xde_int.deserialize(src, ref p_trigger_index, index);
    return index - offset;
  }

  /// <summary>
  /// Resolves the base references first, then virtuose; the cast throws if the stored id is not a
  /// VirtuoseCartesian.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
    virtuose = (VirtuoseCartesian)m_client.getComponent(m_virtuose_id);
  }

  /// <summary>
  /// Returns 0 without reading buffer, so this component takes no bytes from it.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

}

}
