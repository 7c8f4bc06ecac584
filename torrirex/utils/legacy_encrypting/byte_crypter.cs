/*
 * Treats an ordered charset as the digits of a positional number system: a symbol's index is its
 * digit value. The methods convert between integers and symbol strings in a chosen base, and
 * permute byte strings with paired rotate and unrotate operations that byte_crypter3 builds on.
 */
using System;
using System.Collections.Generic;
using System.Text;



namespace torrirex.utils.legacy_encrypting
{
    public class byte_crypter
    {
        public byte_crypter(string charset)
            : this(new List<byte>(Encoding.ASCII.GetBytes(charset)))
        {
        }

        public byte_crypter(List<byte> charset)
        {
            charset_ = charset;
            modulo_ = charset_.Count;
            if (modulo_ == 0)
                throw new xCryptError();
        }

        /// <summary>
        /// The first occurrence wins, so a charset with duplicate bytes maps each repeated byte to
        /// its lowest index.
        /// </summary>
        public int SymToNum(byte sym)
        {
            int pos = charset_.IndexOf(sym);
            if (pos == -1)
                throw new xCryptError();
            return pos;
        }

        /// <summary>
        /// Valid digits run from 0 to charset size minus 1. Anything outside that range throws.
        /// </summary>
        public byte NumToSym(int aNum)
        {
            if (aNum < 0 || modulo_ <= aNum)
                throw new xCryptError();
            return charset_[aNum];
        }

        /// <summary>
        /// Digits are produced least significant first and then reversed. For charset "0123456789",
        /// NumToString(123, 0, 0) gives "123", and NumToString(123, 5, 0) gives "00123". aModulo 0
        /// means the charset size. A base larger than the charset throws once a digit reaches the
        /// charset size.
        /// </summary>
        public List<byte> NumToString(int aNum, int aLength, int aModulo)
        {
            if (aNum < 0)
                throw new xCryptError();

            if (aModulo == 0)
                aModulo = modulo_;

            byte[] buf = new byte[40];
            int blen = 0;
            // A positive aLength fixes the digit count, keeping leading zeros or dropping high
            // digits. Zero or less writes digits until the number is exhausted.
            while ((aLength > 0) ? (blen < aLength) : (aNum != 0))
            {
                buf[blen] = NumToSym(aNum%aModulo);
                aNum = aNum/aModulo;
                ++blen;
            }
            // Zero with no fixed length produces no digits, so it is written as the single zero
            // symbol.
            if (blen == 0)
            {
                return new List<byte> {charset_[0]};
            }
            else
            {
                byte[] reversed = new byte[blen];
                for (int i = 1; i <= blen; ++i)
                    reversed[i - 1] = buf[blen - i];
                return new List<byte>(reversed);
            }
        }

        /// <summary>
        /// Inverse of NumToString: digits are read most significant first. Any byte not in the
        /// charset throws through SymToNum.
        /// </summary>
        public int StringToNum(List<byte> aString, int aModulo)
        {
            if (aModulo == 0)
                aModulo = modulo_;

            int num = 0;
            for (int i = 0; i < aString.Count; i++)
            {
                num = num*aModulo + SymToNum(aString[i]);
            }
            return num;
        }

        /// <summary>
        /// A non-negative factor rotates left: "abc" with factor 1 gives "bca". A negative factor
        /// also reverses the order: with factor -1 the adjusted factor is -4 and pos is 4 - i, so
        /// "abc" gives "bac". An empty list returns empty without dividing by zero.
        /// </summary>
        public static List<byte> StrRotate(List<byte> str, int factor)
        {
            byte[] res = new byte[str.Count];
            if (factor < 0)
                factor -= str.Count;
            for (int i = 0; i < str.Count; ++i)
            {
                int pos = (factor >= 0) ? (factor + i) : (-factor - i);
                res[i] = str[pos%str.Count];
            }
            return new List<byte>(res);
        }

        /// <summary>
        /// Applies the inverse of the permutation StrRotate uses for the same factor, so
        /// StrUnrotate(StrRotate(s, f), f) returns s.
        /// </summary>
        public static List<byte> StrUnrotate(List<byte> str, int factor)
        {
            byte[] res = new byte[str.Count];
            if (factor < 0)
                factor -= str.Count;
            for (int i = 0; i < str.Count; ++i)
            {
                int pos = (factor >= 0) ? (factor + i) : (-factor - i);
                res[pos%str.Count] = str[i];
            }
            return new List<byte>(res);
        }


        private readonly List<byte> charset_;
        private readonly int modulo_;
    }
}
