/*
 * Data types exchanged with the physics server through a MessagePack serializer. Each type is
 * paired with a serializer class that writes it as an array of its fields. Every serializer has
 * two paths: the static size, serialize and deserialize methods work on a byte array and return
 * the number of bytes they handle, while Write and Read go through Registry on a stream. Enums
 * travel as their int value. Several types have no fields and travel as empty arrays. The two
 * collision reports are filled only by deserialize, which builds lists of body ids and contact
 * points.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types.core
{
    /// <summary>
    /// Joint limits, each used only when its flag is set.
    /// </summary>
    public class limit_data
    {
        /// <summary>
        /// Each limit value matters only when the flag before it is true. When the flag is false,
        /// the value is still sent and still compared.
        /// </summary>
        public bool use_max_limit;
        public double max_limit;
        public bool use_min_limit;
        public double min_limit;

        /// <summary>
        /// Compares all four fields through object.Equals. For doubles this treats NaN as equal to
        /// NaN, unlike ==.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is limit_data
                && Equals(this.use_max_limit, ((limit_data)other).use_max_limit)
                && Equals(this.max_limit, ((limit_data)other).max_limit)
                && Equals(this.use_min_limit, ((limit_data)other).use_min_limit)
                && Equals(this.min_limit, ((limit_data)other).min_limit);
        }
        /// <summary>
        /// XORs the field hashes, which stays consistent with Equals because equal fields give
        /// equal hashes. The leading 0 does not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.use_max_limit.GetHashCode() ^ this.max_limit.GetHashCode() ^ this.use_min_limit.GetHashCode() ^ this.min_limit.GetHashCode();
        }
        /// <summary>
        /// The casts to object make the null checks compare references instead of calling this
        /// operator again. Two nulls are equal, and a null and an instance are not.
        /// </summary>
        public static bool operator ==(limit_data l, limit_data r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(limit_data l, limit_data r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes limit_data as a four-element array in field order: use_max_limit, max_limit,
    /// use_min_limit, min_limit.
    /// </summary>
    public class xde_limit_data : ISerializer<xde_types.core.limit_data>
    {
        /// <summary>
        /// Returns the exact byte count that serialize writes: the header for a four-element array
        /// plus each field's encoded size. A caller can use it to size dest before serializing. The
        /// value is taken by ref only so its fields can be passed by ref.
        /// </summary>
        public static int size(ref xde_types.core.limit_data _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_bool.size(ref _value.use_max_limit);
            res += xde_types.xde_double.size(ref _value.max_limit);
            res += xde_types.xde_bool.size(ref _value.use_min_limit);
            res += xde_types.xde_double.size(ref _value.min_limit);
            return res;
        }
        /// <summary>
        /// Writes at offset and advances by each piece's returned length, so the next value belongs
        /// at offset plus the result. dest must have size(value) bytes available from offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.limit_data value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_max_limit, offset + res);
            res += xde_types.xde_double.serialize(dest, value.max_limit, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_min_limit, offset + res);
            res += xde_types.xde_double.serialize(dest, value.min_limit, offset + res);
            return res;
        }
        /// <summary>
        /// Reads in the same order serialize writes. A null target is first replaced by a default
        /// instance; otherwise the existing object is filled in place. The returned byte count lets
        /// a caller continue at offset plus the result.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.limit_data _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_max_limit, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.max_limit, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_min_limit, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.min_limit, offset + res);
            return res;
        }
        /// <summary>
        /// True only if every field encoder has a fixed length, in which case every limit_data
        /// encodes to the same size. The checks follow field order, so bool and double each appear
        /// twice.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Builds a fresh instance from each field encoder's default, so no two callers share one.
        /// </summary>
        public static xde_types.core.limit_data default_value()
        {
            var res = new xde_types.core.limit_data();
            res.use_max_limit = xde_types.xde_bool.default_value();
            res.max_limit = xde_types.xde_double.default_value();
            res.use_min_limit = xde_types.xde_bool.default_value();
            res.min_limit = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Each field comes from its own encoder's random_value, independently of the other fields.
        /// </summary>
        public static xde_types.core.limit_data random_value()
        {
            var res = new xde_types.core.limit_data();
            res.use_max_limit = xde_types.xde_bool.random_value();
            res.max_limit = xde_types.xde_double.random_value();
            res.use_min_limit = xde_types.xde_bool.random_value();
            res.min_limit = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream counterpart of serialize. The header declares four elements, then Registry writes
        /// each field with the encoder for its type, in the same order as the byte path.
        /// </summary>
        public void Write(Stream dest, xde_types.core.limit_data value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<bool>(dest, value.use_max_limit);
            Registry.Write<double>(dest, value.max_limit);
            Registry.Write<bool>(dest, value.use_min_limit);
            Registry.Write<double>(dest, value.min_limit);
        }
        /// <summary>
        /// Fills the fields of value in place, so value must not be null here. The byte-array
        /// deserialize, by contrast, creates an instance when given null.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.limit_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.use_max_limit);
            Registry.Read<double>(src, ref value.max_limit);
            Registry.Read<bool>(src, ref value.use_min_limit);
            Registry.Read<double>(src, ref value.min_limit);
        }
        /// <summary>
        /// Instance entry point for the ISerializer interface; it returns a new default on each
        /// call.
        /// </summary>
        public xde_types.core.limit_data DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Joint tolerances, each used only when its flag is set (else the scene default).
    /// </summary>
    public class tolerance_data
    {
        /// <summary>
        /// The four flags come first and the four values after them. The serializer keeps this
        /// grouping on the wire rather than pairing each flag with its value as limit_data does.
        /// </summary>
        public bool use_max_tolerance;
        public bool use_min_tolerance;
        public bool use_weld_tolerance;
        public bool use_friction_tolerance;
        public double max_tolerance;
        public double min_tolerance;
        public double weld_tolerance;
        public double friction_tolerance;

        /// <summary>
        /// Compares field by field through object.Equals, so a NaN tolerance equals another NaN
        /// tolerance.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is tolerance_data
                && Equals(this.use_max_tolerance, ((tolerance_data)other).use_max_tolerance)
                && Equals(this.use_min_tolerance, ((tolerance_data)other).use_min_tolerance)
                && Equals(this.use_weld_tolerance, ((tolerance_data)other).use_weld_tolerance)
                && Equals(this.use_friction_tolerance, ((tolerance_data)other).use_friction_tolerance)
                && Equals(this.max_tolerance, ((tolerance_data)other).max_tolerance)
                && Equals(this.min_tolerance, ((tolerance_data)other).min_tolerance)
                && Equals(this.weld_tolerance, ((tolerance_data)other).weld_tolerance)
                && Equals(this.friction_tolerance, ((tolerance_data)other).friction_tolerance);
        }
        /// <summary>
        /// XORs all eight field hashes, so equal instances always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.use_max_tolerance.GetHashCode() ^ this.use_min_tolerance.GetHashCode() ^ this.use_weld_tolerance.GetHashCode() ^ this.use_friction_tolerance.GetHashCode() ^ this.max_tolerance.GetHashCode() ^ this.min_tolerance.GetHashCode() ^ this.weld_tolerance.GetHashCode() ^ this.friction_tolerance.GetHashCode();
        }
        /// <summary>
        /// Two nulls are equal, and exactly one null is not. Otherwise the comparison falls to
        /// Equals.
        /// </summary>
        public static bool operator ==(tolerance_data l, tolerance_data r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(tolerance_data l, tolerance_data r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes tolerance_data as an eight-element array: four flags, then the four values, each
    /// group in max, min, weld, friction order.
    /// </summary>
    public class xde_tolerance_data : ISerializer<xde_types.core.tolerance_data>
    {
        /// <summary>
        /// Adds the header for eight elements to each field's size. It must count the same fields
        /// serialize writes, or a buffer allocated from it will be the wrong length.
        /// </summary>
        public static int size(ref xde_types.core.tolerance_data _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(8);
            res += xde_types.xde_bool.size(ref _value.use_max_tolerance);
            res += xde_types.xde_bool.size(ref _value.use_min_tolerance);
            res += xde_types.xde_bool.size(ref _value.use_weld_tolerance);
            res += xde_types.xde_bool.size(ref _value.use_friction_tolerance);
            res += xde_types.xde_double.size(ref _value.max_tolerance);
            res += xde_types.xde_double.size(ref _value.min_tolerance);
            res += xde_types.xde_double.size(ref _value.weld_tolerance);
            res += xde_types.xde_double.size(ref _value.friction_tolerance);
            return res;
        }
        /// <summary>
        /// Each piece is written at offset plus res, the running total already written. Swapping
        /// two lines changes the order of elements in the array the server reads.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.core.tolerance_data value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 8, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_max_tolerance, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_min_tolerance, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_weld_tolerance, offset + res);
            res += xde_types.xde_bool.serialize(dest, value.use_friction_tolerance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.max_tolerance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.min_tolerance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.weld_tolerance, offset + res);
            res += xde_types.xde_double.serialize(dest, value.friction_tolerance, offset + res);
            return res;
        }
        /// <summary>
        /// Mirrors serialize. It reads the header, then the flags, then the values, into the
        /// existing instance, or into a new default when _value is null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.tolerance_data _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_max_tolerance, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_min_tolerance, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_weld_tolerance, offset + res);
            res += xde_types.xde_bool.deserialize(src, ref _value.use_friction_tolerance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.max_tolerance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.min_tolerance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.weld_tolerance, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.friction_tolerance, offset + res);
            return res;
        }
        /// <summary>
        /// One check per field, in order. If the bool and double encoders are both fixed length,
        /// every tolerance_data encodes to the same byte count.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_bool.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each field takes its encoder's default, and a new object is built on every call.
        /// </summary>
        public static xde_types.core.tolerance_data default_value()
        {
            var res = new xde_types.core.tolerance_data();
            res.use_max_tolerance = xde_types.xde_bool.default_value();
            res.use_min_tolerance = xde_types.xde_bool.default_value();
            res.use_weld_tolerance = xde_types.xde_bool.default_value();
            res.use_friction_tolerance = xde_types.xde_bool.default_value();
            res.max_tolerance = xde_types.xde_double.default_value();
            res.min_tolerance = xde_types.xde_double.default_value();
            res.weld_tolerance = xde_types.xde_double.default_value();
            res.friction_tolerance = xde_types.xde_double.default_value();
            return res;
        }
        public static xde_types.core.tolerance_data random_value()
        {
            var res = new xde_types.core.tolerance_data();
            res.use_max_tolerance = xde_types.xde_bool.random_value();
            res.use_min_tolerance = xde_types.xde_bool.random_value();
            res.use_weld_tolerance = xde_types.xde_bool.random_value();
            res.use_friction_tolerance = xde_types.xde_bool.random_value();
            res.max_tolerance = xde_types.xde_double.random_value();
            res.min_tolerance = xde_types.xde_double.random_value();
            res.weld_tolerance = xde_types.xde_double.random_value();
            res.friction_tolerance = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form of serialize. It keeps the same eight-field order and declares eight
        /// elements in the header.
        /// </summary>
        public void Write(Stream dest, xde_types.core.tolerance_data value)
        {
            xsm_headers.WriteArrayHeader(8, dest);
            Registry.Write<bool>(dest, value.use_max_tolerance);
            Registry.Write<bool>(dest, value.use_min_tolerance);
            Registry.Write<bool>(dest, value.use_weld_tolerance);
            Registry.Write<bool>(dest, value.use_friction_tolerance);
            Registry.Write<double>(dest, value.max_tolerance);
            Registry.Write<double>(dest, value.min_tolerance);
            Registry.Write<double>(dest, value.weld_tolerance);
            Registry.Write<double>(dest, value.friction_tolerance);
        }
        /// <summary>
        /// value must be non-null, because its fields are read into in place.
        /// </summary>
        public void Read(Stream src, ref xde_types.core.tolerance_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>(src, ref value.use_max_tolerance);
            Registry.Read<bool>(src, ref value.use_min_tolerance);
            Registry.Read<bool>(src, ref value.use_weld_tolerance);
            Registry.Read<bool>(src, ref value.use_friction_tolerance);
            Registry.Read<double>(src, ref value.max_tolerance);
            Registry.Read<double>(src, ref value.min_tolerance);
            Registry.Read<double>(src, ref value.weld_tolerance);
            Registry.Read<double>(src, ref value.friction_tolerance);
        }
        public xde_types.core.tolerance_data DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// These values are the ints sent on the wire by xde_collision_solver, so renumbering a member
    /// changes what the server receives.
    /// </summary>
    public enum collision_solver : int
    {
        /// <summary>
        /// Because this member is zero, it is both default(collision_solver) and what the
        /// serializer's default_value returns.
        /// </summary>
        XDE_NOT_SET = 0,
        LMD = 1,
        SOLVER_GJK_EPA = 2,
        VOXELS = 3
    }

    /// <summary>
    /// Encodes collision_solver as its underlying int.
    /// </summary>
    public class xde_collision_solver : ISerializer<collision_solver>
    {
        /// <summary>
        /// The enum is copied to a local int because xde_int.size takes its argument by ref. The
        /// size is that of the member's number.
        /// </summary>
        public static int size(ref collision_solver value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        /// <summary>
        /// Follows the int encoder, so this enum is fixed size exactly when ints are.
        /// </summary>
        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        public static int serialize(byte[] dest, collision_solver value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Any int read is cast to the enum without a range check, which C# allows. An unknown
        /// number such as 7 becomes an unnamed collision_solver value instead of an error.
        /// </summary>
        public static int deserialize(byte[] src, ref collision_solver value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (collision_solver)temp;
            return res;
        }

        /// <summary>
        /// The stream path goes through Registry.WriteEnum rather than calling xde_int directly.
        /// </summary>
        public void Write(Stream dest, collision_solver value)
        {
            Registry.WriteEnum<collision_solver>(dest, value);
        }

        /// <summary>
        /// value is overwritten with whatever member Registry.ReadEnum produces.
        /// </summary>
        public void Read(Stream src, ref collision_solver value)
        {
            Registry.ReadEnum<collision_solver>(src, ref value);
        }

        public collision_solver DefaultValue()
        {
            return default_value();
        }

        public static collision_solver default_value()
        {
            return collision_solver.XDE_NOT_SET;
        }

        /// <summary>
        /// Always returns LMD rather than a randomly chosen member.
        /// </summary>
        public static collision_solver random_value()
        {
            return collision_solver.LMD;
        }
    }

    /// <summary>
    /// These ints are what the encoder below puts on the wire.
    /// </summary>
    public enum contact_restitution_mode : int
    {
        COLLINEAR_IMPULSES = 0,
        BILATERAL_LCP = 1
    }

    /// <summary>
    /// Encodes contact_restitution_mode as its underlying int.
    /// </summary>
    public class xde_contact_restitution_mode : ISerializer<contact_restitution_mode>
    {
        /// <summary>
        /// The value goes through a local int because the int encoder takes a ref.
        /// </summary>
        public static int size(ref contact_restitution_mode value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        public static int serialize(byte[] dest, contact_restitution_mode value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Reads an int and casts it, so values other than 0 and 1 pass through unchecked.
        /// </summary>
        public static int deserialize(byte[] src, ref contact_restitution_mode value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (contact_restitution_mode)temp;
            return res;
        }

        public void Write(Stream dest, contact_restitution_mode value)
        {
            Registry.WriteEnum<contact_restitution_mode>(dest, value);
        }

        public void Read(Stream src, ref contact_restitution_mode value)
        {
            Registry.ReadEnum<contact_restitution_mode>(src, ref value);
        }

        public contact_restitution_mode DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// COLLINEAR_IMPULSES is the zero member, so this equals default(contact_restitution_mode).
        /// </summary>
        public static contact_restitution_mode default_value()
        {
            return contact_restitution_mode.COLLINEAR_IMPULSES;
        }

        /// <summary>
        /// Fixed at BILATERAL_LCP, the only non-default member.
        /// </summary>
        public static contact_restitution_mode random_value()
        {
            return contact_restitution_mode.BILATERAL_LCP;
        }
    }

    /// <summary>
    /// The enum has a single member, so every value this code creates encodes as 0.
    /// </summary>
    public enum gvm_direct_solver : int
    {
        GVM_DIRECT_SOLVER_DEFAULT = 0
    }

    /// <summary>
    /// Encodes gvm_direct_solver as its underlying int.
    /// </summary>
    public class xde_gvm_direct_solver : ISerializer<gvm_direct_solver>
    {
        public static int size(ref gvm_direct_solver value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Sends the member's number, which is always 0 for the named member.
        /// </summary>
        public static int serialize(byte[] dest, gvm_direct_solver value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// A nonzero int from the wire still casts to an unnamed gvm_direct_solver.
        /// </summary>
        public static int deserialize(byte[] src, ref gvm_direct_solver value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (gvm_direct_solver)temp;
            return res;
        }

        public void Write(Stream dest, gvm_direct_solver value)
        {
            Registry.WriteEnum<gvm_direct_solver>(dest, value);
        }

        public void Read(Stream src, ref gvm_direct_solver value)
        {
            Registry.ReadEnum<gvm_direct_solver>(src, ref value);
        }

        public gvm_direct_solver DefaultValue()
        {
            return default_value();
        }

        public static gvm_direct_solver default_value()
        {
            return gvm_direct_solver.GVM_DIRECT_SOLVER_DEFAULT;
        }

        /// <summary>
        /// With only one member, the random and default values coincide.
        /// </summary>
        public static gvm_direct_solver random_value()
        {
            return gvm_direct_solver.GVM_DIRECT_SOLVER_DEFAULT;
        }
    }

    /// <summary>
    /// FIXED_TIMESTEP is zero, so it is also the language default for this enum.
    /// </summary>
    public enum timestep_control_mode : int
    {
        FIXED_TIMESTEP = 0,
        ADAPTIVE_IMPULSES = 1
    }

    /// <summary>
    /// Encodes timestep_control_mode as its underlying int.
    /// </summary>
    public class xde_timestep_control_mode : ISerializer<timestep_control_mode>
    {
        public static int size(ref timestep_control_mode value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        public static int serialize(byte[] dest, timestep_control_mode value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Casts the int to the enum with no validation, as the other enum encoders do.
        /// </summary>
        public static int deserialize(byte[] src, ref timestep_control_mode value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (timestep_control_mode)temp;
            return res;
        }

        public void Write(Stream dest, timestep_control_mode value)
        {
            Registry.WriteEnum<timestep_control_mode>(dest, value);
        }

        public void Read(Stream src, ref timestep_control_mode value)
        {
            Registry.ReadEnum<timestep_control_mode>(src, ref value);
        }

        public timestep_control_mode DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Returns the zero member, matching default(timestep_control_mode).
        /// </summary>
        public static timestep_control_mode default_value()
        {
            return timestep_control_mode.FIXED_TIMESTEP;
        }

        /// <summary>
        /// Always returns ADAPTIVE_IMPULSES.
        /// </summary>
        public static timestep_control_mode random_value()
        {
            return timestep_control_mode.ADAPTIVE_IMPULSES;
        }
    }

    /// <summary>
    /// The two members travel as ints 0 and 1.
    /// </summary>
    public enum mapped_joint_type : int
    {
        mj_rotational = 0,
        mj_translational = 1
    }

    /// <summary>
    /// Encodes mapped_joint_type as its underlying int.
    /// </summary>
    public class xde_mapped_joint_type : ISerializer<mapped_joint_type>
    {
        public static int size(ref mapped_joint_type value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        public static int serialize(byte[] dest, mapped_joint_type value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// An int other than 0 or 1 becomes an unnamed mapped_joint_type.
        /// </summary>
        public static int deserialize(byte[] src, ref mapped_joint_type value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (mapped_joint_type)temp;
            return res;
        }

        public void Write(Stream dest, mapped_joint_type value)
        {
            Registry.WriteEnum<mapped_joint_type>(dest, value);
        }

        public void Read(Stream src, ref mapped_joint_type value)
        {
            Registry.ReadEnum<mapped_joint_type>(src, ref value);
        }

        public mapped_joint_type DefaultValue()
        {
            return default_value();
        }

        public static mapped_joint_type default_value()
        {
            // mj_rotational is the zero member, so this matches the language default.
            return mapped_joint_type.mj_rotational;
        }

        /// <summary>
        /// Always returns mj_translational.
        /// </summary>
        public static mapped_joint_type random_value()
        {
            return mapped_joint_type.mj_translational;
        }
    }

    /// <summary>
    /// No members are declared, so there is no named value. default(monitoring_type) is 0, and any
    /// int read is kept as an unnamed value.
    /// </summary>
    public enum monitoring_type : int
    {

    }

    /// <summary>
    /// Encodes monitoring_type as its underlying int.
    /// </summary>
    public class xde_monitoring_type : ISerializer<monitoring_type>
    {
        public static int size(ref monitoring_type value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        /// <summary>
        /// Writes the raw int behind the value, since there is no member to name it.
        /// </summary>
        public static int serialize(byte[] dest, monitoring_type value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref monitoring_type value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (monitoring_type)temp;
            return res;
        }

        public void Write(Stream dest, monitoring_type value)
        {
            Registry.WriteEnum<monitoring_type>(dest, value);
        }

        public void Read(Stream src, ref monitoring_type value)
        {
            Registry.ReadEnum<monitoring_type>(src, ref value);
        }

        public monitoring_type DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// The default of a memberless enum is its zero value.
        /// </summary>
        public static monitoring_type default_value()
        {
            return default(monitoring_type);
        }

        /// <summary>
        /// Returns the same zero value as default_value.
        /// </summary>
        public static monitoring_type random_value()
        {
            return default(monitoring_type);
        }
    }

    /// <summary>
    /// Sent as ints 0 to 4. FILTER_NONE is zero and is the serializer's default.
    /// </summary>
    public enum monitoring_filter : int
    {
        FILTER_NONE = 0,
        FILTER_BY_BODY = 1,
        FILTER_BY_BODY_PAIR = 2,
        FILTER_BY_GROUP = 3,
        FILTER_BY_GROUP_PAIR = 4
    }

    /// <summary>
    /// Encodes monitoring_filter as its underlying int.
    /// </summary>
    public class xde_monitoring_filter : ISerializer<monitoring_filter>
    {
        public static int size(ref monitoring_filter value)
        {
            int temp = (int)value;
            return xde_types.xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_types.xde_int.fixedSize; } }

        public static int serialize(byte[] dest, monitoring_filter value, int offset)
        {
            return xde_types.xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// An out-of-range int such as 9 becomes an unnamed monitoring_filter value.
        /// </summary>
        public static int deserialize(byte[] src, ref monitoring_filter value, int offset)
        {
            int temp = 0;
            int res = xde_types.xde_int.deserialize(src, ref temp, offset);
            value = (monitoring_filter)temp;
            return res;
        }

        public void Write(Stream dest, monitoring_filter value)
        {
            Registry.WriteEnum<monitoring_filter>(dest, value);
        }

        public void Read(Stream src, ref monitoring_filter value)
        {
            // Overwrites value with the member that Registry.ReadEnum decodes.
            Registry.ReadEnum<monitoring_filter>(src, ref value);
        }

        public monitoring_filter DefaultValue()
        {
            return default_value();
        }

        public static monitoring_filter default_value()
        {
            return monitoring_filter.FILTER_NONE;
        }

        /// <summary>
        /// Always returns FILTER_BY_BODY.
        /// </summary>
        public static monitoring_filter random_value()
        {
            return monitoring_filter.FILTER_BY_BODY;
        }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class monitored_elements
    {

        /// <summary>
        /// With no fields, any two instances compare equal and all hash to 0; only null differs.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is monitored_elements;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(monitored_elements l, monitored_elements r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(monitored_elements l, monitored_elements r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes monitored_elements as an empty array: only the header for zero elements is written
    /// or read.
    /// </summary>
    public class xde_monitored_elements : ISerializer<xde_types.core.monitored_elements>
    {
        /// <summary>
        /// The header for a zero-element array is the whole encoding.
        /// </summary>
        public static int size(ref xde_types.core.monitored_elements _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.monitored_elements value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Consumes only the array header and returns its length. A null target becomes a new
        /// instance, and an existing one is kept.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.monitored_elements _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always true, because the encoding never varies.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        public static xde_types.core.monitored_elements default_value()
        {
            return new xde_types.core.monitored_elements();
        }
        public static xde_types.core.monitored_elements random_value()
        {
            return new xde_types.core.monitored_elements();
        }
        /// <summary>
        /// Writes just the zero-count header; value is not inspected.
        /// </summary>
        public void Write(Stream dest, xde_types.core.monitored_elements value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.monitored_elements value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.monitored_elements DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class monitoring_rule_list
    {

        /// <summary>
        /// The class has no fields, so equality holds between any two instances.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is monitoring_rule_list;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(monitoring_rule_list l, monitoring_rule_list r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(monitoring_rule_list l, monitoring_rule_list r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Uses the same empty-array encoding as monitored_elements, on both the byte and stream paths.
    /// </summary>
    public class xde_monitoring_rule_list : ISerializer<xde_types.core.monitoring_rule_list>
    {
        public static int size(ref xde_types.core.monitoring_rule_list _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.monitoring_rule_list value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Returns only the header's length. An existing _value is kept, and a null one is
        /// replaced.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.monitoring_rule_list _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        public static xde_types.core.monitoring_rule_list default_value()
        {
            return new xde_types.core.monitoring_rule_list();
        }
        public static xde_types.core.monitoring_rule_list random_value()
        {
            return new xde_types.core.monitoring_rule_list();
        }
        /// <summary>
        /// Writes the zero-count header only; the value passed in is not read.
        /// </summary>
        public void Write(Stream dest, xde_types.core.monitoring_rule_list value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.monitoring_rule_list value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.monitoring_rule_list DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class contact_law
    {

        /// <summary>
        /// Checks the type only, so every contact_law equals every other.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is contact_law;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(contact_law l, contact_law r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(contact_law l, contact_law r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Travels as a zero-element array on both the byte and stream paths.
    /// </summary>
    public class xde_contact_law : ISerializer<xde_types.core.contact_law>
    {
        public static int size(ref xde_types.core.contact_law _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.contact_law value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the header only. A null target gets a fresh instance.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.contact_law _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        public static xde_types.core.contact_law default_value()
        {
            return new xde_types.core.contact_law();
        }
        public static xde_types.core.contact_law random_value()
        {
            return new xde_types.core.contact_law();
        }
        public void Write(Stream dest, xde_types.core.contact_law value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.contact_law value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.contact_law DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class contact_law_vector
    {

        /// <summary>
        /// Checks the type only, so every contact_law_vector equals every other and all hash to 0.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is contact_law_vector;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(contact_law_vector l, contact_law_vector r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(contact_law_vector l, contact_law_vector r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encoded as a bare zero-element array header, like the other field-less types.
    /// </summary>
    public class xde_contact_law_vector : ISerializer<xde_types.core.contact_law_vector>
    {
        public static int size(ref xde_types.core.contact_law_vector _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.contact_law_vector value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Consumes just the array header, and creates an instance if _value was null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.contact_law_vector _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        public static xde_types.core.contact_law_vector default_value()
        {
            return new xde_types.core.contact_law_vector();
        }
        public static xde_types.core.contact_law_vector random_value()
        {
            return new xde_types.core.contact_law_vector();
        }
        public void Write(Stream dest, xde_types.core.contact_law_vector value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.contact_law_vector value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.contact_law_vector DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// The contacts a collision monitor reports at a step: for each pair of bodies touching, body i and the contact
    /// points on body j.
    /// </summary>
    public class group_contact_events
    {
        /// <summary>
        /// Holds one entry per touching pair, keyed by body i. It is a list rather than a
        /// dictionary, so one body can appear in several entries and the order is the order read.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, contact_bodypair>> contacts = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, contact_bodypair>>();

        /// <summary>
        /// Compares only the type, so two reports with different contacts are equal and all hash to
        /// 0.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is group_contact_events;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(group_contact_events l, group_contact_events r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(group_contact_events l, group_contact_events r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Decoding builds the contact list from nested arrays, while the encoding methods write only
    /// an empty array header.
    /// </summary>
    public class xde_group_contact_events : ISerializer<xde_types.core.group_contact_events>
    {
        /// <summary>
        /// Counts just an empty array header, matching what serialize writes.
        /// </summary>
        public static int size(ref xde_types.core.group_contact_events _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.group_contact_events value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>[[body_i, [body_j, [[gap, a_j, n_j]...]]]...]</summary>
        public static int deserialize(byte[] src, ref xde_types.core.group_contact_events _value, int offset)
        {
            // Unlike most deserializers here, _value is always replaced by a new instance, so
            // contacts from an earlier call never pile up in the caller's object.
            int res = 0;
            int n = 0;
            _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // For example, the entry [3, [7, [[0.01, a, n], [0.0, a2, n2]]]] gives body_i 3,
            // body_j 7 and two points, added as one entry keyed 3.
            for (int i = 0; i < n; i++)
            {
                // k receives the counts of headers whose layout is fixed, and it is overwritten
                // each time.
                int k = 0;
                // -1 is the value before the id is read into it.
                long body_i = -1;
                var pair = new contact_bodypair();
                // Opens this entry's outer [body_i, [...]] array.
                res += xsm_headers.deserializeArrayHeader(src, offset + res, ref k);
                res += xde_types.xde_ref.deserialize(src, ref body_i, offset + res);
                // Opens the nested array, so body_j and then its list of points follow.
                res += xsm_headers.deserializeArrayHeader(src, offset + res, ref k);
                res += xde_types.xde_ref.deserialize(src, ref pair.body_j, offset + res);
                int points = 0;
                // points is the number of contact points for this pair. If it is zero, the loop
                // reads nothing and the pair is added without points.
                res += xsm_headers.deserializeArrayHeader(src, offset + res, ref points);
                for (int j = 0; j < points; j++)
                {
                    var point = new contact_point();
                    // Each point is its own three-element array: gap, then a_j, then n_j. Both
                    // vectors are read by the double-vector encoder.
                    res += xsm_headers.deserializeArrayHeader(src, offset + res, ref k);
                    res += xde_types.xde_double.deserialize(src, ref point.gap, offset + res);
                    res += xde_types.xde_vector3d.deserialize(src, ref point.a_j, offset + res);
                    res += xde_types.xde_vector3d.deserialize(src, ref point.n_j, offset + res);
                    pair.points.Add(point);
                }
                // The entry is added only after all its points are read, so it is complete when it
                // appears in contacts.
                _value.contacts.Add(new System.Collections.Generic.KeyValuePair<long, contact_bodypair>(body_i, pair));
            }
            return res;
        }
        /// <summary>
        /// False because the length depends on how many pairs and points arrive.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public static xde_types.core.group_contact_events default_value()
        {
            return new xde_types.core.group_contact_events();
        }
        public static xde_types.core.group_contact_events random_value()
        {
            return new xde_types.core.group_contact_events();
        }
        public void Write(Stream dest, xde_types.core.group_contact_events value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.group_contact_events value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.group_contact_events DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// The pairs of bodies (ids i, j) a collision monitor reports interfering at a step.
    /// </summary>
    public class interference_list
    {
        /// <summary>
        /// Each entry pairs body i with body j. Duplicates and order are kept as read.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, long>> pairs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, long>>();

        /// <summary>
        /// Type-only equality: the pairs are not compared.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is interference_list;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(interference_list l, interference_list r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(interference_list l, interference_list r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Decodes interference reports into pairs of ids, while encoding writes an empty array.
    /// </summary>
    public class xde_interference_list : ISerializer<xde_types.core.interference_list>
    {
        public static int size(ref xde_types.core.interference_list _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.interference_list value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>[[body_i, body_j]...]</summary>
        public static int deserialize(byte[] src, ref xde_types.core.interference_list _value, int offset)
        {
            // Always starts from a new instance, so any pairs already in the caller's object are
            // dropped.
            int res = 0;
            int n = 0;
            _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // For input [[2, 5], [2, 9]], the loop adds (2, 5) and then (2, 9), so body 2 appears
            // twice.
            for (int i = 0; i < n; i++)
            {
                int k = 0;
                long body_i = -1, body_j = -1;
                // Each element is a two-element array. k takes its count and is not otherwise
                // used.
                res += xsm_headers.deserializeArrayHeader(src, offset + res, ref k);
                res += xde_types.xde_ref.deserialize(src, ref body_i, offset + res);
                res += xde_types.xde_ref.deserialize(src, ref body_j, offset + res);
                _value.pairs.Add(new System.Collections.Generic.KeyValuePair<long, long>(body_i, body_j));
            }
            return res;
        }
        /// <summary>
        /// The length varies with the number of pairs, so it is never fixed.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public static xde_types.core.interference_list default_value()
        {
            return new xde_types.core.interference_list();
        }
        public static xde_types.core.interference_list random_value()
        {
            return new xde_types.core.interference_list();
        }
        public void Write(Stream dest, xde_types.core.interference_list value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.interference_list value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.interference_list DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Sent to and from the server as is (its fields are not read by the code).
    /// </summary>
    public class skeleton_tracker_state
    {

        /// <summary>
        /// No fields, so every instance equals every other.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is skeleton_tracker_state;
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public static bool operator ==(skeleton_tracker_state l, skeleton_tracker_state r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(skeleton_tracker_state l, skeleton_tracker_state r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encoded as a zero-element array, like the other field-less types.
    /// </summary>
    public class xde_skeleton_tracker_state : ISerializer<xde_types.core.skeleton_tracker_state>
    {
        public static int size(ref xde_types.core.skeleton_tracker_state _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.core.skeleton_tracker_state value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Reads only the header. An existing _value is kept as is.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.core.skeleton_tracker_state _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// True because the encoding is always the bare header.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        public static xde_types.core.skeleton_tracker_state default_value()
        {
            return new xde_types.core.skeleton_tracker_state();
        }
        public static xde_types.core.skeleton_tracker_state random_value()
        {
            return new xde_types.core.skeleton_tracker_state();
        }
        public void Write(Stream dest, xde_types.core.skeleton_tracker_state value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        public void Read(Stream src, ref xde_types.core.skeleton_tracker_state value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.core.skeleton_tracker_state DefaultValue() { return default_value(); }
    }

}
