/*
 * Small byte-list helpers for the legacy password code: truncation, appending filler bytes, and
 * viewing bytes as a string.
 */
using System.Collections.Generic;
using System.Text;

namespace torrirex.utils.legacy_encrypting
{

    public static class list_of_byte_extenstions
    {
        /// <summary>
        /// When no cut is needed the same list instance is returned, not a copy.
        /// </summary>
        public static List<byte> trancate(this List<byte> s, int len)
        {
            if (s.Count <= len)
                return s;

            return s.GetRange(0, len);
        }

        /// <summary>
        /// Appends count copies of ch to a copy of s, so the result is s.Count + count long.
        /// </summary>
        public static List<byte> pad_right(this List<byte> s, int count, byte ch)
        {
            List<byte> res_value = new List<byte>(s);
            for (int i = 0; i < count; ++i)
                res_value.Add(ch);
            return res_value;
        }

        /// <summary>
        /// Each byte becomes the char with the same code, so values 0 to 255 map one to one.
        /// </summary>
        public static string to_str(this List<byte> bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Count);
            foreach (byte aByte in bytes)
            {
                builder.Append((char) aByte);
            }
            return builder.ToString();
        }
    }

}
