/*
 * Runs the RC4 stream cipher on a byte array: a key schedule shuffles a 256-byte state, and the
 * bytes it then generates are XORed with the data.
 */
namespace torrirex.crypto.cli
{
    /// <summary>
    /// RC4 (ARC4) stream cipher; encrypting and decrypting are the same operation.
    /// </summary>
    public static class arc4
    {
        public static byte[] encrypt(byte[] key, byte[] data)
        {
            return process(key, data);
        }

        public static byte[] decrypt(byte[] key, byte[] data)
        {
            return process(key, data);
        }

        public static byte[] process(byte[] key, byte[] data)
        {
            // The state starts as the identity permutation 0..255, and the key then shuffles it.
            byte[] s = new byte[256];
            for (int i = 0; i < 256; ++i)
                s[i] = (byte)i;
            for (int i = 0, j = 0; i < 256; ++i)
            {
                // The key repeats cyclically across the 256 steps; it must hold at least one byte,
                // since its length is the divisor.
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                swap(s, i, j);
            }
            byte[] res = new byte[data.Length];
            // Each call builds its state from scratch, so the same key and data always give the
            // same output.
            for (int n = 0, i = 0, j = 0; n < data.Length; ++n)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                swap(s, i, j);
                // XOR with the keystream means running the result again with the same key restores
                // the data.
                res[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return res;
        }

        private static void swap(byte[] s, int i, int j)
        {
            byte t = s[i];
            s[i] = s[j];
            s[j] = t;
        }
    }
}
