/*
 * Bit-flag helpers that work on boxed enum values through their integer form.
 */
using System;

namespace torrirex.utils
{
    public class masks
    {
        /// <summary>
        /// True when any bit is shared: a1 = 3 and a2 = 2 give 3 &amp; 2 = 2, so the result is
        /// true.
        /// </summary>
        public static bool is_set(Enum a1, Enum a2)
        {
            uint c1 = ((System.IConvertible)a1).ToUInt32(null);
            uint c2 = ((System.IConvertible)a2).ToUInt32(null);
            return !((c1 & c2) == 0);
        }

        public static Enum togle( Enum a1, Enum a2)
        {
            Int32 c1 = ((System.IConvertible)a1).ToInt32(null);
            Int32 c2 = ((System.IConvertible)a2).ToInt32(null);
            // Flips a2's bits in a1, for example 3 ^ 2 = 1, and returns the result as a1's enum
            // type.
            return (Enum)Enum.ToObject(a1.GetType(), c1 ^ c2);
        }

        public static Enum set( Enum a1, Enum a2, bool value)
        {
            // Sets or clears every bit of a2; the result keeps a1's enum type.
            Int32 c1 = ((System.IConvertible)a1).ToInt32(null);
            Int32 c2 = ((System.IConvertible)a2).ToInt32(null);
            // Clearing 2 from 3 computes 3 & ~2 = 1.
            return (Enum)Enum.ToObject(a1.GetType(), value ? c1 | c2 : c1 & ~c2);
        }
    }
}
