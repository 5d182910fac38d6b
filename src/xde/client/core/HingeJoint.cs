/*
 * Client-side proxy for a hinge joint component. It holds twelve parameter values, converts itself
 * to and from a nested map in a byte buffer, and forwards remote operations through the client.
 * size, serialize and deserialize all walk one fixed sequence: component data, the UnitJoint form
 * under "parent", two empty maps, then the twelve parameters. Because of that, the three methods
 * must change together. The constructor precomputes one operation key per remote call from the
 * component id. Each call_*Async method wraps its awaited call between the client's started and
 * ended callbacks.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using xde.unity.math;

using xde_types;
using xde_types.core;

using xsm.serialization.msgpack;

namespace xde.client.core
{ 

/// <summary>
/// Adds hinge parameters and remote operations on top of UnitJoint. Everything UnitJoint writes is
/// nested as the value of this object's "parent" entry.
/// </summary>
public class HingeJoint :UnitJoint
{

  /// <summary>
  /// Static, so each class in the chain declares its own string. The virtual getType is what
  /// returns the most derived one through a base reference.
  /// </summary>
  public static string Type
  {
    get { return "core/HingeJoint"; }
  }
  
  /// <summary>
  /// Every parameter starts from its xde_* default and is public so callers can set it before
  /// serialize. The declaration order matches the order of the parameters map entries written and
  /// read below.
  /// </summary>
  public Vector3d p_center = xde_vector3d.default_value();
  public Vector3d p_axis = xde_vector3d.default_value();
  public double p_initial_angle = xde_double.default_value();
  public double p_initial_velocity = xde_double.default_value();
  public double p_reference_angle = xde_double.default_value();
  public limit_data p_limits = xde_limit_data.default_value();
  public tolerance_data p_tolerance = xde_tolerance_data.default_value();
  public bool p_use_damping = xde_bool.default_value();
  public double p_damping = xde_double.default_value();
  public bool p_use_friction = xde_bool.default_value();
  public double p_dry_friction_limit = xde_double.default_value();
  public bool p_weld_at_start = xde_bool.default_value();
  /// <summary>
  /// Overrides the base so a caller holding a base-typed reference still gets "core/HingeJoint".
  /// </summary>
  public override string getType()
  {
    return Type;
  }

  /// <summary>
  /// Only replaces the value that size and serialize emit under "component_data". Nothing is sent
  /// from here, so call it before sizing and serializing.
  /// </summary>
  public void FillComponentData(component_data data)
  {
    m_xsm_component_data = data;
  }
  /// <summary>
  /// Builds every operation key once from the id, as
  /// "xsm.core.HingeJoint.&lt;id&gt;.operation.&lt;name&gt;". For id 42, getPosition uses
  /// "xsm.core.HingeJoint.42.operation.getPosition". The keys are never rebuilt, so instances with
  /// different ids always use different keys.
  /// </summary>
  public HingeJoint(XdeClient client, long id)
    : base(client, id)
  {
    op_key_getPosition = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.getPosition";
    op_key_getVelocity = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.getVelocity";
    op_key_setChildBodyPosition = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setChildBodyPosition";
    op_key_setDamping = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setDamping";
    op_key_setDryFrictionLimit = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setDryFrictionLimit";
    op_key_setMaxValue = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setMaxValue";
    op_key_setMinValue = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setMinValue";
    op_key_setPosition = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setPosition";
    op_key_setUseDamping = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setUseDamping";
    op_key_setUseMax = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setUseMax";
    op_key_setUseMin = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setUseMin";
    op_key_setVelocity = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.setVelocity";
    op_key_unweld = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.unweld";
    op_key_weld = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.weld";
    op_key_welded = "xsm.core.HingeJoint." +  getId().ToString() + ".operation.welded";
  }

  /// <summary>
  /// Returns a new empty list on each call, so a caller may add to it without changing this object.
  /// </summary>
  public override List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>{};
  }

  public override List<string> getSubComponentsEntities()
  {
    return new List<string>{};
  }

  /// <summary>
  /// Computes the byte count serialize writes by adding the same pieces in the same order, so it
  /// can be used to size the destination buffer. Any entry added to serialize needs its matching
  /// term here, including changes to the header counts 5 and 12.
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
    // The whole UnitJoint form is counted as the value of "parent", and that form nests its own
    // base under its own "parent" key.
    result += base.size();
    key = "references";
    result += xde_string.size(ref key);
    // references and sub_components are always empty maps here, so each costs only a header.
    result += xsm_headers.headerSize3(0);
    key = "sub_components";
    result += xde_string.size(ref key);
    result += xsm_headers.headerSize3(0);
    key = "parameters";
    result += xde_string.size(ref key);
    // Twelve equals the number of key and value pairs counted below and must be updated with them.
    result += xsm_headers.headerSize3(12);
    string param_key = "center";
    result += xde_string.size(ref param_key);
    result += xde_vector3d.size(ref p_center);
    param_key = "axis";
    result += xde_string.size(ref param_key);
    result += xde_vector3d.size(ref p_axis);
    param_key = "initial_angle";
    result += xde_string.size(ref param_key);
    result += xde_double.size(ref p_initial_angle);
    param_key = "initial_velocity";
    result += xde_string.size(ref param_key);
    result += xde_double.size(ref p_initial_velocity);
    param_key = "reference_angle";
    result += xde_string.size(ref param_key);
    result += xde_double.size(ref p_reference_angle);
    param_key = "limits";
    result += xde_string.size(ref param_key);
    result += xde_limit_data.size(ref p_limits);
    param_key = "tolerance";
    result += xde_string.size(ref param_key);
    result += xde_tolerance_data.size(ref p_tolerance);
    param_key = "use_damping";
    result += xde_string.size(ref param_key);
    result += xde_bool.size(ref p_use_damping);
    param_key = "damping";
    result += xde_string.size(ref param_key);
    result += xde_double.size(ref p_damping);
    param_key = "use_friction";
    result += xde_string.size(ref param_key);
    result += xde_bool.size(ref p_use_friction);
    param_key = "dry_friction_limit";
    result += xde_string.size(ref param_key);
    result += xde_double.size(ref p_dry_friction_limit);
    param_key = "weld_at_start";
    result += xde_string.size(ref param_key);
    result += xde_bool.size(ref p_weld_at_start);
    return result;
  }

  /// <summary>
  /// Writes into dest starting at offset and returns the bytes written, computed as final index
  /// minus offset. For offset 100 and a final index of 340 it returns 240. Each helper returns its
  /// own length, which advances index, so dest must hold at least size() bytes past offset.
  /// </summary>
  public override int serialize(byte[] dest, int offset)
  { 
    int index = offset;

    index += xsm_headers.serializeMapHeader(dest, 5, index);

    index += xde_string.serialize(dest, "component_data", index);
    index += xde_component_data.serialize(dest, this.m_xsm_component_data, index);
    index += xde_string.serialize(dest, "parent", index);
    // UnitJoint.serialize writes the same inherited component data field again inside this nested
    // map, so that value appears at both levels.
    index += base.serialize(dest, index);
    index += xde_string.serialize(dest, "references", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "sub_components", index);
    index += xsm_headers.serializeMapHeader(dest, 0, index);
    index += xde_string.serialize(dest, "parameters", index);
    // A msgpack reader uses this header count to know how many pairs follow, so it must equal the
    // twelve pairs written below.
    index += xsm_headers.serializeMapHeader(dest, 12, index);
    index += xde_string.serialize(dest, "center", index);
    index += xde_vector3d.serialize(dest, this.p_center, index);
    index += xde_string.serialize(dest, "axis", index);
    index += xde_vector3d.serialize(dest, this.p_axis, index);
    index += xde_string.serialize(dest, "initial_angle", index);
    index += xde_double.serialize(dest, this.p_initial_angle, index);
    index += xde_string.serialize(dest, "initial_velocity", index);
    index += xde_double.serialize(dest, this.p_initial_velocity, index);
    index += xde_string.serialize(dest, "reference_angle", index);
    index += xde_double.serialize(dest, this.p_reference_angle, index);
    index += xde_string.serialize(dest, "limits", index);
    index += xde_limit_data.serialize(dest, this.p_limits, index);
    index += xde_string.serialize(dest, "tolerance", index);
    index += xde_tolerance_data.serialize(dest, this.p_tolerance, index);
    index += xde_string.serialize(dest, "use_damping", index);
    index += xde_bool.serialize(dest, this.p_use_damping, index);
    index += xde_string.serialize(dest, "damping", index);
    index += xde_double.serialize(dest, this.p_damping, index);
    index += xde_string.serialize(dest, "use_friction", index);
    index += xde_bool.serialize(dest, this.p_use_friction, index);
    index += xde_string.serialize(dest, "dry_friction_limit", index);
    index += xde_double.serialize(dest, this.p_dry_friction_limit, index);
    index += xde_string.serialize(dest, "weld_at_start", index);
    index += xde_bool.serialize(dest, this.p_weld_at_start, index);
    return index-offset; 
  }

  /// <summary>
  /// Reads back the layout serialize writes, strictly by position. Each key string is read into key
  /// or param_key and discarded, and map header counts go into ignore without being checked. Values
  /// are therefore assigned by order, not by name, so input with a different entry order or count
  /// fills the wrong fields. Returns the bytes consumed, index minus offset.
  /// </summary>
  public override int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int ignore = 0;
    string key = "";

    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);

    index += xde_string.deserialize(src, ref key, index);
    // base.deserialize below reads the nested copy into the same inherited field. The value read
    // here is then overwritten, and the nested one is what remains.
    index += xde_component_data.deserialize(src, ref this.m_xsm_component_data, index);
    index += xde_string.deserialize(src, ref key, index);
    index += base.deserialize(src, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref ignore);
    // param_key is reused for every parameter name and never compared, so a renamed key in the
    // input still fills the field at that position.
    string param_key = "";
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_vector3d.deserialize(src, ref this.p_center, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_vector3d.deserialize(src, ref this.p_axis, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_double.deserialize(src, ref this.p_initial_angle, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_double.deserialize(src, ref this.p_initial_velocity, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_double.deserialize(src, ref this.p_reference_angle, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_limit_data.deserialize(src, ref this.p_limits, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_tolerance_data.deserialize(src, ref this.p_tolerance, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_bool.deserialize(src, ref this.p_use_damping, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_double.deserialize(src, ref this.p_damping, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_bool.deserialize(src, ref this.p_use_friction, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_double.deserialize(src, ref this.p_dry_friction_limit, index);
    index += xde_string.deserialize(src, ref param_key, index);
    index += xde_bool.deserialize(src, ref this.p_weld_at_start, index);
    return index-offset;
  }

  /// <summary>
  /// Only delegates to UnitJoint, since this level's references map is always empty.
  /// </summary>
  public override void setup_references()
  {
    base.setup_references();
  }

  /// <summary>
  /// Reports zero bytes consumed and changes no field, so an update buffer leaves the parameters as
  /// they were.
  /// </summary>
  public override int update_state(byte[] buffer, int offset)
  {
    return 0;
  }

  /// <summary>
  /// Starts false and changes only through the setter below; nothing else in this class reads or
  /// writes it.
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
  /// <summary>
  /// Each op_key_* field is set once in the constructor and passed unchanged to call_operation.
  /// </summary>
  private string op_key_getPosition;
  /// <summary>
  /// Invokes onOperationStarted, awaits the remote call, then invokes onOperationEnded, passing the
  /// same name string both times. There is no try/finally, so if call_operation throws, the
  /// exception reaches the caller and the ended callback is skipped.
  /// </summary>
  public async Task<double> call_getPositionAsync()
  {
    m_client.onOperationStarted.Invoke("getPosition");
    var ret = await m_client.XsmClient.call_operation<double>(op_key_getPosition);
    m_client.onOperationEnded.Invoke("getPosition");
    return ret;
  }

  private string op_key_getVelocity;
  public async Task<double> call_getVelocityAsync()
  {
    m_client.onOperationStarted.Invoke("getVelocity");
    var ret = await m_client.XsmClient.call_operation<double>(op_key_getVelocity);
    m_client.onOperationEnded.Invoke("getVelocity");
    return ret;
  }

  private string op_key_setChildBodyPosition;
  /// <summary>
  /// The displacement is the single argument of call_operation, and the int reply is returned as
  /// received.
  /// </summary>
  public async Task<int> call_setChildBodyPositionAsync(global::xde.unity.math.Displacementd arg_1)
  {
    m_client.onOperationStarted.Invoke("setChildBodyPosition");
    var ret = await m_client.XsmClient.call_operation<int,global::xde.unity.math.Displacementd>(op_key_setChildBodyPosition, arg_1);
    m_client.onOperationEnded.Invoke("setChildBodyPosition");
    return ret;
  }

  private string op_key_setDamping;
  public async Task<int> call_setDampingAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setDamping");
    var ret = await m_client.XsmClient.call_operation<int,double>(op_key_setDamping, arg_1);
    m_client.onOperationEnded.Invoke("setDamping");
    return ret;
  }

  private string op_key_setDryFrictionLimit;
  public async Task<int> call_setDryFrictionLimitAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setDryFrictionLimit");
    var ret = await m_client.XsmClient.call_operation<int,double>(op_key_setDryFrictionLimit, arg_1);
    m_client.onOperationEnded.Invoke("setDryFrictionLimit");
    return ret;
  }

  private string op_key_setMaxValue;
  /// <summary>
  /// setMaxValue and setMinValue send one double and return the remote bool reply without change.
  /// </summary>
  public async Task<bool> call_setMaxValueAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setMaxValue");
    var ret = await m_client.XsmClient.call_operation<bool,double>(op_key_setMaxValue, arg_1);
    m_client.onOperationEnded.Invoke("setMaxValue");
    return ret;
  }

  private string op_key_setMinValue;
  public async Task<bool> call_setMinValueAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setMinValue");
    var ret = await m_client.XsmClient.call_operation<bool,double>(op_key_setMinValue, arg_1);
    m_client.onOperationEnded.Invoke("setMinValue");
    return ret;
  }

  private string op_key_setPosition;
  public async Task<int> call_setPositionAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setPosition");
    var ret = await m_client.XsmClient.call_operation<int,double>(op_key_setPosition, arg_1);
    m_client.onOperationEnded.Invoke("setPosition");
    return ret;
  }

  private string op_key_setUseDamping;
  /// <summary>
  /// Each of the three setUse* calls sends one bool and returns the bool reply.
  /// </summary>
  public async Task<bool> call_setUseDampingAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseDamping");
    var ret = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseDamping, arg_1);
    m_client.onOperationEnded.Invoke("setUseDamping");
    return ret;
  }

  private string op_key_setUseMax;
  public async Task<bool> call_setUseMaxAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseMax");
    var ret = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseMax, arg_1);
    m_client.onOperationEnded.Invoke("setUseMax");
    return ret;
  }

  private string op_key_setUseMin;
  public async Task<bool> call_setUseMinAsync(bool arg_1)
  {
    m_client.onOperationStarted.Invoke("setUseMin");
    var ret = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseMin, arg_1);
    m_client.onOperationEnded.Invoke("setUseMin");
    return ret;
  }

  private string op_key_setVelocity;
  public async Task<int> call_setVelocityAsync(double arg_1)
  {
    m_client.onOperationStarted.Invoke("setVelocity");
    var ret = await m_client.XsmClient.call_operation<int,double>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded.Invoke("setVelocity");
    return ret;
  }

  private string op_key_unweld;
  /// <summary>
  /// unweld, weld and welded take no argument, so they use the call_operation overload with only a
  /// result type.
  /// </summary>
  public async Task<bool> call_unweldAsync()
  {
    m_client.onOperationStarted.Invoke("unweld");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
    m_client.onOperationEnded.Invoke("unweld");
    return ret;
  }

  private string op_key_weld;
  public async Task<bool> call_weldAsync()
  {
    m_client.onOperationStarted.Invoke("weld");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_weld);
    m_client.onOperationEnded.Invoke("weld");
    return ret;
  }

  private string op_key_welded;
  /// <summary>
  /// The weld state is fetched remotely on every call; the reply is not kept anywhere in this
  /// object.
  /// </summary>
  public async Task<bool> call_weldedAsync()
  {
    m_client.onOperationStarted.Invoke("welded");
    var ret = await m_client.XsmClient.call_operation<bool>(op_key_welded);
    m_client.onOperationEnded.Invoke("welded");
    return ret;
  }
};
};
