/*
 * Encrypts text under a key given as text. The tagging layer puts a fixed prefix on the text
 * before encrypting, and after decrypting it checks for that prefix and removes it, reporting
 * failures as encrypter_exception. The RC2 subclass supplies the inner encrypter: it hashes the
 * key text with MD5 to get the RC2 key and IV, then pushes UTF-8 bytes through a CryptoStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace torrirex.utils.encryption
{
    /// <summary>
    /// Encrypts a text under a key given as text.
    /// </summary>
    public abstract class encrypter
    {
        public abstract byte[] encrypt(string key, string v);
        public abstract string decrypt(string key, byte[] v);
    }

    public class encrypter_exception : Exception
    {
        public encrypter_exception(string message) : base(message) { }
    }

    /// <summary>
    /// Puts a tag before the text it hands to the inner encrypter, so decrypting with the wrong key
    /// or of damaged data throws encrypter_exception instead of giving garbage.
    /// </summary>
    public class tagging_encrypter : encrypter
    {
        /// <summary>
        /// Decryption succeeds only when the plain text starts with exactly this text.
        /// </summary>
        private const string tag = "tagged:";
        private readonly encrypter inner_;

        public tagging_encrypter(encrypter inner)
        {
            inner_ = inner;
        }

        public override byte[] encrypt(string key, string v)
        {
            // Encrypting "abc" hands the inner encrypter "tagged:abc".
            return inner_.encrypt(key, tag + v);
        }

        public override string decrypt(string key, byte[] v)
        {
            string text;
            try
            {
                text = inner_.decrypt(key, v);
            }
            catch (Exception e)
            {
                // Any failure of the inner decryption, such as bad padding, becomes
                // encrypter_exception that keeps only the message.
                throw new encrypter_exception(e.Message);
            }
            // Output without the tag is treated like a failed decryption.
            if (text == null || !text.StartsWith(tag, StringComparison.Ordinal))
                throw new encrypter_exception("The data is not encrypted with this key.");
            // Strips the tag, so "tagged:abc" gives back "abc".
            return text.Substring(tag.Length);
        }
    }

    /// <summary>
    /// RC2 of the .NET Framework, keyed with the MD5 hash of the key text; the text is UTF-8.
    /// </summary>
    public class dotnet_rc2_tagging_encrypter : tagging_encrypter
    {
        public dotnet_rc2_tagging_encrypter() : base(new rc2_encrypter()) { }

        private class rc2_encrypter : encrypter
        {
            public override byte[] encrypt(string key, string v)
            {
                using (var rc2 = make(key))
                    return run(rc2.CreateEncryptor(), Encoding.UTF8.GetBytes(v));
            }

            public override string decrypt(string key, byte[] v)
            {
                using (var rc2 = make(key))
                    return Encoding.UTF8.GetString(run(rc2.CreateDecryptor(), v));
            }

            private static RC2 make(string key)
            {
                byte[] hash;
                using (var md5 = MD5.Create())
                    hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                var rc2 = RC2.Create();
                // The 16-byte MD5 hash is exactly 128 bits, the key size set here.
                rc2.KeySize = 128;
                rc2.Key = hash;
                // The IV is the hash's first 8 bytes, one RC2 block, so the same key always gives
                // the same IV and the same text always encrypts to the same bytes.
                rc2.IV = copy(hash, 8);
                return rc2;
            }

            private static byte[] copy(byte[] a, int count)
            {
                byte[] res = new byte[count];
                Array.Copy(a, res, count);
                return res;
            }

            private static byte[] run(ICryptoTransform transform, byte[] data)
            {
                // The transform and the memory stream are both disposed when the run ends.
                using (transform)
                using (var ms = new MemoryStream())
                {
                    // The CryptoStream is closed before ToArray, so the padded final block is
                    // written to the memory stream.
                    using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        cs.Write(data, 0, data.Length);
                    return ms.ToArray();
                }
            }
        }
    }
}
