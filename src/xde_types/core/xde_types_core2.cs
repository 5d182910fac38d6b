/*
 * Defines option enums and plain data records for beams, wires, contacts and joints, each record
 * paired with an xde_ class that encodes it as a MessagePack array. A record is written as an
 * array header holding its field count, then its fields in declaration order. The byte-array
 * methods size, serialize and deserialize must agree on that order and on the byte count. Write
 * and Read form a separate Stream path through Registry's generic per-type writers. default_value
 * and random_value build instances, and each record compares by field value.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types.core
{
    /// <summary>
    /// Where an attach point holds a beam: at its start or end node, at a node index, at a proportion of its length, or at the node nearest a position.
    /// </summary>
    public enum beam_attach_mode : int
    {
        /// <summary>
        /// The members carry explicit int values. Any cast of this enum to int yields these
        /// numbers, so renumbering a member changes what code that stores or compares the number
        /// sees.
        /// </summary>
        Start = 0,
        End = 1,
        /// <summary>
        /// This member keeps its upper-case name. Only its position in the numbering, 2, matters to
        /// code that casts it.
        /// </summary>
        BEAM_ATTACH_BY_INDEX = 2,
        Proportion = 3,
        Pos = 4
    }

    /// <summary>
    /// How the reference of a beam is given: by its two end positions (straight) or by the displacement of every node.
    /// </summary>
    public enum beam_configuration : int
    {
        /// <summary>
        /// The value default_value returns and also default(beam_configuration), because it is 0.
        /// </summary>
        Straight = 0,
        /// <summary>
        /// random_value returns this member, so a round-trip test with it exercises a value other
        /// than the default.
        /// </summary>
        NonOriented = 1,
        // the removed reference by the positions of the nodes (converted to displacements where met)
        configuration_positions = 2
    }

    /// <summary>
    /// Encodes beam_configuration as its underlying int.
    /// </summary>
    public class xde_beam_configuration : ISerializer<beam_configuration>
    {
        /// <summary>
        /// The int passes through a local because size takes a ref, and a cast expression cannot be
        /// passed by ref. The enum always takes exactly the bytes its underlying int would.
        /// </summary>
        public static int size(ref beam_configuration value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Mirrors the int rule, so the enum counts as fixed size exactly when xde_int does. Record
        /// serializers containing this enum chain on this value in their own fixedSize checks.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Writes the enum as its int at offset and returns the byte count from xde_int. Callers
        /// add that count to their running offset, so the next field starts right after it.
        /// </summary>
        public static int serialize(byte[] dest, beam_configuration value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Reads an int and casts it back. C# allows the cast for any int, so a number outside the
        /// members, such as 9, comes back as an unnamed beam_configuration value with no error. The
        /// return value is the bytes consumed, as with serialize.
        /// </summary>
        public static int deserialize(byte[] src, ref beam_configuration value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (beam_configuration)temp;
            return res;
        }

        /// <summary>
        /// The Stream path does not call xde_int. It hands the enum to Registry's generic enum
        /// writer, which chooses the encoding.
        /// </summary>
        public void Write(Stream dest, beam_configuration value)
        {
            Registry.WriteEnum<beam_configuration>(dest, value);
        }

        /// <summary>
        /// Fills value in place through the ref, using Registry's enum reader, the counterpart of
        /// Write.
        /// </summary>
        public void Read(Stream src, ref beam_configuration value)
        {
            Registry.ReadEnum<beam_configuration>(src, ref value);
        }

        /// <summary>
        /// Instance member required by ISerializer. It forwards to the static default_value so both
        /// routes give the same default.
        /// </summary>
        public beam_configuration DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Straight, numbered 0, the same value a zeroed field of this enum would hold.
        /// </summary>
        public static beam_configuration default_value()
        {
            return beam_configuration.Straight;
        }

        /// <summary>
        /// Always the same member, never actually random. This keeps tests deterministic while
        /// differing from default_value.
        /// </summary>
        public static beam_configuration random_value()
        {
            return beam_configuration.NonOriented;
        }
    }

    /// <summary>
    /// Stiffnesses of a beam given as is (diagonal) or computed from the layers of its composition.
    /// </summary>
    public enum beam_stiffness_computation_mode : int
    {
        /// <summary>
        /// The members are numbered 0 and 1. The serializer below sends these numbers through
        /// xde_int, so renumbering changes the encoded value.
        /// </summary>
        diagonal = 0,
        TIMOSHENKO = 1
    }

    /// <summary>
    /// Encodes beam_stiffness_computation_mode as its underlying int.
    /// </summary>
    public class xde_beam_stiffness_computation_mode : ISerializer<beam_stiffness_computation_mode>
    {
        /// <summary>
        /// Sized as its int via a local, since a cast cannot be passed by ref. The result equals
        /// what xde_int.size gives for 0 or 1.
        /// </summary>
        public static int size(ref beam_stiffness_computation_mode value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// True exactly when xde_int is fixed size. The record serializers that embed this enum
        /// read this value.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Encodes the mode as int 0 or 1 and returns the bytes written so the caller can advance
        /// its offset.
        /// </summary>
        public static int serialize(byte[] dest, beam_stiffness_computation_mode value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Decodes an int and casts it. An encoded 2 would give an unnamed mode value rather than
        /// an error, because the cast does not check the members.
        /// </summary>
        public static int deserialize(byte[] src, ref beam_stiffness_computation_mode value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (beam_stiffness_computation_mode)temp;
            return res;
        }

        /// <summary>
        /// Stream-based write through Registry.WriteEnum. It is independent of serialize above.
        /// </summary>
        public void Write(Stream dest, beam_stiffness_computation_mode value)
        {
            Registry.WriteEnum<beam_stiffness_computation_mode>(dest, value);
        }

        /// <summary>
        /// Overwrites value through the ref with the enum Registry reads from src.
        /// </summary>
        public void Read(Stream src, ref beam_stiffness_computation_mode value)
        {
            Registry.ReadEnum<beam_stiffness_computation_mode>(src, ref value);
        }

        /// <summary>
        /// Returns diagonal through the static default_value.
        /// </summary>
        public beam_stiffness_computation_mode DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// diagonal, numbered 0, matches the zero value of the enum.
        /// </summary>
        public static beam_stiffness_computation_mode default_value()
        {
            return beam_stiffness_computation_mode.diagonal;
        }

        /// <summary>
        /// Fixed at TIMOSHENKO so a round-trip test checks a non-zero member.
        /// </summary>
        public static beam_stiffness_computation_mode random_value()
        {
            return beam_stiffness_computation_mode.TIMOSHENKO;
        }
    }

    /// <summary>
    /// Stiffnesses of a wire given as is or computed from Young's modulus.
    /// </summary>
    public enum wire_stiffness_computation_mode : int
    {
        /// <summary>
        /// Diagonal is 0 and Composition is 1. These ints are what
        /// xde_wire_stiffness_computation_mode writes.
        /// </summary>
        Diagonal = 0,
        Composition = 1
    }

    /// <summary>
    /// Encodes wire_stiffness_computation_mode as its underlying int.
    /// </summary>
    public class xde_wire_stiffness_computation_mode : ISerializer<wire_stiffness_computation_mode>
    {
        /// <summary>
        /// The enum is widened to an int local because xde_int.size needs a ref argument. The size
        /// is that of the int.
        /// </summary>
        public static int size(ref wire_stiffness_computation_mode value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Defers to xde_int, so this enum is fixed size exactly when ints are.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Serializes the mode as its int. The returned count lets the caller place the following
        /// field.
        /// </summary>
        public static int serialize(byte[] dest, wire_stiffness_computation_mode value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Reads into a zeroed int, then casts it to the enum. A value like 4 is kept as an unnamed
        /// member, because the cast does not validate it.
        /// </summary>
        public static int deserialize(byte[] src, ref wire_stiffness_computation_mode value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (wire_stiffness_computation_mode)temp;
            return res;
        }

        /// <summary>
        /// Uses the Registry enum writer for streams instead of the byte-array encoder.
        /// </summary>
        public void Write(Stream dest, wire_stiffness_computation_mode value)
        {
            Registry.WriteEnum<wire_stiffness_computation_mode>(dest, value);
        }

        /// <summary>
        /// Replaces value with the enum read from the stream.
        /// </summary>
        public void Read(Stream src, ref wire_stiffness_computation_mode value)
        {
            Registry.ReadEnum<wire_stiffness_computation_mode>(src, ref value);
        }

        /// <summary>
        /// ISerializer entry point that forwards to the static default.
        /// </summary>
        public wire_stiffness_computation_mode DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Diagonal, the 0 member.
        /// </summary>
        public static wire_stiffness_computation_mode default_value()
        {
            return wire_stiffness_computation_mode.Diagonal;
        }

        /// <summary>
        /// Returns Composition, the non-default member, for tests.
        /// </summary>
        public static wire_stiffness_computation_mode random_value()
        {
            return wire_stiffness_computation_mode.Composition;
        }
    }

    /// <summary>
    /// How the reference of a wire is given: by its two ends or by the position of every node.
    /// </summary>
    public enum wire_configuration : int
    {
        /// <summary>
        /// wire_pos_config is 0 and wire_disp_config is 1. These numbers travel as ints through
        /// xde_wire_configuration.
        /// </summary>
        wire_pos_config = 0,
        wire_disp_config = 1
    }

    /// <summary>
    /// Encodes wire_configuration as its underlying int.
    /// </summary>
    public class xde_wire_configuration : ISerializer<wire_configuration>
    {
        /// <summary>
        /// Sizes the configuration as the int it casts to. The local exists only because size needs
        /// a ref.
        /// </summary>
        public static int size(ref wire_configuration value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Fixed size follows xde_int.fixedSize.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Writes the configuration's int at offset and returns the bytes written.
        /// </summary>
        public static int serialize(byte[] dest, wire_configuration value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Decodes an int and casts it. Any int is accepted, so values other than 0 and 1 become
        /// unnamed configurations.
        /// </summary>
        public static int deserialize(byte[] src, ref wire_configuration value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (wire_configuration)temp;
            return res;
        }

        /// <summary>
        /// Stream variant that goes through Registry's enum writer.
        /// </summary>
        public void Write(Stream dest, wire_configuration value)
        {
            Registry.WriteEnum<wire_configuration>(dest, value);
        }

        /// <summary>
        /// Reads the configuration from the stream into the ref argument.
        /// </summary>
        public void Read(Stream src, ref wire_configuration value)
        {
            Registry.ReadEnum<wire_configuration>(src, ref value);
        }

        /// <summary>
        /// Same result as the static default_value.
        /// </summary>
        public wire_configuration DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// wire_pos_config, which is 0 and so equals default(wire_configuration).
        /// </summary>
        public static wire_configuration default_value()
        {
            return wire_configuration.wire_pos_config;
        }

        /// <summary>
        /// Always wire_disp_config, giving tests a value distinct from the default.
        /// </summary>
        public static wire_configuration random_value()
        {
            return wire_configuration.wire_disp_config;
        }
    }

    /// <summary>
    /// Interaction of two collision groups: the scene default (contact), no contact, or interference only (detected, not solved).
    /// </summary>
    public enum collision_mode : int
    {
        /// <summary>
        /// Explicit ints 0 to 2. MODE_CONTACT is 0, so a zeroed field of this enum reads as
        /// MODE_CONTACT.
        /// </summary>
        MODE_CONTACT = 0,
        MODE_NONE = 1,
        MODE_INTERFERENCE = 2
    }

    /// <summary>
    /// Friction law of a contact, in the order of its popup: no friction, Coulomb, Coulomb-Contensou, which adds the friction from the rotation speed.
    /// </summary>
    public enum contact_friction_law : int
    {
        /// <summary>
        /// law_none, numbered 0, is also the value default_value returns below.
        /// </summary>
        law_none = 0,
        law_coulomb = 1,
        law_coulomb_contensou = 2
    }

    /// <summary>
    /// Encodes contact_friction_law as its underlying int.
    /// </summary>
    public class xde_contact_friction_law : ISerializer<contact_friction_law>
    {
        /// <summary>
        /// Size of the law's int. The local copy lets the cast value be passed by ref.
        /// </summary>
        public static int size(ref contact_friction_law value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Follows xde_int. xde_advanced_contact_law.fixedSize checks this flag for its
        /// friction_law field.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Encodes the law as 0, 1 or 2 and returns the bytes written. xde_advanced_contact_law
        /// calls this for its third field.
        /// </summary>
        public static int serialize(byte[] dest, contact_friction_law value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Reads an int and casts it. An encoded 3 would yield an unnamed law, since the cast does
        /// not check the range.
        /// </summary>
        public static int deserialize(byte[] src, ref contact_friction_law value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (contact_friction_law)temp;
            return res;
        }

        /// <summary>
        /// Stream path through Registry.WriteEnum, used when a contact law is written to a Stream.
        /// </summary>
        public void Write(Stream dest, contact_friction_law value)
        {
            Registry.WriteEnum<contact_friction_law>(dest, value);
        }

        /// <summary>
        /// Reads the law from the stream into value.
        /// </summary>
        public void Read(Stream src, ref contact_friction_law value)
        {
            Registry.ReadEnum<contact_friction_law>(src, ref value);
        }

        /// <summary>
        /// Forwards to the static default_value.
        /// </summary>
        public contact_friction_law DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// law_none, numbered 0. advanced_contact_law.default_value uses it for friction_law.
        /// </summary>
        public static contact_friction_law default_value()
        {
            return contact_friction_law.law_none;
        }

        /// <summary>
        /// law_coulomb, so random advanced_contact_law values carry a non-zero friction law.
        /// </summary>
        public static contact_friction_law random_value()
        {
            return contact_friction_law.law_coulomb;
        }
    }

    /// <summary>
    /// Normal law of a contact: Hertz condition or normalized (law_compliant: an elastic reaction to penetration).
    /// </summary>
    public enum contact_normal_law : int
    {
        /// <summary>
        /// XCN_HERTZ_CONDITION is 0 and law_compliant is 1. These ints are what the serializer
        /// below writes.
        /// </summary>
        XCN_HERTZ_CONDITION = 0,
        law_compliant = 1
    }

    /// <summary>
    /// Encodes contact_normal_law as its underlying int.
    /// </summary>
    public class xde_contact_normal_law : ISerializer<contact_normal_law>
    {
        /// <summary>
        /// Sized as the int it casts to. The local is needed for the ref parameter.
        /// </summary>
        public static int size(ref contact_normal_law value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Fixed size exactly when xde_int is. xde_advanced_contact_law checks this for normal_law.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Writes the normal law as its int and returns the bytes used.
        /// </summary>
        public static int serialize(byte[] dest, contact_normal_law value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Casts whatever int is read, so values other than 0 and 1 survive as unnamed laws.
        /// </summary>
        public static int deserialize(byte[] src, ref contact_normal_law value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (contact_normal_law)temp;
            return res;
        }

        /// <summary>
        /// Stream encoding via Registry's enum writer.
        /// </summary>
        public void Write(Stream dest, contact_normal_law value)
        {
            Registry.WriteEnum<contact_normal_law>(dest, value);
        }

        /// <summary>
        /// Reads the normal law from the stream into value.
        /// </summary>
        public void Read(Stream src, ref contact_normal_law value)
        {
            Registry.ReadEnum<contact_normal_law>(src, ref value);
        }

        /// <summary>
        /// ISerializer default, the same as default_value().
        /// </summary>
        public contact_normal_law DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// XCN_HERTZ_CONDITION, the 0 member.
        /// </summary>
        public static contact_normal_law default_value()
        {
            return contact_normal_law.XCN_HERTZ_CONDITION;
        }

        /// <summary>
        /// law_compliant, so random contact laws carry the non-default normal law.
        /// </summary>
        public static contact_normal_law random_value()
        {
            return contact_normal_law.law_compliant;
        }
    }

    /// <summary>
    /// Mode of a joint controller: toward a desired position (proportional gain), a desired velocity (derived gain),
    /// both, or along a trajectory from an initial desired position at a desired velocity.
    /// </summary>
    public enum coupling_mode : int
    {
        /// <summary>
        /// PROPORTIONAL is 0. The four members are numbered 0 to 3 in the order they are declared.
        /// </summary>
        PROPORTIONAL = 0,
        COMMANDED = 1,
        PROPORTIONAL_AND_COMMANDED = 2,
        PROPORTIONAL_SINE_WAVE = 3
    }

    /// <summary>
    /// Encodes coupling_mode as its underlying int.
    /// </summary>
    public class xde_coupling_mode : ISerializer<coupling_mode>
    {
        /// <summary>
        /// Sizes the mode as its int through a local, because the size method takes a ref.
        /// </summary>
        public static int size(ref coupling_mode value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Follows the fixed-size rule of xde_int.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Encodes the mode as its int, 0 to 3, and returns the bytes written.
        /// </summary>
        public static int serialize(byte[] dest, coupling_mode value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// The int read is cast without a range check, so 7 becomes an unnamed coupling_mode.
        /// </summary>
        public static int deserialize(byte[] src, ref coupling_mode value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (coupling_mode)temp;
            return res;
        }

        /// <summary>
        /// Writes the mode to a stream through Registry's enum support.
        /// </summary>
        public void Write(Stream dest, coupling_mode value)
        {
            Registry.WriteEnum<coupling_mode>(dest, value);
        }

        /// <summary>
        /// Reads the mode from a stream into value.
        /// </summary>
        public void Read(Stream src, ref coupling_mode value)
        {
            Registry.ReadEnum<coupling_mode>(src, ref value);
        }

        /// <summary>
        /// Instance forwarder to the static default.
        /// </summary>
        public coupling_mode DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// PROPORTIONAL, numbered 0.
        /// </summary>
        public static coupling_mode default_value()
        {
            return coupling_mode.PROPORTIONAL;
        }

        /// <summary>
        /// Always COMMANDED, a fixed non-default member for tests.
        /// </summary>
        public static coupling_mode random_value()
        {
            return coupling_mode.COMMANDED;
        }
    }

    /// <summary>
    /// Where the server keeps persistences (body data computed once).
    /// </summary>
    public enum persistence_mode : int
    {
        /// <summary>
        /// scene is 0 and scene_cascade is 1. No serializer in this file handles this enum.
        /// </summary>
        scene = 0,
        scene_cascade = 1
    }

    /// <summary>
    /// Where a grasp manipulator holds a body: at its center, at a given frame (the grasp offset), or where it was when attached (attach_offset).
    /// </summary>
    public enum grasp_offset_mode : int
    {
        /// <summary>
        /// object_center is 0, so a zeroed grasp_offset_mode means object_center.
        /// </summary>
        object_center = 0,
        gom_centered_at_frame = 1,
        attach_offset = 2
    }

    /// <summary>
    /// Kind of intersection query of a collision group.
    /// </summary>
    public enum intersect_query_type : int
    {
        /// <summary>
        /// The only member, numbered 0. Default and random values of this enum are therefore the
        /// same.
        /// </summary>
        INTERSECT_BOOL_MESH_QUERY = 0
    }

    /// <summary>
    /// Encodes intersect_query_type as its underlying int.
    /// </summary>
    public class xde_intersect_query_type : ISerializer<intersect_query_type>
    {
        /// <summary>
        /// Sized as an int. The single member 0 always takes the size xde_int reports for 0.
        /// </summary>
        public static int size(ref intersect_query_type value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Fixed size follows xde_int.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Writes 0 for the only member. Any other value cast in would be written as its own int.
        /// </summary>
        public static int serialize(byte[] dest, intersect_query_type value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Casts the decoded int, so a non-zero int yields an unnamed query type.
        /// </summary>
        public static int deserialize(byte[] src, ref intersect_query_type value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (intersect_query_type)temp;
            return res;
        }

        /// <summary>
        /// Stream path through Registry.WriteEnum.
        /// </summary>
        public void Write(Stream dest, intersect_query_type value)
        {
            Registry.WriteEnum<intersect_query_type>(dest, value);
        }

        /// <summary>
        /// Reads the query type from the stream into value.
        /// </summary>
        public void Read(Stream src, ref intersect_query_type value)
        {
            Registry.ReadEnum<intersect_query_type>(src, ref value);
        }

        /// <summary>
        /// Returns INTERSECT_BOOL_MESH_QUERY through default_value.
        /// </summary>
        public intersect_query_type DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// The only member, which is also 0.
        /// </summary>
        public static intersect_query_type default_value()
        {
            return intersect_query_type.INTERSECT_BOOL_MESH_QUERY;
        }

        /// <summary>
        /// The enum has one member, so random_value cannot differ from default_value here.
        /// </summary>
        public static intersect_query_type random_value()
        {
            return intersect_query_type.INTERSECT_BOOL_MESH_QUERY;
        }
    }

    /// <summary>
    /// A layer of a beam: Young's modulus (Pa), Poisson ratio and outer radius.
    /// </summary>
    public class beam_material
    {
        /// <summary>
        /// Three doubles, in the order the serializer writes them: young, poisson, radius.
        /// </summary>
        public double young;
        public double poisson;
        public double radius;

        /// <summary>
        /// Compares the three doubles through object.Equals, which boxes them and uses
        /// Double.Equals. Two NaN values therefore count as equal, unlike with ==.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_material
                && Equals(this.young, ((beam_material)other).young)
                && Equals(this.poisson, ((beam_material)other).poisson)
                && Equals(this.radius, ((beam_material)other).radius);
        }
        /// <summary>
        /// XORs the field hashes. XOR ignores order, so swapping young and poisson keeps the hash;
        /// equal objects still always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.young.GetHashCode() ^ this.poisson.GetHashCode() ^ this.radius.GetHashCode();
        }
        /// <summary>
        /// Casting to object makes the null tests compare references instead of calling this
        /// operator again. Two nulls are equal, one null against a non-null is not, and two
        /// non-nulls fall through to Equals.
        /// </summary>
        public static bool operator ==(beam_material l, beam_material r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree, including for nulls.
        /// </summary>
        public static bool operator !=(beam_material l, beam_material r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes beam_material as a three-element array: young, poisson, radius. Every method of this
    /// class must keep that count and order.
    /// </summary>
    public class xde_beam_material : ISerializer<xde_types.core.beam_material>
    {
        /// <summary>
        /// Total = header for 3 entries + the three double sizes. If a double encoded as D bytes,
        /// the result would be headerSize3(3) + 3·D. _value must be non-null, because its fields
        /// are passed by ref.
        /// </summary>
        public static int size(ref xde_types.core.beam_material _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_double.size(ref _value.young);
            res += xde_types.xde_double.size(ref _value.poisson);
            res += xde_types.xde_double.size(ref _value.radius);
            return res;
        }
        /// <summary>
        /// Writes the header, then each double at offset + res, where res is the running total. The
        /// return value is the full byte count, which should equal size(ref value). dest must have
        /// room for that many bytes past offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_material value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_double.serialize(dest, value.young, offset + res);
            res += xde_types.xde_double.serialize(dest, value.poisson, offset + res);
            res += xde_types.xde_double.serialize(dest, value.radius, offset + res);
            return res;
        }
        /// <summary>
        /// Reads into the instance the caller supplies, or into a fresh default when it is null.
        /// Collection deserializers pass list slots here by ref and rely on this to fill them.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_material _value, int offset)
        {
            int res = 0;
            int n = 0;
            // A null target is replaced through the ref, so the caller's variable or array slot
            // then holds the new object.
            if (_value == null)
                _value = default_value();
            // Consumes the array header to advance the offset. The three doubles are then read in
            // the order serialize wrote them.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.young, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.poisson, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.radius, offset + res);
            return res;
        }
        /// <summary>
        /// Each check mirrors one field in order. The result is true only when all three field
        /// encoders are fixed size. xde_beam_composition.size then multiplies the first element's
        /// size by the count instead of summing each element.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All three doubles come from xde_double.default_value. xde_beam_composition uses this to
        /// fill new list slots.
        /// </summary>
        public static xde_types.core.beam_material default_value()
        {
            var res = new xde_types.core.beam_material();
            res.young = xde_types.xde_double.default_value();
            res.poisson = xde_types.xde_double.default_value();
            res.radius = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Each field gets its own xde_double.random_value(). xde_beam_composition.random_value
        /// calls this three times.
        /// </summary>
        public static xde_types.core.beam_material random_value()
        {
            var res = new xde_types.core.beam_material();
            res.young = xde_types.xde_double.random_value();
            res.poisson = xde_types.xde_double.random_value();
            res.radius = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form of serialize: a 3-entry header, then each double through
        /// Registry.Write&lt;double&gt;, in the same order.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_material value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<double>(dest, value.young);
            Registry.Write<double>(dest, value.poisson);
            Registry.Write<double>(dest, value.radius);
        }
        /// <summary>
        /// Fills an existing instance in place, so value must be non-null. The field order matches
        /// Write.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_material value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.young);
            Registry.Read<double>(src, ref value.poisson);
            Registry.Read<double>(src, ref value.radius);
        }
        /// <summary>
        /// Instance entry point required by ISerializer, forwarding to the static default_value.
        /// </summary>
        public xde_types.core.beam_material DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// The layers of a beam.
    /// </summary>
    public class beam_composition
    {
        /// <summary>
        /// The layers in order. The serializer writes them as one counted array, and it writes a
        /// null list the same way as an empty one.
        /// </summary>
        public XSMList<xde_types.core.beam_material> materials;

        /// <summary>
        /// Compares the layers element by element with SequenceEqual, so order matters and each
        /// pair is compared with beam_material.Equals. materials is used directly and must be
        /// non-null on this side.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_composition
                && this.materials.SequenceEqual(((beam_composition)other).materials);
        }
        /// <summary>
        /// Folds in the hash of the materials list object, with a null list counting as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.materials == null ? 0 : this.materials.GetHashCode());
        }
        /// <summary>
        /// The object casts keep the null tests from calling this operator again. Non-null pairs
        /// use Equals.
        /// </summary>
        public static bool operator ==(beam_composition l, beam_composition r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(beam_composition l, beam_composition r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a one-element array whose single entry is the materials array. The outer header
    /// therefore always counts 1.
    /// </summary>
    public class xde_beam_composition : ISerializer<xde_types.core.beam_composition>
    {
        /// <summary>
        /// Adds the outer header for 1 entry, then the list header and elements. It must count
        /// exactly what serialize writes: for example, with 3 layers it adds headerSize3(1) +
        /// headerSize3(3) + three beam_material sizes.
        /// </summary>
        public static int size(ref xde_types.core.beam_composition _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            // A null list is sized as an empty array header, because serialize writes a zero count
            // for it.
            if (_value.materials != null)
            {
                res += xsm_headers.headerSize3(_value.materials.Count);
                if (_value.materials.Count > 0)
                {
                    // When every beam_material encodes to the same size, one element's size times
                    // the count gives the total without visiting each element. For example, 4
                    // layers of S bytes each add 4·S.
                    if (xde_types.core.xde_beam_material.fixedSize)
                    {
                        xde_types.core.beam_material _tmp = _value.materials[0];
                        res += _value.materials.Count * xde_types.core.xde_beam_material.size(ref _tmp);
                    }
                    else
                    {
                        // For variable-size elements, each layer is sized on its own.
                        for (int i = 0; i < _value.materials.Count; i++)
                        {
                            xde_types.core.beam_material _tmp = _value.materials[i];
                            res += xde_types.core.xde_beam_material.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Header for a zero-length array. This keeps a null list and an empty list the
                // same size, matching serialize.
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the one-entry outer header, then the count and each layer in order. The return
        /// value is the total bytes and should equal size(ref value).
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_composition value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as count 0, so the reader gets an empty list rather than
            // null.
            int materials_count = value.materials == null ? 0 : value.materials.Count;
            res += xsm_headers.serializeArrayHeader(dest, materials_count, offset + res);
            for (int i = 0; i < materials_count; i++)
            {
                res += xde_types.core.xde_beam_material.serialize(dest, value.materials[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Deserializes into the caller's instance and list where it can, so storage already
        /// allocated is reused rather than rebuilt. The steps are: read the outer header, read the
        /// count, make sure the list has room, set Count, then decode each layer in place.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_composition _value, int offset)
        {
            int res = 0;
            int n = 0;
            // A null target is replaced through the ref by a default instance, which already has
            // an empty list.
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int materials_count = 0;
            // The element count comes from the inner array header. Everything below sizes the list
            // to this number.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref materials_count);
            // With no list yet, it creates one with room for the count and puts a default layer in
            // every slot. The in-place decode below then always finds an object to fill.
            if (_value.materials == null)
            {
                _value.materials = new XSMList<xde_types.core.beam_material>(materials_count);
                for (int i = 0; i < materials_count; i++)
                {
                    _value.materials[i] = xde_types.core.xde_beam_material.default_value();
                }
            }
            else if (_value.materials.Capacity < materials_count)
            {
                int prev = _value.materials.Capacity;
                _value.materials.Capacity = materials_count;
                for (int i = prev; i < materials_count; i++)
                {
                    _value.materials[i] = xde_types.core.xde_beam_material.default_value();
                }
            }
            // Sets the logical length to the count read. When the list already had enough
            // capacity, this can shrink or grow it without allocating. For example, capacity 8
            // with count 3 just sets Count to 3.
            _value.materials.Count = materials_count;
            for (int i = 0; i < materials_count; i++)
            {
                // Passes the backing array slot by ref, so each layer is decoded into the object
                // already there, or into a new one stored straight into Data[i].
                res += xde_types.core.xde_beam_material.deserialize(src, ref _value.materials.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// The list's length varies with the data, so the record is never fixed size. Containing
        /// serializers must then size it element by element.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Starts with an empty, non-null list, so Equals and in-place deserialization work on
        /// defaults.
        /// </summary>
        public static xde_types.core.beam_composition default_value()
        {
            var res = new xde_types.core.beam_composition();
            res.materials = new XSMList<xde_types.core.beam_material>();
            return res;
        }
        /// <summary>
        /// Builds exactly three random layers. The capacity passed at construction matches the
        /// three Add calls.
        /// </summary>
        public static xde_types.core.beam_composition random_value()
        {
            var res = new xde_types.core.beam_composition();
            res.materials = new XSMList<xde_types.core.beam_material>(3);
            for (int i = 0; i < 3; i++) { res.materials.Add(xde_types.core.xde_beam_material.random_value()); }
            return res;
        }
        /// <summary>
        /// Stream form: a header for 1 entry, then the list through Registry's XSMList writer,
        /// which writes the count and elements.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_composition value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.core.beam_material>>(dest, value.materials);
        }
        /// <summary>
        /// Skips the outer header, then lets Registry read the list into value.materials. value
        /// must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_composition value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.core.beam_material>>(src, ref value.materials);
        }
        public xde_types.core.beam_composition DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Compression of the published node positions: nodes aligned within angle_tolerance (rad) are skipped, at most max_skip in a row.
    /// </summary>
    public class beam_compression
    {
        /// <summary>
        /// Field order here is the wire order: enabled, angle_tolerance, then max_skip.
        /// </summary>
        public bool enabled;
        public double angle_tolerance;
        public int max_skip;

        /// <summary>
        /// Compares each field through object.Equals, so for the double a NaN equals a NaN.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_compression
                && Equals(this.enabled, ((beam_compression)other).enabled)
                && Equals(this.angle_tolerance, ((beam_compression)other).angle_tolerance)
                && Equals(this.max_skip, ((beam_compression)other).max_skip);
        }
        /// <summary>
        /// XOR of the three field hashes. Equal records always give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.enabled.GetHashCode() ^ this.angle_tolerance.GetHashCode() ^ this.max_skip.GetHashCode();
        }
        /// <summary>
        /// The casts to object avoid calling this operator again when testing for null. Two nulls
        /// are equal.
        /// </summary>
        public static bool operator ==(beam_compression l, beam_compression r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Always the opposite of ==.
        /// </summary>
        public static bool operator !=(beam_compression l, beam_compression r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a three-element array: bool, double, int.
    /// </summary>
    public class xde_beam_compression : ISerializer<xde_types.core.beam_compression>
    {
        /// <summary>
        /// Header for 3 entries plus the sizes of a bool, a double and an int. _value must be
        /// non-null.
        /// </summary>
        public static int size(ref xde_types.core.beam_compression _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_bool.size(ref _value.enabled);
            res += xde_types.xde_double.size(ref _value.angle_tolerance);
            res += xde_types.xde_int.size(ref _value.max_skip);
            return res;
        }
        /// <summary>
        /// Writes the header, then enabled, angle_tolerance and max_skip, each at the running
        /// offset. Returns the bytes written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_compression value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.enabled, offset + res);
            res += xde_types.xde_double.serialize(dest, value.angle_tolerance, offset + res);
            res += xde_types.xde_int.serialize(dest, value.max_skip, offset + res);
            return res;
        }
        /// <summary>
        /// Fills the given instance, or a new default when it is null, reading the three fields
        /// back in the order they were written.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_compression _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.enabled, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.angle_tolerance, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.max_skip, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the bool, double and int encoders are all fixed size. In that case every
        /// beam_compression encodes to the same length.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each field takes the default of its type's serializer.
        /// </summary>
        public static xde_types.core.beam_compression default_value()
        {
            var res = new xde_types.core.beam_compression();
            res.enabled = xde_types.xde_bool.default_value();
            res.angle_tolerance = xde_types.xde_double.default_value();
            res.max_skip = xde_types.xde_int.default_value();
            return res;
        }
        /// <summary>
        /// Each field gets a value from its own type's random_value.
        /// </summary>
        public static xde_types.core.beam_compression random_value()
        {
            var res = new xde_types.core.beam_compression();
            res.enabled = xde_types.xde_bool.random_value();
            res.angle_tolerance = xde_types.xde_double.random_value();
            res.max_skip = xde_types.xde_int.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 3-entry header, then the three fields through Registry's typed writers.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_compression value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<bool>(dest, value.enabled);
            Registry.Write<double>(dest, value.angle_tolerance);
            Registry.Write<int>(dest, value.max_skip);
        }
        /// <summary>
        /// Reads the header, then the fields in Write's order, into the existing non-null instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_compression value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.enabled);
            Registry.Read<double>(src, ref value.angle_tolerance);
            Registry.Read<int>(src, ref value.max_skip);
        }
        /// <summary>
        /// ISerializer default, the same as default_value().
        /// </summary>
        public xde_types.core.beam_compression DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Node positions of a beam; when compressed, skipped[i] nodes were left out after positions[i].
    /// </summary>
    public class beam_positions
    {
        /// <summary>
        /// One NormalizedDisplacement per node that was sent. When compressed is set, skipped is
        /// the matching list of how many nodes were left out after each entry.
        /// </summary>
        public XSMList<xde_types.NormalizedDisplacement> positions;
        /// <summary>
        /// Carried as a plain bool. The serializer does not change the lists according to it.
        /// </summary>
        public bool compressed;
        /// <summary>
        /// Written as its own counted int array after compressed. The serializer does not require
        /// its length to match positions.
        /// </summary>
        public XSMList<int> skipped;

        /// <summary>
        /// Compares both lists element by element in order, and compressed by value. Both lists
        /// must be non-null on this side, because SequenceEqual is called on them directly.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_positions
                && this.positions.SequenceEqual(((beam_positions)other).positions)
                && Equals(this.compressed, ((beam_positions)other).compressed)
                && this.skipped.SequenceEqual(((beam_positions)other).skipped);
        }
        /// <summary>
        /// Combines the hashes of the two list objects (0 for null) with compressed's hash by XOR.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode()) ^ this.compressed.GetHashCode() ^ (this.skipped == null ? 0 : this.skipped.GetHashCode());
        }
        /// <summary>
        /// The null checks go through object so this operator does not call itself.
        /// </summary>
        public static bool operator ==(beam_positions l, beam_positions r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(beam_positions l, beam_positions r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a three-element array: the positions array, the compressed bool, then the
    /// skipped array.
    /// </summary>
    public class xde_beam_positions : ISerializer<xde_types.core.beam_positions>
    {
        /// <summary>
        /// Sums the outer header for 3 entries, the positions array, the bool and the skipped
        /// array. For example, 2 positions and 2 skipped counts add two list headers, 2
        /// displacement sizes, 1 bool and 2 int sizes.
        /// </summary>
        public static int size(ref xde_types.core.beam_positions _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            // A null positions list is counted as an empty array header, as serialize writes count
            // 0 for it.
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    // When NormalizedDisplacement encodes to a constant size, the total is the
                    // count times the first element's size.
                    if (xde_types.xde_NormalizedDisplacement.fixedSize)
                    {
                        xde_types.NormalizedDisplacement _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_NormalizedDisplacement.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise each displacement is sized on its own.
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde_types.NormalizedDisplacement _tmp = _value.positions[i];
                            res += xde_types.xde_NormalizedDisplacement.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // An empty array header stands in for a null positions list.
                res += xsm_headers.headerSize3(0);
            }
            // The bool sits between the two arrays, in the same place serialize writes it.
            res += xde_types.xde_bool.size(ref _value.compressed);
            // The skipped list is sized the same way as positions, with null treated as empty.
            if (_value.skipped != null)
            {
                res += xsm_headers.headerSize3(_value.skipped.Count);
                if (_value.skipped.Count > 0)
                {
                    // Ints of constant encoded size let count × one size stand in for the sum.
                    if (xde_types.xde_int.fixedSize)
                    {
                        int _tmp = _value.skipped[0];
                        res += _value.skipped.Count * xde_types.xde_int.size(ref _tmp);
                    }
                    else
                    {
                        // For variable-length ints, each value is sized on its own.
                        for (int i = 0; i < _value.skipped.Count; i++)
                        {
                            int _tmp = _value.skipped[i];
                            res += xde_types.xde_int.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // A null skipped list is counted as an empty array header.
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the outer header, the positions array, compressed, then the skipped array, all at
        /// the running offset. Returns the total bytes written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_positions value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            // A null positions list is written as an empty array.
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_NormalizedDisplacement.serialize(dest, value.positions[i], offset + res);
            }
            res += xde_types.xde_bool.serialize(dest, value.compressed, offset + res);
            // A null skipped list is written as count 0 too, so it reads back as an empty list.
            int skipped_count = value.skipped == null ? 0 : value.skipped.Count;
            res += xsm_headers.serializeArrayHeader(dest, skipped_count, offset + res);
            for (int i = 0; i < skipped_count; i++)
            {
                res += xde_types.xde_int.serialize(dest, value.skipped[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the three fields into the caller's instance. Each list is resized in place and
        /// its elements are decoded directly into the backing array.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_positions _value, int offset)
        {
            int res = 0;
            int n = 0;
            // A null target is replaced by a default whose two lists are already non-null.
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // With no positions list, it allocates one for the count and fills every slot with a
            // default displacement before the in-place decode.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde_types.NormalizedDisplacement>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_NormalizedDisplacement.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_NormalizedDisplacement.default_value();
                }
            }
            // The logical length becomes exactly the count read, whether that is more or fewer
            // than before.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                // Decodes each displacement straight into Data[i] by ref, without a temporary
                // copy.
                res += xde_types.xde_NormalizedDisplacement.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            // compressed is read here, between the arrays, matching serialize.
            res += xde_types.xde_bool.deserialize(src, ref _value.compressed, offset + res);
            int skipped_count = 0;
            // The skipped count comes from its own array header and is independent of
            // positions_count.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref skipped_count);
            // As with positions: a new list of defaults when null, or growth with defaults for the
            // new slots when too small.
            if (_value.skipped == null)
            {
                _value.skipped = new XSMList<int>(skipped_count);
                for (int i = 0; i < skipped_count; i++)
                {
                    _value.skipped[i] = xde_types.xde_int.default_value();
                }
            }
            else if (_value.skipped.Capacity < skipped_count)
            {
                int prev = _value.skipped.Capacity;
                _value.skipped.Capacity = skipped_count;
                for (int i = prev; i < skipped_count; i++)
                {
                    _value.skipped[i] = xde_types.xde_int.default_value();
                }
            }
            // Sets skipped's length to its decoded count, such as 0 when the sender had a null
            // list.
            _value.skipped.Count = skipped_count;
            for (int i = 0; i < skipped_count; i++)
            {
                // Decodes each int in place into the backing array.
                res += xde_types.xde_int.deserialize(src, ref _value.skipped.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because both lists vary in length.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Both lists start empty rather than null, and compressed takes the bool default.
        /// </summary>
        public static xde_types.core.beam_positions default_value()
        {
            var res = new xde_types.core.beam_positions();
            res.positions = new XSMList<xde_types.NormalizedDisplacement>();
            res.compressed = xde_types.xde_bool.default_value();
            res.skipped = new XSMList<int>();
            return res;
        }
        /// <summary>
        /// Three random positions and three random skipped counts, with a random compressed flag.
        /// </summary>
        public static xde_types.core.beam_positions random_value()
        {
            var res = new xde_types.core.beam_positions();
            res.positions = new XSMList<xde_types.NormalizedDisplacement>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_NormalizedDisplacement.random_value()); }
            res.compressed = xde_types.xde_bool.random_value();
            res.skipped = new XSMList<int>(3);
            for (int i = 0; i < 3; i++) { res.skipped.Add(xde_types.xde_int.random_value()); }
            return res;
        }
        /// <summary>
        /// Stream form: a 3-entry header, positions and skipped through Registry's XSMList writers,
        /// and compressed between them.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_positions value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<XSMList<xde_types.NormalizedDisplacement>>(dest, value.positions);
            Registry.Write<bool>(dest, value.compressed);
            Registry.Write<XSMList<int>>(dest, value.skipped);
        }
        /// <summary>
        /// Reads the fields in Write's order into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_positions value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.NormalizedDisplacement>>(src, ref value.positions);
            Registry.Read<bool>(src, ref value.compressed);
            Registry.Read<XSMList<int>>(src, ref value.skipped);
        }
        public xde_types.core.beam_positions DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Node velocities of a beam.
    /// </summary>
    public class beam_velocities
    {
        /// <summary>
        /// One Twist per node, written as a single counted array.
        /// </summary>
        public XSMList<xde.unity.math.Twist> velocities;

        /// <summary>
        /// Element-by-element comparison of the Twist lists, in order. velocities must be non-null
        /// on this side.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_velocities
                && this.velocities.SequenceEqual(((beam_velocities)other).velocities);
        }
        /// <summary>
        /// Hash of the list object, or 0 when it is null.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.velocities == null ? 0 : this.velocities.GetHashCode());
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(beam_velocities l, beam_velocities r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(beam_velocities l, beam_velocities r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a one-element array holding the velocities array.
    /// </summary>
    public class xde_beam_velocities : ISerializer<xde_types.core.beam_velocities>
    {
        /// <summary>
        /// Outer header for 1 entry, then the list header and the Twist sizes. A null list costs
        /// only an empty header.
        /// </summary>
        public static int size(ref xde_types.core.beam_velocities _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.velocities != null)
            {
                res += xsm_headers.headerSize3(_value.velocities.Count);
                if (_value.velocities.Count > 0)
                {
                    // A fixed Twist encoding allows count × size. For example, 5 twists of T bytes
                    // each add 5·T.
                    if (xde_types.xde_twistd.fixedSize)
                    {
                        xde.unity.math.Twist _tmp = _value.velocities[0];
                        res += _value.velocities.Count * xde_types.xde_twistd.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise each Twist is sized on its own.
                        for (int i = 0; i < _value.velocities.Count; i++)
                        {
                            xde.unity.math.Twist _tmp = _value.velocities[i];
                            res += xde_types.xde_twistd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for a null list, as serialize writes.
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the one-entry header, the count and each Twist. A null list goes out with count
        /// 0.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_velocities value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            int velocities_count = value.velocities == null ? 0 : value.velocities.Count;
            res += xsm_headers.serializeArrayHeader(dest, velocities_count, offset + res);
            for (int i = 0; i < velocities_count; i++)
            {
                res += xde_types.xde_twistd.serialize(dest, value.velocities[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the caller's instance, reusing its list storage when the capacity is
        /// enough.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_velocities _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int velocities_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref velocities_count);
            // Creates the list with default Twists in every slot when it is missing.
            if (_value.velocities == null)
            {
                _value.velocities = new XSMList<xde.unity.math.Twist>(velocities_count);
                for (int i = 0; i < velocities_count; i++)
                {
                    _value.velocities[i] = xde_types.xde_twistd.default_value();
                }
            }
            else if (_value.velocities.Capacity < velocities_count)
            {
                int prev = _value.velocities.Capacity;
                _value.velocities.Capacity = velocities_count;
                for (int i = prev; i < velocities_count; i++)
                {
                    _value.velocities[i] = xde_types.xde_twistd.default_value();
                }
            }
            // The list's length is set to the decoded count before the elements are read.
            _value.velocities.Count = velocities_count;
            for (int i = 0; i < velocities_count; i++)
            {
                // Each Twist is decoded in place into the backing array slot.
                res += xde_types.xde_twistd.deserialize(src, ref _value.velocities.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Never fixed size, because the list length varies.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Starts with an empty, non-null list.
        /// </summary>
        public static xde_types.core.beam_velocities default_value()
        {
            var res = new xde_types.core.beam_velocities();
            res.velocities = new XSMList<xde.unity.math.Twist>();
            return res;
        }
        /// <summary>
        /// Three random Twists.
        /// </summary>
        public static xde_types.core.beam_velocities random_value()
        {
            var res = new xde_types.core.beam_velocities();
            res.velocities = new XSMList<xde.unity.math.Twist>(3);
            for (int i = 0; i < 3; i++) { res.velocities.Add(xde_types.xde_twistd.random_value()); }
            return res;
        }
        /// <summary>
        /// Stream form: a 1-entry header, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_velocities value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde.unity.math.Twist>>(dest, value.velocities);
        }
        /// <summary>
        /// Reads the header, then the list into value.velocities.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_velocities value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Twist>>(src, ref value.velocities);
        }
        public xde_types.core.beam_velocities DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// The whole state of a beam: weight, node positions, reference node positions and velocities.
    /// </summary>
    public class beam_state_complete
    {
        /// <summary>
        /// Written first, before the three lists.
        /// </summary>
        public bool weight_enabled;
        /// <summary>
        /// The lists have no length tie in the serializer: positions, ref_positions and velocities
        /// each carry their own count.
        /// </summary>
        public XSMList<xde.unity.math.Displacementd> positions;
        public XSMList<xde.unity.math.Displacementd> ref_positions;
        public XSMList<xde.unity.math.Twist> velocities;

        /// <summary>
        /// weight_enabled is compared by value, and each list element by element in order. All
        /// three lists must be non-null on this side.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_state_complete
                && Equals(this.weight_enabled, ((beam_state_complete)other).weight_enabled)
                && this.positions.SequenceEqual(((beam_state_complete)other).positions)
                && this.ref_positions.SequenceEqual(((beam_state_complete)other).ref_positions)
                && this.velocities.SequenceEqual(((beam_state_complete)other).velocities);
        }
        /// <summary>
        /// XOR of weight_enabled's hash with the hashes of the three list objects, each 0 when
        /// null.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.weight_enabled.GetHashCode() ^ (this.positions == null ? 0 : this.positions.GetHashCode()) ^ (this.ref_positions == null ? 0 : this.ref_positions.GetHashCode()) ^ (this.velocities == null ? 0 : this.velocities.GetHashCode());
        }
        /// <summary>
        /// Casting to object stops the null tests from calling this operator again.
        /// </summary>
        public static bool operator ==(beam_state_complete l, beam_state_complete r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(beam_state_complete l, beam_state_complete r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a four-element array: the bool, then positions, ref_positions and velocities as
    /// separate counted arrays.
    /// </summary>
    public class xde_beam_state_complete : ISerializer<xde_types.core.beam_state_complete>
    {
        /// <summary>
        /// Header for 4 entries, the bool, then each list with its header. For example, 10 nodes in
        /// each list add three headers for 10 elements, 20 Displacementd sizes and 10 Twist sizes.
        /// </summary>
        public static int size(ref xde_types.core.beam_state_complete _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_bool.size(ref _value.weight_enabled);
            // A null positions list adds only an empty header, matching serialize.
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    // Constant-size displacements allow count × size.
                    if (xde_types.xde_displacementd.fixedSize)
                    {
                        xde.unity.math.Displacementd _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_displacementd.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise each displacement is sized on its own.
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Displacementd _tmp = _value.positions[i];
                            res += xde_types.xde_displacementd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for null positions.
                res += xsm_headers.headerSize3(0);
            }
            // ref_positions is sized the same way, with its own count.
            if (_value.ref_positions != null)
            {
                res += xsm_headers.headerSize3(_value.ref_positions.Count);
                if (_value.ref_positions.Count > 0)
                {
                    // Multiplies when Displacementd is fixed size.
                    if (xde_types.xde_displacementd.fixedSize)
                    {
                        xde.unity.math.Displacementd _tmp = _value.ref_positions[0];
                        res += _value.ref_positions.Count * xde_types.xde_displacementd.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise sums each element.
                        for (int i = 0; i < _value.ref_positions.Count; i++)
                        {
                            xde.unity.math.Displacementd _tmp = _value.ref_positions[i];
                            res += xde_types.xde_displacementd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for null ref_positions.
                res += xsm_headers.headerSize3(0);
            }
            // velocities is sized the same way, using the Twist encoder.
            if (_value.velocities != null)
            {
                res += xsm_headers.headerSize3(_value.velocities.Count);
                if (_value.velocities.Count > 0)
                {
                    // Multiplies when Twist is fixed size.
                    if (xde_types.xde_twistd.fixedSize)
                    {
                        xde.unity.math.Twist _tmp = _value.velocities[0];
                        res += _value.velocities.Count * xde_types.xde_twistd.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise sums each element.
                        for (int i = 0; i < _value.velocities.Count; i++)
                        {
                            xde.unity.math.Twist _tmp = _value.velocities[i];
                            res += xde_types.xde_twistd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for null velocities.
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the outer header, weight_enabled, then the three arrays in order, each with null
        /// written as count 0. Returns the total bytes written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_state_complete value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.weight_enabled, offset + res);
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_displacementd.serialize(dest, value.positions[i], offset + res);
            }
            // ref_positions gets its own count, independent of positions_count.
            int ref_positions_count = value.ref_positions == null ? 0 : value.ref_positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, ref_positions_count, offset + res);
            for (int i = 0; i < ref_positions_count; i++)
            {
                res += xde_types.xde_displacementd.serialize(dest, value.ref_positions[i], offset + res);
            }
            // velocities gets its own count as well.
            int velocities_count = value.velocities == null ? 0 : value.velocities.Count;
            res += xsm_headers.serializeArrayHeader(dest, velocities_count, offset + res);
            for (int i = 0; i < velocities_count; i++)
            {
                res += xde_types.xde_twistd.serialize(dest, value.velocities[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the bool and then each list in turn. Each list is resized in place and its
        /// elements are decoded into the backing array. The reads must follow serialize's order
        /// exactly, because each one starts where the previous one ended.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_state_complete _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.weight_enabled, offset + res);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // Allocates positions with default displacements when it is absent.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Displacementd>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            // The list's length becomes the decoded count.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                // Decodes each displacement into its slot by ref.
                res += xde_types.xde_displacementd.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            int ref_positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref ref_positions_count);
            // Same handling for ref_positions: a new list of defaults when null.
            if (_value.ref_positions == null)
            {
                _value.ref_positions = new XSMList<xde.unity.math.Displacementd>(ref_positions_count);
                for (int i = 0; i < ref_positions_count; i++)
                {
                    _value.ref_positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            else if (_value.ref_positions.Capacity < ref_positions_count)
            {
                int prev = _value.ref_positions.Capacity;
                _value.ref_positions.Capacity = ref_positions_count;
                for (int i = prev; i < ref_positions_count; i++)
                {
                    _value.ref_positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            // Sets ref_positions' length to its own decoded count.
            _value.ref_positions.Count = ref_positions_count;
            for (int i = 0; i < ref_positions_count; i++)
            {
                // Decodes each reference displacement in place.
                res += xde_types.xde_displacementd.deserialize(src, ref _value.ref_positions.Data[i], offset + res);
            }
            int velocities_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref velocities_count);
            // Same handling for velocities with default Twists.
            if (_value.velocities == null)
            {
                _value.velocities = new XSMList<xde.unity.math.Twist>(velocities_count);
                for (int i = 0; i < velocities_count; i++)
                {
                    _value.velocities[i] = xde_types.xde_twistd.default_value();
                }
            }
            else if (_value.velocities.Capacity < velocities_count)
            {
                int prev = _value.velocities.Capacity;
                _value.velocities.Capacity = velocities_count;
                for (int i = prev; i < velocities_count; i++)
                {
                    _value.velocities[i] = xde_types.xde_twistd.default_value();
                }
            }
            // Sets velocities' length to its decoded count.
            _value.velocities.Count = velocities_count;
            for (int i = 0; i < velocities_count; i++)
            {
                // Decodes each Twist in place.
                res += xde_types.xde_twistd.deserialize(src, ref _value.velocities.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Never fixed size, because it holds three variable-length lists.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// All three lists start empty and non-null.
        /// </summary>
        public static xde_types.core.beam_state_complete default_value()
        {
            var res = new xde_types.core.beam_state_complete();
            res.weight_enabled = xde_types.xde_bool.default_value();
            res.positions = new XSMList<xde.unity.math.Displacementd>();
            res.ref_positions = new XSMList<xde.unity.math.Displacementd>();
            res.velocities = new XSMList<xde.unity.math.Twist>();
            return res;
        }
        /// <summary>
        /// Three random entries in each list and a random weight flag.
        /// </summary>
        public static xde_types.core.beam_state_complete random_value()
        {
            var res = new xde_types.core.beam_state_complete();
            res.weight_enabled = xde_types.xde_bool.random_value();
            res.positions = new XSMList<xde.unity.math.Displacementd>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_displacementd.random_value()); }
            res.ref_positions = new XSMList<xde.unity.math.Displacementd>(3);
            for (int i = 0; i < 3; i++) { res.ref_positions.Add(xde_types.xde_displacementd.random_value()); }
            res.velocities = new XSMList<xde.unity.math.Twist>(3);
            for (int i = 0; i < 3; i++) { res.velocities.Add(xde_types.xde_twistd.random_value()); }
            return res;
        }
        /// <summary>
        /// Stream form: a 4-entry header, the bool, then each list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_state_complete value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<bool>(dest, value.weight_enabled);
            Registry.Write<XSMList<xde.unity.math.Displacementd>>(dest, value.positions);
            Registry.Write<XSMList<xde.unity.math.Displacementd>>(dest, value.ref_positions);
            Registry.Write<XSMList<xde.unity.math.Twist>>(dest, value.velocities);
        }
        /// <summary>
        /// Reads in Write's order into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_state_complete value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.weight_enabled);
            Registry.Read<XSMList<xde.unity.math.Displacementd>>(src, ref value.positions);
            Registry.Read<XSMList<xde.unity.math.Displacementd>>(src, ref value.ref_positions);
            Registry.Read<XSMList<xde.unity.math.Twist>>(src, ref value.velocities);
        }
        public xde_types.core.beam_state_complete DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Node positions of a wire.
    /// </summary>
    public class wire_positions
    {
        /// <summary>
        /// One Vector3d per node, written as a counted array.
        /// </summary>
        public XSMList<xde.unity.math.Vector3d> positions;
        /// <summary>
        /// Written after the positions array.
        /// </summary>
        public bool compressed;

        /// <summary>
        /// positions is compared element by element and compressed by value. positions must be
        /// non-null on this side.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is wire_positions
                && this.positions.SequenceEqual(((wire_positions)other).positions)
                && Equals(this.compressed, ((wire_positions)other).compressed);
        }
        /// <summary>
        /// Hash of the positions list object (0 for null) XOR compressed's hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode()) ^ this.compressed.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(wire_positions l, wire_positions r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(wire_positions l, wire_positions r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a two-element array: the positions array and then the compressed bool.
    /// </summary>
    public class xde_wire_positions : ISerializer<xde_types.core.wire_positions>
    {
        /// <summary>
        /// Header for 2 entries, the positions array and the bool. For example, 4 positions of V
        /// bytes each give headerSize3(2) + headerSize3(4) + 4·V + the bool's size.
        /// </summary>
        public static int size(ref xde_types.core.wire_positions _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            // A null list is counted as an empty header.
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    // Fixed-size vectors allow count × size.
                    if (xde_types.xde_vector3d.fixedSize)
                    {
                        xde.unity.math.Vector3d _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_vector3d.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise each vector is sized on its own.
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Vector3d _tmp = _value.positions[i];
                            res += xde_types.xde_vector3d.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for a null positions list.
                res += xsm_headers.headerSize3(0);
            }
            // The bool comes after the array, in the same place serialize writes it.
            res += xde_types.xde_bool.size(ref _value.compressed);
            return res;
        }
        /// <summary>
        /// Writes the two-entry header, the positions array (count 0 when null), then compressed.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.wire_positions value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_vector3d.serialize(dest, value.positions[i], offset + res);
            }
            res += xde_types.xde_bool.serialize(dest, value.compressed, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes into the caller's instance. The positions list is reused and resized, then
        /// compressed is read last.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.wire_positions _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // Creates the list with default vectors when it is missing.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Vector3d>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3d.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3d.default_value();
                }
            }
            // Sets the list's length to the decoded count.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                // Decodes each vector in place into the backing array.
                res += xde_types.xde_vector3d.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            // compressed is read after the array, as serialize wrote it.
            res += xde_types.xde_bool.deserialize(src, ref _value.compressed, offset + res);
            return res;
        }
        /// <summary>
        /// Never fixed size, because the list length varies.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Empty positions list and the default bool.
        /// </summary>
        public static xde_types.core.wire_positions default_value()
        {
            var res = new xde_types.core.wire_positions();
            res.positions = new XSMList<xde.unity.math.Vector3d>();
            res.compressed = xde_types.xde_bool.default_value();
            return res;
        }
        /// <summary>
        /// Three random vectors and a random flag.
        /// </summary>
        public static xde_types.core.wire_positions random_value()
        {
            var res = new xde_types.core.wire_positions();
            res.positions = new XSMList<xde.unity.math.Vector3d>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_vector3d.random_value()); }
            res.compressed = xde_types.xde_bool.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 2-entry header, the list through Registry, then the bool.
        /// </summary>
        public void Write(Stream dest, xde_types.core.wire_positions value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<XSMList<xde.unity.math.Vector3d>>(dest, value.positions);
            Registry.Write<bool>(dest, value.compressed);
        }
        /// <summary>
        /// Reads the list, then the bool, into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.wire_positions value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Vector3d>>(src, ref value.positions);
            Registry.Read<bool>(src, ref value.compressed);
        }
        public xde_types.core.wire_positions DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Node velocities of a wire.
    /// </summary>
    public class wire_velocities
    {
        /// <summary>
        /// The field is named positions but holds Twist values, one per node.
        /// </summary>
        public XSMList<xde.unity.math.Twist> positions;

        /// <summary>
        /// Compares the Twist lists element by element in order. positions must be non-null on this
        /// side.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is wire_velocities
                && this.positions.SequenceEqual(((wire_velocities)other).positions);
        }
        /// <summary>
        /// Hash of the list object, or 0 when it is null.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode());
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(wire_velocities l, wire_velocities r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(wire_velocities l, wire_velocities r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a one-element array holding the Twist array.
    /// </summary>
    public class xde_wire_velocities : ISerializer<xde_types.core.wire_velocities>
    {
        /// <summary>
        /// Outer header for 1 entry plus the array header and the Twist sizes.
        /// </summary>
        public static int size(ref xde_types.core.wire_velocities _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    // Count × size when Twist is fixed size.
                    if (xde_types.xde_twistd.fixedSize)
                    {
                        xde.unity.math.Twist _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_twistd.size(ref _tmp);
                    }
                    else
                    {
                        // Otherwise each Twist is sized on its own.
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Twist _tmp = _value.positions[i];
                            res += xde_types.xde_twistd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                // Empty header for a null list.
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the header for 1, then the count and each Twist. A null list gives count 0.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.wire_velocities value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_twistd.serialize(dest, value.positions[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the caller's instance, reusing the list when its capacity is enough.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.wire_velocities _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // Creates the list with default Twists when it is missing.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Twist>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_twistd.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_twistd.default_value();
                }
            }
            // Sets the list's length to the decoded count.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                // Decodes each Twist into the backing array by ref.
                res += xde_types.xde_twistd.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Never fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Starts with an empty, non-null list.
        /// </summary>
        public static xde_types.core.wire_velocities default_value()
        {
            var res = new xde_types.core.wire_velocities();
            res.positions = new XSMList<xde.unity.math.Twist>();
            return res;
        }
        /// <summary>
        /// Three random Twists.
        /// </summary>
        public static xde_types.core.wire_velocities random_value()
        {
            var res = new xde_types.core.wire_velocities();
            res.positions = new XSMList<xde.unity.math.Twist>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_twistd.random_value()); }
            return res;
        }
        /// <summary>
        /// Stream form: a 1-entry header, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.core.wire_velocities value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde.unity.math.Twist>>(dest, value.positions);
        }
        /// <summary>
        /// Reads the header, then the list into value.positions.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.wire_velocities value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Twist>>(src, ref value.positions);
        }
        public xde_types.core.wire_velocities DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Distance between two sets of bodies: the gap and the closest point on each side.
    /// </summary>
    public class distance
    {
        /// <summary>
        /// A single-precision float, unlike the doubles used elsewhere in this file. The serializer
        /// uses xde_float for it.
        /// </summary>
        public float gap;
        /// <summary>
        /// Unity's float Vector3. The serializer encodes it with xde_vector3f.
        /// </summary>
        public UnityEngine.Vector3 point_1;
        public UnityEngine.Vector3 point_2;

        /// <summary>
        /// object.Equals on the Vector3 fields calls Vector3.Equals, which compares the components
        /// exactly, not the approximate Unity == operator. For gap, a NaN equals a NaN.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is distance
                && Equals(this.gap, ((distance)other).gap)
                && Equals(this.point_1, ((distance)other).point_1)
                && Equals(this.point_2, ((distance)other).point_2);
        }
        /// <summary>
        /// XOR of the three field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.gap.GetHashCode() ^ this.point_1.GetHashCode() ^ this.point_2.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(distance l, distance r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(distance l, distance r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a three-element array: gap, point_1, point_2.
    /// </summary>
    public class xde_distance : ISerializer<xde_types.core.distance>
    {
        /// <summary>
        /// Header for 3 entries plus one float and two vector sizes. _value must be non-null.
        /// </summary>
        public static int size(ref xde_types.core.distance _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_float.size(ref _value.gap);
            res += xde_types.xde_vector3f.size(ref _value.point_1);
            res += xde_types.xde_vector3f.size(ref _value.point_2);
            return res;
        }
        /// <summary>
        /// Writes the header, then gap and the two points in order, returning the total bytes.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.distance value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_float.serialize(dest, value.gap, offset + res);
            res += xde_types.xde_vector3f.serialize(dest, value.point_1, offset + res);
            res += xde_types.xde_vector3f.serialize(dest, value.point_2, offset + res);
            return res;
        }
        /// <summary>
        /// Fills the given instance, or a new default when it is null. Vector3 is a struct, so its
        /// fields are written in place through the ref.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.distance _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_float.deserialize(src, ref _value.gap, offset + res);
            res += xde_types.xde_vector3f.deserialize(src, ref _value.point_1, offset + res);
            res += xde_types.xde_vector3f.deserialize(src, ref _value.point_2, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the float and vector encoders are both fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_vector3f.fixedSize) return false;
                if (!xde_types.xde_vector3f.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults from xde_float and xde_vector3f.
        /// </summary>
        public static xde_types.core.distance default_value()
        {
            var res = new xde_types.core.distance();
            res.gap = xde_types.xde_float.default_value();
            res.point_1 = xde_types.xde_vector3f.default_value();
            res.point_2 = xde_types.xde_vector3f.default_value();
            return res;
        }
        /// <summary>
        /// Random values from the same encoders.
        /// </summary>
        public static xde_types.core.distance random_value()
        {
            var res = new xde_types.core.distance();
            res.gap = xde_types.xde_float.random_value();
            res.point_1 = xde_types.xde_vector3f.random_value();
            res.point_2 = xde_types.xde_vector3f.random_value();
            return res;
        }
        /// <summary>
        /// Stream form using Registry's float and Vector3 writers, in the same field order.
        /// </summary>
        public void Write(Stream dest, xde_types.core.distance value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<float>(dest, value.gap);
            Registry.Write<UnityEngine.Vector3>(dest, value.point_1);
            Registry.Write<UnityEngine.Vector3>(dest, value.point_2);
        }
        /// <summary>
        /// Reads the three fields in order into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.distance value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<float>(src, ref value.gap);
            Registry.Read<UnityEngine.Vector3>(src, ref value.point_1);
            Registry.Read<UnityEngine.Vector3>(src, ref value.point_2);
        }
        public xde_types.core.distance DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a dry friction controller.
    /// </summary>
    public class dry_friction_state
    {
        /// <summary>
        /// enabled comes first on the wire, then desired_velocity.
        /// </summary>
        public bool enabled;
        public double desired_velocity;

        /// <summary>
        /// Compares both fields through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is dry_friction_state
                && Equals(this.enabled, ((dry_friction_state)other).enabled)
                && Equals(this.desired_velocity, ((dry_friction_state)other).desired_velocity);
        }
        /// <summary>
        /// XOR of the two field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.enabled.GetHashCode() ^ this.desired_velocity.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(dry_friction_state l, dry_friction_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(dry_friction_state l, dry_friction_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a two-element array: bool, then double.
    /// </summary>
    public class xde_dry_friction_state : ISerializer<xde_types.core.dry_friction_state>
    {
        /// <summary>
        /// Header for 2 entries plus the bool and double sizes.
        /// </summary>
        public static int size(ref xde_types.core.dry_friction_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_bool.size(ref _value.enabled);
            res += xde_types.xde_double.size(ref _value.desired_velocity);
            return res;
        }
        /// <summary>
        /// Writes the header, enabled, then desired_velocity, and returns the bytes written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.dry_friction_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.enabled, offset + res);
            res += xde_types.xde_double.serialize(dest, value.desired_velocity, offset + res);
            return res;
        }
        /// <summary>
        /// Reads both fields into the given or newly created instance, in the order they were
        /// written.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.dry_friction_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.enabled, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.desired_velocity, offset + res);
            return res;
        }
        /// <summary>
        /// True only when both the bool and double encoders are fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Default bool and double.
        /// </summary>
        public static xde_types.core.dry_friction_state default_value()
        {
            var res = new xde_types.core.dry_friction_state();
            res.enabled = xde_types.xde_bool.default_value();
            res.desired_velocity = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Random bool and double.
        /// </summary>
        public static xde_types.core.dry_friction_state random_value()
        {
            var res = new xde_types.core.dry_friction_state();
            res.enabled = xde_types.xde_bool.random_value();
            res.desired_velocity = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 2-entry header, then both fields through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.core.dry_friction_state value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<bool>(dest, value.enabled);
            Registry.Write<double>(dest, value.desired_velocity);
        }
        /// <summary>
        /// Reads both fields into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.dry_friction_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.enabled);
            Registry.Read<double>(src, ref value.desired_velocity);
        }
        public xde_types.core.dry_friction_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Position of a joint: translation (tx, ty, tz) and rotation quaternion (rx, ry, rz, rw).
    /// </summary>
    public class generic_joint_position
    {
        /// <summary>
        /// The seven doubles go over the wire in this order: tx, ty, tz, rx, ry, rz, rw.
        /// </summary>
        public double tx;
        public double ty;
        public double tz;
        public double rx;
        public double ry;
        public double rz;
        /// <summary>
        /// rw comes last, after rx, ry and rz. Any code that builds a quaternion from these fields
        /// must take rw as the last component read.
        /// </summary>
        public double rw;

        /// <summary>
        /// Compares all seven doubles through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is generic_joint_position
                && Equals(this.tx, ((generic_joint_position)other).tx)
                && Equals(this.ty, ((generic_joint_position)other).ty)
                && Equals(this.tz, ((generic_joint_position)other).tz)
                && Equals(this.rx, ((generic_joint_position)other).rx)
                && Equals(this.ry, ((generic_joint_position)other).ry)
                && Equals(this.rz, ((generic_joint_position)other).rz)
                && Equals(this.rw, ((generic_joint_position)other).rw);
        }
        /// <summary>
        /// XOR of the seven field hashes. Order does not matter, so swapping any two fields keeps
        /// the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.tx.GetHashCode() ^ this.ty.GetHashCode() ^ this.tz.GetHashCode() ^ this.rx.GetHashCode() ^ this.ry.GetHashCode() ^ this.rz.GetHashCode() ^ this.rw.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(generic_joint_position l, generic_joint_position r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(generic_joint_position l, generic_joint_position r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a seven-element array of doubles.
    /// </summary>
    public class xde_generic_joint_position : ISerializer<xde_types.core.generic_joint_position>
    {
        /// <summary>
        /// Header for 7 entries plus seven double sizes. With a D-byte double that is
        /// headerSize3(7) + 7·D.
        /// </summary>
        public static int size(ref xde_types.core.generic_joint_position _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(7);
            res += xde_types.xde_double.size(ref _value.tx);
            res += xde_types.xde_double.size(ref _value.ty);
            res += xde_types.xde_double.size(ref _value.tz);
            res += xde_types.xde_double.size(ref _value.rx);
            res += xde_types.xde_double.size(ref _value.ry);
            res += xde_types.xde_double.size(ref _value.rz);
            res += xde_types.xde_double.size(ref _value.rw);
            return res;
        }
        /// <summary>
        /// Writes the header and the seven doubles in field order, returning the bytes written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.generic_joint_position value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 7, offset + res);
            res += xde_types.xde_double.serialize(dest, value.tx, offset + res);
            res += xde_types.xde_double.serialize(dest, value.ty, offset + res);
            res += xde_types.xde_double.serialize(dest, value.tz, offset + res);
            res += xde_types.xde_double.serialize(dest, value.rx, offset + res);
            res += xde_types.xde_double.serialize(dest, value.ry, offset + res);
            res += xde_types.xde_double.serialize(dest, value.rz, offset + res);
            res += xde_types.xde_double.serialize(dest, value.rw, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the seven doubles into the given or new instance, in the same order.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.generic_joint_position _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.tx, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.ty, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.tz, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.rx, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.ry, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.rz, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.rw, offset + res);
            return res;
        }
        /// <summary>
        /// One check per field. All are doubles, so this is true exactly when xde_double is fixed
        /// size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All seven fields take the double default. These are not checked to form a unit rotation.
        /// </summary>
        public static xde_types.core.generic_joint_position default_value()
        {
            var res = new xde_types.core.generic_joint_position();
            res.tx = xde_types.xde_double.default_value();
            res.ty = xde_types.xde_double.default_value();
            res.tz = xde_types.xde_double.default_value();
            res.rx = xde_types.xde_double.default_value();
            res.ry = xde_types.xde_double.default_value();
            res.rz = xde_types.xde_double.default_value();
            res.rw = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Each field is drawn on its own, so the four rotation doubles are not normalized as a
        /// quaternion.
        /// </summary>
        public static xde_types.core.generic_joint_position random_value()
        {
            var res = new xde_types.core.generic_joint_position();
            res.tx = xde_types.xde_double.random_value();
            res.ty = xde_types.xde_double.random_value();
            res.tz = xde_types.xde_double.random_value();
            res.rx = xde_types.xde_double.random_value();
            res.ry = xde_types.xde_double.random_value();
            res.rz = xde_types.xde_double.random_value();
            res.rw = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 7-entry header, then the seven doubles in order.
        /// </summary>
        public void Write(Stream dest, xde_types.core.generic_joint_position value)
        {
            xsm_headers.WriteArrayHeader(7, dest);
            Registry.Write<double>(dest, value.tx);
            Registry.Write<double>(dest, value.ty);
            Registry.Write<double>(dest, value.tz);
            Registry.Write<double>(dest, value.rx);
            Registry.Write<double>(dest, value.ry);
            Registry.Write<double>(dest, value.rz);
            Registry.Write<double>(dest, value.rw);
        }
        /// <summary>
        /// Reads the seven doubles back in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.generic_joint_position value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.tx);
            Registry.Read<double>(src, ref value.ty);
            Registry.Read<double>(src, ref value.tz);
            Registry.Read<double>(src, ref value.rx);
            Registry.Read<double>(src, ref value.ry);
            Registry.Read<double>(src, ref value.rz);
            Registry.Read<double>(src, ref value.rw);
        }
        public xde_types.core.generic_joint_position DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Velocity of a joint: translational (tx, ty, tz) and rotational (rx, ry, rz).
    /// </summary>
    public class generic_joint_velocity
    {
        /// <summary>
        /// Six doubles: three translational rates, then three rotational rates, in wire order.
        /// </summary>
        public double tx;
        public double ty;
        public double tz;
        public double rx;
        public double ry;
        public double rz;

        /// <summary>
        /// Compares the six doubles through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is generic_joint_velocity
                && Equals(this.tx, ((generic_joint_velocity)other).tx)
                && Equals(this.ty, ((generic_joint_velocity)other).ty)
                && Equals(this.tz, ((generic_joint_velocity)other).tz)
                && Equals(this.rx, ((generic_joint_velocity)other).rx)
                && Equals(this.ry, ((generic_joint_velocity)other).ry)
                && Equals(this.rz, ((generic_joint_velocity)other).rz);
        }
        /// <summary>
        /// XOR of the six field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.tx.GetHashCode() ^ this.ty.GetHashCode() ^ this.tz.GetHashCode() ^ this.rx.GetHashCode() ^ this.ry.GetHashCode() ^ this.rz.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(generic_joint_velocity l, generic_joint_velocity r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(generic_joint_velocity l, generic_joint_velocity r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a six-element array of doubles.
    /// </summary>
    public class xde_generic_joint_velocity : ISerializer<xde_types.core.generic_joint_velocity>
    {
        /// <summary>
        /// Header for 6 entries plus six double sizes.
        /// </summary>
        public static int size(ref xde_types.core.generic_joint_velocity _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(6);
            res += xde_types.xde_double.size(ref _value.tx);
            res += xde_types.xde_double.size(ref _value.ty);
            res += xde_types.xde_double.size(ref _value.tz);
            res += xde_types.xde_double.size(ref _value.rx);
            res += xde_types.xde_double.size(ref _value.ry);
            res += xde_types.xde_double.size(ref _value.rz);
            return res;
        }
        /// <summary>
        /// Writes the header and the six doubles in field order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.generic_joint_velocity value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 6, offset + res);
            res += xde_types.xde_double.serialize(dest, value.tx, offset + res);
            res += xde_types.xde_double.serialize(dest, value.ty, offset + res);
            res += xde_types.xde_double.serialize(dest, value.tz, offset + res);
            res += xde_types.xde_double.serialize(dest, value.rx, offset + res);
            res += xde_types.xde_double.serialize(dest, value.ry, offset + res);
            res += xde_types.xde_double.serialize(dest, value.rz, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the six doubles into the given or new instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.generic_joint_velocity _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.tx, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.ty, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.tz, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.rx, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.ry, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.rz, offset + res);
            return res;
        }
        /// <summary>
        /// True exactly when xde_double is fixed size, checked once per field.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All six rates take the double default.
        /// </summary>
        public static xde_types.core.generic_joint_velocity default_value()
        {
            var res = new xde_types.core.generic_joint_velocity();
            res.tx = xde_types.xde_double.default_value();
            res.ty = xde_types.xde_double.default_value();
            res.tz = xde_types.xde_double.default_value();
            res.rx = xde_types.xde_double.default_value();
            res.ry = xde_types.xde_double.default_value();
            res.rz = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Each rate is drawn on its own.
        /// </summary>
        public static xde_types.core.generic_joint_velocity random_value()
        {
            var res = new xde_types.core.generic_joint_velocity();
            res.tx = xde_types.xde_double.random_value();
            res.ty = xde_types.xde_double.random_value();
            res.tz = xde_types.xde_double.random_value();
            res.rx = xde_types.xde_double.random_value();
            res.ry = xde_types.xde_double.random_value();
            res.rz = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 6-entry header, then the six doubles.
        /// </summary>
        public void Write(Stream dest, xde_types.core.generic_joint_velocity value)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write<double>(dest, value.tx);
            Registry.Write<double>(dest, value.ty);
            Registry.Write<double>(dest, value.tz);
            Registry.Write<double>(dest, value.rx);
            Registry.Write<double>(dest, value.ry);
            Registry.Write<double>(dest, value.rz);
        }
        /// <summary>
        /// Reads the six doubles in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.generic_joint_velocity value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.tx);
            Registry.Read<double>(src, ref value.ty);
            Registry.Read<double>(src, ref value.tz);
            Registry.Read<double>(src, ref value.rx);
            Registry.Read<double>(src, ref value.ry);
            Registry.Read<double>(src, ref value.rz);
        }
        public xde_types.core.generic_joint_velocity DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a joint of several degrees of freedom: translational and rotational positions and velocities, per axis.
    /// </summary>
    public class generic_joint_state
    {
        /// <summary>
        /// Four Vector3d values in wire order: translation position, rotation position, translation
        /// velocity, rotation velocity.
        /// </summary>
        public xde.unity.math.Vector3d t_position;
        public xde.unity.math.Vector3d r_position;
        public xde.unity.math.Vector3d t_velocity;
        public xde.unity.math.Vector3d r_velocity;

        /// <summary>
        /// Compares the four vectors through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is generic_joint_state
                && Equals(this.t_position, ((generic_joint_state)other).t_position)
                && Equals(this.r_position, ((generic_joint_state)other).r_position)
                && Equals(this.t_velocity, ((generic_joint_state)other).t_velocity)
                && Equals(this.r_velocity, ((generic_joint_state)other).r_velocity);
        }
        /// <summary>
        /// XOR of the four vector hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.t_position.GetHashCode() ^ this.r_position.GetHashCode() ^ this.t_velocity.GetHashCode() ^ this.r_velocity.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(generic_joint_state l, generic_joint_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(generic_joint_state l, generic_joint_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a four-element array of Vector3d.
    /// </summary>
    public class xde_generic_joint_state : ISerializer<xde_types.core.generic_joint_state>
    {
        /// <summary>
        /// Header for 4 entries plus four vector sizes.
        /// </summary>
        public static int size(ref xde_types.core.generic_joint_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_vector3d.size(ref _value.t_position);
            res += xde_types.xde_vector3d.size(ref _value.r_position);
            res += xde_types.xde_vector3d.size(ref _value.t_velocity);
            res += xde_types.xde_vector3d.size(ref _value.r_velocity);
            return res;
        }
        /// <summary>
        /// Writes the header and the vectors in field order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.generic_joint_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_vector3d.serialize(dest, value.t_position, offset + res);
            res += xde_types.xde_vector3d.serialize(dest, value.r_position, offset + res);
            res += xde_types.xde_vector3d.serialize(dest, value.t_velocity, offset + res);
            res += xde_types.xde_vector3d.serialize(dest, value.r_velocity, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes the four vectors in place into the given or new instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.generic_joint_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_vector3d.deserialize(src, ref _value.t_position, offset + res);
            res += xde_types.xde_vector3d.deserialize(src, ref _value.r_position, offset + res);
            res += xde_types.xde_vector3d.deserialize(src, ref _value.t_velocity, offset + res);
            res += xde_types.xde_vector3d.deserialize(src, ref _value.r_velocity, offset + res);
            return res;
        }
        /// <summary>
        /// True exactly when xde_vector3d is fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_vector3d.fixedSize) return false;
                if (!xde_types.xde_vector3d.fixedSize) return false;
                if (!xde_types.xde_vector3d.fixedSize) return false;
                if (!xde_types.xde_vector3d.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All four vectors take their default.
        /// </summary>
        public static xde_types.core.generic_joint_state default_value()
        {
            var res = new xde_types.core.generic_joint_state();
            res.t_position = xde_types.xde_vector3d.default_value();
            res.r_position = xde_types.xde_vector3d.default_value();
            res.t_velocity = xde_types.xde_vector3d.default_value();
            res.r_velocity = xde_types.xde_vector3d.default_value();
            return res;
        }
        /// <summary>
        /// Four vectors, each drawn on its own.
        /// </summary>
        public static xde_types.core.generic_joint_state random_value()
        {
            var res = new xde_types.core.generic_joint_state();
            res.t_position = xde_types.xde_vector3d.random_value();
            res.r_position = xde_types.xde_vector3d.random_value();
            res.t_velocity = xde_types.xde_vector3d.random_value();
            res.r_velocity = xde_types.xde_vector3d.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 4-entry header, then the four vectors.
        /// </summary>
        public void Write(Stream dest, xde_types.core.generic_joint_state value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.t_position);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.r_position);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.t_velocity);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.r_velocity);
        }
        /// <summary>
        /// Reads the four vectors in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.generic_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.t_position);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.r_position);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.t_velocity);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.r_velocity);
        }
        public xde_types.core.generic_joint_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a one-degree-of-freedom joint.
    /// </summary>
    public class unit_joint_state
    {
        /// <summary>
        /// position and velocity are doubles; welded is a bool written last.
        /// </summary>
        public double position;
        public double velocity;
        public bool welded;

        /// <summary>
        /// Compares the three fields through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is unit_joint_state
                && Equals(this.position, ((unit_joint_state)other).position)
                && Equals(this.velocity, ((unit_joint_state)other).velocity)
                && Equals(this.welded, ((unit_joint_state)other).welded);
        }
        /// <summary>
        /// XOR of the three field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.position.GetHashCode() ^ this.velocity.GetHashCode() ^ this.welded.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(unit_joint_state l, unit_joint_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(unit_joint_state l, unit_joint_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a three-element array: double, double, bool.
    /// </summary>
    public class xde_unit_joint_state : ISerializer<xde_types.core.unit_joint_state>
    {
        /// <summary>
        /// Header for 3 entries plus two double sizes and one bool size.
        /// </summary>
        public static int size(ref xde_types.core.unit_joint_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_double.size(ref _value.position);
            res += xde_types.xde_double.size(ref _value.velocity);
            res += xde_types.xde_bool.size(ref _value.welded);
            return res;
        }
        /// <summary>
        /// Writes position, velocity and welded after the header.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.unit_joint_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_double.serialize(dest, value.position, offset + res);
            res += xde_types.xde_double.serialize(dest, value.velocity, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.welded, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the three fields into the given or new instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.unit_joint_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.position, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.velocity, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.welded, offset + res);
            return res;
        }
        /// <summary>
        /// True only when both the double and bool encoders are fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Default position, velocity and welded flag.
        /// </summary>
        public static xde_types.core.unit_joint_state default_value()
        {
            var res = new xde_types.core.unit_joint_state();
            res.position = xde_types.xde_double.default_value();
            res.velocity = xde_types.xde_double.default_value();
            res.welded = xde_types.xde_bool.default_value();
            return res;
        }
        /// <summary>
        /// Each field is drawn on its own.
        /// </summary>
        public static xde_types.core.unit_joint_state random_value()
        {
            var res = new xde_types.core.unit_joint_state();
            res.position = xde_types.xde_double.random_value();
            res.velocity = xde_types.xde_double.random_value();
            res.welded = xde_types.xde_bool.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 3-entry header, then the three fields.
        /// </summary>
        public void Write(Stream dest, xde_types.core.unit_joint_state value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<double>(dest, value.position);
            Registry.Write<double>(dest, value.velocity);
            Registry.Write<bool>(dest, value.welded);
        }
        /// <summary>
        /// Reads the three fields in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.unit_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.position);
            Registry.Read<double>(src, ref value.velocity);
            Registry.Read<bool>(src, ref value.welded);
        }
        public xde_types.core.unit_joint_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a ball joint: rotation and angular velocity.
    /// </summary>
    public class ball_joint_state
    {
        /// <summary>
        /// The rotation as a Quaterniond, written before the Vector3d angular velocity.
        /// </summary>
        public xde.unity.math.Quaterniond position;
        public xde.unity.math.Vector3d velocity;

        /// <summary>
        /// Compares both fields through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is ball_joint_state
                && Equals(this.position, ((ball_joint_state)other).position)
                && Equals(this.velocity, ((ball_joint_state)other).velocity);
        }
        /// <summary>
        /// XOR of the two field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.position.GetHashCode() ^ this.velocity.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(ball_joint_state l, ball_joint_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(ball_joint_state l, ball_joint_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a two-element array: the quaternion, then the vector.
    /// </summary>
    public class xde_ball_joint_state : ISerializer<xde_types.core.ball_joint_state>
    {
        /// <summary>
        /// Header for 2 entries plus the quaternion and vector sizes.
        /// </summary>
        public static int size(ref xde_types.core.ball_joint_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_quaterniond.size(ref _value.position);
            res += xde_types.xde_vector3d.size(ref _value.velocity);
            return res;
        }
        /// <summary>
        /// Writes the header, position, then velocity.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.ball_joint_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_quaterniond.serialize(dest, value.position, offset + res);
            res += xde_types.xde_vector3d.serialize(dest, value.velocity, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes both fields into the given or new instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.ball_joint_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_quaterniond.deserialize(src, ref _value.position, offset + res);
            res += xde_types.xde_vector3d.deserialize(src, ref _value.velocity, offset + res);
            return res;
        }
        /// <summary>
        /// True only when both the quaternion and vector encoders are fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_quaterniond.fixedSize) return false;
                if (!xde_types.xde_vector3d.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults from xde_quaterniond and xde_vector3d.
        /// </summary>
        public static xde_types.core.ball_joint_state default_value()
        {
            var res = new xde_types.core.ball_joint_state();
            res.position = xde_types.xde_quaterniond.default_value();
            res.velocity = xde_types.xde_vector3d.default_value();
            return res;
        }
        /// <summary>
        /// Random quaternion and vector, each drawn separately.
        /// </summary>
        public static xde_types.core.ball_joint_state random_value()
        {
            var res = new xde_types.core.ball_joint_state();
            res.position = xde_types.xde_quaterniond.random_value();
            res.velocity = xde_types.xde_vector3d.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 2-entry header, then both fields through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.core.ball_joint_state value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<xde.unity.math.Quaterniond>(dest, value.position);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.velocity);
        }
        /// <summary>
        /// Reads both fields in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.ball_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Quaterniond>(src, ref value.position);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.velocity);
        }
        public xde_types.core.ball_joint_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a weldable joint.
    /// </summary>
    public class weld_joint_state
    {
        /// <summary>
        /// The weld flag is written first, then the Twist velocity.
        /// </summary>
        public bool welded;
        public xde.unity.math.Twist velocity;

        /// <summary>
        /// Compares both fields through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is weld_joint_state
                && Equals(this.welded, ((weld_joint_state)other).welded)
                && Equals(this.velocity, ((weld_joint_state)other).velocity);
        }
        /// <summary>
        /// XOR of the two field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.welded.GetHashCode() ^ this.velocity.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(weld_joint_state l, weld_joint_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(weld_joint_state l, weld_joint_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a two-element array: bool, then Twist.
    /// </summary>
    public class xde_weld_joint_state : ISerializer<xde_types.core.weld_joint_state>
    {
        /// <summary>
        /// Header for 2 entries plus the bool and Twist sizes.
        /// </summary>
        public static int size(ref xde_types.core.weld_joint_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_bool.size(ref _value.welded);
            res += xde_types.xde_twistd.size(ref _value.velocity);
            return res;
        }
        /// <summary>
        /// Writes welded, then velocity, after the header.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.weld_joint_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.welded, offset + res);
            res += xde_types.xde_twistd.serialize(dest, value.velocity, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes both fields into the given or new instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.weld_joint_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.welded, offset + res);
            res += xde_types.xde_twistd.deserialize(src, ref _value.velocity, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the bool and Twist encoders are both fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_twistd.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Default flag and Twist.
        /// </summary>
        public static xde_types.core.weld_joint_state default_value()
        {
            var res = new xde_types.core.weld_joint_state();
            res.welded = xde_types.xde_bool.default_value();
            res.velocity = xde_types.xde_twistd.default_value();
            return res;
        }
        /// <summary>
        /// Random flag and Twist.
        /// </summary>
        public static xde_types.core.weld_joint_state random_value()
        {
            var res = new xde_types.core.weld_joint_state();
            res.welded = xde_types.xde_bool.random_value();
            res.velocity = xde_types.xde_twistd.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 2-entry header, then the two fields.
        /// </summary>
        public void Write(Stream dest, xde_types.core.weld_joint_state value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<bool>(dest, value.welded);
            Registry.Write<xde.unity.math.Twist>(dest, value.velocity);
        }
        /// <summary>
        /// Reads both fields in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.weld_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.welded);
            Registry.Read<xde.unity.math.Twist>(src, ref value.velocity);
        }
        public xde_types.core.weld_joint_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a PD joint controller.
    /// </summary>
    public class unit_joint_PD_state
    {
        /// <summary>
        /// The six fields go over the wire in this order: enabled, Kp, Kd, desired_position,
        /// desired_velocity, initial_desired_position. This record is also embedded as the first
        /// field of unit_joint_PID_state.
        /// </summary>
        public bool enabled;
        public double Kp;
        public double Kd;
        public double desired_position;
        public double desired_velocity;
        public double initial_desired_position;

        /// <summary>
        /// Compares all six fields through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is unit_joint_PD_state
                && Equals(this.enabled, ((unit_joint_PD_state)other).enabled)
                && Equals(this.Kp, ((unit_joint_PD_state)other).Kp)
                && Equals(this.Kd, ((unit_joint_PD_state)other).Kd)
                && Equals(this.desired_position, ((unit_joint_PD_state)other).desired_position)
                && Equals(this.desired_velocity, ((unit_joint_PD_state)other).desired_velocity)
                && Equals(this.initial_desired_position, ((unit_joint_PD_state)other).initial_desired_position);
        }
        /// <summary>
        /// XOR of the six field hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.enabled.GetHashCode() ^ this.Kp.GetHashCode() ^ this.Kd.GetHashCode() ^ this.desired_position.GetHashCode() ^ this.desired_velocity.GetHashCode() ^ this.initial_desired_position.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(unit_joint_PD_state l, unit_joint_PD_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(unit_joint_PD_state l, unit_joint_PD_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a six-element array: one bool and five doubles.
    /// </summary>
    public class xde_unit_joint_PD_state : ISerializer<xde_types.core.unit_joint_PD_state>
    {
        /// <summary>
        /// Header for 6 entries plus one bool and five double sizes. xde_unit_joint_PID_state.size
        /// adds this whole amount for its nested PD_state.
        /// </summary>
        public static int size(ref xde_types.core.unit_joint_PD_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(6);
            res += xde_types.xde_bool.size(ref _value.enabled);
            res += xde_types.xde_double.size(ref _value.Kp);
            res += xde_types.xde_double.size(ref _value.Kd);
            res += xde_types.xde_double.size(ref _value.desired_position);
            res += xde_types.xde_double.size(ref _value.desired_velocity);
            res += xde_types.xde_double.size(ref _value.initial_desired_position);
            return res;
        }
        /// <summary>
        /// Writes the header and the six fields in order. When called from the PID serializer, it
        /// writes at that serializer's running offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.unit_joint_PD_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 6, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.enabled, offset + res);
            res += xde_types.xde_double.serialize(dest, value.Kp, offset + res);
            res += xde_types.xde_double.serialize(dest, value.Kd, offset + res);
            res += xde_types.xde_double.serialize(dest, value.desired_position, offset + res);
            res += xde_types.xde_double.serialize(dest, value.desired_velocity, offset + res);
            res += xde_types.xde_double.serialize(dest, value.initial_desired_position, offset + res);
            return res;
        }
        /// <summary>
        /// Fills the given instance, or a new one when the ref is null. For a PID state whose
        /// PD_state is null, this stores the new object into that field.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.unit_joint_PD_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.enabled, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.Kp, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.Kd, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.desired_position, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.desired_velocity, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.initial_desired_position, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the bool and double encoders are both fixed size. The PID serializer's
        /// fixedSize depends on this.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All six fields take their defaults, so enabled gets the bool default.
        /// </summary>
        public static xde_types.core.unit_joint_PD_state default_value()
        {
            var res = new xde_types.core.unit_joint_PD_state();
            res.enabled = xde_types.xde_bool.default_value();
            res.Kp = xde_types.xde_double.default_value();
            res.Kd = xde_types.xde_double.default_value();
            res.desired_position = xde_types.xde_double.default_value();
            res.desired_velocity = xde_types.xde_double.default_value();
            res.initial_desired_position = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Each field is drawn on its own.
        /// </summary>
        public static xde_types.core.unit_joint_PD_state random_value()
        {
            var res = new xde_types.core.unit_joint_PD_state();
            res.enabled = xde_types.xde_bool.random_value();
            res.Kp = xde_types.xde_double.random_value();
            res.Kd = xde_types.xde_double.random_value();
            res.desired_position = xde_types.xde_double.random_value();
            res.desired_velocity = xde_types.xde_double.random_value();
            res.initial_desired_position = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 6-entry header, then the six fields.
        /// </summary>
        public void Write(Stream dest, xde_types.core.unit_joint_PD_state value)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write<bool>(dest, value.enabled);
            Registry.Write<double>(dest, value.Kp);
            Registry.Write<double>(dest, value.Kd);
            Registry.Write<double>(dest, value.desired_position);
            Registry.Write<double>(dest, value.desired_velocity);
            Registry.Write<double>(dest, value.initial_desired_position);
        }
        /// <summary>
        /// Reads the six fields in Write's order into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.unit_joint_PD_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.enabled);
            Registry.Read<double>(src, ref value.Kp);
            Registry.Read<double>(src, ref value.Kd);
            Registry.Read<double>(src, ref value.desired_position);
            Registry.Read<double>(src, ref value.desired_velocity);
            Registry.Read<double>(src, ref value.initial_desired_position);
        }
        public xde_types.core.unit_joint_PD_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// State of a PID joint controller.
    /// </summary>
    public class unit_joint_PID_state
    {
        /// <summary>
        /// A nested PD record, written as its own six-element array inside this record's
        /// four-element array.
        /// </summary>
        public xde_types.core.unit_joint_PD_state PD_state;
        public double Ki;
        public double integral_term;
        /// <summary>
        /// The last of the four fields on the wire, after Ki and integral_term.
        /// </summary>
        public bool enable_integral;

        /// <summary>
        /// PD_state is compared through object.Equals, which uses unit_joint_PD_state.Equals when
        /// both are non-null and treats two nulls as equal. The other fields are compared by value.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is unit_joint_PID_state
                && Equals(this.PD_state, ((unit_joint_PID_state)other).PD_state)
                && Equals(this.Ki, ((unit_joint_PID_state)other).Ki)
                && Equals(this.integral_term, ((unit_joint_PID_state)other).integral_term)
                && Equals(this.enable_integral, ((unit_joint_PID_state)other).enable_integral);
        }
        /// <summary>
        /// XOR of PD_state's hash and the three scalar hashes. PD_state is used directly and must
        /// be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.PD_state.GetHashCode() ^ this.Ki.GetHashCode() ^ this.integral_term.GetHashCode() ^ this.enable_integral.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(unit_joint_PID_state l, unit_joint_PID_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(unit_joint_PID_state l, unit_joint_PID_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a four-element array whose first entry is itself a six-element PD array. The
    /// whole record is therefore two nested headers and ten values.
    /// </summary>
    public class xde_unit_joint_PID_state : ISerializer<xde_types.core.unit_joint_PID_state>
    {
        /// <summary>
        /// Outer header for 4 entries, plus the full PD size including its own header, plus Ki,
        /// integral_term and the flag. For example, with D-byte doubles and B-byte bools:
        /// headerSize3(4) + headerSize3(6) + B + 5·D + 2·D + B.
        /// </summary>
        public static int size(ref xde_types.core.unit_joint_PID_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(4);
            res += xde_types.core.xde_unit_joint_PD_state.size(ref _value.PD_state);
            res += xde_types.xde_double.size(ref _value.Ki);
            res += xde_types.xde_double.size(ref _value.integral_term);
            res += xde_types.xde_bool.size(ref _value.enable_integral);
            return res;
        }
        /// <summary>
        /// Writes the outer header, then delegates the nested PD record at the running offset, then
        /// the three trailing fields.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.unit_joint_PID_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.core.xde_unit_joint_PD_state.serialize(dest, value.PD_state, offset + res);
            res += xde_types.xde_double.serialize(dest, value.Ki, offset + res);
            res += xde_types.xde_double.serialize(dest, value.integral_term, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.enable_integral, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes into the given or new instance. The nested PD record is decoded through a ref to
        /// PD_state, so it is filled in place or created when null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.unit_joint_PID_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.core.xde_unit_joint_PD_state.deserialize(src, ref _value.PD_state, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.Ki, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.integral_term, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.enable_integral, offset + res);
            return res;
        }
        /// <summary>
        /// Fixed size only when the nested PD record and the double and bool encoders are all fixed
        /// size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.core.xde_unit_joint_PD_state.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// The PD part comes from its own default_value, so PD_state is never null in a default
        /// instance.
        /// </summary>
        public static xde_types.core.unit_joint_PID_state default_value()
        {
            var res = new xde_types.core.unit_joint_PID_state();
            res.PD_state = xde_types.core.xde_unit_joint_PD_state.default_value();
            res.Ki = xde_types.xde_double.default_value();
            res.integral_term = xde_types.xde_double.default_value();
            res.enable_integral = xde_types.xde_bool.default_value();
            return res;
        }
        /// <summary>
        /// A random PD part from its serializer, plus random Ki, integral term and flag.
        /// </summary>
        public static xde_types.core.unit_joint_PID_state random_value()
        {
            var res = new xde_types.core.unit_joint_PID_state();
            res.PD_state = xde_types.core.xde_unit_joint_PD_state.random_value();
            res.Ki = xde_types.xde_double.random_value();
            res.integral_term = xde_types.xde_double.random_value();
            res.enable_integral = xde_types.xde_bool.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 4-entry header, PD_state through Registry's writer for that record type,
        /// then the three scalars.
        /// </summary>
        public void Write(Stream dest, xde_types.core.unit_joint_PID_state value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<xde_types.core.unit_joint_PD_state>(dest, value.PD_state);
            Registry.Write<double>(dest, value.Ki);
            Registry.Write<double>(dest, value.integral_term);
            Registry.Write<bool>(dest, value.enable_integral);
        }
        /// <summary>
        /// Reads the nested PD state, then the scalars, in Write's order.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.unit_joint_PID_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde_types.core.unit_joint_PD_state>(src, ref value.PD_state);
            Registry.Read<double>(src, ref value.Ki);
            Registry.Read<double>(src, ref value.integral_term);
            Registry.Read<bool>(src, ref value.enable_integral);
        }
        public xde_types.core.unit_joint_PID_state DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Contact law between two materials (a tolerance below 0 leaves the scene default).
    /// </summary>
    public class advanced_contact_law
    {
        /// <summary>
        /// The two material names, written first as strings. Swapping them gives a different
        /// record, because Equals compares them by position.
        /// </summary>
        public string material_a;
        public string material_b;
        /// <summary>
        /// The two laws are written as ints through their enum serializers.
        /// </summary>
        public xde_types.core.contact_friction_law friction_law;
        public xde_types.core.contact_normal_law normal_law;
        public double friction_factor;
        public double radius;
        public double compliance;
        /// <summary>
        /// The two tolerances come last on the wire, after friction_factor, radius and compliance.
        /// </summary>
        public double normal_position_tolerance;
        public double slide_velocity_tolerance;

        /// <summary>
        /// Compares the names as strings by value, with two nulls equal, and compares the laws and
        /// doubles through object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is advanced_contact_law
                && Equals(this.material_a, ((advanced_contact_law)other).material_a)
                && Equals(this.material_b, ((advanced_contact_law)other).material_b)
                && Equals(this.friction_law, ((advanced_contact_law)other).friction_law)
                && Equals(this.normal_law, ((advanced_contact_law)other).normal_law)
                && Equals(this.friction_factor, ((advanced_contact_law)other).friction_factor)
                && Equals(this.radius, ((advanced_contact_law)other).radius)
                && Equals(this.compliance, ((advanced_contact_law)other).compliance)
                && Equals(this.normal_position_tolerance, ((advanced_contact_law)other).normal_position_tolerance)
                && Equals(this.slide_velocity_tolerance, ((advanced_contact_law)other).slide_velocity_tolerance);
        }
        /// <summary>
        /// XORs the nine field hashes, using 0 for a null name.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.material_a == null ? 0 : this.material_a.GetHashCode()) ^ (this.material_b == null ? 0 : this.material_b.GetHashCode()) ^ this.friction_law.GetHashCode() ^ this.normal_law.GetHashCode() ^ this.friction_factor.GetHashCode() ^ this.radius.GetHashCode() ^ this.compliance.GetHashCode() ^ this.normal_position_tolerance.GetHashCode() ^ this.slide_velocity_tolerance.GetHashCode();
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(advanced_contact_law l, advanced_contact_law r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(advanced_contact_law l, advanced_contact_law r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is a nine-element array: two strings, two enums as ints, then five doubles.
    /// </summary>
    public class xde_advanced_contact_law : ISerializer<xde_types.core.advanced_contact_law>
    {
        /// <summary>
        /// Header for 9 entries plus each field's size. The string sizes depend on the names, so
        /// two laws with different material names can differ in length.
        /// </summary>
        public static int size(ref xde_types.core.advanced_contact_law _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(9);
            res += xde_types.xde_string.size(ref _value.material_a);
            res += xde_types.xde_string.size(ref _value.material_b);
            res += xde_types.core.xde_contact_friction_law.size(ref _value.friction_law);
            res += xde_types.core.xde_contact_normal_law.size(ref _value.normal_law);
            res += xde_types.xde_double.size(ref _value.friction_factor);
            res += xde_types.xde_double.size(ref _value.radius);
            res += xde_types.xde_double.size(ref _value.compliance);
            res += xde_types.xde_double.size(ref _value.normal_position_tolerance);
            res += xde_types.xde_double.size(ref _value.slide_velocity_tolerance);
            return res;
        }
        /// <summary>
        /// Writes the header and the nine fields in declaration order, using the enum serializers
        /// for the two laws.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.advanced_contact_law value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 9, offset + res);
            res += xde_types.xde_string.serialize(dest, value.material_a, offset + res);
            res += xde_types.xde_string.serialize(dest, value.material_b, offset + res);
            res += xde_types.core.xde_contact_friction_law.serialize(dest, value.friction_law, offset + res);
            res += xde_types.core.xde_contact_normal_law.serialize(dest, value.normal_law, offset + res);
            res += xde_types.xde_double.serialize(dest, value.friction_factor, offset + res);
            res += xde_types.xde_double.serialize(dest, value.radius, offset + res);
            res += xde_types.xde_double.serialize(dest, value.compliance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.normal_position_tolerance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.slide_velocity_tolerance, offset + res);
            return res;
        }
        /// <summary>
        /// Decodes the nine fields into the given or new instance. The strings are replaced through
        /// their refs.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.advanced_contact_law _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_string.deserialize(src, ref _value.material_a, offset + res);
            res += xde_types.xde_string.deserialize(src, ref _value.material_b, offset + res);
            res += xde_types.core.xde_contact_friction_law.deserialize(src, ref _value.friction_law, offset + res);
            res += xde_types.core.xde_contact_normal_law.deserialize(src, ref _value.normal_law, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.friction_factor, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.radius, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.compliance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.normal_position_tolerance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.slide_velocity_tolerance, offset + res);
            return res;
        }
        /// <summary>
        /// Checks every field encoder in order. The result depends on xde_string.fixedSize for the
        /// two names.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_string.fixedSize) return false;
                if (!xde_types.xde_string.fixedSize) return false;
                if (!xde_types.core.xde_contact_friction_law.fixedSize) return false;
                if (!xde_types.core.xde_contact_normal_law.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults come from each field's encoder: law_none and XCN_HERTZ_CONDITION for the laws,
        /// and the string and double defaults for the rest.
        /// </summary>
        public static xde_types.core.advanced_contact_law default_value()
        {
            var res = new xde_types.core.advanced_contact_law();
            res.material_a = xde_types.xde_string.default_value();
            res.material_b = xde_types.xde_string.default_value();
            res.friction_law = xde_types.core.xde_contact_friction_law.default_value();
            res.normal_law = xde_types.core.xde_contact_normal_law.default_value();
            res.friction_factor = xde_types.xde_double.default_value();
            res.radius = xde_types.xde_double.default_value();
            res.compliance = xde_types.xde_double.default_value();
            res.normal_position_tolerance = xde_types.xde_double.default_value();
            res.slide_velocity_tolerance = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Random names and doubles, with the laws fixed at law_coulomb and law_compliant by their
        /// random_value.
        /// </summary>
        public static xde_types.core.advanced_contact_law random_value()
        {
            var res = new xde_types.core.advanced_contact_law();
            res.material_a = xde_types.xde_string.random_value();
            res.material_b = xde_types.xde_string.random_value();
            res.friction_law = xde_types.core.xde_contact_friction_law.random_value();
            res.normal_law = xde_types.core.xde_contact_normal_law.random_value();
            res.friction_factor = xde_types.xde_double.random_value();
            res.radius = xde_types.xde_double.random_value();
            res.compliance = xde_types.xde_double.random_value();
            res.normal_position_tolerance = xde_types.xde_double.random_value();
            res.slide_velocity_tolerance = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form: a 9-entry header, then the fields through Registry's typed writers,
        /// including its enum support.
        /// </summary>
        public void Write(Stream dest, xde_types.core.advanced_contact_law value)
        {
            xsm_headers.WriteArrayHeader(9, dest);
            Registry.Write<string>(dest, value.material_a);
            Registry.Write<string>(dest, value.material_b);
            Registry.Write<xde_types.core.contact_friction_law>(dest, value.friction_law);
            Registry.Write<xde_types.core.contact_normal_law>(dest, value.normal_law);
            Registry.Write<double>(dest, value.friction_factor);
            Registry.Write<double>(dest, value.radius);
            Registry.Write<double>(dest, value.compliance);
            Registry.Write<double>(dest, value.normal_position_tolerance);
            Registry.Write<double>(dest, value.slide_velocity_tolerance);
        }
        /// <summary>
        /// Reads the nine fields in Write's order into an existing instance.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.advanced_contact_law value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<string>(src, ref value.material_a);
            Registry.Read<string>(src, ref value.material_b);
            Registry.Read<xde_types.core.contact_friction_law>(src, ref value.friction_law);
            Registry.Read<xde_types.core.contact_normal_law>(src, ref value.normal_law);
            Registry.Read<double>(src, ref value.friction_factor);
            Registry.Read<double>(src, ref value.radius);
            Registry.Read<double>(src, ref value.compliance);
            Registry.Read<double>(src, ref value.normal_position_tolerance);
            Registry.Read<double>(src, ref value.slide_velocity_tolerance);
        }
        public xde_types.core.advanced_contact_law DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class wrench
    {

        /// <summary>
        /// The class has no fields, so any two instances are equal.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is wrench;
        }
        /// <summary>
        /// Constant 0, consistent with all instances being equal.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again. Any two non-null instances
        /// compare equal.
        /// </summary>
        public static bool operator ==(wrench l, wrench r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(wrench l, wrench r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Wire form is an empty array: a header with count 0 and nothing after it.
    /// </summary>
    public class xde_wrench : ISerializer<xde_types.core.wrench>
    {
        /// <summary>
        /// Only the header for 0 entries.
        /// </summary>
        public static int size(ref xde_types.core.wrench _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        /// <summary>
        /// Writes just the zero-count header and returns its length.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.wrench value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Consumes the header, creating an instance when the ref is null. There are no fields to
        /// read.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.wrench _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always true, since the encoding is just the header.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// A new empty instance.
        /// </summary>
        public static xde_types.core.wrench default_value()
        {
            return new xde_types.core.wrench();
        }
        /// <summary>
        /// Identical to default_value, because there is nothing to randomize.
        /// </summary>
        public static xde_types.core.wrench random_value()
        {
            return new xde_types.core.wrench();
        }
        /// <summary>
        /// Stream form: the zero-count header only.
        /// </summary>
        public void Write(Stream dest, xde_types.core.wrench value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        /// <summary>
        /// Skips the header, and nothing else is read.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.wrench value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.wrench DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class wrenchf
    {

        /// <summary>
        /// No fields, so any two wrenchf instances are equal.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is wrenchf;
        }
        /// <summary>
        /// Constant hash, matching the always-true Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again. Two non-null instances are
        /// always equal.
        /// </summary>
        public static bool operator ==(wrenchf l, wrenchf r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(wrenchf l, wrenchf r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encoded as an empty array, so only a zero-count header goes over the wire.
    /// </summary>
    public class xde_wrenchf : ISerializer<xde_types.core.wrenchf>
    {
        /// <summary>
        /// The size of a header for 0 entries.
        /// </summary>
        public static int size(ref xde_types.core.wrenchf _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        /// <summary>
        /// Writes only the zero-count header.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.wrenchf value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the header, creating an instance when needed.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.wrenchf _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// A new empty instance.
        /// </summary>
        public static xde_types.core.wrenchf default_value()
        {
            return new xde_types.core.wrenchf();
        }
        /// <summary>
        /// Same as default_value.
        /// </summary>
        public static xde_types.core.wrenchf random_value()
        {
            return new xde_types.core.wrenchf();
        }
        /// <summary>
        /// Stream form: the zero-count header.
        /// </summary>
        public void Write(Stream dest, xde_types.core.wrenchf value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        /// <summary>
        /// Consumes the header from the stream.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.wrenchf value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.wrenchf DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class formf
    {

        /// <summary>
        /// No fields, so every formf equals every other.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is formf;
        }
        /// <summary>
        /// Constant hash, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(formf l, formf r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(formf l, formf r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encoded as an empty array with a zero-count header.
    /// </summary>
    public class xde_formf : ISerializer<xde_types.core.formf>
    {
        /// <summary>
        /// The size of a zero-count header.
        /// </summary>
        public static int size(ref xde_types.core.formf _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        /// <summary>
        /// Writes the zero-count header only.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.formf value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the header, creating an instance when the ref is null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.formf _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always fixed size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// A new empty instance.
        /// </summary>
        public static xde_types.core.formf default_value()
        {
            return new xde_types.core.formf();
        }
        /// <summary>
        /// Same as default_value.
        /// </summary>
        public static xde_types.core.formf random_value()
        {
            return new xde_types.core.formf();
        }
        /// <summary>
        /// Stream form: the zero-count header.
        /// </summary>
        public void Write(Stream dest, xde_types.core.formf value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        /// <summary>
        /// Consumes the header from the stream.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.formf value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.formf DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class beam_curvatures
    {

        /// <summary>
        /// No fields, so all instances are equal.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is beam_curvatures;
        }
        /// <summary>
        /// Constant hash, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// Null checks through object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(beam_curvatures l, beam_curvatures r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// The negation of ==.
        /// </summary>
        public static bool operator !=(beam_curvatures l, beam_curvatures r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encoded as an empty array: one zero-count header.
    /// </summary>
    public class xde_beam_curvatures : ISerializer<xde_types.core.beam_curvatures>
    {
        /// <summary>
        /// The size of a header for 0 entries.
        /// </summary>
        public static int size(ref xde_types.core.beam_curvatures _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        /// <summary>
        /// Writes only the zero-count header and returns its length.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.beam_curvatures value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Consumes the header, creating an instance when the ref is null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.beam_curvatures _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always fixed size, because nothing follows the header.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// A new empty instance.
        /// </summary>
        public static xde_types.core.beam_curvatures default_value()
        {
            return new xde_types.core.beam_curvatures();
        }
        /// <summary>
        /// Same as default_value, since there are no fields.
        /// </summary>
        public static xde_types.core.beam_curvatures random_value()
        {
            return new xde_types.core.beam_curvatures();
        }
        /// <summary>
        /// Stream form: the zero-count header.
        /// </summary>
        public void Write(Stream dest, xde_types.core.beam_curvatures value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        /// <summary>
        /// Reads and drops the header, leaving value unchanged.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.beam_curvatures value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.beam_curvatures DefaultValue() { return default_value(); }
    }

}
