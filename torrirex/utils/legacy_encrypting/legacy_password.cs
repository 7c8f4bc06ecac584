/*
 * Holds a password as Mac Roman bytes and converts it to and from encoded text tied to a user
 * name. The user name is reduced to an integer key by make_key. The leading signature character
 * chooses the format. "#" packs up to ten bytes into 6-bit symbols and passes them through
 * byte_crypter3. "$" GZip-compresses, applies RC4 and writes each byte as backslash plus two hex
 * digits. Text without either prefix uses the older 12-symbol byte_crypter3 format. Decoding reads
 * the signature back and reverses the matching steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.GZip;
using Atalasoft;

namespace torrirex.utils.legacy_encrypting
{
    public class legacy_password
    {
        public static legacy_password make_from_plain_text(string text)
        {
            return new legacy_password(new List<byte>(unicode_to_macroman(text)));
        }

        /// <summary>
        /// Throws xCryptError on empty text, a wrong user name or malformed input, through
        /// decrypt_by_version and byte_crypter3.
        /// </summary>
        public static legacy_password make_from_encoded_text(string user, string encoded)
        {
            return new legacy_password(new List<byte>(
                aux.decrypt_by_version(aux.make_key(unicode_to_macroman(user)), 
                    new List<byte>(unicode_to_macroman(encoded))))
            );
        }

        public bool empty
        { 
            get { return m_password.Count == 0; } 
        }

        public string as_plain_text()
        {
            return macroman_to_unicode(m_password);
        }

        /// <summary>
        /// Uses the "$" format by default, which is not limited to ten bytes.
        /// </summary>
        public string as_encoded_text(string a_user_name)
        {
            return as_encoded_text(a_user_name, "$");
        }

        public string as_encoded_text(string a_user_name, string sig)
        {
            return macroman_to_unicode(
                aux.encrypt_by_version(sig, aux.make_key(unicode_to_macroman(a_user_name)), m_password, false)
            );
        }

        public string as_encoded_by_length_text(string a_user_name)
        {
            return as_encoded_by_length_text(a_user_name, false);
        }

        /// <summary>
        /// Passwords of ten bytes or fewer fit the "#" format completely, so only longer ones use
        /// the compressed "$" format.
        /// </summary>
        public string as_encoded_by_length_text(string a_user_name, bool do_encode_empty_too)
        {
            return macroman_to_unicode(
                       m_password.Count > 10
                           ?
                       aux.encrypt_by_version("$", aux.make_key(unicode_to_macroman(a_user_name)), m_password, do_encode_empty_too)
                           : 
                       aux.encrypt_by_version("#", aux.make_key(unicode_to_macroman(a_user_name)), m_password, do_encode_empty_too)
                   );
        }

        /// <summary>
        /// Any signature other than "#" or "$" selects the unprefixed old format, as
        /// encrypt_by_version shows.
        /// </summary>
        public static string VersionSigOld { get { return ""; } }

        public static string VersionSig1  { get { return "#"; } }

        public static string VersionSig2  { get { return "$"; } }

        public static string VersionSigLast  { get { return "$"; } }

        public legacy_password()
            : this(new List<byte>())
        {
        }

        /// <summary>
        /// The list is stored without copying, so the factory methods pass freshly built lists.
        /// </summary>
        private legacy_password(List<byte> a_password)
        {
            m_password = a_password;
        }

        private static byte[] unicode_to_macroman(string un_str)
        {
            Encoding macroman = new mac_roman_encoding();
            return macroman.GetBytes(un_str);
        }

        private static string macroman_to_unicode(List<byte> macroman_bytes)
        {
            Encoding macroman = new mac_roman_encoding();
            return macroman.GetString(macroman_bytes.ToArray());
        }

        private readonly List<byte> m_password;

        // pwd encryption auxilliary routimes
        private static class aux
        {
            public const string _kVersion1 = "#";
            private const string _kVersion2 = "$"; // compressed with ICSharpCode GZip
            public const string _VersionSigOld = "";
            public const string _VersionSig1  = "#";
            public const string _VersionSig2  = "$";
            public const string _kVersionLast = "$";
            // encoding
            public static List<byte> encrypt_by_version(string ver, int key, List<byte> str,
                bool do_encode_empty_too)
            {
                // An empty password encodes to empty text unless do_encode_empty_too is set.
                if (do_encode_empty_too || str.Count != 0)
                {
                    if (equal_version(_kVersion1, ver))
                    {
                        return concat(_kVersion1, encrypt_ver1(key, str));
                    }
                    else if (equal_version(_kVersion2, ver))
                    {
                        return concat(_kVersion2, encrypt_ver2(key, str));
                    }
                    else
                    {
                        // The old format gets no signature prefix, so decrypt_by_version
                        // recognizes it only by the absence of "#" or "$".
                        return encrypt_old(key, str);
                    }
                }
                else
                {
                    return new List<byte>();
                }
            }

            // decoding
            public static List<byte> decrypt_by_version(int key, List<byte> str)
            {
                // Empty text is rejected here, even though an empty password encodes to empty text
                // by default.
                if (str.Count == 0)
                {
                    throw new xCryptError();
                }

                // The one-byte signature is stripped before the format-specific decoder runs.
                if (equal_version(_kVersion1, str))
                {
                    return decrypt_ver1(key, str.GetRange(1, str.Count - 1));
                }
                else
                {
                    if (equal_version(_kVersion2, str))
                    {
                        return decrypt_ver2(key, str.GetRange(1, str.Count - 1));
                    }
                    else
                    {
                        return decrypt_old(key, str);
                    }
                }
            }

            /// <summary>
            /// Output is "#" followed by 16 symbols, and only the first ten bytes are kept.
            /// </summary>
            private static List<byte> encrypt_ver1(int aKey, List<byte> aStr)
            {
                const int kOutLen = 14;

                // Padding with spaces guarantees at least ten bytes, because the packing loop
                // reads bytes 0 to 9 by n / 8.
                List<byte> aStrTrancated = aStr.trancate(10).pad_right(10, 32);

                int[] vPackArr = new int[kOutLen];

                int n = 0;
                int j = -1;
                // 80 bits are split into 6-bit groups, most significant first. That makes 13 full
                // groups, and group 13 receives only the last two bits, as values 32 and 16.
                while (n < 80)
                {
                    if (n%6 == 0)
                    {
                        j++;
                        vPackArr[j] = 0;
                    }
                    byte b = aStrTrancated[n/8];
                    vPackArr[j] += (((1 & (b >> (7 - n%8))) << (5 - n%6)));
                    n++;
                }

                // The length kept is that of the ten packed bytes.
                vPackArr[13] += Math.Min(aStr.Count, 10);

                List<byte> preEncoded_str = new List<byte>(kOutLen);
                byte_crypter aCrypter = new byte_crypter(
                    crypter_charsets.CRYPTER_SET64);
                for (int i = 0; i < kOutLen; i++)
                {
                    preEncoded_str.Add(aCrypter.NumToSym(vPackArr[i]));
                }

                // 14 symbols plus the two byte_crypter3 reserves give the 16-symbol output.
                byte_crypter3 eCrypter = new byte_crypter3(
                    crypter_charsets.CRYPTER_SET64, 16);

                return eCrypter.Encrypt(aKey, preEncoded_str);
            }

            private static List<byte> decrypt_ver1(int aKey, List<byte> aEncrypted)
            {
                const int vEncLength = 16;
                const int vLength = 14;

                byte_crypter3 eCrypter = new byte_crypter3(
                    crypter_charsets.CRYPTER_SET64, vEncLength);

                // Text longer than 16 symbols is cut to 16; shorter text makes Decrypt throw.
                List<byte> vDecrStrRaw = eCrypter.Decrypt(aKey, aEncrypted.trancate(vEncLength));

                int[] vPackArr = new int[vLength];

                byte_crypter aCrypter = new byte_crypter(
                    crypter_charsets.CRYPTER_SET64);
                for (int i = 0; i < vLength; ++i)
                {
                    vPackArr[i] = aCrypter.SymToNum(vDecrStrRaw[i]);
                }

                byte[] ResBytes = new byte[10];
                int n = 0;
                int j = -1;
                // Reverses the packing: bit n is taken from group n / 6 and placed in byte n / 8,
                // most significant bit first.
                while (n < 80)
                {
                    if (n%8 == 0)
                    {
                        j++;
                        ResBytes[j] = 0;
                    }
                    int part = vPackArr[n/6];
                    ResBytes[j] |= (byte)((1 & (part >> (5 - n%6))) << (7 - n%8));
                    n++;
                }

                // The mask reads back the length stored in the low four bits of group 13, ignoring
                // the two data bits above it.
                int Originallength = 15 & vPackArr[13];
                return (new List<byte>(ResBytes)).GetRange(0, Originallength);
            }

            /// <summary>
            /// The key's decimal digits, as ASCII, form the RC4 key. For example, key 12456957
            /// becomes the eight bytes of "12456957".
            /// </summary>
            private static List<byte> encrypt_ver2(int aKey, List<byte> a_data)
            {
                MemoryStream outStream = new MemoryStream();
                GZipOutputStream gzo = new GZipOutputStream(outStream);
                gzo.Write(a_data.ToArray(), 0, a_data.Count);
                // Closing the GZip stream flushes the compressed data into outStream before it is
                // read.
                gzo.Close();
                var res_data = outStream.ToArray();

                Atalasoft.Rc4 rc4 =
                    new Atalasoft.Rc4(ASCIIEncoding.ASCII.GetBytes(aKey.ToString()));
                byte[] encrypted = rc4.Process(res_data);
                return escape(encrypted);

            }

            /// <summary>
            /// Copies the stream in 8 KiB chunks until Read returns zero.
            /// </summary>
            static byte[] read(Stream stream)
            {
                byte[] buffer = new byte[8 * 1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    while (true)
                    {
                        int read = stream.Read(buffer, 0, buffer.Length);
                        if (read <= 0)
                        {
                            // End of stream is reached -- no more to read
                            return ms.ToArray();
                        }
                        ms.Write(buffer, 0, read);
                    }
                }
            }

            /// <summary>
            /// Runs encrypt_ver2 in reverse: unescape, apply RC4 with the same key (RC4 decrypts
            /// with the same operation), then decompress.
            /// </summary>
            private static List<byte> decrypt_ver2(int aKey, List<byte> aEncrypted)
            {

                byte[] encrypted = unescape(aEncrypted);
                Atalasoft.Rc4 rc4 =
                    new Atalasoft.Rc4(ASCIIEncoding.ASCII.GetBytes(aKey.ToString()));
                byte[] decrypted = rc4.Process(encrypted);

                GZipInputStream gis = new GZipInputStream(new MemoryStream(decrypted));
                return new List<byte>(read(gis));

            }

            /// <summary>
            /// With out_len 12 byte_crypter3 accepts at most 10 data bytes, so the input is cut to
            /// ten.
            /// </summary>
            private static List<byte> encrypt_old(int aKey, List<byte> aStr)
            {
                byte_crypter3 aCrypter = new byte_crypter3(
                    crypter_charsets.CRYPTER_SET62, 12);

                return aCrypter.Encrypt(aKey, aStr.trancate(10));
            }

            /// <summary>
            /// The old format is exactly 12 symbols; longer text is cut, and shorter text makes
            /// Decrypt throw.
            /// </summary>
            private static List<byte> decrypt_old(int aKey, List<byte> aEncrypted)
            {
                byte_crypter3 aCrypter = new byte_crypter3(
                    crypter_charsets.CRYPTER_SET62, 12);

                return aCrypter.Decrypt(aKey, aEncrypted.trancate(12));
            }


            /// <summary>
            /// Example: bytes 0A and FF are escaped as "\0a\ff"; Substring(1) drops the leading
            /// backslash, leaving "0a\ff", which splits into "0a" and "ff".
            /// </summary>
            private static byte[] unescape(List<byte> str)
            {
                string[] codes = (str.to_str().Substring(1)).Split('\\');
                byte[] raw = new byte[codes.Length];

                for (int i = 0; i < codes.Length; i++)
                {
                    raw[i] = Convert.ToByte(codes[i], 16);
                }

                return raw;
            }

            private static List<byte> escape(byte[] encoded_bytes)
            {
                List<byte> raw = new List<byte>();
                for (int i = 0; i < encoded_bytes.Length; i++)
                {
                    raw.AddRange(ASCIIEncoding.ASCII.GetBytes("\\" + encoded_bytes[i].ToString("x2")));
                }

                return raw;
            }

            /// <summary>
            /// Trace for bytes 97 and 98: tmpPack becomes 97 % 19 = 2, then 2 * 7 + 98 % 19 = 17.
            /// The key is 12456787 + 0 * 1000 + 17 * 10 = 12456957. The cast to sbyte makes bytes
            /// of 128 or more negative, but the smallest remainders only subtract 16280, so the key
            /// stays positive.
            /// </summary>
            public static int make_key(byte[] aUserID)
            {
                // make user name numeric value by "pack" algorithm
                int tmpPack = 0;
                for (int i = 0; i < aUserID.Length; i++)
                {
                    tmpPack = (tmpPack*7 + ((sbyte) aUserID[i]%19));
                }
                return 12456787 + tmpPack%17*1000 + tmpPack%29*10;
            }

            private static bool equal_version(string ver, List<byte> text)
            {
                return equal_version(ver, text.to_str());
            }

            /// <summary>
            /// True when text starts with ver. Empty text never matches, and text shorter than ver
            /// never matches.
            /// </summary>
            private static bool equal_version(string ver, string text)
            {
                if (string.IsNullOrEmpty(text))
                    return false;
                if (text.Length > ver.Length)
                    return (text.Substring(0, ver.Length) == ver);
                else return
                    text.Length == ver.Length && text == ver;
            }

            private static List<byte> concat(string ver, IEnumerable<byte> str)
            {
                List<byte> res = new List<byte>(ASCIIEncoding.ASCII.GetBytes(ver));
                res.AddRange(str);
                return res;
            }
        }
    }
}
