/*
 * Defines the button_mode enum and its serializer, which encodes each value as its underlying int
 * and delegates stream reads and writes to the Registry enum helpers.
 */
using System.IO;
using belt;
using xsm.serialization.msgpack;

using xde_types;

namespace xde_types.haptic
{
    public enum button_mode : int
    {
        NONE = 0,
        DEFAULT = 1,
        ADVANCED = 2
    }


    public class xde_button_mode : ISerializer<button_mode>
    {
        #region static

        /// <summary>
        /// The size is that of the int encoding, so it can depend on the numeric value rather than
        /// being constant per enum.
        /// </summary>
        public static int size(ref button_mode value)
        {
            int temp = (int)value;
            return xde_int.size(ref temp);
        }

        public static bool fixedSize { get { return xde_int.fixedSize; } }

        public static int serialize(byte[] dest, button_mode value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        /// <summary>
        /// Any decoded int is cast without a range check, so a 5 on the wire yields a button_mode
        /// with no named member. The return value is the byte count read.
        /// </summary>
        public static int deserialize(byte[] src, ref button_mode value, int offset)
        {
            int temp = 0;
            int res = xde_int.deserialize(src, out temp, offset);
            value = (button_mode)temp;
            return res;
        }

        #endregion

        #region IOstream

        public void Write(Stream dest, button_mode value)
        {
            Registry.WriteEnum<button_mode>(dest, value);
        }

        public void Read(Stream src, ref button_mode value)
        {
            Registry.ReadEnum<button_mode>(src, ref value);
        }
        #endregion

        #region defaultValue

        public button_mode DefaultValue()
        {
            return default_value();
        }

        public static button_mode default_value()
        {
            return button_mode.NONE;
        }

        /// <summary>
        /// Returns the fixed value DEFAULT rather than a random choice.
        /// </summary>
        public static button_mode random_value()
        {
            return button_mode.DEFAULT;
        }
        #endregion


    }

}
