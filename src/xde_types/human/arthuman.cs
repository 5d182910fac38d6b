/*
 * Defines the wire types for the human model's controller and morphology data, each paired with an
 * ISerializer class that encodes it. The three enums travel as plain ints: the byte-array methods
 * cast to int and delegate to xde_int, while the stream methods go through Registry's enum
 * helpers. morphological_parameters holds 21 doubles and is encoded as a 21-element array header
 * followed by the fields in declaration order. Its size, serialize, deserialize, Write and Read
 * must therefore all walk that same order. Each serializer also supplies a default value and a
 * fixed sample value for its type.
 */
using System;
using xsm;
using xsm.serialization.msgpack;

namespace xde_types.human
{
    /// <summary>
    /// Implicit numbering runs from head = 0 to left_foot = 13, and these integers are what goes on
    /// the wire. Reordering or inserting a member above max renumbers every bone after it, so data
    /// written before the change would decode to different bones.
    /// </summary>
    public enum controller_bone
    {
        head,
        right_hand,
        right_arm,
        right_upperarm,
        left_hand,
        left_arm,
        left_upperarm,
        waist,
        right_thigh,
        right_leg,
        right_foot,
        left_thigh,
        left_leg,
        left_foot,
        /// <summary>
        /// max takes the value 14, which is the count of bones declared above it.
        /// </summary>
        max,
        // Bones of another version that this model has not (after max, so they index no target).
        MID_STANCE_BOTH = max + 1,
        GROIN,
        PELV_INTERNAL,
        SPINE_MID,
        BACK,
        HEAD_INTERNAL,
    }

    /// <summary>
    /// Encodes controller_bone as its underlying int using xde_int, so the encoded size follows
    /// xde_int for the cast value.
    /// </summary>
    public class xde_controller_bone : ISerializer<controller_bone>
    {
        /// <summary>
        /// xde_int.size takes its argument by ref, so the enum is first copied into a local int.
        /// The passed enum itself is never modified.
        /// </summary>
        public static int size(ref controller_bone value)                                                    {                                                     int value_cast = (int)value;                                                    return xde_int.size(ref value_cast); }
        public static bool fixedSize                                                                            { get {                                               return xde_int.fixedSize;                                                    } }
        /// <summary>
        /// Returns the byte count that xde_int writes at offset, so a caller can advance its own
        /// cursor by that amount.
        /// </summary>
        public static int serialize(byte[] dest, controller_bone value, int offset)                          { return xde_int.serialize(dest, (int)value, offset);                                                 }
        /// <summary>
        /// Reads an int and casts it with no range check, so any integer becomes a controller_bone.
        /// For example, 15 yields MID_STANCE_BOTH, and 99 yields an unnamed enum value. The return
        /// value is the number of bytes consumed.
        /// </summary>
        public static int deserialize(byte[] src, ref controller_bone value, int offset)                     {                                                     int value_cast = 0;                             int len = xde_int.deserialize(src, ref value_cast, offset);                                               value = (controller_bone)value_cast;return len; }
        /// <summary>
        /// The stream path uses Registry.WriteEnum instead of xde_int, so it is a separate code
        /// path from the byte-array methods above.
        /// </summary>
        public void Write(System.IO.Stream dest, controller_bone value) { Registry.WriteEnum<controller_bone>(dest, value); }
        public void Read(System.IO.Stream src, ref controller_bone value) { Registry.ReadEnum<controller_bone>(src, ref value); }
        public controller_bone DefaultValue() { return default_value();  }
        /// <summary>
        /// head is also the zero value, so default_value matches default(controller_bone).
        /// </summary>
        public static controller_bone default_value() { return controller_bone.head; }
        /// <summary>
        /// Always returns right_hand, a fixed value that differs from the default.
        /// </summary>
        public static controller_bone random_value() { return controller_bone.right_hand; }
    }

    /// <summary>
    /// Encoded as ints 0 to 3 in declaration order, with disp = 0 and none = 3.
    /// </summary>
    public enum controller_mode
    {
        disp,
        pos,
        rot,
        none,
    }

    /// <summary>
    /// Same int-based encoding as xde_controller_bone, applied to controller_mode.
    /// </summary>
    public class xde_controller_mode : ISerializer<controller_mode>
    {
        public static int size(ref controller_mode value)                                                    {                                                     int value_cast = (int)value;                                                    return xde_int.size(ref value_cast); }
        public static bool fixedSize                                                                            { get {                                               return xde_int.fixedSize;                                                    } }
        public static int serialize(byte[] dest, controller_mode value, int offset)                          { return xde_int.serialize(dest, (int)value, offset);                                                 }
        /// <summary>
        /// For example, an encoded 2 deserializes to rot. An out-of-range int is cast unchanged.
        /// </summary>
        public static int deserialize(byte[] src, ref controller_mode value, int offset)                     {                                                     int value_cast = 0;                             int len = xde_int.deserialize(src, ref value_cast, offset);                                               value = (controller_mode)value_cast;return len; }
        public void Write(System.IO.Stream dest, controller_mode value) { Registry.WriteEnum<controller_mode>(dest, value); }
        public void Read(System.IO.Stream src, ref controller_mode value) { Registry.ReadEnum<controller_mode>(src, ref value); }
        public controller_mode DefaultValue() { return default_value();  }
        /// <summary>
        /// disp is the zero member, so this matches default(controller_mode).
        /// </summary>
        public static controller_mode default_value() { return controller_mode.disp; }
        public static controller_mode random_value() { return controller_mode.pos; }
    }

    /// <summary>
    /// Encoded as ints, with basic = 0, intern = 1 and xml = 2.
    /// </summary>
    public enum morpho_parameters_generator
    {
        basic,
        intern,
        xml,
    }

    /// <summary>
    /// Same int-based encoding as the other enum serializers in this file, applied to
    /// morpho_parameters_generator.
    /// </summary>
    public class xde_morpho_parameters_generator : ISerializer<morpho_parameters_generator>
    {
        public static int size(ref morpho_parameters_generator value)                                                    {                                                     int value_cast = (int)value;                                                    return xde_int.size(ref value_cast); }
        public static bool fixedSize                                                                            { get {                                               return xde_int.fixedSize;                                                    } }
        public static int serialize(byte[] dest, morpho_parameters_generator value, int offset)                          { return xde_int.serialize(dest, (int)value, offset);                                                 }
        public static int deserialize(byte[] src, ref morpho_parameters_generator value, int offset)                     {                                                     int value_cast = 0;                             int len = xde_int.deserialize(src, ref value_cast, offset);                                               value = (morpho_parameters_generator)value_cast;return len; }
        public void Write(System.IO.Stream dest, morpho_parameters_generator value) { Registry.WriteEnum<morpho_parameters_generator>(dest, value); }
        public void Read(System.IO.Stream src, ref morpho_parameters_generator value) { Registry.ReadEnum<morpho_parameters_generator>(src, ref value); }
        public morpho_parameters_generator DefaultValue() { return default_value();  }
        public static morpho_parameters_generator default_value() { return morpho_parameters_generator.basic; }
        /// <summary>
        /// Always returns intern rather than drawing a value.
        /// </summary>
        public static morpho_parameters_generator random_value() { return morpho_parameters_generator.intern; }
    }

    /// <summary>
    /// A mutable record of 21 doubles with value-based equality. Because the hash depends on fields
    /// that can change, an instance that is mutated after being stored in a hash-based collection
    /// will no longer be found under its new hash.
    /// </summary>
    public class morphological_parameters
    {
        public double topHead;
        public double footLength;
        public double armSpan;
        public double ankleHeight;
        public double kneeHeight;
        public double hipHeight;
        public double hipWidth;
        public double shoulderHeight;
        public double upperArmLength;
        public double forearmLength;
        public double handLength;
        public double headMass;
        public double handMass;
        public double forearmMass;
        public double upperArmMass;
        public double footMass;
        public double shankMass;
        public double thighMass;
        public double upperTrunkMass;
        public double middleTrunkMass;
        public double lowerTrunkMass;

        /// <summary>
        /// Compares all 21 fields with double.Equals, so two NaN fields count as equal here. A null
        /// argument or an object of another type returns false.
        /// </summary>
        public override bool Equals(object d) { return d is morphological_parameters && topHead.Equals(((morphological_parameters)d).topHead) && footLength.Equals(((morphological_parameters)d).footLength) && armSpan.Equals(((morphological_parameters)d).armSpan) && ankleHeight.Equals(((morphological_parameters)d).ankleHeight) && kneeHeight.Equals(((morphological_parameters)d).kneeHeight) && hipHeight.Equals(((morphological_parameters)d).hipHeight) && hipWidth.Equals(((morphological_parameters)d).hipWidth) && shoulderHeight.Equals(((morphological_parameters)d).shoulderHeight) && upperArmLength.Equals(((morphological_parameters)d).upperArmLength) && forearmLength.Equals(((morphological_parameters)d).forearmLength) && handLength.Equals(((morphological_parameters)d).handLength) && headMass.Equals(((morphological_parameters)d).headMass) && handMass.Equals(((morphological_parameters)d).handMass) && forearmMass.Equals(((morphological_parameters)d).forearmMass) && upperArmMass.Equals(((morphological_parameters)d).upperArmMass) && footMass.Equals(((morphological_parameters)d).footMass) && shankMass.Equals(((morphological_parameters)d).shankMass) && thighMass.Equals(((morphological_parameters)d).thighMass) && upperTrunkMass.Equals(((morphological_parameters)d).upperTrunkMass) && middleTrunkMass.Equals(((morphological_parameters)d).middleTrunkMass) && lowerTrunkMass.Equals(((morphological_parameters)d).lowerTrunkMass);
        }

        /// <summary>
        /// XORs the 21 field hashes starting from 0. Equal objects therefore get equal hashes, but
        /// two fields holding the same value cancel each other out. For example, topHead =
        /// footLength = 1.0 contributes nothing to the result.
        /// </summary>
        public override int GetHashCode() { return 0 ^ topHead.GetHashCode() ^ footLength.GetHashCode() ^ armSpan.GetHashCode() ^ ankleHeight.GetHashCode() ^ kneeHeight.GetHashCode() ^ hipHeight.GetHashCode() ^ hipWidth.GetHashCode() ^ shoulderHeight.GetHashCode() ^ upperArmLength.GetHashCode() ^ forearmLength.GetHashCode() ^ handLength.GetHashCode() ^ headMass.GetHashCode() ^ handMass.GetHashCode() ^ forearmMass.GetHashCode() ^ upperArmMass.GetHashCode() ^ footMass.GetHashCode() ^ shankMass.GetHashCode() ^ thighMass.GetHashCode() ^ upperTrunkMass.GetHashCode() ^ middleTrunkMass.GetHashCode() ^ lowerTrunkMass.GetHashCode(); }

        /// <summary>
        /// The casts to object keep the null checks from calling this operator recursively. Two
        /// nulls are equal, and exactly one null is unequal. Fields are then compared with the
        /// double == operator, under which NaN differs from NaN, so an instance with a NaN field is
        /// Equals to a copy of itself but not == to it.
        /// </summary>
        public static bool operator ==(morphological_parameters l, morphological_parameters r) { if ((object)l == null) return (object)r == null; else if ((object)r == null) return false; return 1 == 1 && l.topHead == r.topHead && l.footLength == r.footLength && l.armSpan == r.armSpan && l.ankleHeight == r.ankleHeight && l.kneeHeight == r.kneeHeight && l.hipHeight == r.hipHeight && l.hipWidth == r.hipWidth && l.shoulderHeight == r.shoulderHeight && l.upperArmLength == r.upperArmLength && l.forearmLength == r.forearmLength && l.handLength == r.handLength && l.headMass == r.headMass && l.handMass == r.handMass && l.forearmMass == r.forearmMass && l.upperArmMass == r.upperArmMass && l.footMass == r.footMass && l.shankMass == r.shankMass && l.thighMass == r.thighMass && l.upperTrunkMass == r.upperTrunkMass && l.middleTrunkMass == r.middleTrunkMass && l.lowerTrunkMass == r.lowerTrunkMass; }

        /// <summary>
        /// Defined as the exact negation of ==, so it shares the same null and NaN behaviour.
        /// </summary>
        public static bool operator !=(morphological_parameters l, morphological_parameters r) { return !(l == r); }
    }

    /// <summary>
    /// Encodes morphological_parameters as a fixed 21-element array of doubles. Field order is the
    /// wire format, so every method below must list the fields in the same sequence, and adding a
    /// field means updating the count 21 in each of them.
    /// </summary>
    public class xde_morphological_parameters : ISerializer<morphological_parameters>
    {
        /// <summary>
        /// Sums the header size for 21 elements and each field's double size. For example, with a
        /// 3-byte header and 9-byte doubles, this gives 3 + 21 * 9 = 192 bytes.
        /// </summary>
        public static int size(ref morphological_parameters _value)                                                                   {                                                            return 0 + xsm_headers.headerSize3(21) + xde_double.size(ref _value.topHead) + xde_double.size(ref _value.footLength) + xde_double.size(ref _value.armSpan) + xde_double.size(ref _value.ankleHeight) + xde_double.size(ref _value.kneeHeight) + xde_double.size(ref _value.hipHeight) + xde_double.size(ref _value.hipWidth) + xde_double.size(ref _value.shoulderHeight) + xde_double.size(ref _value.upperArmLength) + xde_double.size(ref _value.forearmLength) + xde_double.size(ref _value.handLength) + xde_double.size(ref _value.headMass) + xde_double.size(ref _value.handMass) + xde_double.size(ref _value.forearmMass) + xde_double.size(ref _value.upperArmMass) + xde_double.size(ref _value.footMass) + xde_double.size(ref _value.shankMass) + xde_double.size(ref _value.thighMass) + xde_double.size(ref _value.upperTrunkMass) + xde_double.size(ref _value.middleTrunkMass) + xde_double.size(ref _value.lowerTrunkMass);}
        /// <summary>
        /// Writes the array header, then each field at offset + _len, and advances _len by the
        /// bytes each call reports. The return value is the total number of bytes written and
        /// should match size for the same value.
        /// </summary>
        public static int serialize(byte[] dest, morphological_parameters value, int offset)                                            { int _len = 0;                                                               _len += xsm_headers.serializeArrayHeader(dest,21,offset+_len);                _len += xde_double.serialize(dest, value.topHead, offset + _len);                _len += xde_double.serialize(dest, value.footLength, offset + _len);                _len += xde_double.serialize(dest, value.armSpan, offset + _len);                _len += xde_double.serialize(dest, value.ankleHeight, offset + _len);                _len += xde_double.serialize(dest, value.kneeHeight, offset + _len);                _len += xde_double.serialize(dest, value.hipHeight, offset + _len);                _len += xde_double.serialize(dest, value.hipWidth, offset + _len);                _len += xde_double.serialize(dest, value.shoulderHeight, offset + _len);                _len += xde_double.serialize(dest, value.upperArmLength, offset + _len);                _len += xde_double.serialize(dest, value.forearmLength, offset + _len);                _len += xde_double.serialize(dest, value.handLength, offset + _len);                _len += xde_double.serialize(dest, value.headMass, offset + _len);                _len += xde_double.serialize(dest, value.handMass, offset + _len);                _len += xde_double.serialize(dest, value.forearmMass, offset + _len);                _len += xde_double.serialize(dest, value.upperArmMass, offset + _len);                _len += xde_double.serialize(dest, value.footMass, offset + _len);                _len += xde_double.serialize(dest, value.shankMass, offset + _len);                _len += xde_double.serialize(dest, value.thighMass, offset + _len);                _len += xde_double.serialize(dest, value.upperTrunkMass, offset + _len);                _len += xde_double.serialize(dest, value.middleTrunkMass, offset + _len);                _len += xde_double.serialize(dest, value.lowerTrunkMass, offset + _len);             ;return _len; }
        /// <summary>
        /// The element count read into _l is never checked, so exactly 21 doubles are read whatever
        /// the header says. _value must already be a non-null instance, because its fields are
        /// written through ref and a null would throw. The return value is the total number of
        /// bytes consumed.
        /// </summary>
        public static int deserialize(byte[] src, ref morphological_parameters _value, int offset)                                       { int _len = 0; int _l = 0;                                                           _len += xsm_headers.deserializeArrayHeader(src,offset+_len,ref _l);                _len += xde_double.deserialize(src, ref _value.topHead, offset + _len);                _len += xde_double.deserialize(src, ref _value.footLength, offset + _len);                _len += xde_double.deserialize(src, ref _value.armSpan, offset + _len);                _len += xde_double.deserialize(src, ref _value.ankleHeight, offset + _len);                _len += xde_double.deserialize(src, ref _value.kneeHeight, offset + _len);                _len += xde_double.deserialize(src, ref _value.hipHeight, offset + _len);                _len += xde_double.deserialize(src, ref _value.hipWidth, offset + _len);                _len += xde_double.deserialize(src, ref _value.shoulderHeight, offset + _len);                _len += xde_double.deserialize(src, ref _value.upperArmLength, offset + _len);                _len += xde_double.deserialize(src, ref _value.forearmLength, offset + _len);                _len += xde_double.deserialize(src, ref _value.handLength, offset + _len);                _len += xde_double.deserialize(src, ref _value.headMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.handMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.forearmMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.upperArmMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.footMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.shankMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.thighMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.upperTrunkMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.middleTrunkMass, offset + _len);                _len += xde_double.deserialize(src, ref _value.lowerTrunkMass, offset + _len);             ;return _len; }
        /// <summary>
        /// Makes one check per field, but every field is a double, so the result is simply
        /// xde_double.fixedSize.
        /// </summary>
        public static bool fixedSize                                                                                                      { get {                                                      if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;            if(xde_double.fixedSize == false)    return false;           return true; } }
        /// <summary>
        /// Builds a new instance with every field set to xde_double.default_value().
        /// </summary>
        public static morphological_parameters default_value()                                                                              {                                                            morphological_parameters _value = new morphological_parameters(){topHead = xde_double.default_value(), footLength = xde_double.default_value(), armSpan = xde_double.default_value(), ankleHeight = xde_double.default_value(), kneeHeight = xde_double.default_value(), hipHeight = xde_double.default_value(), hipWidth = xde_double.default_value(), shoulderHeight = xde_double.default_value(), upperArmLength = xde_double.default_value(), forearmLength = xde_double.default_value(), handLength = xde_double.default_value(), headMass = xde_double.default_value(), handMass = xde_double.default_value(), forearmMass = xde_double.default_value(), upperArmMass = xde_double.default_value(), footMass = xde_double.default_value(), shankMass = xde_double.default_value(), thighMass = xde_double.default_value(), upperTrunkMass = xde_double.default_value(), middleTrunkMass = xde_double.default_value(), lowerTrunkMass = xde_double.default_value()} ;                                                                                                     return _value;}
        /// <summary>
        /// Fills each of the 21 fields with its own xde_double.random_value() call.
        /// </summary>
        public static morphological_parameters random_value()                                                                               {                                                            morphological_parameters _value = new morphological_parameters(){topHead = xde_double.random_value(), footLength = xde_double.random_value(), armSpan = xde_double.random_value(), ankleHeight = xde_double.random_value(), kneeHeight = xde_double.random_value(), hipHeight = xde_double.random_value(), hipWidth = xde_double.random_value(), shoulderHeight = xde_double.random_value(), upperArmLength = xde_double.random_value(), forearmLength = xde_double.random_value(), handLength = xde_double.random_value(), headMass = xde_double.random_value(), handMass = xde_double.random_value(), forearmMass = xde_double.random_value(), upperArmMass = xde_double.random_value(), footMass = xde_double.random_value(), shankMass = xde_double.random_value(), thighMass = xde_double.random_value(), upperTrunkMass = xde_double.random_value(), middleTrunkMass = xde_double.random_value(), lowerTrunkMass = xde_double.random_value()} ;                                                                                                    return _value;}
        /// <summary>
        /// Stream form of serialize: writes the header for 21 elements, then each field through
        /// Registry.Write in the same order.
        /// </summary>
        public void Write(System.IO.Stream dest, morphological_parameters value) { xsm_headers.WriteArrayHeader(21, dest);                     Registry.Write(dest, value.topHead); Registry.Write(dest, value.footLength); Registry.Write(dest, value.armSpan); Registry.Write(dest, value.ankleHeight); Registry.Write(dest, value.kneeHeight); Registry.Write(dest, value.hipHeight); Registry.Write(dest, value.hipWidth); Registry.Write(dest, value.shoulderHeight); Registry.Write(dest, value.upperArmLength); Registry.Write(dest, value.forearmLength); Registry.Write(dest, value.handLength); Registry.Write(dest, value.headMass); Registry.Write(dest, value.handMass); Registry.Write(dest, value.forearmMass); Registry.Write(dest, value.upperArmMass); Registry.Write(dest, value.footMass); Registry.Write(dest, value.shankMass); Registry.Write(dest, value.thighMass); Registry.Write(dest, value.upperTrunkMass); Registry.Write(dest, value.middleTrunkMass); Registry.Write(dest, value.lowerTrunkMass); }
        /// <summary>
        /// The header is read and then discarded. The 21 doubles are read into the fields of the
        /// existing object, so value must be non-null.
        /// </summary>
        public void Read(System.IO.Stream src, ref morphological_parameters value) { xsm_headers.ReadArrayHeader(src);         Registry.Read(src, ref value.topHead);     Registry.Read(src, ref value.footLength);     Registry.Read(src, ref value.armSpan);     Registry.Read(src, ref value.ankleHeight);     Registry.Read(src, ref value.kneeHeight);     Registry.Read(src, ref value.hipHeight);     Registry.Read(src, ref value.hipWidth);     Registry.Read(src, ref value.shoulderHeight);     Registry.Read(src, ref value.upperArmLength);     Registry.Read(src, ref value.forearmLength);     Registry.Read(src, ref value.handLength);     Registry.Read(src, ref value.headMass);     Registry.Read(src, ref value.handMass);     Registry.Read(src, ref value.forearmMass);     Registry.Read(src, ref value.upperArmMass);     Registry.Read(src, ref value.footMass);     Registry.Read(src, ref value.shankMass);     Registry.Read(src, ref value.thighMass);     Registry.Read(src, ref value.upperTrunkMass);     Registry.Read(src, ref value.middleTrunkMass);     Registry.Read(src, ref value.lowerTrunkMass); }
        /// <summary>
        /// Instance form of the static default_value, as required by ISerializer.
        /// </summary>
        public morphological_parameters DefaultValue() { return default_value(); }
    }
}
