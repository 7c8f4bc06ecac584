/*
 * Extension methods that copy arrays element by element between byte, sbyte and boxed-object
 * forms, plus a UTF-8 encoding of a string.
 */
using System.Text;

namespace torrirex.utils.mimetypes
{
    /// <summary>
    /// Methods of this class convert objects from one type to another
    /// </summary>
    internal static class support_util
    {

        public static sbyte[] to_sbyte_array(this byte[] byte_array)
        {
            // A null input gives a null result rather than an empty array.
            sbyte[] sbyte_array = null;
            if (byte_array != null)
            {
                sbyte_array = new sbyte[byte_array.Length];
                for (int index = 0; index < byte_array.Length; index++)
                {
                    // The cast keeps the bit pattern, so 200 becomes -56 in an unchecked context.
                    sbyte_array[index] = (sbyte)byte_array[index];
                }
            }
            return sbyte_array;
        }

        public static byte[] to_byte_array(this string source_string)
        {
            return System.Text.Encoding.UTF8.GetBytes(source_string);
        }

        public static byte[] to_byte_array(this object[] temp_object_array)
        {
            byte[] byteArray = null;
            if (temp_object_array != null)
            {
                byteArray = new byte[temp_object_array.Length];
                for (int index = 0; index < temp_object_array.Length; index++)
                {
                    // Unboxing needs each element to be a boxed byte; a boxed int or a null
                    // element makes the cast throw.
                    byteArray[index] = (byte)temp_object_array[index];
                }
            }
            return byteArray;
        }
        public static byte[] to_byte_array(this sbyte[] temp_object_array)
        {
            byte[] byteArray = null;
            if (temp_object_array != null)
            {
                byteArray = new byte[temp_object_array.Length];
                for (int index = 0; index < temp_object_array.Length; index++)
                {
                    // The reverse of to_sbyte_array: -56 comes back as 200.
                    byteArray[index] = (byte)temp_object_array[index];
                }
            }
            return byteArray;
        }
    }
}
