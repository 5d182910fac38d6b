/*
 * Mirrors a remote simulation scene on the client side: public p_ fields hold the scene's solver
 * settings, and size, serialize and deserialize turn them into a nested map with a fixed key order
 * and read them back. The three must stay in step, because size gives the byte count that
 * serialize writes and deserialize reads the same layout by position. The scene id given at
 * construction builds every remote key once, and those keys are shared by write_lmd_max, which
 * publishes LMDmax updates, and by the call_*Async methods, which forward remote operations
 * through the owning client. The client must have registered its components before write_lmd_max
 * sends anything.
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
/// A client component with no sub-components and no references; its only per-instance state is its
/// settings, the component data, the LMDmax publishing state and the keys derived from its id.
/// </summary>
public class Scene: IClientComponent
{
  /// <summary>
  /// No initializer, so it starts false like any C# bool field; unlike the other p_ fields it does
  /// not take a type default_value().
  /// </summary>
  public bool p_autosleep;
  /// <summary>
  /// Read only while the constructor builds the keys, so assigning it later in a subclass would not
  /// change any key already built.
  /// </summary>
  protected long m_id;
  /// <summary>
  /// Supplies the registration flag, the transport used for subscriptions and operations, and the
  /// started/ended events; it must not be null when write_lmd_max or any call_*Async runs.
  /// </summary>
  protected XdeClient m_client;
  /// <summary>
  /// Independent of m_id: it is never part of a key or of the serialized map, and it changes only
  /// through setClientId.
  /// </summary>
  protected int m_client_id;
public long getId()
{
// Returns the id fixed at construction, the same value embedded in every subscription and
// operation key.
return m_id;
}public int getClientId()
{
// Stays 0, the int default, until setClientId is called.
return m_client_id;
}public void setClientId(int id)
{
m_client_id = id;
}public static string Type
{get { return "core/Scene" ;}}
/// <summary>
/// Virtual so a derived type can report its own type name, while the static Type property keeps
/// returning "core/Scene".
/// </summary>
public virtual string getType()
{return Type;}
public void FillComponentData(xde_types.component_data data)
{
  // Stores the given object itself; serialize writes it as the first value of the outer map, and
  // deserialize replaces it with whatever the stream holds.
  m_xsm_component_data = data;
}
/// <summary>
/// Each setting starts at its xde type's default_value(), and serialize sends these defaults until
/// a caller assigns a new value.
/// </summary>
public string p_name = xde_types.xde_string.default_value();
public xde_types.core.gvm_direct_solver p_direct_solver_flag = xde_types.core.xde_gvm_direct_solver.default_value();
public double p_timestep = xde_types.xde_double.default_value();
public xde.unity.math.Vector3d p_vertical_direction_up = xde_types.xde_vector3d.default_value();
public xde.unity.math.Quaterniond p_earth_rotation = xde_types.xde_quaterniond.default_value();
public xde.unity.math.Vector3d p_first_horizontal_direction = xde_types.xde_vector3d.default_value();
public xde.unity.math.Vector3d p_second_horizontal_direction = xde_types.xde_vector3d.default_value();
public bool p_frames_are_left_handed = xde_types.xde_bool.default_value();
public xde_types.core.collision_solver p_CollisionEngine = xde_types.core.xde_collision_solver.default_value();
public double p_LMDmax = xde_types.xde_double.default_value();
public double p_angle_tolerance = xde_types.xde_double.default_value();
public double p_voxel_size = xde_types.xde_double.default_value();
public bool p_embedded = xde_types.xde_bool.default_value();
public bool p_contact_monitoring = xde_types.xde_bool.default_value();
public xde_types.core.timestep_control_mode p_timestep_control_mode = xde_types.core.xde_timestep_control_mode.default_value();
public xde_types.core.contact_restitution_mode p_contact_restitution_mode = xde_types.core.xde_contact_restitution_mode.default_value();
public double p_contact_penalty_stiffness = xde_types.xde_double.default_value();
public int p_gauss_seidel_min_iter = xde_types.xde_int.default_value();
public int p_gauss_seidel_max_iter = xde_types.xde_int.default_value();
public double p_gauss_seidel_linear_position_tolerance = xde_types.xde_double.default_value();
public double p_gauss_seidel_angular_position_tolerance = xde_types.xde_double.default_value();
public double p_gauss_seidel_linear_velocity_tolerance = xde_types.xde_double.default_value();
public double p_gauss_seidel_angular_velocity_tolerance = xde_types.xde_double.default_value();
public string p_persistence_subfolder = xde_types.xde_string.default_value();
/// <summary>
/// Unlike the other parameters, gravity starts at standard gravity instead of the type's default
/// value.
/// </summary>
public double p_gravity = 9.80665;
public bool p_use_velocity_monitoring = xde_types.xde_bool.default_value();
public float p_linear_velocity_threshold = xde_types.xde_float.default_value();
public float p_angular_velocity_threshold = xde_types.xde_float.default_value();
public bool p_enable_temporal_coherency = xde_types.xde_bool.default_value();
public double p_auto_sleep_threshold = xde_types.xde_double.default_value();
public bool p_enable_broadphase = xde_types.xde_bool.default_value();
  /// <summary>
  /// Also the sizing input for the component_data value, so its current content changes what size()
  /// returns.
  /// </summary>
  protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
  /// <summary>
  /// Target of every write_lmd_max send; the suffix sets it apart from the operation keys below.
  /// </summary>
  private string subscription_key_lmd_max;
  private string op_key_add;
  private string op_key_add_contact_law;
  private string op_key_add_contact_material;
  private string op_key_getEarthFrame;
  private string op_key_getLMDThreshold;
  private string op_key_setPhysicalTimeStep;
  public Scene(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;
    // Operation and subscription keys have the form "xsm.core.Scene.<id>.<kind>.<name>", and each
    // is built once from the id given at construction. For example, an id of 7 gives
    // "xsm.core.Scene.7.operation.add".
    subscription_key_lmd_max = "xsm.core.Scene."+m_id.ToString()+".subscribe.lmd_max";
    // getId() returns m_id, which was assigned just above, so this key uses the same id as the
    // subscription key.
    op_key_add = "xsm.core.Scene."+getId().ToString()+".operation.add";
    op_key_add_contact_law = "xsm.core.Scene."+getId().ToString()+".operation.add_contact_law";
    op_key_add_contact_material = "xsm.core.Scene."+getId().ToString()+".operation.add_contact_material";
    op_key_getEarthFrame = "xsm.core.Scene."+getId().ToString()+".operation.getEarthFrame";
    op_key_getLMDThreshold = "xsm.core.Scene."+getId().ToString()+".operation.getLMDThreshold";
    op_key_setPhysicalTimeStep = "xsm.core.Scene."+getId().ToString()+".operation.setPhysicalTimeStep";
  }
  /// <summary>
  /// A new empty list on every call, which matches the empty sub_components map that serialize
  /// writes.
  /// </summary>
  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }
  /// <summary>
  /// Always empty, in line with getSubComponents.
  /// </summary>
  public virtual List<string> getSubComponentsEntities()
  {
    return new List<string>();
  }
  /// <summary>
  /// Adds up the encoded size of every header, key and value that serialize writes, in the same
  /// order, so a caller can allocate a buffer of exactly this length first. In all it counts five
  /// map headers, 37 key strings and 33 values: component_data plus the 32 parameters.
  /// </summary>
  public virtual int size()
  {
    int offset = 0;
    // The outer map always has five entries: component_data, parent, references, sub_components
    // and parameters.
    offset += xsm_headers.headerSize3(5);
    // The key names are held in locals because the size helpers take ref parameters, and C# cannot
    // pass a string literal by ref.
    string key_component_data = "component_data";
    offset += xde_string.size(ref key_component_data);
    // This term depends on the current component data, so the total has to be recomputed after
    // FillComponentData or deserialize.
    offset += xde_component_data.size(ref m_xsm_component_data);
    string key_parent = "parent";
    offset += xde_string.size(ref key_parent);
    // parent, references and sub_components are always written as empty maps, so only their header
    // size counts here.
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_references = "references";
    offset += xde_string.size(ref key_references);
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_sub_components = "sub_components";
    offset += xde_string.size(ref key_sub_components);
    offset += xsm_headers.headerSize3(0); //empty map<string, string>
    string key_parameters = "parameters";
    offset += xde_string.size(ref key_parameters);
    // The parameter count of 32 must equal the number of key/value pairs below and the count
    // passed to serializeMapHeader in serialize.
    offset += xsm_headers.headerSize3(32);
    string key_name = "name";
    offset += xde_string.size(ref key_name);
    // String sizes depend on their content, so the total changes whenever p_name or
    // p_persistence_subfolder changes.
    offset += xde_string.size(ref p_name);
    string key_direct_solver_flag = "direct_solver_flag";
    offset += xde_string.size(ref key_direct_solver_flag);
    offset += xde_gvm_direct_solver.size(ref p_direct_solver_flag);
    string key_timestep = "timestep";
    offset += xde_string.size(ref key_timestep);
    offset += xde_double.size(ref p_timestep);
    string key_vertical_direction_up = "vertical_direction_up";
    offset += xde_string.size(ref key_vertical_direction_up);
    offset += xde_vector3d.size(ref p_vertical_direction_up);
    string key_earth_rotation = "earth_rotation";
    offset += xde_string.size(ref key_earth_rotation);
    offset += xde_quaterniond.size(ref p_earth_rotation);
    string key_first_horizontal_direction = "first_horizontal_direction";
    offset += xde_string.size(ref key_first_horizontal_direction);
    offset += xde_vector3d.size(ref p_first_horizontal_direction);
    string key_second_horizontal_direction = "second_horizontal_direction";
    offset += xde_string.size(ref key_second_horizontal_direction);
    offset += xde_vector3d.size(ref p_second_horizontal_direction);
    string key_frames_are_left_handed = "frames_are_left_handed";
    offset += xde_string.size(ref key_frames_are_left_handed);
    offset += xde_bool.size(ref p_frames_are_left_handed);
    string key_CollisionEngine = "CollisionEngine";
    offset += xde_string.size(ref key_CollisionEngine);
    offset += xde_collision_solver.size(ref p_CollisionEngine);
    string key_LMDmax = "LMDmax";
    offset += xde_string.size(ref key_LMDmax);
    // The size of p_LMDmax, the field, is counted here; values sent through write_lmd_max never
    // change this field.
    offset += xde_double.size(ref p_LMDmax);
    string key_angle_tolerance = "angle_tolerance";
    offset += xde_string.size(ref key_angle_tolerance);
    offset += xde_double.size(ref p_angle_tolerance);
    string key_voxel_size = "voxel_size";
    offset += xde_string.size(ref key_voxel_size);
    offset += xde_double.size(ref p_voxel_size);
    string key_embedded = "embedded";
    offset += xde_string.size(ref key_embedded);
    offset += xde_bool.size(ref p_embedded);
    string key_contact_monitoring = "contact_monitoring";
    offset += xde_string.size(ref key_contact_monitoring);
    offset += xde_bool.size(ref p_contact_monitoring);
    string key_timestep_control_mode = "timestep_control_mode";
    offset += xde_string.size(ref key_timestep_control_mode);
    offset += xde_timestep_control_mode.size(ref p_timestep_control_mode);
    string key_contact_restitution_mode = "contact_restitution_mode";
    offset += xde_string.size(ref key_contact_restitution_mode);
    offset += xde_contact_restitution_mode.size(ref p_contact_restitution_mode);
    string key_contact_penalty_stiffness = "contact_penalty_stiffness";
    offset += xde_string.size(ref key_contact_penalty_stiffness);
    offset += xde_double.size(ref p_contact_penalty_stiffness);
    string key_gauss_seidel_min_iter = "gauss_seidel_min_iter";
    offset += xde_string.size(ref key_gauss_seidel_min_iter);
    offset += xde_int.size(ref p_gauss_seidel_min_iter);
    string key_gauss_seidel_max_iter = "gauss_seidel_max_iter";
    offset += xde_string.size(ref key_gauss_seidel_max_iter);
    offset += xde_int.size(ref p_gauss_seidel_max_iter);
    string key_gauss_seidel_linear_position_tolerance = "gauss_seidel_linear_position_tolerance";
    offset += xde_string.size(ref key_gauss_seidel_linear_position_tolerance);
    offset += xde_double.size(ref p_gauss_seidel_linear_position_tolerance);
    string key_gauss_seidel_angular_position_tolerance = "gauss_seidel_angular_position_tolerance";
    offset += xde_string.size(ref key_gauss_seidel_angular_position_tolerance);
    offset += xde_double.size(ref p_gauss_seidel_angular_position_tolerance);
    string key_gauss_seidel_linear_velocity_tolerance = "gauss_seidel_linear_velocity_tolerance";
    offset += xde_string.size(ref key_gauss_seidel_linear_velocity_tolerance);
    offset += xde_double.size(ref p_gauss_seidel_linear_velocity_tolerance);
    string key_gauss_seidel_angular_velocity_tolerance = "gauss_seidel_angular_velocity_tolerance";
    offset += xde_string.size(ref key_gauss_seidel_angular_velocity_tolerance);
    offset += xde_double.size(ref p_gauss_seidel_angular_velocity_tolerance);
    string key_persistence_subfolder = "persistence_subfolder";
    offset += xde_string.size(ref key_persistence_subfolder);
    offset += xde_string.size(ref p_persistence_subfolder);
    string key_gravity = "gravity";
    offset += xde_string.size(ref key_gravity);
    // Counted like every other double, even while gravity still holds its non-default start value.
    offset += xde_double.size(ref p_gravity);
    string key_use_velocity_monitoring = "use_velocity_monitoring";
    offset += xde_string.size(ref key_use_velocity_monitoring);
    offset += xde_bool.size(ref p_use_velocity_monitoring);
    string key_linear_velocity_threshold = "linear_velocity_threshold";
    offset += xde_string.size(ref key_linear_velocity_threshold);
    offset += xde_float.size(ref p_linear_velocity_threshold);
    string key_angular_velocity_threshold = "angular_velocity_threshold";
    offset += xde_string.size(ref key_angular_velocity_threshold);
    offset += xde_float.size(ref p_angular_velocity_threshold);
    string key_enable_temporal_coherency = "enable_temporal_coherency";
    offset += xde_string.size(ref key_enable_temporal_coherency);
    offset += xde_bool.size(ref p_enable_temporal_coherency);
    // autosleep sits between enable_temporal_coherency and auto_sleep_threshold even though its
    // field is declared first in the class; the position in the map is what counts, so size,
    // serialize and deserialize must keep this same order.
    string key_autosleep = "autosleep";
    offset += xde_string.size(ref key_autosleep);
    offset += xde_bool.size(ref p_autosleep);
    string key_auto_sleep_threshold = "auto_sleep_threshold";
    offset += xde_string.size(ref key_auto_sleep_threshold);
    offset += xde_double.size(ref p_auto_sleep_threshold);
    string key_enable_broadphase = "enable_broadphase";
    offset += xde_string.size(ref key_enable_broadphase);
    offset += xde_bool.size(ref p_enable_broadphase);
    // The sum of every term above; serialize should return this same number for an unchanged
    // object.
    return offset;
  }
  /// <summary>
  /// Writes the scene into dest starting at offset, moving r forward by the count each writer
  /// returns, and returns the number of bytes written. For example, if size() is 300 and offset is
  /// 10, r ends at 310 and the method returns 300. dest must hold at least offset plus size()
  /// bytes.
  /// </summary>
  public virtual int serialize(byte[] dest, int offset)
  {
    int r = offset;
    // Outer map: component_data, then three empty maps, then the parameters map.
    r += xsm_headers.serializeMapHeader(dest, 5, r);
    r += xde_string.serialize(dest, "component_data", r); // key
    // The stored component data object is written as it is now, whether it came from
    // FillComponentData or from deserialize.
    r += xde_component_data.serialize(dest, m_xsm_component_data, r); // value
    r += xde_string.serialize(dest, "parent", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "references", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "sub_components", r); // key
    r += xsm_headers.serializeMapHeader(dest, 0, r); //empty map<string, string> 
    r += xde_string.serialize(dest, "parameters", r); // key
    // This header promises 32 parameter pairs to the reader; changing the list means changing this
    // count and the one in size().
    r += xsm_headers.serializeMapHeader(dest, 32, r);
    // Parameter pairs follow in a fixed order from name to enable_broadphase, and deserialize
    // depends on that order rather than on the key names.
    r += xde_string.serialize(dest, "name", r); // key
    r += xde_string.serialize(dest, p_name, r); // value
    r += xde_string.serialize(dest, "direct_solver_flag", r); // key
    r += xde_gvm_direct_solver.serialize(dest, p_direct_solver_flag, r); // value
    r += xde_string.serialize(dest, "timestep", r); // key
    r += xde_double.serialize(dest, p_timestep, r); // value
    r += xde_string.serialize(dest, "vertical_direction_up", r); // key
    r += xde_vector3d.serialize(dest, p_vertical_direction_up, r); // value
    r += xde_string.serialize(dest, "earth_rotation", r); // key
    r += xde_quaterniond.serialize(dest, p_earth_rotation, r); // value
    r += xde_string.serialize(dest, "first_horizontal_direction", r); // key
    r += xde_vector3d.serialize(dest, p_first_horizontal_direction, r); // value
    r += xde_string.serialize(dest, "second_horizontal_direction", r); // key
    r += xde_vector3d.serialize(dest, p_second_horizontal_direction, r); // value
    r += xde_string.serialize(dest, "frames_are_left_handed", r); // key
    r += xde_bool.serialize(dest, p_frames_are_left_handed, r); // value
    r += xde_string.serialize(dest, "CollisionEngine", r); // key
    r += xde_collision_solver.serialize(dest, p_CollisionEngine, r); // value
    r += xde_string.serialize(dest, "LMDmax", r); // key
    // Writes the p_LMDmax field, which write_lmd_max does not update, so a recent published LMDmax
    // value is not what goes out here.
    r += xde_double.serialize(dest, p_LMDmax, r); // value
    r += xde_string.serialize(dest, "angle_tolerance", r); // key
    r += xde_double.serialize(dest, p_angle_tolerance, r); // value
    r += xde_string.serialize(dest, "voxel_size", r); // key
    r += xde_double.serialize(dest, p_voxel_size, r); // value
    r += xde_string.serialize(dest, "embedded", r); // key
    r += xde_bool.serialize(dest, p_embedded, r); // value
    r += xde_string.serialize(dest, "contact_monitoring", r); // key
    r += xde_bool.serialize(dest, p_contact_monitoring, r); // value
    r += xde_string.serialize(dest, "timestep_control_mode", r); // key
    r += xde_timestep_control_mode.serialize(dest, p_timestep_control_mode, r); // value
    r += xde_string.serialize(dest, "contact_restitution_mode", r); // key
    r += xde_contact_restitution_mode.serialize(dest, p_contact_restitution_mode, r); // value
    r += xde_string.serialize(dest, "contact_penalty_stiffness", r); // key
    r += xde_double.serialize(dest, p_contact_penalty_stiffness, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_min_iter", r); // key
    r += xde_int.serialize(dest, p_gauss_seidel_min_iter, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_max_iter", r); // key
    r += xde_int.serialize(dest, p_gauss_seidel_max_iter, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_linear_position_tolerance", r); // key
    r += xde_double.serialize(dest, p_gauss_seidel_linear_position_tolerance, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_angular_position_tolerance", r); // key
    r += xde_double.serialize(dest, p_gauss_seidel_angular_position_tolerance, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_linear_velocity_tolerance", r); // key
    r += xde_double.serialize(dest, p_gauss_seidel_linear_velocity_tolerance, r); // value
    r += xde_string.serialize(dest, "gauss_seidel_angular_velocity_tolerance", r); // key
    r += xde_double.serialize(dest, p_gauss_seidel_angular_velocity_tolerance, r); // value
    r += xde_string.serialize(dest, "persistence_subfolder", r); // key
    r += xde_string.serialize(dest, p_persistence_subfolder, r); // value
    r += xde_string.serialize(dest, "gravity", r); // key
    // Sends 9.80665 unless a caller or deserialize has changed the field.
    r += xde_double.serialize(dest, p_gravity, r); // value
    r += xde_string.serialize(dest, "use_velocity_monitoring", r); // key
    r += xde_bool.serialize(dest, p_use_velocity_monitoring, r); // value
    r += xde_string.serialize(dest, "linear_velocity_threshold", r); // key
    r += xde_float.serialize(dest, p_linear_velocity_threshold, r); // value
    r += xde_string.serialize(dest, "angular_velocity_threshold", r); // key
    r += xde_float.serialize(dest, p_angular_velocity_threshold, r); // value
    r += xde_string.serialize(dest, "enable_temporal_coherency", r); // key
    r += xde_bool.serialize(dest, p_enable_temporal_coherency, r); // value
    r += xde_string.serialize(dest, "autosleep", r); // key
    r += xde_bool.serialize(dest, p_autosleep, r); // value
    r += xde_string.serialize(dest, "auto_sleep_threshold", r); // key
    r += xde_double.serialize(dest, p_auto_sleep_threshold, r); // value
    r += xde_string.serialize(dest, "enable_broadphase", r); // key
    r += xde_bool.serialize(dest, p_enable_broadphase, r); // value
    // r - offset gives the byte count written by this call alone, not the final position in dest.
    return r - offset;
  }
  /// <summary>
  /// Reads the layout that serialize writes, starting at offset, and returns the number of bytes
  /// consumed. Values are assigned by position: each key string is read and discarded, so the
  /// stream must list the parameters in exactly the order serialize uses and with the same value
  /// types.
  /// </summary>
  public virtual int deserialize(byte[] src, int offset)
  {
    int r = offset;
    int map_length = 0;
    string key_str = "";
    // map_length is overwritten by each header read and never checked, so a map holding a
    // different number of entries is not detected here.
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    // Replaces the stored component data with the object read from the stream.
    r += xde_component_data.deserialize (src, ref m_xsm_component_data, r); //v
    r += xde_string.deserialize(src, ref key_str, r); // k
    // parent, references and sub_components are read as headers only; this assumes each of them is
    // empty, because any entries inside would not be skipped.
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    r += xde_string.deserialize(src, ref key_str, r); // k
    r += xsm_headers.deserializeMapHeader(src, r, ref map_length);
    // Names read from the parameter map go into key, separate from key_str used for the outer map;
    // neither is checked.
    string key = "";
    // From here on each pair is a key read into key and thrown away, then a value read straight
    // into its field.
    r += xde_string.deserialize(src, ref key, r);
    r += xde_string.deserialize (src, ref p_name, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_gvm_direct_solver.deserialize (src, ref p_direct_solver_flag, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_timestep, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_vector3d.deserialize (src, ref p_vertical_direction_up, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_quaterniond.deserialize (src, ref p_earth_rotation, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_vector3d.deserialize (src, ref p_first_horizontal_direction, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_vector3d.deserialize (src, ref p_second_horizontal_direction, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_frames_are_left_handed, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_collision_solver.deserialize (src, ref p_CollisionEngine, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_LMDmax, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_angle_tolerance, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_voxel_size, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_embedded, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_contact_monitoring, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_timestep_control_mode.deserialize (src, ref p_timestep_control_mode, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_contact_restitution_mode.deserialize (src, ref p_contact_restitution_mode, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_contact_penalty_stiffness, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_int.deserialize (src, ref p_gauss_seidel_min_iter, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_int.deserialize (src, ref p_gauss_seidel_max_iter, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_gauss_seidel_linear_position_tolerance, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_gauss_seidel_angular_position_tolerance, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_gauss_seidel_linear_velocity_tolerance, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_gauss_seidel_angular_velocity_tolerance, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_string.deserialize (src, ref p_persistence_subfolder, r);
    r += xde_string.deserialize(src, ref key, r);
    // Overwrites the standard-gravity start value with whatever the stream holds.
    r += xde_double.deserialize (src, ref p_gravity, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_use_velocity_monitoring, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_float.deserialize (src, ref p_linear_velocity_threshold, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_float.deserialize (src, ref p_angular_velocity_threshold, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_enable_temporal_coherency, r);
    r += xde_string.deserialize(src, ref key, r);
    // autosleep is read at the same position serialize wrote it.
    r += xde_bool.deserialize (src, ref p_autosleep, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_double.deserialize (src, ref p_auto_sleep_threshold, r);
    r += xde_string.deserialize(src, ref key, r);
    r += xde_bool.deserialize (src, ref p_enable_broadphase, r);
    // The consumed count lets a caller step to the next item in src.
    return r - offset;
  }
  /// <summary>
  /// Has nothing to resolve, since a scene writes an empty references map and keeps no links to
  /// other components.
  /// </summary>
  public virtual void setup_references()
  {
  }
  public virtual int update_state(byte[] buffer, int offset)
  {
    // A scene carries no per-step state, so this consumes no bytes from the buffer.
    return 0; // no serializable state
  }
  /// <summary>
  /// Starts false and changes only through the Published setter.
  /// </summary>
  private bool new_published=false;
  public bool Published
  {
    get{return new_published;}
    set{new_published = value;}
  }
  /// <summary>
  /// Forces the first send after registration even when the value equals previous_value_lmd_max.
  /// </summary>
  private bool lmd_max_first_write = true;
  /// <summary>
  /// Starts at the double default, so without the first-write flag a first value equal to that
  /// default would never be sent.
  /// </summary>
  private double previous_value_lmd_max = xde_double.default_value();
  /// <summary>
  /// Reused on every send so that checking a value does not allocate a new buffer each call.
  /// </summary>
  private byte[] clone_lmd_max = new byte[255];
  /// <summary>
  /// Sends a new LMDmax value to subscribers. A send happens on the first call, on a forced call,
  /// or whenever the value differs from the last one sent.
  /// </summary>
  public void write_lmd_max(double value, bool force = false)
  {
    // Before the client has registered its components, the call does nothing, and the first-write
    // flag stays set; the first call after registration therefore always sends.
    if(!m_client.ComponentsRegistered)
      return ;

    // NaN never equals itself, so a NaN value gets sent on every call.
    if(force || value!=previous_value_lmd_max || lmd_max_first_write)
    {
      // Cleared before packing, so every later call sends only on change or when forced. For
      // example, 0.5 sends; 0.5 again sends nothing; 0.6 sends; 0.6 with force sends.
      lmd_max_first_write = false;
      // Checked on every call, so the buffer always has room for the packed double.
      int packed_size = xde_double.size(ref value);
      // The 255-byte scratch buffer only grows if the packed double is larger; it never shrinks.
      if (clone_lmd_max.Length < packed_size)  clone_lmd_max = new byte[packed_size];
      // The value is packed and unpacked again before it is stored, so previous_value_lmd_max
      // holds exactly what the wire format keeps. The next comparison then uses the same value a
      // receiver sees.
      xde_double.serialize(clone_lmd_max, value, 0);
      xde_double.deserialize(clone_lmd_max, ref previous_value_lmd_max, 0);
      // The caller's value is sent unchanged; only the stored copy for comparison goes through the
      // pack and unpack round trip.
      m_client.XsmClient.send_subscribe<double>(subscription_key_lmd_max, value);
    }
  }
  //Operation call
  public async Task<double> call_addAsync(
    double arg_1,
    double arg_2)
  {
    // Started and ended events carry the operation name. If the remote call throws, the ended
    // event is never raised, so listeners that pair the two events may see a started event with no
    // matching end.
    m_client.onOperationStarted.Invoke("add");
    // Awaits the remote result for the two doubles sent under this scene's add key, then returns
    // the double it receives.
    double result = await
    m_client.XsmClient.call_operation<double, double, double>(
      op_key_add,
      arg_1,
      arg_2);
    // Raised only after the awaited call completes, so it follows the result and does not fire
    // when the call starts.
    m_client.onOperationEnded.Invoke("add");
    return result;
  }
  //Operation call
  public async Task<bool> call_add_contact_lawAsync(
    contact_law arg_1)
  {
    // Uses the same started/ended pattern as call_addAsync, with this operation's own name.
    m_client.onOperationStarted.Invoke("add_contact_law");
    // Sends one contact_law to the add_contact_law key and returns the boolean the remote side
    // gives back.
    bool result = await
    m_client.XsmClient.call_operation<bool, contact_law>(
      op_key_add_contact_law,
      arg_1);
    m_client.onOperationEnded.Invoke("add_contact_law");
    return result;
  }
  //Operation call
  public async Task<bool> call_add_contact_materialAsync(
    string arg_1)
  {
    m_client.onOperationStarted.Invoke("add_contact_material");
    // Sends the material as a plain string; the method returns the remote boolean and changes
    // nothing on this object.
    bool result = await
    m_client.XsmClient.call_operation<bool, string>(
      op_key_add_contact_material,
      arg_1);
    m_client.onOperationEnded.Invoke("add_contact_material");
    return result;
  }
  //Operation call
  public async Task<Displacementd> call_getEarthFrameAsync()
  {
    m_client.onOperationStarted.Invoke("getEarthFrame");
    // Takes no arguments; only the key names the operation, and a Displacementd comes back.
    Displacementd result = await
    m_client.XsmClient.call_operation<Displacementd>(
      op_key_getEarthFrame);
    m_client.onOperationEnded.Invoke("getEarthFrame");
    return result;
  }
  //Operation call
  public async Task<double> call_getLMDThresholdAsync()
  {
    m_client.onOperationStarted.Invoke("getLMDThreshold");
    // Reads the threshold from the remote side; it neither updates p_LMDmax nor affects the LMDmax
    // publishing state.
    double result = await
    m_client.XsmClient.call_operation<double>(
      op_key_getLMDThreshold);
    m_client.onOperationEnded.Invoke("getLMDThreshold");
    return result;
  }
  //Operation call
  public async Task<bool> call_setPhysicalTimeStepAsync(
    double arg_1)
  {
    m_client.onOperationStarted.Invoke("setPhysicalTimeStep");
    // Sends the new time step and returns the remote boolean, but p_timestep on this object keeps
    // its old value, so a later serialize still writes the old one.
    bool result = await
    m_client.XsmClient.call_operation<bool, double>(
      op_key_setPhysicalTimeStep,
      arg_1);
    m_client.onOperationEnded.Invoke("setPhysicalTimeStep");
    return result;
  }
}
}
