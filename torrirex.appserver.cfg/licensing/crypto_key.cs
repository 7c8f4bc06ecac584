/*
 * Wraps an RSA key held by RSACryptoServiceProvider. Because the constructor is private, a key
 * comes either from create(), which generates a fresh key, or from from_xml_string(), which loads
 * an XML-encoded key. to_xml_string() exports the key, with the private parameters only when
 * asked.
 */
using System.Security.Cryptography;

namespace torrirex.appserver.cfg.licensing
{
    public class crypto_key
    {
        const int DEFAULT_KEY_SIZE = 1024;

        internal RSACryptoServiceProvider impl
        {
            get { return _impl; }
        }

        private crypto_key(RSACryptoServiceProvider key)
        {
            _impl = key;
        }

        public static crypto_key create()
        {
            return new crypto_key(new RSACryptoServiceProvider(DEFAULT_KEY_SIZE));
        }
        
        public static crypto_key from_xml_string(string xml_string)
        {
            // The size given here is only a starting value, because FromXmlString replaces the key
            // with the imported one and its own size.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(DEFAULT_KEY_SIZE);
            rsa.FromXmlString(xml_string);
            return new crypto_key(rsa);
        }

        public string to_xml_string(bool include_private_parameters)
        {
            return _impl.ToXmlString(include_private_parameters); 
        }

        readonly RSACryptoServiceProvider _impl;
    }
}
