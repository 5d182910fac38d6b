/*
 * Defines the trigger_input enum and its serializer, which encodes each value as its underlying
 * int and routes stream I/O through the Registry enum helpers.
 */
using System.IO;
using belt;
using xsm.serialization.msgpack;

using xde_types;

namespace xde_types.haptic
{
    public enum trigger_input : int
    {
        ADDITIONAL_AXIS = 0,
        ANALOGIC_INPUT = 1,
        ADC_INPUT = 2
    }


    public class xde_trigger_input : ISerializer<trigger_input>
    {
        #region static

        /// <summary>
        /// The size is that of the encoded int, so it follows the numeric value of the member.
        /// </summary>
        public static int size(ref trigger_input value)
        {
            int temp = (int)value;
            return xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_int.fixedSize; } }

        public static int serialize(byte[] dest, trigger_input value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// The decoded int is cast without checking it against the named members, so 7 gives an
        /// unnamed trigger_input. The method returns the number of bytes read.
        /// </summary>
        public static int deserialize(byte[] src, ref trigger_input value, int offset)
        {
            int temp = 0;
            int res = xde_int.deserialize(src, out temp, offset);
            value = (trigger_input)temp;
            return res;
        }

        #endregion

        #region IOstream

        public void Write(Stream dest, trigger_input value)
        {
            Registry.WriteEnum<trigger_input>(dest, value);
        }

        public void Read(Stream src, ref trigger_input value)
        {
            Registry.ReadEnum<trigger_input>(src, ref value);
        }
        #endregion

        #region defaultValue

        public trigger_input DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// ADDITIONAL_AXIS is the zero member, so this matches default(trigger_input).
        /// </summary>
        public static trigger_input default_value()
        {
            return trigger_input.ADDITIONAL_AXIS;
        }

        /// <summary>
        /// Returns the fixed value ANALOGIC_INPUT rather than a random choice.
        /// </summary>
        public static trigger_input random_value()
        {
            return trigger_input.ANALOGIC_INPUT;
        }
        #endregion


    }

}
