/*
 * Checks a signature over the UTF-8 bytes of a text with the key's impl object, using SHA-1 as the
 * hash, and returns whether the signature matches.
 */
using System.Security.Cryptography;

using System.Text;

using torrirex.appserver.cfg.licensing;


namespace torrirex.appserver.cfg.licensing
{
    public class crypto_signature_verifier : signature_verifier
    {
        public crypto_signature_verifier(crypto_key key)
        {
            _key = key;
        }

        public bool verify_signature(string text, byte[] signature)
        {
            var plaintext = Encoding.UTF8.GetBytes(text);
            
            return _key.impl.VerifyData(plaintext, new SHA1CryptoServiceProvider(), signature);
        }

        private readonly crypto_key _key;
    }
}
