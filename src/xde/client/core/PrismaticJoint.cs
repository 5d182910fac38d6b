/*
 * Client-side proxy for a prismatic joint component: it keeps the joint's parameters in public
 * fields, converts them to and from a nested binary map, and forwards remote operations through
 * the owning client. The constructor builds one operation key per remote operation from the
 * component id, and every call_*Async method sends its key through m_client.XsmClient, bracketed
 * by start and end notifications to the client. size, serialize and deserialize all walk the same
 * five top-level entries (component_data, parent, references, sub_components, parameters) in the
 * same order. Because of this, size gives the byte count serialize will write for the current
 * field values, and deserialize can read back what serialize wrote.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using xde_types;
using xde_types.core;
using xde.unity.math;
using xde.unity.geometry;
using libxsm_cs;
using xsm;
using xsm.serialization.msgpack;
using xde;
using xde.client.core;


namespace xde.client.core
{
  /// <summary>
  /// Joint with one sliding degree of freedom, layered on UnitJoint; the parent's own data is
  /// carried as the nested "parent" entry in the serialized map.
  /// </summary>
  public class PrismaticJoint : UnitJoint
  {
    /// <summary>
    /// Fixed type tag, exposed both statically and through the getType override so a type lookup
    /// can work with or without an instance.
    /// </summary>
    public static string Type { get { return "core/PrismaticJoint"; } }
    public override string getType() { return Type; }

    /// <summary>
    /// Stores the given component_data as the value written under "component_data"; a later
    /// deserialize replaces it with the decoded value.
    /// </summary>
    public void FillComponentData(component_data data) { m_xsm_component_data = data; }
    /**  xde_types::vector3d */
    public Vector3d p_axis = xde_vector3d.default_value();
    /**  xde_types::double */
    public double p_initial_position = xde_double.default_value();
    /**  xde_types::double */
    public double p_initial_velocity = xde_double.default_value();
    /**  xde_types::double */
    public double p_reference_position = xde_double.default_value();
    /**  xde_types::core::limit_data */
    public limit_data p_limits = xde_limit_data.default_value();
    /**  xde_types::core::tolerance_data */
    public tolerance_data p_tolerance = xde_tolerance_data.default_value();
    /**  xde_types::bool */
    public bool p_use_damping = xde_bool.default_value();
    /**  xde_types::double */
    public double p_damping = xde_double.default_value();
    /**  xde_types::bool */
    public bool p_use_friction = xde_bool.default_value();
    /**  xde_types::double */
    public double p_dry_friction_limit = xde_double.default_value();
    /**  xde_types::bool */
    public bool p_weld_at_start = xde_bool.default_value();

    /// <summary>
    /// Each key has the form "xsm.core.PrismaticJoint.&lt;id&gt;.operation.&lt;name&gt;". For id 7,
    /// the getPosition key is "xsm.core.PrismaticJoint.7.operation.getPosition".
    /// </summary>
    public PrismaticJoint(XdeClient client, long id): base(client,id)
    {
       // Keys are built once here from getId(), so the matching call_*Async methods need no string
       // work per call.
       op_key_getPosition =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.getPosition"  ;
       op_key_getVelocity =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.getVelocity"  ;
       op_key_setChildBodyPosition =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setChildBodyPosition"  ;
       op_key_setDamping =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setDamping"  ;
       op_key_setDryFrictionLimit =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setDryFrictionLimit"  ;
       op_key_setMaxValue =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setMaxValue"  ;
       op_key_setMinValue =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setMinValue"  ;
       op_key_setPosition =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setPosition"  ;
       op_key_setUseDamping =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setUseDamping"  ;
       op_key_setUseMax =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setUseMax"  ;
       op_key_setUseMin =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setUseMin"  ;
       op_key_setVelocity =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.setVelocity"  ;
       op_key_unweld =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.unweld"  ;
       op_key_weld =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.weld"  ;
       op_key_welded =  "xsm.core.PrismaticJoint." + getId().ToString() + ".operation.welded"  ;
      
    }

    /// <summary>
    /// Per-instance operation keys, one for each call_*Async method, set only in the constructor.
    /// </summary>
    private string op_key_getPosition;
    private string op_key_getVelocity;
    private string op_key_setChildBodyPosition;
    private string op_key_setDamping;
    private string op_key_setDryFrictionLimit;
    private string op_key_setMaxValue;
    private string op_key_setMinValue;
    private string op_key_setPosition;
    private string op_key_setUseDamping;
    private string op_key_setUseMax;
    private string op_key_setUseMin;
    private string op_key_setVelocity;
    private string op_key_unweld;
    private string op_key_weld;
    private string op_key_welded;

      /// <summary>
      /// A prismatic joint declares no sub-components; a new empty list is returned on each call,
      /// so callers may change it freely.
      /// </summary>
      public override List<IClientComponent> getSubComponents()
      {
        return new List<IClientComponent>();
      }

      /// <summary>
      /// No sub-component entities either, which matches the empty "sub_components" map that
      /// serialize writes.
      /// </summary>
      public override List<string> getSubComponentsEntities()
      {
        return new List<string>();
      }

    /// <summary>
    /// Adds up the encoded size of each key and value in exactly the layout serialize writes. Any
    /// entry added to or removed from serialize must be mirrored here, or the measured size will
    /// not match the bytes written.
    /// </summary>
    public override int size()
    {
      int sum = 0;
      // Header for a map of 5 entries; the count must equal the number of top-level blocks below.
      sum += xsm_headers.headerSize3(5);
      {
        string key = "component_data";
        sum +=  xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data) ;
      }
      
      {
        string key = "parent";
        // The parent's fields are measured by base.size() and nested as the value of "parent".
        sum +=  xde_string.size(ref key) + base.size() ;
      }
      
      {
        string key = "references";
        // references and sub_components cost only their key plus an empty map header (0 entries).
        sum +=  xde_string.size(ref key) + xsm_headers.headerSize3(0) ;
      }
      
      {
        string key = "sub_components";
        sum +=  xde_string.size(ref key) + xsm_headers.headerSize3(0) ;
      }
      
      {
        string key = "parameters";
        // The parameters map holds 11 entries. This count, the one in serialize and the number of
        // field blocks read in deserialize must stay equal when a parameter is added.
        sum +=  xde_string.size(ref key) + xsm_headers.headerSize3(11) ;
      {
        string param_key = "axis";
        sum +=  xde_string.size(ref param_key) + xde_vector3d.size(ref p_axis) ;
      }
      
      {
        string param_key = "initial_position";
        sum +=  xde_string.size(ref param_key) + xde_double.size(ref p_initial_position) ;
      }
      
      {
        string param_key = "initial_velocity";
        sum +=  xde_string.size(ref param_key) + xde_double.size(ref p_initial_velocity) ;
      }
      
      {
        string param_key = "reference_position";
        sum +=  xde_string.size(ref param_key) + xde_double.size(ref p_reference_position) ;
      }
      
      {
        string param_key = "limits";
        sum +=  xde_string.size(ref param_key) + xde_limit_data.size(ref p_limits) ;
      }
      
      {
        string param_key = "tolerance";
        sum +=  xde_string.size(ref param_key) + xde_tolerance_data.size(ref p_tolerance) ;
      }
      
      {
        string param_key = "use_damping";
        sum +=  xde_string.size(ref param_key) + xde_bool.size(ref p_use_damping) ;
      }
      
      {
        string param_key = "damping";
        sum +=  xde_string.size(ref param_key) + xde_double.size(ref p_damping) ;
      }
      
      {
        string param_key = "use_friction";
        sum +=  xde_string.size(ref param_key) + xde_bool.size(ref p_use_friction) ;
      }
      
      {
        string param_key = "dry_friction_limit";
        sum +=  xde_string.size(ref param_key) + xde_double.size(ref p_dry_friction_limit) ;
      }
      
      {
        string param_key = "weld_at_start";
        sum +=  xde_string.size(ref param_key) + xde_bool.size(ref p_weld_at_start) ;
      }
      }
      return sum;
    }

    /// <summary>
    /// Writes into dest starting at offset and returns the number of bytes written. Each helper
    /// returns its own byte count, which moves cursor forward, so the order of calls sets the byte
    /// layout.
    /// </summary>
    public override int serialize(byte[] dest, int offset) {
    int cursor = offset;
    // The top-level map header declares 5 entries, matching the five key/value pairs written
    // below.
    cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);
    {
        string key = "component_data";
      cursor += xde_string.serialize(dest, key, cursor);
      cursor += xde_component_data.serialize(dest, m_xsm_component_data, cursor);
      
    }
    {
        string key = "parent";
      cursor += xde_string.serialize(dest, key, cursor);
      // The base class writes its own fields at the current cursor as the value of "parent".
      cursor += base.serialize(dest, cursor);
      
    }
    {
        string key = "references";
      cursor += xde_string.serialize(dest, key, cursor);
      // Written as an empty map: this component serializes no references.
      cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
      
    }
    {
        string key = "sub_components";
      cursor += xde_string.serialize(dest, key, cursor);
      cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
      
    }
    {
        string key = "parameters";
      cursor += xde_string.serialize(dest, key, cursor);
      // The parameters map header declares 11 pairs; the pairs follow in the fixed order axis,
      // initial_position, initial_velocity, reference_position, limits, tolerance, use_damping,
      // damping, use_friction, dry_friction_limit, weld_at_start.
      cursor += xsm_headers.serializeMapHeader(dest, 11, cursor);
      {
        string param_key = "axis";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_vector3d.serialize(dest, p_axis, cursor);
      
      }
      {
        string param_key = "initial_position";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_double.serialize(dest, p_initial_position, cursor);
      
      }
      {
        string param_key = "initial_velocity";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_double.serialize(dest, p_initial_velocity, cursor);
      
      }
      {
        string param_key = "reference_position";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_double.serialize(dest, p_reference_position, cursor);
      
      }
      {
        string param_key = "limits";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_limit_data.serialize(dest, p_limits, cursor);
      
      }
      {
        string param_key = "tolerance";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_tolerance_data.serialize(dest, p_tolerance, cursor);
      
      }
      {
        string param_key = "use_damping";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_bool.serialize(dest, p_use_damping, cursor);
      
      }
      {
        string param_key = "damping";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_double.serialize(dest, p_damping, cursor);
      
      }
      {
        string param_key = "use_friction";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_bool.serialize(dest, p_use_friction, cursor);
      
      }
      {
        string param_key = "dry_friction_limit";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_double.serialize(dest, p_dry_friction_limit, cursor);
      
      }
      {
        string param_key = "weld_at_start";
      cursor += xde_string.serialize(dest, param_key, cursor);
      cursor += xde_bool.serialize(dest, p_weld_at_start, cursor);
      
      }
      
    }
    
      
      // Returns the length written rather than the end position, so a caller can add it to its own
      // cursor.
      return cursor - offset;
    }

    /// <summary>
    /// Reads fields by position only: each key string is decoded into a local so the cursor moves
    /// past it, but its text is never compared. The source bytes must therefore list entries in
    /// exactly the order serialize writes them.
    /// </summary>
    public override int deserialize(byte[] src, int offset) {
    int cursor = offset;
    int n = 0;
    // n receives each map header's entry count in turn; the reads below follow a fixed sequence
    // and do not loop on n.
    cursor += xsm_headers.deserializeMapHeader(src, cursor, ref n);
    {
        string key2 = "";
      cursor += xde_string.deserialize(src, ref key2, cursor);
      // Replaces the stored component_data with the decoded value.
      cursor += xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);
      
    }
    {
        string key3 = "";
      cursor += xde_string.deserialize(src, ref key3, cursor);
      // The base class decodes its own fields from the nested "parent" value and reports how many
      // bytes it used.
      cursor += base.deserialize(src, cursor);
      
    }
    {
        string key4 = "";
      cursor += xde_string.deserialize(src, ref key4, cursor);
      // serialize writes references and sub_components as empty maps, so only their headers are
      // consumed here.
      cursor += xsm_headers.deserializeMapHeader(src, cursor, ref n);
      
    }
    {
        string key5 = "";
      cursor += xde_string.deserialize(src, ref key5, cursor);
      cursor += xsm_headers.deserializeMapHeader(src, cursor, ref n);
      
    }
    {
        string key6 = "";
      cursor += xde_string.deserialize(src, ref key6, cursor);
      // After the parameters header, the 11 values are read straight into the p_* fields in
      // serialize's order.
      cursor += xsm_headers.deserializeMapHeader(src, cursor, ref n);
      
      {
        string key8 = "";
      	cursor += xde_string.deserialize(src, ref key8, cursor);
      cursor += xde_vector3d.deserialize(src, ref p_axis, cursor);
      
      }
      {
        string key10 = "";
      	cursor += xde_string.deserialize(src, ref key10, cursor);
      cursor += xde_double.deserialize(src, ref p_initial_position, cursor);
      
      }
      {
        string key12 = "";
      	cursor += xde_string.deserialize(src, ref key12, cursor);
      cursor += xde_double.deserialize(src, ref p_initial_velocity, cursor);
      
      }
      {
        string key14 = "";
      	cursor += xde_string.deserialize(src, ref key14, cursor);
      cursor += xde_double.deserialize(src, ref p_reference_position, cursor);
      
      }
      {
        string key16 = "";
      	cursor += xde_string.deserialize(src, ref key16, cursor);
      cursor += xde_limit_data.deserialize(src, ref p_limits, cursor);
      
      }
      {
        string key18 = "";
      	cursor += xde_string.deserialize(src, ref key18, cursor);
      cursor += xde_tolerance_data.deserialize(src, ref p_tolerance, cursor);
      
      }
      {
        string key20 = "";
      	cursor += xde_string.deserialize(src, ref key20, cursor);
      cursor += xde_bool.deserialize(src, ref p_use_damping, cursor);
      
      }
      {
        string key22 = "";
      	cursor += xde_string.deserialize(src, ref key22, cursor);
      cursor += xde_double.deserialize(src, ref p_damping, cursor);
      
      }
      {
        string key24 = "";
      	cursor += xde_string.deserialize(src, ref key24, cursor);
      cursor += xde_bool.deserialize(src, ref p_use_friction, cursor);
      
      }
      {
        string key26 = "";
      	cursor += xde_string.deserialize(src, ref key26, cursor);
      cursor += xde_double.deserialize(src, ref p_dry_friction_limit, cursor);
      
      }
      {
        string key28 = "";
      	cursor += xde_string.deserialize(src, ref key28, cursor);
      cursor += xde_bool.deserialize(src, ref p_weld_at_start, cursor);
      
      }
      
    }
    
    
    // Bytes consumed from src, so the caller can move on to the next record.
    return cursor - offset;
    }

    /// <summary>
    /// The joint holds no references of its own, so it only lets the base class resolve its
    /// references.
    /// </summary>
    public override void setup_references()
    {
      
      
      
      base.setup_references();
    }

    /// <summary>
    /// Reads nothing from buffer and reports 0 bytes consumed, so a caller's offset stays where it
    /// was.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
      
      
      
      return 0;
    }




    /// <summary>
    /// Backing flag for Published.
    /// </summary>
    private bool new_published;

    /// <summary>
    /// Plain stored flag; nothing in this class reads it.
    /// </summary>
    public bool Published
    {
      get {return new_published;}
      set {
        new_published = value;
      }
    }

/// <summary>
/// Each operation method follows the same pattern: notify the client that the named operation
/// started, await the remote call by its precomputed key, notify the end, then return the remote
/// result. If the awaited call throws, the end notification is skipped and the exception reaches
/// the caller.
/// </summary>
public async Task<double> call_getPositionAsync(){
    m_client.onOperationStarted("getPosition");
    // Operations without arguments use the single-type-parameter overload, which gives only the
    // result type.
    var result = await m_client.XsmClient.call_operation<double>(op_key_getPosition);
    m_client.onOperationEnded("getPosition");
    return result;
}

/// <summary>
/// Same pattern as getPosition, using the getVelocity key and returning a double.
/// </summary>
public async Task<double> call_getVelocityAsync(){
    m_client.onOperationStarted("getVelocity");
    var result = await m_client.XsmClient.call_operation<double>(op_key_getVelocity);
    m_client.onOperationEnded("getVelocity");
    return result;
}

/// <summary>
/// Sends a Displacementd argument and returns the remote int result unchanged.
/// </summary>
public async Task<int> call_setChildBodyPositionAsync(Displacementd arg_1){
    m_client.onOperationStarted("setChildBodyPosition");
    var result = await m_client.XsmClient.call_operation<int,Displacementd>(op_key_setChildBodyPosition, arg_1);
    m_client.onOperationEnded("setChildBodyPosition");
    return result;
}

/// <summary>
/// Argument overloads take the result type first and the argument type second.
/// </summary>
public async Task<int> call_setDampingAsync(double arg_1){
    m_client.onOperationStarted("setDamping");
    var result = await m_client.XsmClient.call_operation<int,double>(op_key_setDamping, arg_1);
    m_client.onOperationEnded("setDamping");
    return result;
}

public async Task<int> call_setDryFrictionLimitAsync(double arg_1){
    m_client.onOperationStarted("setDryFrictionLimit");
    var result = await m_client.XsmClient.call_operation<int,double>(op_key_setDryFrictionLimit, arg_1);
    m_client.onOperationEnded("setDryFrictionLimit");
    return result;
}

/// <summary>
/// setMaxValue and setMinValue send a double bound and return the remote bool.
/// </summary>
public async Task<bool> call_setMaxValueAsync(double arg_1){
    m_client.onOperationStarted("setMaxValue");
    var result = await m_client.XsmClient.call_operation<bool,double>(op_key_setMaxValue, arg_1);
    m_client.onOperationEnded("setMaxValue");
    return result;
}

public async Task<bool> call_setMinValueAsync(double arg_1){
    m_client.onOperationStarted("setMinValue");
    var result = await m_client.XsmClient.call_operation<bool,double>(op_key_setMinValue, arg_1);
    m_client.onOperationEnded("setMinValue");
    return result;
}

public async Task<int> call_setPositionAsync(double arg_1){
    m_client.onOperationStarted("setPosition");
    var result = await m_client.XsmClient.call_operation<int,double>(op_key_setPosition, arg_1);
    m_client.onOperationEnded("setPosition");
    return result;
}

/// <summary>
/// The flag setters (setUseDamping, setUseMax, setUseMin) send one bool and return the remote bool
/// result.
/// </summary>
public async Task<bool> call_setUseDampingAsync(bool arg_1){
    m_client.onOperationStarted("setUseDamping");
    var result = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseDamping, arg_1);
    m_client.onOperationEnded("setUseDamping");
    return result;
}

public async Task<bool> call_setUseMaxAsync(bool arg_1){
    m_client.onOperationStarted("setUseMax");
    var result = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseMax, arg_1);
    m_client.onOperationEnded("setUseMax");
    return result;
}

public async Task<bool> call_setUseMinAsync(bool arg_1){
    m_client.onOperationStarted("setUseMin");
    var result = await m_client.XsmClient.call_operation<bool,bool>(op_key_setUseMin, arg_1);
    m_client.onOperationEnded("setUseMin");
    return result;
}

/// <summary>
/// Sends a double and returns the remote int, like setPosition.
/// </summary>
public async Task<int> call_setVelocityAsync(double arg_1){
    m_client.onOperationStarted("setVelocity");
    var result = await m_client.XsmClient.call_operation<int,double>(op_key_setVelocity, arg_1);
    m_client.onOperationEnded("setVelocity");
    return result;
}

/// <summary>
/// weld and unweld take no argument and return the remote bool result.
/// </summary>
public async Task<bool> call_unweldAsync(){
    m_client.onOperationStarted("unweld");
    var result = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
    m_client.onOperationEnded("unweld");
    return result;
}

public async Task<bool> call_weldAsync(){
    m_client.onOperationStarted("weld");
    var result = await m_client.XsmClient.call_operation<bool>(op_key_weld);
    m_client.onOperationEnded("weld");
    return result;
}

/// <summary>
/// Returns the remote bool answer from the welded operation.
/// </summary>
public async Task<bool> call_weldedAsync(){
    m_client.onOperationStarted("welded");
    var result = await m_client.XsmClient.call_operation<bool>(op_key_welded);
    m_client.onOperationEnded("welded");
    return result;
}

  }
}
