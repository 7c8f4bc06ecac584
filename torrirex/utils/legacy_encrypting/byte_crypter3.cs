/*
 * Turns a short byte string into a fixed-length string over a charset, keyed by an integer.
 * Encrypt adds a length symbol and padding and derives a base from a checksum. It writes the key
 * in that base and adds the key digits symbol by symbol, modulo the charset size. It then prefixes
 * the base and rotates by the byte sum. Decrypt reverses each step in the opposite order and
 * rechecks the base against the checksum, throwing xCryptError on mismatch.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace torrirex.utils.legacy_encrypting
{
    public class byte_crypter3
    {
        public byte_crypter3(string charset, int out_len)
        {
            charset_ = new List<byte>(Encoding.ASCII.GetBytes(charset));
            out_len_ = out_len;
            if (out_len_ < 3)
                throw new xCryptError();
            modulo_ = charset_.Count;
            if (modulo_ < 8)
                throw new xCryptError();
            // The base is chosen between three fifths and four fifths of the charset size. A
            // 64-symbol charset gives 38 to 51 and a 62-symbol one gives 37 to 49, so every key
            // digit is a valid symbol.
            least_base_ = modulo_*3/5;
            most_base_ = modulo_*4/5;
        }

        // encryption
        // returning string has size value == out_len provided in the constructor 
        public List<byte> Encrypt(int aKey, List<byte> decrypted)
        {
            // Two positions are reserved: one for the data length and one for the base prefix.
            if (decrypted.Count > out_len_ - 2)
                throw new xCryptError();

            byte_crypter aByteCrypter = new byte_crypter(charset_);

            List<byte> b = new List<byte>();
            b.Add(aByteCrypter.NumToSym(decrypted.Count));
            b.AddRange(decrypted);

            int n = b.Count;

            int i = 1;
            // Pads to out_len - 1 symbols; the padding values depend only on the lengths, so
            // Decrypt needs no record of them.
            while (n < out_len_ - 1)
            {
                b.Add(aByteCrypter.NumToSym(i%modulo_));
                n++;
                i += out_len_ - n;
            }

            // Example with bases 38 to 51: f1(b) = 100 gives 51 - 100 % 14 = 51 - 2 = 49.
            int desired_length = most_base_ - f1(b)%(most_base_ - least_base_ + 1);

            // The key written in the chosen base becomes the keystream, so a different base gives
            // different digits for the same key.
            List<byte> c = aByteCrypter.NumToString(aKey, 0, desired_length);

            int m = f3(c);

            c = byte_crypter.StrRotate(c, m);

            byte[] res = b.ToArray();
            for (i = 0; i < b.Count; i++)
            {
                res[i] = aByteCrypter.NumToSym(
                    (aByteCrypter.SymToNum(b[i]) +
                     aByteCrypter.SymToNum(c[i%c.Count]))%modulo_);
            }


            // prepend
            List<byte> r = new List<byte>();
            r.Add(aByteCrypter.NumToSym(desired_length));
            r.AddRange(res);

            int k = f2(r);

            // f2 sums bytes, which any rotation leaves unchanged, so Decrypt can recompute k from
            // the rotated output.
            return byte_crypter.StrRotate(r, -k);
        }

        // returning string will be NOT bigger out_len parameter in the constructor
        // can cause xCryptError
        public List<byte> Decrypt(int aKey, List<byte> encrypted)
        {
            if (encrypted.Count != out_len_)
                throw new xCryptError();

            byte_crypter aByteCrypter = new byte_crypter(charset_);

            // The byte sum is the same before and after rotation, so this equals the k used when
            // encrypting.
            int k = f2(encrypted);

            List<byte> b = byte_crypter.StrUnrotate(encrypted, -k);

            int n = aByteCrypter.SymToNum(b[0]); // original len

            // The first symbol after unrotating is the base, so the keystream is regenerated
            // exactly as Encrypt built it.
            List<byte> t = aByteCrypter.NumToString(aKey, 0, n);

            int i = f3(t);

            t = byte_crypter.StrRotate(t, i);

            // unpack data
            List<byte> rest = b.GetRange(1, b.Count - 1);

            byte[] prepacked = rest.ToArray();
            for (i = 0; i < prepacked.Length; i++)
            {
                // Adding modulo_ before subtracting keeps the value non-negative before the
                // modulo.
                prepacked[i] = aByteCrypter.NumToSym(
                    (modulo_ + aByteCrypter.SymToNum(rest[i]) - aByteCrypter.SymToNum(t[i%t.Count]))%modulo_);
            }

            int desired_length = most_base_ -
                                 f1(new List<byte>(prepacked))%(most_base_ - least_base_ + 1);

            // A wrong key or altered text usually yields a different checksum base, which is
            // reported as an error instead of returning garbage.
            if (n != desired_length)
            {
                throw new xCryptError();
            }

            int origlength = aByteCrypter.SymToNum(prepacked[0]);

            // The first unpacked symbol is the original data length, which drops the padding.
            return (new List<byte>(prepacked)).GetRange(1, origlength);
        }

        // aux functions
        static int f1(IList<byte> str)
        {
            int s = 0;
            for (int i = 0; i < str.Count; i++)
            {
                s += (str[i]*(i + 1));
            }
            return s;
        }

        /// <summary>
        /// Plain byte sum; because it ignores order it survives the final rotation.
        /// </summary>
        static int f2(IList<byte> str)
        {
            int s = 0;
            for (int i = 0; i < str.Count; i++)
            {
                s += str[i];
            }
            return s;
        }

        /// <summary>
        /// Weights cycle 1, 2, 3, so it sets the keystream rotation from the key digits.
        /// </summary>
        static int f3(IList<byte> str)
        {
            int s = 0;
            for (int i = 0; i < str.Count; i++)
            {
                s += (str[i]*(i%3 + 1));
            }
            return s;
        }

        readonly List<byte> charset_;
        readonly int out_len_;
        readonly int modulo_;
        readonly int least_base_;
        readonly int most_base_;
    }
}
